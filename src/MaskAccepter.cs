/*
 * Holds a stack of masks dropped onto this object, mirrors that stack onto the player, and keeps
 * one circle collider per stacked mask. Two index-aligned lists track the stack: masks holds the
 * values and _sources holds the DragableMask each came from, and only the top (last) entry can be
 * taken off, by click or by drag. Masks from preOrderedMasks are placed at start and refuse
 * removal, which shakes the player's last mask instead. On a same-scene reload, Start takes saved
 * source names from MaskLoadCache, keyed by the parent's name, instead of placing the pre-ordered
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MaskAccepter : MonoBehaviour, IClickable, IDragable
{
    /// <summary>
    /// masks and _sources grow together through AddMaskInternal, so index i in both lists refers to
    /// the same placed mask.
    /// </summary>
    public List<Mask> masks = new List<Mask>();
    public List<DragableMask> preOrderedMasks = new List<DragableMask>();

    private readonly List<DragableMask> _sources = new List<DragableMask>();
    private DragableMask _activeDragSource;
    [SerializeField] private Vector2 _eachColliderOffset = new Vector2(0.5f, 0f);
    [SerializeField] private Vector2 _colliderOffset;
    [SerializeField] private float _colliderRadius = 0.3f;
    [SerializeField] private bool _colliderIsTrigger = true;
    /// <summary>
    /// Set while a mask is being dragged off, so the collider count stays one above masks.Count
    /// until OnDragEnd.
    /// </summary>
    private bool _pendingColliderRemoval;
    private readonly List<CircleCollider2D> _maskColliders = new List<CircleCollider2D>();
    public Player player;
    
    private void Start()
    {
        // The key is the parent's name, or this object's own name if it has no parent; two
        // accepters with the same key share one cache entry.
        string ownerKey = GetOwnerKey();
        List<string> cachedMaskNames;
        if (MaskLoadCache.TryConsumeForOwner(SceneManager.GetActiveScene().name, ownerKey, out cachedMaskNames))
        {
            RestoreFromSavedNames(cachedMaskNames);
            // Returning here keeps the pre-ordered masks from being added on top of the restored
            // ones.
            return;
        }
        foreach (DragableMask mMask in preOrderedMasks)
        {
            AddMaskInternal(mMask.mask, mMask);
            mMask.HideSelf();
            UpdateMasks();
        }
    }

    public void AcceptMask(Mask mask, DragableMask source)
    {
        AddMaskInternal(mask, source);
        UpdateMasks();
    }
    
    public void OnClick()
    {
        // Clicks and drags are ignored while StepManager has CanDrag cleared during a turn.
        if (!GameManager.Instance.GetManager<StepManager>().CanDrag) return;
        
        RemoveMask();
    }
    
    public void OnDragStart(Vector2 startPos)
    {
        if (!GameManager.Instance.GetManager<StepManager>().CanDrag) return;
        if (masks.Count == 0 || _sources.Count == 0)
            return;

        int lastIndex = masks.Count - 1;
        DragableMask source = _sources[lastIndex];
        // A pre-ordered mask on top blocks removal, and the stack stays unchanged.
        if (preOrderedMasks.Contains(source))
        {
            player.ShakeLastMask();
            return;
        }
        masks.RemoveAt(lastIndex);
        _sources.RemoveAt(lastIndex);
        // Keeps the removed mask's collider slot while the drag is under way.
        _pendingColliderRemoval = true;
        UpdateMasks();

        // With no source object there is nothing to drag, so the extra collider is dropped at
        // once.
        if (source == null)
        {
            _pendingColliderRemoval = false;
            UpdateMaskColliders();
            return;
        }

        _activeDragSource = source;
        // The source reappears at this accepter's position and takes over the drag from here.
        _activeDragSource.ShowAtPosition(transform.position);
        _activeDragSource.OnDragStart(startPos);
    }

    public void OnDragUpdate(Vector2 currentPos)
    {
        if (_activeDragSource == null) return;
        _activeDragSource.OnDragUpdate(currentPos);
    }

    public void OnDragEnd()
    {
        if (_activeDragSource == null) return;

        _activeDragSource.OnDragEnd();
        _activeDragSource = null;
        // After the source handles the drop, the extra collider is trimmed back to one per mask.
        _pendingColliderRemoval = false;
        UpdateMaskColliders();
    }

    public void RemoveMask()
    {
        if(masks.Count == 0)
            return;
        
        int lastIndex = masks.Count - 1;
        // The count check lets this work even when _sources holds fewer entries than masks.
        if (_sources.Count > lastIndex && preOrderedMasks.Contains(_sources[lastIndex]))
        {
            player.ShakeLastMask();
            return;
        }
        
        masks.RemoveAt(lastIndex);

        DragableMask source = null;
        if (_sources.Count > lastIndex)
        {
            source = _sources[lastIndex];
            _sources.RemoveAt(lastIndex);
        }

        if (source != null)
        {
            // A removed mask returns to its source's original spot.
            source.ShowAtOrigin();
        }
        
        UpdateMasks();
    }

    public void UpdateMasks()
    {
        // The player receives the stack top-first, so masks [A, B, C] become [C, B, A].
        Mask[] reversedMasks = masks.ToArray();
        System.Array.Reverse(reversedMasks);
        player.SetMask(reversedMasks);
        UpdateMaskColliders();
    }

    public static Dictionary<string, List<string>> GetCurrentMaskSourceNames()
    {
        // The true argument includes inactive accepters, so every accepter in the scene is
        // snapshotted.
        MaskAccepter[] accepters = FindObjectsOfType<MaskAccepter>(true);
        if (accepters == null || accepters.Length == 0)
            return new Dictionary<string, List<string>>();

        var result = new Dictionary<string, List<string>>();
        foreach (MaskAccepter accepter in accepters)
        {
            if (accepter == null)
                continue;

            // If two accepters share an owner key, the later one overwrites the earlier entry.
            result[accepter.GetOwnerKey()] = accepter.GetSourceNames();
        }
        return result;
    }

    private void AddMaskInternal(Mask mask, DragableMask source)
    {
        masks.Add(mask);
        _sources.Add(source);
    }

    private List<string> GetSourceNames()
    {
        var names = new List<string>();
        foreach (DragableMask source in _sources)
        {
            // Null sources are skipped, so the saved list can be shorter than masks.
            if (source != null)
                names.Add(source.name);
        }
        return names;
    }

    private string GetOwnerKey()
    {
        return transform.parent != null ? transform.parent.name : name;
    }

    private void RestoreFromSavedNames(List<string> savedNames)
    {
        masks.Clear();
        _sources.Clear();

        // Searches inactive objects too. When several share a name, the first found wins, and
        // saved names with no match are skipped.
        DragableMask[] allMasks = FindObjectsOfType<DragableMask>(true);
        var byName = new Dictionary<string, DragableMask>();
        foreach (DragableMask candidate in allMasks)
        {
            if (candidate == null)
                continue;
            if (!byName.ContainsKey(candidate.name))
                byName.Add(candidate.name, candidate);
        }

        foreach (string savedName in savedNames)
        {
            if (!byName.TryGetValue(savedName, out DragableMask source))
                continue;
            if (source == null)
                continue;

            AddMaskInternal(source.mask, source);
            source.HideSelf();
        }

        UpdateMasks();
    }

    private void UpdateMaskColliders()
    {
        // With two masks during a drag, for example, three colliders are wanted, at x offsets 0,
        // 0.5 and 1.0 from _colliderOffset with the default spacing.
        int wantedCount = masks.Count + (_pendingColliderRemoval ? 1 : 0);

        for (int index = 0; index < wantedCount; index++)
        {
            CircleCollider2D collider2D;
            if (index < _maskColliders.Count && _maskColliders[index] != null)
            {
                // Existing colliders are reused and have their settings reapplied each call.
                collider2D = _maskColliders[index];
            }
            else
            {
                collider2D = gameObject.AddComponent<CircleCollider2D>();
                _maskColliders.Add(collider2D);
            }

            collider2D.enabled = true;
            collider2D.isTrigger = _colliderIsTrigger;
            collider2D.radius = _colliderRadius;
            collider2D.offset = _colliderOffset + _eachColliderOffset * index;
        }

        // Extra colliders are destroyed from the end until the count matches.
        for (int index = _maskColliders.Count - 1; index >= wantedCount; index--)
        {
            if (_maskColliders[index] != null)
            {
                Destroy(_maskColliders[index]);
            }
            _maskColliders.RemoveAt(index);
        }
    }
}
