/*
 * Checks that the level's input manager turns simulated keys and pointer moves into game-key
 * readings, one frame at a time. Watch plays Level 1 and attaches a Probe whose Update formats one
 * reading per frame into seen, so each test sets the device, runs frames and compares that list.
 * The last test swaps in a fixed helper and shows that Init puts the device readings back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 9: InputManager, as GameManager.inputManager, with its keyboard and mouse helper.</summary>
public class InputTests : GameTest
{
    /// <summary>
    /// Reports Fire as just pressed and fixed axis values of 0.5 and 1, so its readings are easy to
    /// tell from any device reading.
    /// </summary>
    private class FixedInput : InputHelperBase
    {
        public override bool GetKeyDown(GameKey key) => key == GameKey.Fire;
        public override bool GetKeyUp(GameKey key) => false;
        public override bool GetKey(GameKey key) => false;
        public override float GetAxis(GameKey key) => 0.5f;
        public override float GetAxisRaw(GameKey key) => 1f;
    }

    private readonly List<string> seen = new List<string>();

    /// <summary>
    /// Call this before running any frame, since the probe records only the frames after it is
    /// created; the returned manager lets a test swap its helper.
    /// </summary>
    private InputManager Watch(System.Func<InputManager, string> read)
    {
        Play("Level 1");
        var input = GameManager.Instance.inputManager;
        new GameObject("Probe").AddComponent<Probe>().onUpdate = () => seen.Add(read(input));
        return input;
    }

    [Fact]
    public void KeysMouseAndAxesReadThroughTheMapping()
    {
        Watch(i => $"{i.GetKeyDown(GameKey.Pause)} {i.GetKey(GameKey.Pause)} {i.GetKeyUp(GameKey.Pause)} {i.GetKey(GameKey.Fire)} "
                   + $"{i.GetAxisRaw(GameKey.MoveX)} {i.GetAxis(GameKey.MoveY)} {i.GetAxis(GameKey.MouseX)} {i.GetAxisRaw(GameKey.MouseY)}");
        Input.SetKey(KeyCode.Escape, true);
        Input.SetKey(KeyCode.A, true);
        Input.SetKey(KeyCode.UpArrow, true);
        Input.SetKey(KeyCode.Mouse0, true);
        Input.SetMousePosition(new Vector3(300f, 200f, 0f));
        Engine.RunFrames(2);
        Input.SetKey(KeyCode.Escape, false);
        Engine.RunFrame();
        // Trace: in frame one Escape goes down, so Pause reads down and held; in frame two it is
        // only held; after release it reads only up. A gives MoveX -1, UpArrow gives MoveY 1,
        // Mouse0 holds Fire, and the mouse axes give the absolute position 300 and 200.
        Assert.Equal(new[] { "True True False True -1 1 300 200", "False True False True -1 1 300 200", "False False True True -1 1 300 200" }, seen);
    }

    [Fact]
    public void LookAxesGiveThePointerMovementOfTheFrame()
    {
        Watch(i => $"{i.GetAxis(GameKey.LookX)} {i.GetAxisRaw(GameKey.LookY)}");
        Input.SetMousePosition(new Vector3(50f, -20f, 0f));
        Engine.RunFrames(2);
        // The look axes give the change in the pointer: the move from the origin reads 50 -20 in
        // the first frame and 0 0 in the next, when the pointer is still.
        Assert.Equal(new[] { "50 -20", "0 0" }, seen);
    }

    [Fact]
    public void AnUnmappedKeyLogsAnErrorAndReadsAsIdle()
    {
        // Each key is read through a kind of reading it has no mapping for, so all five reads come
        // back as false or 0; the test checks the logged error for four of them.
        Watch(i => $"{i.GetKeyDown(GameKey.MoveX)} {i.GetKeyUp(GameKey.LookX)} {i.GetKey(GameKey.TurnLeft)} {i.GetAxis(GameKey.Fire)} {i.GetAxisRaw(GameKey.Pause)}");
        Engine.RunFrame();
        Assert.Equal(new[] { "False False False 0 0" }, seen);
        Assert.Contains("Error: Key MoveX not found", log);
        Assert.Contains("Error: Key LookX not found", log);
        Assert.Contains("Error: Key Fire not found", log);
        Assert.Contains("Error: Key Pause not found", log);
    }

    [Fact]
    public void SetInputHelperReplacesTheDeviceUntilTheNextInit()
    {
        var input = Watch(i => $"{i.GetKeyDown(GameKey.Fire)} {i.GetAxis(GameKey.MoveX)} {i.GetAxisRaw(GameKey.MoveX)}");
        input.SetInputHelper(new FixedInput());
        Engine.RunFrame();
        input.Init();
        Engine.RunFrame();
        // The helper's frame reads True 0.5 1; after Init nothing is pressed, so the frame reads
        // False 0 0.
        Assert.Equal(new[] { "True 0.5 1", "False 0 0" }, seen);
    }
}
