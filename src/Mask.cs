/// <summary>
/// 面具：一格移动（up/down/left/right），滑到底（*_end），或原地暂停。
/// </summary>
public enum Mask
{
    /// <summary>
    /// none is zero, the value of any Mask field never set.
    /// </summary>
    none,
    up,
    down,
    left,
    right,
    up_end,
    down_end,
    left_end,
    right_end,
    pause,
}
