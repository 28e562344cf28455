/*
 * Wraps a replaceable InputHelperBase so that game code queries GameKeys through one manager while
 * the device behind it can change. Init must run before any query, because it installs the
 * keyboard-and-mouse helper that every method forwards to; SetInputHelper can swap that helper at
 * any time afterwards.
 */
using UnityEngine;

/// <summary>
/// InputManager负责管理游戏中的输入，包括键盘、鼠标和控制杆的输入。
/// 是对<see cref="InputHelperBase"/>的封装。
/// </summary>
public class InputManager : ManagerBase
{
    public InputHelperBase inputHelper;

    public override void Init()
    {
        base.Init();
        inputHelper = new KeyboardMouseInput();
    }

    /// <summary>
    /// 设置不同的输入设备。
    /// </summary>
    public void SetInputHelper(InputHelperBase inputHelper)
    {
        this.inputHelper = inputHelper;
    }

    public bool GetKeyDown(GameKey key)
    {
        return inputHelper.GetKeyDown(key);
    }

    public bool GetKeyUp(GameKey key)
    {
        return inputHelper.GetKeyUp(key);
    }

    public bool GetKey(GameKey key)
    {
        return inputHelper.GetKey(key);
    }

    /// <summary>
    /// 有缓动的输入值
    /// </summary>
    public float GetAxis(GameKey key)
    {
        return inputHelper.GetAxis(key);
    }

    /// <summary>
    /// 没有缓动的输入值。什么时候有就什么时候变化。
    /// </summary>
    public float GetAxisRaw(GameKey key)
    {
        return inputHelper.GetAxisRaw(key);
    }

}
