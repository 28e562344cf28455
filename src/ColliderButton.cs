/*
 * Lets a collider driven by ClickManager raise UnityEvents assigned in the inspector. Each of the
 * eight interface callbacks invokes its matching event, and null events are skipped.
 */
using UnityEngine;
using UnityEngine.Events;

public class ColliderButton : MonoBehaviour, IClickable, IClickDownable, IClickUpable, IDragable, IHoverable
{
    [SerializeField] private UnityEvent onClick;
    [SerializeField] private UnityEvent onClickDown;
    [SerializeField] private UnityEvent onClickUp;
    [SerializeField] private UnityEvent onDragStart;
    [SerializeField] private UnityEvent onDragUpdate;
    [SerializeField] private UnityEvent onDragEnd;
    [SerializeField] private UnityEvent onHoverEnter;
    [SerializeField] private UnityEvent onHoverExit;

    public void OnClick()
    {
        onClick?.Invoke();
    }

    public void OnClickDown()
    {
        onClickDown?.Invoke();
    }

    public void OnClickUp()
    {
        onClickUp?.Invoke();
    }

    /// <summary>
    /// The drag positions are dropped and listeners get no arguments, so a handler that needs the
    /// pointer position must read it elsewhere.
    /// </summary>
    public void OnDragStart(Vector2 startPos)
    {
        onDragStart?.Invoke();   
    }

    public void OnDragUpdate(Vector2 currentPos)
    {
        onDragUpdate?.Invoke();
    }

    public void OnDragEnd()
    {
        onDragEnd?.Invoke();
    }

    public void OnHoverEnter()
    {
        onHoverEnter?.Invoke();
    }

    public void OnHoverExit()
    {
        onHoverExit?.Invoke();
    }
}
