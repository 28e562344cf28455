/*
 * Turns the left mouse button and pointer position into calls on 2D colliders' components through
 * the interfaces declared here. Each frame OnUpdate runs hover, press, drag and release in that
 * order, using the colliders under the pointer with one per GameObject. A press records its
 * colliders and screen position. While the button is held, a drag begins once the pointer moves
 * dragStartThreshold pixels away. On release each pressed object gets OnClickUp, then OnDragEnd,
 * or OnClick if no drag began and it is still under the pointer.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IClickable
{
    void OnClick();
}

public interface IClickDownable
{
    void OnClickDown();
}

public interface IClickUpable
{
    void OnClickUp();
}

public interface IDragable
{
    void OnDragStart(Vector2 startPos);
    void OnDragUpdate(Vector2 currentPos);
    void OnDragEnd();
}

public interface IHoverable
{
    void OnHoverEnter();
    void OnHoverExit();
}

public class ClickManager : ManagerBase
{
    [SerializeField] private Camera targetCamera;
    [SerializeField] private LayerMask clickableLayers = ~0;
    [SerializeField] private float dragStartThreshold = 5f;
    /// <summary>
    /// Colliders that were under the pointer last frame, kept so enter and exit fire only on
    /// change.
    /// </summary>
    readonly HashSet<Collider2D> currentHovers = new HashSet<Collider2D>();
    readonly List<Collider2D> pressedColliders = new List<Collider2D>();
    Vector2 pressScreenPos;
    bool dragStarted;

    public override void Init()
    {
        base.Init();
        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }

    }

    public override void OnUpdate()
    {
        if (targetCamera == null)
        {
            return;
        }

        // HandleDrag runs before HandleRelease, so a release in the same frame never sees a
        // destroyed collider in pressedColliders.
        HandleHover();
        HandlePress();
        HandleDrag();
        HandleRelease();
    }

    void HandleHover()
    {
        var currentHits = new HashSet<Collider2D>(RaycastAllAtMouse());
        foreach (var collider in currentHovers)
        {
            // Destroyed colliders compare equal to null and get no exit call.
            if (collider == null || currentHits.Contains(collider))
                continue;

            var hoverable = collider.GetComponent<IHoverable>();
            hoverable?.OnHoverExit();
        }

        foreach (var collider in currentHits)
        {
            if (collider == null || currentHovers.Contains(collider))
                continue;

            var hoverable = collider.GetComponent<IHoverable>();
            hoverable?.OnHoverEnter();
        }

        currentHovers.Clear();
        foreach (var collider in currentHits)
            currentHovers.Add(collider);
    }

    void HandlePress()
    {
        if (!Input.GetMouseButtonDown(0))
            return;

        pressedColliders.Clear();
        pressedColliders.AddRange(RaycastAllAtMouse());
        pressScreenPos = Input.mousePosition;
        dragStarted = false;

        if (pressedColliders.Count == 0)
            return;

        foreach (var collider in pressedColliders)
        {
            var pressable = collider.GetComponent<IClickDownable>();
            pressable?.OnClickDown();
        }
    }

    void HandleDrag()
    {
        // A pressed object may destroy itself while the button is held; its collider is dropped.
        pressedColliders.RemoveAll(collider => collider == null);
        if (!Input.GetMouseButton(0) || pressedColliders.Count == 0)
            return;

        var hasDragTarget = false;
        foreach (var collider in pressedColliders)
        {
            if (collider.GetComponent<IDragable>() != null)
            {
                hasDragTarget = true;
                break;
            }
        }

        // If nothing pressed can be dragged, dragStarted stays false, so release still counts as a
        // click however far the pointer moved.
        if (!hasDragTarget)
            return;

        Vector2 currentScreenPos = Input.mousePosition;
        if (!dragStarted)
        {
            // With the default of 5, moving 3 pixels from the press does nothing. Moving 6 pixels
            // starts the drag and sends the first update in the same frame.
            if (Vector2.Distance(currentScreenPos, pressScreenPos) < dragStartThreshold)
                return;

            dragStarted = true;
            foreach (var collider in pressedColliders)
            {
                var dragable = collider.GetComponent<IDragable>();
                // Drag start reports the press position, not the current one, so the movement up
                // to the threshold is not lost.
                dragable?.OnDragStart(pressScreenPos);
            }
        }

        foreach (var collider in pressedColliders)
        {
            var dragable = collider.GetComponent<IDragable>();
            dragable?.OnDragUpdate(currentScreenPos);
        }
    }

    void HandleRelease()
    {
        if (!Input.GetMouseButtonUp(0))
            return;

        var releasedColliders = RaycastAllAtMouse();

        if (pressedColliders.Count > 0)
        {
            foreach (var collider in pressedColliders)
            {
                var pressUpable = collider.GetComponent<IClickUpable>();
                pressUpable?.OnClickUp();
            }

            if (dragStarted)
            {
                foreach (var collider in pressedColliders)
                {
                    var dragable = collider.GetComponent<IDragable>();
                    dragable?.OnDragEnd();
                }
            }
            else
            {
                foreach (var collider in pressedColliders)
                {
                    // A click needs the object under the pointer at both press and release.
                    // Releasing elsewhere gives only OnClickUp.
                    if (System.Array.IndexOf(releasedColliders, collider) >= 0)
                    {
                        var clickable = collider.GetComponent<IClickable>();
                        clickable?.OnClick();
                    }
                }
            }
        }

        pressedColliders.Clear();
        dragStarted = false;
    }

    Collider2D[] RaycastAllAtMouse()
    {
        var hits = Physics2D.OverlapPointAll(targetCamera.ScreenToWorldPoint(Input.mousePosition), clickableLayers);
        return GetUniqueCollidersByGameObject(hits);
    }

    Collider2D[] GetUniqueCollidersByGameObject(Collider2D[] hits)
    {
        // Null or empty results pass through unchanged.
        if (hits == null || hits.Length == 0)
            return hits;

        var uniqueColliders = new Dictionary<GameObject, Collider2D>();
        foreach (var hit in hits)
        {
            if (hit == null)
                continue;

            var gameObj = hit.gameObject;
            // Keeps the first collider seen for each GameObject, so an object with several
            // colliders gets each callback once.
            if (!uniqueColliders.ContainsKey(gameObj))
            {
                uniqueColliders.Add(gameObj, hit);
            }
        }

        var result = new Collider2D[uniqueColliders.Count];
        uniqueColliders.Values.CopyTo(result, 0);
        return result;
    }
}
