using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program afresh: the engine's state is static, so the engine is reset and the
/// saved preferences go to a file of the test's own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> log = new List<string>();
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");

    protected GameTest()
    {
        Console.SetOut(TextWriter.Null);
        PlayerPrefs.path = prefsFile;
        Engine.Reset();
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        File.Delete(prefsFile);
    }

    private void OnLog(string message, string stackTrace, LogType type) => log.Add(type == LogType.Log ? message : type + ": " + message);

    /// <summary>Starts the example program, opens the level (unlocked first) and runs the commands.</summary>
    protected void Play(string level, params string[] commands)
    {
        LoadScene.UnlockLevel(level);
        Host.Start();
        Host.Execute("button " + level);
        Run(commands);
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands) Host.Execute(command);
    }

    protected static T Find<T>(string name) where T : Component
        => Object.FindObjectsOfType<T>(true).FirstOrDefault(c => c.name == name);

    protected static T Manager<T>() where T : ManagerBase => GameManager.Instance.GetManager<T>();

    protected static Vector2Int Cell(string name) => Find<Player>(name).GridPos;

    protected static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

    /// <summary>The stack a mover shows, one view per mask; the last is the one it uses next.</summary>
    protected static Mask[] Views(string name) => Find<Player>(name).GetComponentsInChildren<PlayerMask>().Select(v => v.mask).ToArray();

    protected static string[] Board()
        => Object.FindObjectsOfType<MaskItem>().Select(m => m.mask + " " + m.GridPos).OrderBy(s => s).ToArray();

    /// <summary>A component of the test's own, whose Update runs the given check every frame.</summary>
    public class Probe : MonoBehaviour
    {
        public Action onUpdate;

        private void Update() => onUpdate?.Invoke();
    }
}
