/*
 * Draggable token holding a mask. It follows the pointer through ClickManager's drag calls and
 * hands its mask to a MaskAccepter when dropped on one. Awake applies the mask to playerMask and
 * records the start position and parent. Once StepManager.CanDrag turns false, drags are refused
 * and the object is destroyed. While dragging it chases the pointer with short DOTween moves. On
 * drop it either gives the mask away and hides itself or tweens back to its origin.
 */
using DG.Tweening;
using UnityEngine;

public class DragableMask : MonoBehaviour, IDragable
{
    public Mask mask;
    public PlayerMask playerMask;

    [SerializeField] private float _followDuration = 0.06f;
    [SerializeField] private Ease _followEase = Ease.OutQuad;
    [SerializeField] private float _returnDuration = 0.25f;
    [SerializeField] private Ease _returnEase = Ease.InOutQuad;

    private Vector3 _originPosition;
    private Transform _originParent;
    private Camera _targetCamera;
    private bool _isDragging;

    private void Awake()
    {
        playerMask.SetMask(mask, 0);
        _originPosition = transform.position;
        _originParent = transform.parent;
        _targetCamera = Camera.main;
    }

    private void Update()
    {
        if (!GameManager.Instance.GetManager<StepManager>().CanDrag)
        {
            Destroy(gameObject);
        }
    }

    public void OnDragStart(Vector2 startPos)
    {
        if (!GameManager.Instance.GetManager<StepManager>().CanDrag)
            return;
            
        _isDragging = true;
        if (_targetCamera == null)
        {
            _targetCamera = Camera.main;
        }

        SetPositionImmediate(startPos);
    }

    public void OnDragUpdate(Vector2 currentPos)
    {
        if (!_isDragging)
            return;

        if (_targetCamera == null)
            return;

        var worldPos = GetWorldPositionFromScreen(currentPos);
        transform.DOKill();
        // Each update kills the previous tween first, so only the latest pointer position is
        // chased.
        transform.DOMove(worldPos, _followDuration).SetEase(_followEase);
    }

    public void OnDragEnd()
    {
        _isDragging = false;

        // Tests the current position, which may be partway through a tween, on every layer. The
        // first collider with a MaskAccepter wins.
        Collider2D[] hits = Physics2D.OverlapPointAll(transform.position);
        if (hits.Length > 0)
        {
            foreach (var hit in hits)
            {
                var accepter = hit.GetComponent<MaskAccepter>();
                if (accepter != null)
                {
                    accepter.AcceptMask(mask, this);
                    HideSelf();
                    return;
                }
            }
            
        }

        ReturnToOrigin();
    }

    private void ReturnToOrigin()
    {
        transform.SetParent(_originParent, true);
        transform.DOKill();
        transform.DOMove(_originPosition, _returnDuration).SetEase(_returnEase);
    }

    public void HideSelf()
    {
        // Tweens are killed before deactivating, so no move carries on for the hidden object.
        transform.DOKill();
        gameObject.SetActive(false);
    }

    public void ShowAtOrigin()
    {
        gameObject.SetActive(true);
        transform.SetParent(_originParent, true);
        transform.position = _originPosition;
    }

    public void ShowAtPosition(Vector3 worldPosition)
    {
        gameObject.SetActive(true);
        // SetParent keeps the world position, which is then overwritten, so the result does not
        // depend on the previous parent.
        transform.SetParent(_originParent, true);
        transform.position = worldPosition;
    }

    private void SetPositionImmediate(Vector2 screenPos)
    {
        if (_targetCamera == null)
        {
            _targetCamera = Camera.main;
        }

        if (_targetCamera == null)
            return;

        var worldPos = GetWorldPositionFromScreen(screenPos);
        transform.DOKill();
        transform.position = worldPos;
    }

    private Vector3 GetWorldPositionFromScreen(Vector2 screenPos)
    {
        // This is the depth from the camera to the object's plane. With the camera at z -10 and
        // the object at z 0 it is 10, and z is then set back to the object's own value.
        var zDistance = Mathf.Abs(_targetCamera.transform.position.z - transform.position.z);
        var worldPos = _targetCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, zDistance));
        worldPos.z = transform.position.z;
        return worldPos;
    }
}
