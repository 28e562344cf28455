/*
 * Defines an abstract input source addressed by GameKey, plus a keyboard-and-mouse implementation
 * that turns each GameKey into Unity's legacy Input calls through three lookup tables. Button
 * queries check the key table first and the mouse-button table second, and axis queries use the
 * named-axis table. An unmapped GameKey logs an error and yields false or 0.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InputHelperBase
{
    public abstract bool GetKeyDown(GameKey key);

    public abstract bool GetKeyUp(GameKey key);

    public abstract bool GetKey(GameKey key);

    public abstract float GetAxis(GameKey key);

    public abstract float GetAxisRaw(GameKey key);
}

/// <summary>
/// 默认使用的输入设备，支持键盘和鼠标
/// </summary>
public class KeyboardMouseInput : InputHelperBase
{
    /// <summary>
    /// Button lookups check this table before mouseButtonMap, so a GameKey placed in both would be
    /// read from the keyboard.
    /// </summary>
    private Dictionary<GameKey, KeyCode> keyMap = new Dictionary<GameKey, KeyCode>
    {
        { GameKey.Pause, KeyCode.Escape },
        { GameKey.TurnLeft, KeyCode.Q },
        { GameKey.TurnRight, KeyCode.E },
    };

    /// <summary>
    /// Values are Unity mouse button indices, where 0 is the primary button.
    /// </summary>
    private Dictionary<GameKey, int> mouseButtonMap = new Dictionary<GameKey, int>
    {
        { GameKey.Fire, 0 },
    };

    /// <summary>
    /// Names must match axes defined in Unity's Input Manager settings, or Input.GetAxis throws at
    /// runtime.
    /// </summary>
    private Dictionary<GameKey, string> axisMap = new Dictionary<GameKey, string>
    {
        { GameKey.MoveX, "Horizontal" },
        { GameKey.MoveY, "Vertical" },
        { GameKey.LookX, "Mouse X" },
        { GameKey.LookY, "Mouse Y" },
    };

    public override bool GetKeyDown(GameKey key)
    {
        if (keyMap.TryGetValue(key, out KeyCode keyCode))
        {
            return Input.GetKeyDown(keyCode);
        }
        if (mouseButtonMap.TryGetValue(key, out int buttonCode))
        {
            return Input.GetMouseButtonDown(buttonCode);
        }

        Debug.LogError($"Key {key} not found");
        return false;
    }

    public override bool GetKeyUp(GameKey key)
    {
        if (keyMap.TryGetValue(key, out KeyCode keyCode))
        {
            return Input.GetKeyUp(keyCode);
        }
        if (mouseButtonMap.TryGetValue(key, out int buttonCode))
        {
            return Input.GetMouseButtonUp(buttonCode);
        }

        Debug.LogError($"Key {key} not found");
        return false;
    }

    public override bool GetKey(GameKey key)
    {
        if (keyMap.TryGetValue(key, out KeyCode keyCode))
        {
            return Input.GetKey(keyCode);
        }
        if (mouseButtonMap.TryGetValue(key, out int buttonCode))
        {
            return Input.GetMouseButton(buttonCode);
        }
        Debug.LogError($"Key {key} not found");
        return false;
    }

    public override float GetAxis(GameKey key)
    {
        // MouseX and MouseY bypass the axis table and return the cursor's pixel position on
        // screen, not a per-frame delta, while LookX and LookY give the movement delta.
        if (key == GameKey.MouseX) return Input.mousePosition.x;
        if (key == GameKey.MouseY) return Input.mousePosition.y;
        if (axisMap.TryGetValue(key, out string axisName))
            return Input.GetAxis(axisName);

        Debug.LogError($"Key {key} not found");
        return 0f;
    }

    public override float GetAxisRaw(GameKey key)
    {
        if (key == GameKey.MouseX) return Input.mousePosition.x;
        if (key == GameKey.MouseY) return Input.mousePosition.y;
        if (axisMap.TryGetValue(key, out string axisName))
            return Input.GetAxisRaw(axisName);

        Debug.LogError($"Key {key} not found");
        return 0f;
    }


}
