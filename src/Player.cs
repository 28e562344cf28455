/*
 * Drives one mask-wearing piece on a grid, where the last entry of its mask list is the active
 * order: move one cell, slide to the far edge, or pause. Each turn runs in broadcast phases.
 * PreLogic predicts every piece's destination and books it in static tables shared by all pieces
 * of the same group (isOther true or false). StepCoroutine then resolves the move, animates it,
 * and picks up or drops masks. Later phases apply pending hurts, check for death and clear the
 * bookings. Mask visuals are child objects kept in step with the logical list, spreading out while
 * hovered or while the step manager allows dragging.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Rendering;

/// <summary>
/// Logical state lives in _mask, GridPos and the static booking tables; everything visual trails it
/// and is resynchronised by UpdateMasks after each step.
/// </summary>
public class Player : GridItemBase
{
    // 是否是环境物体
    public bool isOther = false; // Inspector中手动配置：环境物体设为true，玩家设为false

    /// <summary>
    /// Order matters: the last entry is the active mask read by LogicStep and the prediction code,
    /// DropMask removes from the end, and AddMask appends there.
    /// </summary>
    [SerializeField]
    private List<Mask> _mask = new List<Mask>();
    /// <summary>
    /// Visual counterpart of _mask, one PlayerMask child per entry. Right after DropMask it holds
    /// one extra entry, which PlayDropMaskAnimation takes off the list and animates; an UpdateMasks
    /// call in between would destroy it instead.
    /// </summary>
    private List<PlayerMask> _playerMasks = new List<PlayerMask>();

    [Header("UI Settings")]
    [SerializeField] private float _shakeStrength = 10f;
    /// <summary>
    /// With the defaults, ShakeCoroutine flips direction every 0.3 / (10 * 2) = 0.015 s while the
    /// 10-degree amplitude decays linearly to zero.
    /// </summary>
    [SerializeField] private float _shakeDuration = 0.3f;
    [SerializeField] private int _shakeVibrato = 10;
    /// <summary>
    /// Duration and ease of the tween that moves mask visuals between the collapsed and spread
    /// layouts.
    /// </summary>
    [SerializeField] private float _hoverMoveDuration = 0.3f;
    [SerializeField] private Ease _hoverMoveEase = Ease.InOutQuad;

    [Header("Gameplay Movement")]
    [SerializeField] private float _moveDuration = 0.25f;
    [SerializeField] private Ease _moveEase = Ease.InOutQuad;

    [Header("Hit Wall Feedback")]
    [SerializeField] private float _hitWallOutDuration = 0.12f;
    [SerializeField] private float _hitWallBackDuration = 0.18f;
    /// <summary>
    /// Shared by the wall-hit bump and the overshoot at the end of a slide, so changing it affects
    /// both animations.
    /// </summary>
    [SerializeField] private float _hitWallBumpDistance = 0.35f;
    [SerializeField] private Ease _hitWallOutEase = Ease.InQuad;
    [SerializeField] private Ease _hitWallBackEase = Ease.InOutQuad;

    [Header("End Mask Feedback")]
    [SerializeField] private float _endOutDuration = 0.12f;
    [SerializeField] private float _endToDuration = 0.25f;
    [SerializeField] private Ease _endOutEase = Ease.InQuad;
    [SerializeField] private Ease _endToEase = Ease.InOutQuad;

    [Header("Drop Mask")]
    [SerializeField] private float _maskDropDuration = 0.45f;
    /// <summary>
    /// The drop always lands at the mask's world position plus this offset; the gravity below only
    /// shapes the arc between the two points, not where it ends.
    /// </summary>
    [SerializeField] private Vector3 _maskDropOffset = new Vector3(0.3f, -0.3f, 0f);
    [SerializeField] private float _maskDropGravity = 18f;

    [Header("Hurt Shake")]
    [SerializeField] private float _hurtShakeDuration = 0.2f;
    [SerializeField] private float _hurtShakeStrength = 0.25f;
    /// <summary>
    /// A hurt shake has cycles * 2 + 1 equal segments: with the defaults, 0.2 / 5 = 0.04 s each.
    /// </summary>
    [SerializeField] private int _hurtShakeCycles = 2;
    [SerializeField] private Ease _hurtShakeEase = Ease.InOutSine;

    private BroadcastManager _broadcastManager;
    /// <summary>
    /// Blocks a second shake from starting while one is still rotating the mask.
    /// </summary>
    private bool _isShaking = false;
    /// <summary>
    /// Cleared after the first step of a player piece, which waits 0.3 s once before acting;
    /// environment pieces never wait.
    /// </summary>
    private bool showMask = true;
    /// <summary>
    /// Last seen StepManager.CanDrag value; Update relays out the masks only when it changes.
    /// </summary>
    private bool _lastCanDrag = true;

    public GameObject MaskPrefab;
    public Vector3 MaskOffset;
    public Vector3 HoverMaskOffset;

    /// <summary>
    /// Added once per stack index, so mask i sits at MaskOffset + EachMaskOffset * i; for example,
    /// a step of (0, 0.2, 0) puts index 2 at 0.4 above the base.
    /// </summary>
    public Vector3 EachMaskOffset;

    public Vector3 EachMaskOffsetWhenHover;

    /// <summary>
    /// Set and cleared by the mouse hover calls; ShouldShowMasksExpanded falls back to it when
    /// dragging is off.
    /// </summary>
    private bool _isHovering = false;

    /// <summary>
    /// Its sortingOrder + 10 is given to a falling mask so the mask draws above this piece.
    /// </summary>
    public SortingGroup sortingGroup;

    /// <summary>
    /// Guards DieCheck, which is started from several phases, so the death sequence runs once.
    /// </summary>
    private bool hasDie = false;

    // 目标位置类
    private static Dictionary<Player, PlayerTarget> _playerTargets = new Dictionary<Player, PlayerTarget>();
    /// <summary>
    /// Bookings made in PreLogic, one PlayerTarget per piece keyed by that piece, split by group.
    /// These are static, so every Player instance reads and writes the same tables.
    /// </summary>
    private static Dictionary<Player, PlayerTarget> _otherTargets = new Dictionary<Player, PlayerTarget>();

    // 目标位置计数类
    private static Dictionary<Vector2Int, int> _playerTargetPositionCounts = new Dictionary<Vector2Int, int>();
    /// <summary>
    /// How many pieces of a group have booked each cell. PreLogic treats a count above zero as a
    /// conflict, and entries are removed when they fall to zero.
    /// </summary>
    private static Dictionary<Vector2Int, int> _otherTargetPositionCounts = new Dictionary<Vector2Int, int>();

    /// <summary>
    /// The mask most recently removed by DropMask, kept so it can be respawned as a pickup after
    /// its drop animation; reset to Mask.none once used.
    /// </summary>
    private Mask lastDroppedMask;
    /// <summary>
    /// Cleared by SetGridPos only when the cell actually changes, so a piece that stays put keeps
    /// the mark.
    /// </summary>
    private bool droppedAtThisBlock = false; // 在此格子刚掉面具，本回合不再拾取

    /// <summary>
    /// Subscriptions depend on isOther, so the flag must be set before the object is enabled; a
    /// later change takes effect only on the next enable.
    /// </summary>
    void OnEnable()
    {
        _broadcastManager = GameManager.Instance.GetManager<BroadcastManager>();

        if (_broadcastManager != null)
        {
            if (isOther)
            {
                _broadcastManager.SubscribeCoroutine(StepCoroutine, this, "OtherStep");
            }
            else
            {
                _broadcastManager.SubscribeCoroutine(StepCoroutine, this, "PlayerStep");
            }

            if (isOther)
            {
                _broadcastManager.SubscribeCoroutine(PreLogic, this, "BeforeOtherStep");
            }
            else
            {
                _broadcastManager.SubscribeCoroutine(PreLogic, this, "BeforePlayerStep");
            }
            
            // These three are registered without an event name, unlike the step and pre-step
            // handlers above.
            _broadcastManager.SubscribeCoroutine(AfterOtherStep, this);
            _broadcastManager.SubscribeCoroutine(AfterPlayerStep, this);
            _broadcastManager.SubscribeCoroutine(FinalStep, this);
        }
    }

    void OnDisable()
    {
        if (_broadcastManager != null)
        {
            // DieCheck's deactivation ends up here, so a dead piece stops receiving any phase.
            _broadcastManager.UnsubscribeAllCoroutine(this);
        }
    }

    /// <summary>
    /// Builds the mask visuals from whatever list the inspector or SetMask provided, after the base
    /// class places the piece.
    /// </summary>
    public override void Init(Vector2Int gridPos, Vector2 worldPos)
    {
        base.Init(gridPos, worldPos);
        
        // 初始化时更新面具显示
        UpdateMasks();
    }

    public override void SetGridPos(Vector2Int gridPos)
    {
        // 格子变化时重置 droppedAtThisBlock，允许在新位置再次拾取
        if (gridPos != GridPos)
        {
            droppedAtThisBlock = false;
        }
        base.SetGridPos(gridPos);
    }
    
    /// <summary>
    /// 添加面具[]
    /// </summary>
    /// <param name="mask">要添加的面具</param>
    public void AddMask(Mask mask)
    {
        // Appending makes the new mask the active one. Positions are tweened afterwards because
        // UpdateMasks only snaps visuals into place.
        this._mask.Add(mask);
        UpdateMasks();
        SetMaskPositions(_isHovering);
    }
    
    /// <summary>
    /// 移除指定面具
    /// </summary>
    /// <param name="mask">要移除的面具</param>
    public void RemoveMask(Mask mask)
    {
        // List.Remove takes only the first equal entry, so with duplicate masks the lowest-index
        // one goes; the layout is snapped, not tweened.
        this._mask.Remove(mask);
        UpdateMasks();
    }
    
    /// <summary>
    /// 设置指定位置的面具
    /// </summary>
    /// <param name="mask">新的面具</param>
    /// <param name="pos">位置索引</param>
    public void SetMask(Mask mask, int pos)
    {
        // Pads with Mask.none up to the index: with three masks and pos 5, indices 3 and 4 become
        // none and index 5 receives the mask.
        while(this._mask.Count <= pos)
        {
            this._mask.Add(Mask.none);
        }
        this._mask[pos] = mask;
        UpdateMasks();
    }
    
    /// <summary>
    /// 设置所有面具（替换现有面具列表）
    /// </summary>
    /// <param name="masks">新的面具数组</param>
    public void SetMask(Mask[] masks)
    {
        this._mask.Clear();
        this._mask.AddRange(masks);
        UpdateMasks();
        // Passing true forces the expanded layout regardless of hover or drag state.
        SetMaskPositions(true);
    }

    /// <summary>
    /// 抖动最后一个面具
    /// </summary>
    public void ShakeLastMask()
    {
        // Shakes the visual at index 0 of _playerMasks; nothing happens if there are no visuals or
        // a shake is already running.
        if (_playerMasks.Count == 0 || _isShaking) return;
        
        PlayerMask lastMask = _playerMasks[0];
        StartCoroutine(ShakeCoroutine(lastMask.transform));
    }

    private IEnumerator ShakeCoroutine(Transform target)
    {
        _isShaking = true;
        float elapsed = 0f;
        float interval = _shakeDuration / (_shakeVibrato * 2);
        
        while (elapsed < _shakeDuration)
        {
            // 根据剩余时间衰减强度
            float progress = elapsed / _shakeDuration;
            float currentStrength = _shakeStrength * (1 - progress);
            
            // 计算摆动角度
            float angle = currentStrength * (((int)(elapsed / interval) % 2 == 0) ? 1 : -1);
            target.localRotation = Quaternion.Euler(0, 0, angle);
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // 重置状态
        target.localRotation = Quaternion.identity;
        _isShaking = false;
    }

    /// <summary>
    /// Dragging mode overrides hover: while StepManager.CanDrag is true, the stack stays expanded
    /// even without the mouse.
    /// </summary>
    private bool ShouldShowMasksExpanded()
    {
        StepManager stepManager = GameManager.Instance.GetManager<StepManager>();
        if (stepManager != null && stepManager.CanDrag) return true;
        return _isHovering;
    }

    void Update()
    {
        // Polled each frame, but the layout is redone only on a transition, so the tweens aren't
        // restarted every frame.
        StepManager stepManager = GameManager.Instance.GetManager<StepManager>();
        bool canDrag = stepManager != null && stepManager.CanDrag;
        if (canDrag != _lastCanDrag)
        {
            _lastCanDrag = canDrag;
            SetMaskPositions(_isHovering);
        }
    }

    /// <summary>
    /// Grows the visual list to match _mask, instantiating PlayerMask children from MaskPrefab, and
    /// reassigns each visual its mask and index. Surplus visuals are destroyed from the end, and
    /// positions are snapped rather than tweened.
    /// </summary>
    public void UpdateMasks()
    {
        bool isHovering = ShouldShowMasksExpanded();
        for (int i = 0; i < _mask.Count; i++)
        {
            if (i >= _playerMasks.Count)
            {
                _playerMasks.Add(Instantiate(MaskPrefab, transform).GetComponent<PlayerMask>());
            }
            _playerMasks[i].transform.localPosition = GetMaskTargetPosition(i - 1, isHovering);
            _playerMasks[i].SetMask(_mask[i], i);
        }
        // A positive diff means visuals outnumber masks. Only the newest visuals are destroyed,
        // matching how masks leave the end of _mask.
        int diff = _playerMasks.Count - _mask.Count;
        for (int i = 0; i < diff; i++)
        {
            Destroy(_playerMasks[^1].gameObject);
            _playerMasks.RemoveAt(_playerMasks.Count - 1);
        }
        if (diff > 0)
        {
            for (int i = 0; i < _playerMasks.Count; i++)
            {
                _playerMasks[i].transform.localPosition = GetMaskTargetPosition(i + diff, isHovering);
            }
        }
    }

    private Vector3 GetMaskTargetPosition(int index, bool isHovering)
    {
        // Negative indices are clamped to the base position.
        if (index < 0) index = 0;
        Vector3 basePos = isHovering ? HoverMaskOffset : MaskOffset;
        Vector3 eachOffset = isHovering ? EachMaskOffsetWhenHover : EachMaskOffset;
        return basePos + eachOffset * index;
    }

    private void SetMaskPositions(bool isHovering, bool animate = true)
    {
        // expand is true when either the caller asks for it or the hover or drag state does.
        // Running tweens on each visual are killed first, so a new layout never competes with an
        // old one.
        bool expand = isHovering || ShouldShowMasksExpanded();
        for (int i = 0; i < _playerMasks.Count; i++)
        {
            Vector3 targetPos = GetMaskTargetPosition(i, expand);
            Transform maskTransform = _playerMasks[i].transform;
            if (animate)
            {
                maskTransform.DOKill();
                maskTransform.DOLocalMove(targetPos, _hoverMoveDuration).SetEase(_hoverMoveEase);
            }
            else
            {
                maskTransform.DOKill();
                maskTransform.localPosition = targetPos;
            }
        }
    }

    public void MouseHoverEnter()
    {
        _isHovering = true;
        SetMaskPositions(_isHovering);
    }

    public void MouseHoverExit()
    {
        _isHovering = false;
        SetMaskPositions(_isHovering);
    }

    // ========= 面具逻辑接入 =========
    private Vector2Int MaskToDelta(Mask mask)
    {
        // Directions use Vector2Int, where up is (0, 1). Pause, none and any unlisted mask give
        // zero, which makes the wall-hit bump stay in place.
        switch (mask)
        {
            case Mask.up:
            case Mask.up_end:
                return Vector2Int.up;
            case Mask.down:
            case Mask.down_end:
                return Vector2Int.down;
            case Mask.left:
            case Mask.left_end:
                return Vector2Int.left;
            case Mask.right:
            case Mask.right_end:
                return Vector2Int.right;
            default:
                return Vector2Int.zero;
        }
    }

    private Vector3 GetWorldPos(Vector2Int gridPos)
    {
        // Falls back to the current transform position when the cell is unknown, so an animation
        // toward a missing cell stays where it is.
        if (gridManager != null && gridManager.grids != null && gridManager.grids.ContainsKey(gridPos))
        {
            return gridManager.GridPosToWorldPos(gridPos);
        }
        return transform.position;
    }

    private bool HasGrid(Vector2Int gridPos)
    {
        if (gridManager == null || gridManager.grids == null) return false;
        // A key mapped to null counts as no cell, so such holes behave like the grid edge.
        return gridManager.grids.TryGetValue(gridPos, out var grid) && grid != null;
    }

    private Player GetPlayer(Vector2Int gridPos)
    {
        if (gridManager == null || gridManager.grids == null) return null;
        // Returns the first Player found among the cell's items, which can be this piece itself
        // when asked about its own cell.
        var items = gridManager.GetGridItems(gridPos);
        foreach (var item in items)
        {
            if (item is Player player) return player;
        }
        return null;
    }

    // 播放动画协程
    private IEnumerator PlayPlayerAnimation(Vector2Int startGridPos, Vector2Int endGridPos, string animateType, Mask usedMask)
    {
        // Logic has already changed GridPos by the time this runs, so both the start and end cells
        // are passed in and converted here.
        Vector3 startPos = GetWorldPos(startGridPos);
        Vector3 endPos = GetWorldPos(endGridPos);

        // 先把逻辑格子位置同步回当前视觉格子，避免发生“逻辑已到目标格子、动画还没开始”的偏差。
        transform.position = startPos;

        // Each case appends tweens to one sequence, so the caller waits on a single completion.
        Sequence sequence = DOTween.Sequence();
        switch (animateType)
        {
            case "move":
                if (startPos != endPos)
                {
                    sequence.Append(transform.DOMove(endPos, _moveDuration).SetEase(_moveEase));
                }
                break;
            case "hitwall":
                Vector2Int hitDelta = MaskToDelta(usedMask);
                // Wall hit: moves 0.35 world units toward the blocked direction in 0.12 s, then
                // back in 0.18 s. That is 0.3 s in total with the defaults, ending where it
                // started.
                Vector3 bumpPos = startPos + new Vector3(hitDelta.x, hitDelta.y, 0f) * _hitWallBumpDistance;
                sequence.Append(transform.DOMove(bumpPos, _hitWallOutDuration).SetEase(_hitWallOutEase));
                sequence.Append(transform.DOMove(startPos, _hitWallBackDuration).SetEase(_hitWallBackEase));
                break;
            case "end":
                if (startPos != endPos)
                {
                    // End of a slide: overshoots the final cell by the bump distance in the slide
                    // direction and settles back. A slide that could not advance at all plays
                    // nothing.
                    Vector2Int endDelta = MaskToDelta(usedMask);
                    Vector3 endBumpPos = endPos + new Vector3(endDelta.x, endDelta.y, 0f) * _hitWallBumpDistance;
                    sequence.Append(transform.DOMove(endBumpPos, _endOutDuration).SetEase(_endOutEase));
                    sequence.Append(transform.DOMove(endPos, _endToDuration).SetEase(_endToEase));
                }
                break;
            case "pause":
            case "invalid":
                break;
        }

        // An empty sequence has zero duration and is killed instead of awaited, so pause and
        // invalid steps finish in the same frame.
        if (sequence.active && sequence.Duration() > 0f)
        {
            yield return sequence.WaitForCompletion();
        }
        else
        {
            sequence.Kill();
        }
    }

    private IEnumerator PlayDropMaskAnimation(bool doRotate = true)
    {
        // Runs only when a visual is left over after DropMask shrank _mask; if the visuals were
        // resynchronised in between, there is nothing to animate.
        if (_playerMasks.Count <= _mask.Count)
        {
            yield break;
        }
        Debug.Log("PlayDropMaskAnimation");
        // The detached visual is the last in the list, matching the mask DropMask took from the
        // end.
        PlayerMask dropMask = _playerMasks[^1];
        _playerMasks.RemoveAt(_playerMasks.Count - 1);
        if (dropMask == null) yield break;
        GameManager.Instance.GetManager<SoundManager>().Play("Drop");
        dropMask.GetComponent<SortingGroup>().sortingOrder = sortingGroup.sortingOrder + 10;
        Transform dropTransform = dropMask.transform;
        // Unparenting with worldPositionStays keeps the mask in place while the piece moves on
        // without carrying it.
        dropTransform.SetParent(null, true);
        Vector3 startPos = dropTransform.position;
        Vector3 targetPos = startPos + _maskDropOffset;
        dropTransform.DOKill();

        // Clamped so the velocity division below never divides by zero.
        float duration = Mathf.Max(0.01f, _maskDropDuration);
        Vector3 gravity = new Vector3(0f, -_maskDropGravity, 0f);
        // Picks the launch velocity so the ballistic path lands exactly on targetPos at the end of
        // duration. With the defaults, (0.3, -0.3 + 0.5 * 18 * 0.45²) / 0.45 ≈ (0.67, 3.38), which
        // gives an upward toss before the fall.
        Vector3 initialVelocity = (targetPos - startPos - 0.5f * gravity * duration * duration) / duration;
        Quaternion startRotation = dropTransform.rotation;
        // A -180 degree turn about z when rotating; hurt drops pass false and fall without
        // turning.
        Quaternion targetRotation = doRotate ? startRotation * Quaternion.Euler(0f, 0f, -180f) : startRotation;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            float t = elapsed;
            dropTransform.position = startPos + initialVelocity * t + 0.5f * gravity * t * t;
            dropTransform.rotation = Quaternion.Slerp(startRotation, targetRotation, t / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact end point because the last frame's elapsed time usually stops short
        // of duration.
        dropTransform.position = targetPos;
        dropTransform.rotation = targetRotation;
        Destroy(dropTransform.gameObject);
    }

    /// <summary>
    /// Precondition: _mask is not empty, since the last entry is read unchecked. Only the logical
    /// list changes here; the visual stays until PlayDropMaskAnimation detaches it.
    /// </summary>
    public void DropMask()
    {
        Debug.Log(name + " : DropMask");
        lastDroppedMask = _mask[_mask.Count - 1];
        _mask.RemoveAt(_mask.Count - 1);
        droppedAtThisBlock = true; // 标记本回合不再拾取
        // A player piece losing its last mask ends the game immediately, before its death sequence
        // starts.
        if (!isOther && _mask.Count == 0)
        {
            GameManager.Instance.GetManager<StepManager>().GameOver = true;
        }
        StartCoroutine(DieCheck());
    }

    [BroadcastCoroutine(nameof(AfterOtherStep))]
    public IEnumerator AfterOtherStep(System.Action onComplete, object data)
    {
        // Every piece runs this handler, so the environment booking tables are cleared repeatedly,
        // and only the first call finds anything. The conflict flag is reset only on environment
        // pieces.
        StartCoroutine(DieCheck());
        CleanupOtherTargets();
        if (isOther)
        {
            _shouldStayDueToConflict = false;
        }
        onComplete?.Invoke();
        yield break;
    }

    [BroadcastCoroutine(nameof(AfterPlayerStep))]
    public IEnumerator AfterPlayerStep(System.Action onComplete, object data)
    {
        // Pending hurts are resolved first so that a mask lost to a hurt counts in the death check
        // that follows.
        yield return ProcessPendingHurt();
        StartCoroutine(DieCheck());
        CleanupPlayerTargets();
        if (!isOther) _shouldStayDueToConflict = false;
        onComplete?.Invoke();
    }

    [BroadcastCoroutine(nameof(FinalStep))]
    public IEnumerator FinalStep(System.Action onComplete, object data)
    {
        yield return ProcessPendingHurt();
        StartCoroutine(DieCheck());
        // Resets the conflict flag regardless of group, as a last pass after both step phases.
        _shouldStayDueToConflict = false;
        onComplete?.Invoke();
    }

    private IEnumerator DieCheck()
    {
        // hasDie keeps the sequence single even though DieCheck is started from DropMask,
        // StepCoroutine and every after-step phase.
        if (_mask.Count == 0 && !hasDie)
        {
            hasDie = true;
            // Taken off the grid at once so other pieces stop treating it as a blocker, while the
            // object stays visible for one more second.
            RemoveGridItem();
            yield return new WaitForSeconds(1f);
            gameObject.SetActive(false);
            GameManager.Instance.GetManager<SoundManager>().Play("Die");
            GameManager.Instance.GetManager<BroadcastManager>().Broadcast("OtherDie", this.transform.position);
        }
    }

    /// <summary>
    /// Returns whether a mask was dropped, which animation to play and a minimum wait; the movers
    /// change GridPos directly.
    /// </summary>
    private (bool dropmask, string animateType, float extraWaitingTime) LogicStep()
    {
        if (_mask.Count == 0)
        {
            Debug.LogError("No mask");
            return (false, "invalid", 0f);
        }
        // A piece that lost its booking conflict in PreLogic stays put and loses its active mask,
        // which is shown as a wall hit.
        if (_shouldStayDueToConflict)
        {
            DropMask();
            return (true, "hitwall", 0f);
        }
        switch (_mask[_mask.Count - 1])
        {
            case Mask.up:
                return MoveOne(Vector2Int.up);
            case Mask.down:
                return MoveOne(Vector2Int.down);
            case Mask.left:
                return MoveOne(Vector2Int.left);
            case Mask.right:
                return MoveOne(Vector2Int.right);
            case Mask.up_end:
                return MoveToEnd(Vector2Int.up);
            case Mask.down_end:
                return MoveToEnd(Vector2Int.down);
            case Mask.left_end:
                return MoveToEnd(Vector2Int.left);
            case Mask.right_end:
                return MoveToEnd(Vector2Int.right);
            case Mask.pause:
                return (false, "pause", 0f);
            default:
                Debug.LogError("Invalid mask");
                return (false, "invalid", 0f);
        }
    }

    /// <summary>
    /// 检查指定玩家在逻辑更新时是否会移动
    /// 通过比较玩家的目标位置和当前位置来判断
    /// </summary>
    /// <param name="player">要检查的玩家</param>
    /// <returns>如果玩家在逻辑更新时会移动返回true，否则返回false</returns>
    private bool CheckIfPlayerWillMoveInLogic(Player player)
    {
        if (player == null)
        {
            return false;
        }

        // 从玩家目标字典中获取该玩家的目标位置
        Dictionary<Player, PlayerTarget> targets = player.isOther ? _otherTargets : _playerTargets;
        // Reads the booking table of the other piece's own group, so the answer depends on that
        // group's PreLogic having run and its table not yet being cleared. No booking means the
        // piece is not moving.
        if (targets.TryGetValue(player, out var target))
        {
            // 如果目标位置和当前位置不同，说明玩家会移动
            return target.GridPos != player.GridPos;
        }
        return false;
    }

    [BroadcastCoroutine("BeforePlayerStep")]
    private IEnumerator PreLogic(System.Action onComplete, object data)
    {
        // 每次逻辑开始前先清除自己之前放置的目标，避免统计历史残留
        CleanupMyPlayerTarget();

        // A piece without masks predicts its own cell and books nothing.
        if (_mask.Count == 0)
        {
            _predictedTargetPosition = GridPos;
            _shouldStayDueToConflict = false;
            onComplete?.Invoke();
            yield break;
        }

        // 计算预测位置
        var visitedPlayers = new HashSet<Player>();
        // The search starts with an empty visited set; WillPlayerMove adds pieces as it recurses
        // into neighbours.
        _predictedTargetPosition = CalculatePredictedPosition(visitedPlayers);
        
        _shouldStayDueToConflict = false;
        
        // 为预测位置创建临时目标
        Dictionary<Vector2Int, int> counts = isOther ? _otherTargetPositionCounts : _playerTargetPositionCounts;
        // Only an actual move is booked. The conflict test sees only bookings made earlier in this
        // phase. So of two same-group pieces aiming at one cell, the one that runs later stays and
        // drops a mask while the earlier one proceeds, and the later piece still books the cell.
        if (_predictedTargetPosition != GridPos)
        {
            if (counts.TryGetValue(_predictedTargetPosition, out int count) && count > 0)
            {
                _shouldStayDueToConflict = true;
            }
            PlacePlayerTarget(_predictedTargetPosition);
        }
        
        onComplete?.Invoke();
        yield break;
    }

    /// <summary>
    /// Undoes this piece's previous booking: it decrements the cell count, dropping the entry at
    /// zero, and destroys the marker object.
    /// </summary>
    private void CleanupMyPlayerTarget()
    {
        Dictionary<Player, PlayerTarget> targets = isOther ? _otherTargets : _playerTargets;
        Dictionary<Vector2Int, int> counts = isOther ? _otherTargetPositionCounts : _playerTargetPositionCounts;
        
        if (targets.TryGetValue(this, out PlayerTarget existingTarget))
        {
            if (existingTarget != null)
            {
                Vector2Int pos = existingTarget.GridPos;
                if (counts.TryGetValue(pos, out int count))
                {
                    counts[pos] = count - 1;
                    if (counts[pos] <= 0)
                    {
                        counts.Remove(pos);
                    }
                }
                
                existingTarget.RemoveGridItem();
                Destroy(existingTarget.gameObject);
            }
            targets.Remove(this);
        }
    }

    /// <summary>
    /// Overwrites this piece's entry in the table; PreLogic clears the previous booking before
    /// calling this. The marker is a new GameObject given this piece, the cell and its world
    /// position.
    /// </summary>
    private void PlacePlayerTarget(Vector2Int targetPos)
    {
        Dictionary<Player, PlayerTarget> targets = isOther ? _otherTargets : _playerTargets;
        Dictionary<Vector2Int, int> counts = isOther ? _otherTargetPositionCounts : _playerTargetPositionCounts;
        PlayerTarget targetObj = new GameObject("PlayerTarget_" + name).AddComponent<PlayerTarget>();
        targetObj.InitTarget(this, targetPos, GetWorldPos(targetPos));
        targets[this] = targetObj;
        if (!counts.TryGetValue(targetPos, out int count))
        {
            count = 0;
        }
        counts[targetPos] = count + 1;
    }

    /// <summary>
    /// Mirrors LogicStep's dispatch without changing any state, so pieces can ask each other where
    /// they will end up.
    /// </summary>
    private Vector2Int CalculatePredictedPosition(HashSet<Player> visitedPlayers)
    {
        if (_mask.Count == 0)
        {
            return GridPos;
        }
        
        Mask mask = _mask[_mask.Count - 1];
        Vector2Int delta = MaskToDelta(mask);
        
        switch (mask)
        {
            case Mask.up:
            case Mask.down:
            case Mask.left:
            case Mask.right:
                return PredictMoveOne(delta, visitedPlayers);
            case Mask.up_end:
            case Mask.down_end:
            case Mask.left_end:
            case Mask.right_end:
                return PredictMoveToEnd(delta, visitedPlayers);
            case Mask.pause:
                return GridPos;
            default:
                return GridPos;
        }
    }

    private Vector2Int PredictMoveOne(Vector2Int delta, HashSet<Player> visitedPlayers)
    {
        Vector2Int predictedPos = GridPos + delta;
        
        // 检查是否在网格上
        if (!HasGrid(predictedPos))
        {
            return GridPos; // 无法移动，保持原位
        }
        
        // 检查是否有玩家
        Player player = GetPlayer(predictedPos);
        // A neighbour in the way lets this piece through only if it is predicted to leave its
        // cell. Off-grid targets and neighbours that stay keep the piece in place.
        if (player != null && player != this)
        {
            // 判断该玩家是否会进行移动
            bool willMove = WillPlayerMove(player, visitedPlayers);
            
            if (willMove)
            {
                return predictedPos; // 可以移动
            }
            else
            {
                return GridPos; // 无法移动，保持原位
            }
        }
        
        return predictedPos;
    }

    private Vector2Int PredictMoveToEnd(Vector2Int delta, HashSet<Player> visitedPlayers)
    {
        Vector2Int currentPos = GridPos;
        
        // Walks cell by cell until the grid ends or a neighbour predicted to stay blocks the way.
        // For example, moving right from (0,0) on a row ending at x = 4 with no blockers gives
        // (4,0).
        while (HasGrid(currentPos + delta))
        {
            Vector2Int nextPos = currentPos + delta;
            Player player = GetPlayer(nextPos);
            
            if (player != null && player != this)
            {
                bool willMove = WillPlayerMove(player, visitedPlayers);
                
                if (!willMove)
                {
                    break;
                }
                currentPos = nextPos;
            }
            else
            {
                currentPos = nextPos;
            }
        }
        
        return currentPos;
    }

    private bool WillPlayerMove(Player player, HashSet<Player> visitedPlayers)
    {
        if (player == null || player._mask.Count == 0)
        {
            return false;
        }

        // A piece already on the current chain is assumed to move. So a ring such as A moving into
        // B and B into A resolves as all moving instead of recursing forever.
        if (visitedPlayers.Contains(player))
        {
            return true;
        }

        // Each branch copies the set, so the visited marks of one neighbour's chain don't leak
        // into a sibling's check.
        HashSet<Player> nextVisited = new HashSet<Player>(visitedPlayers);
        nextVisited.Add(player);
        Vector2Int predictedPos = player.CalculatePredictedPosition(nextVisited);
        return predictedPos != player.GridPos;
    }

    /// <summary>
    /// 清除所有非环境玩家的目标位置
    /// </summary>
    public static void CleanupPlayerTargets()
    {
        // Removes every booking of the player group at once, markers and counts together, so the
        // two tables stay consistent.
        foreach (var kvp in _playerTargets)
        {
            if (kvp.Value != null)
            {
                kvp.Value.RemoveGridItem();
                Destroy(kvp.Value.gameObject);
            }
        }
        _playerTargets.Clear();
        _playerTargetPositionCounts.Clear();
    }

    /// <summary>
    /// 清除所有环境玩家的目标位置
    /// </summary>
    public static void CleanupOtherTargets()
    {
        // Same as the player cleanup, for the environment group's tables.
        foreach (var kvp in _otherTargets)
        {
            if (kvp.Value != null)
            {
                kvp.Value.RemoveGridItem();
                Destroy(kvp.Value.gameObject);
            }
        }
        _otherTargets.Clear();
        _otherTargetPositionCounts.Clear();
    }

    public static void CleanupAllPlayerTargets()
    {
        CleanupPlayerTargets();
        CleanupOtherTargets();
    }

    [BroadcastCoroutine("PlayerStep")]
    private IEnumerator StepCoroutine(System.Action onComplete, object data)
    {
        // One-time delay before the first player step; the flag clears so later steps run
        // immediately.
        if (showMask && !isOther)
        {
            yield return new WaitForSeconds(0.3f);
            showMask = false;
        }

        // Started before the move, so a piece that arrives with no masks begins its death sequence
        // now.
        StartCoroutine(DieCheck());
        // _mask获取逻辑脚本
        Vector2Int startGridPos = GridPos;
        // The active mask is captured before LogicStep can remove it, because the animation needs
        // its direction.
        Mask usedMask = (_mask.Count > 0) ? _mask[_mask.Count - 1] : Mask.none;
        bool dropmask = false;
        string animateType = "invalid";
        float extraWaitingTime = 0;
        // If LogicStep throws, the defaults remain: no drop, the invalid animation and no wait.
        // The step sound still plays.
        try
        {
            (dropmask, animateType, extraWaitingTime) = LogicStep();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"LogicStep failed: {e.Message}");
        }
        if (!dropmask)
        {
            GameManager.Instance.GetManager<SoundManager>().Play("Step");
        }
        
        Vector2Int endGridPos = GridPos;
        // 动画时长 = DOTween 动画时长 或 额外等待时间（取较大值）

        // 播放动画（等待动画完成）
        transform.DOKill();
        float timeStamp = Time.time;
        // The animation runs after the logic, so its start and end come from the positions before
        // and after LogicStep.
        yield return PlayPlayerAnimation(startGridPos, endGridPos, animateType, usedMask);
        float passedTime = Time.time - timeStamp;
        // Waits out the rest of a requested minimum. A blocked move that hurts a neighbour asks
        // for 0.5 s; after the 0.3 s wall-hit animation, another 0.2 s follows, which gives the
        // neighbour's 0.2 s shake time to play.
        if (passedTime < extraWaitingTime)
        {
            yield return new WaitForSeconds(extraWaitingTime - passedTime);
        }
        
        // 动画完成后检查面具拾取
        yield return PickUpMask();
        
        // 如果踩到柱子需要掉面具，播放掉面具动画（但不改逻辑状态）
        if (dropmask)
        {
            // The falling mask leaves from the final cell, after the move animation has finished.
            yield return PlayDropMaskAnimation();
            // 同步逻辑状态（移除最后一个面具）
            UpdateMasks();
            // The dropped mask reappears as a pickup on this cell, reversed for wall hits and
            // slide ends.
            if (lastDroppedMask != Mask.none)
            {
                GenerateMask(lastDroppedMask, animateType);
                lastDroppedMask = Mask.none;
            }
        }
        
        // 通用步骤
        UpdateMasks();

        // Only player pieces decide the outcome: no masks ends the game; otherwise, standing on a
        // cell holding a Door wins.
        if (!isOther)
        {
            if (_mask.Count == 0)
            {
                GameManager.Instance.GetManager<StepManager>().GameOver = true;
                onComplete?.Invoke();
                yield break;
            }
            else
            {
                var gridItems = gridManager.GetGridItems(GridPos);
                if (gridItems.Count > 0)
                {
                    var door = gridItems.Find( item => item is Door);
                    if (door != null)
                    {
                        GameManager.Instance.GetManager<StepManager>().GameWin = true;
                    }
                }
            }
        }

        onComplete?.Invoke();
    }

    private void GenerateMask(Mask mask, string animateType)
    {
        GameObject maskItem = Instantiate(MaskItemPrefab);
        // A wall hit or slide end turns the respawned mask around, so right_end becomes left_end,
        // for example; hurt drops keep their direction.
        switch (animateType)
        {
            case "hitwall":
                mask = SwitchMask(mask);
                break;
            case "end":
                mask = SwitchMask(mask);
                break;
        }
        maskItem.GetComponent<MaskItem>().InitMask(mask, transform.position);
    }

    private Mask SwitchMask(Mask mask)
    {
        switch (mask)
        {
            case Mask.up:
                return Mask.down;
            case Mask.down:
                return Mask.up;
            case Mask.left:
                return Mask.right;
            case Mask.right:
                return Mask.left;
            case Mask.up_end:
                return Mask.down_end;
            case Mask.down_end:
                return Mask.up_end;
            case Mask.left_end:
                return Mask.right_end;
            case Mask.right_end:
                return Mask.left_end;
            // Pause, none and anything unlisted come back unchanged.
            default:
                return mask;
        }
    }


    public GameObject MaskItemPrefab;

    /// <summary>
    /// Set in PreLogic and cleared by the after-step and final phases, so it affects only the step
    /// that follows the booking.
    /// </summary>
    private bool _shouldStayDueToConflict = false; // 是否因为冲突而应该保持原地
    private Vector2Int _predictedTargetPosition; // 经过逻辑计算后的预测位置

    /// <summary>
    /// Set by Hurt when another piece bumps into this one; the mask loss itself waits for
    /// ProcessPendingHurt in a later phase.
    /// </summary>
    private bool _pendingHurt = false;

    public IEnumerator Hurt()
    {
        _pendingHurt = true;
        Vector3 startPos = transform.position;
        transform.DOKill();
        
        // At least one cycle, and segments of at least 0.01 s, so a zero setting still produces a
        // short shake.
        int cycles = Mathf.Max(1, _hurtShakeCycles);
        float segment = Mathf.Max(0.01f, _hurtShakeDuration / (cycles * 2 + 1));
        float left = startPos.x - _hurtShakeStrength;
        float right = startPos.x + _hurtShakeStrength;

        Sequence seq = DOTween.Sequence();
        for (int i = 0; i < cycles; i++)
        {
            seq.Append(transform.DOMoveX(left, segment).SetEase(_hurtShakeEase));
            seq.Append(transform.DOMoveX(right, segment).SetEase(_hurtShakeEase));
        }
        seq.Append(transform.DOMoveX(startPos.x, segment).SetEase(_hurtShakeEase));
        if (seq.active && seq.Duration() > 0f)
        {
            yield return seq.WaitForCompletion();
        }
        
        // Restores the full recorded start position after the horizontal shake.
        transform.position = startPos;
    }

    private IEnumerator ProcessPendingHurt()
    {
        if (!_pendingHurt) yield break;
        // Cleared first so a hurt is processed once, even though both AfterPlayerStep and
        // FinalStep call this.
        _pendingHurt = false;
        // A mover that lost its last mask in its own step after the hurt has nothing left to drop.
        if (_mask.Count == 0) yield break;
        // Hurt drops use the same DropMask path as wall hits, but the mask falls without spinning
        // and respawns unreversed.
        DropMask();
        yield return PlayDropMaskAnimation(false);
        UpdateMasks();
        if (lastDroppedMask != Mask.none)
        {
            GenerateMask(lastDroppedMask, "hurt");
            lastDroppedMask = Mask.none;
        }
        if (_mask.Count == 0 && !isOther)
        {
            GameManager.Instance.GetManager<StepManager>().GameOver = true;
        }
    }

    private IEnumerator PickUpMask()
    {
        // 本回合刚掉过面具则不再拾取（避免 DropMask 与 PickUpMask 顺序叠加）
        if (droppedAtThisBlock) yield break;
        // Skipped whenever DropMask ran this step. This also keeps AddMask from resynchronising
        // the visuals before the drop animation can detach the surplus one.
        var gridItems = gridManager.GetGridItems(GridPos);
        // The cell's items are copied first, so the loop doesn't iterate a list that may change
        // while it waits on each pickup.
        var itemsToCheck = gridItems.ToArray();
        foreach (GridItemBase item in itemsToCheck)
        {
            if (item is MaskItem maskItem)
            {
                yield return maskItem.PickUpMask(this);
                // Each mask picked up becomes the new active one, so with several on a cell, the
                // last one in the list ends up on top.
                AddMask(maskItem.mask);
            }
        }
    }

    // 辅助方法：计算单方向移动一格后的位置（带碰撞检查）
    private (bool dropmask, string animateType, float extraWaitingTime) MoveOne(Vector2Int delta)
    {
        // Off the grid: the piece stays and loses its active mask.
        if (!HasGrid(GridPos + delta))
        {
            DropMask();
            return (true, "hitwall", 0f);
        }
        Player player = GetPlayer(GridPos + delta);
        if (player != null)
        {
            // A neighbour booked to leave counts as empty, so the move goes through even though
            // the neighbour hasn't moved yet.
            if (CheckIfPlayerWillMoveInLogic(player))
            {
                this.SetGridPos(GridPos + delta);
                return (false, "move", 0f);
            }
            // 只有当玩家在逻辑更新时不会移动，才触发Hurt
            StartCoroutine(player.Hurt());
            // A neighbour that stays is hurt, and this piece stays without losing a mask; the 0.5
            // s minimum lets the hurt shake play.
            return (false, "hitwall", 0.5f);
        }
        this.SetGridPos(GridPos + delta);
        return (false, "move", 0f);
    }

    // 滑到底方向（带碰撞检查）
    private (bool dropmask, string animateType, float extraWaitingTime) MoveToEnd(Vector2Int delta)
    {
        Vector2Int currentPos = GridPos;
        // Unlike PredictMoveToEnd, this consults the bookings made in PreLogic rather than
        // recomputing them.
        while (HasGrid(currentPos + delta))
        {
            Vector2Int nextPos = currentPos + delta;
            Player player = GetPlayer(nextPos);
            if (player != null)
            {
                if (!CheckIfPlayerWillMoveInLogic(player))
                {
                    break;
                }
                currentPos = nextPos;
            }
            else
            {
                currentPos = nextPos;
            }
        }
        // The cell just past the stop holds the blocker, if any; a piece there that is not leaving
        // gets hurt.
        Player endPlayer = GetPlayer(currentPos + delta);
        float extraWait = 0f;
        if (endPlayer != null && !CheckIfPlayerWillMoveInLogic(endPlayer))
        {
            StartCoroutine(endPlayer.Hurt());
            extraWait = 0.5f;
        }
        this.SetGridPos(currentPos);
        // Every slide costs its mask, even one that didn't advance. SetGridPos runs first, so the
        // droppedAtThisBlock mark set by DropMask survives on the final cell.
        DropMask();
        return (true, "end", extraWait);
    }
}
