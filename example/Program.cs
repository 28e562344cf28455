/*
 * Runs the game from standard input. Start registers the scenes, loads Menu and lets 60 frames
 * pass. Each line then goes to Execute, which sets key and mouse states on Input and advances the
 * engine through Engine. Pointer positions are in world units and are mapped to the screen through
 * the main camera. The loop ends at end of input or on quit, and the preferences are saved after
 * that.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part: loads the menu, then turns each typed command into input and frames.
/// </summary>
public static class Host
{
    public const string Commands = "commands: wait S | key K | click X Y | hover X Y | drag X1 Y1 X2 Y2 | button NAME | show | quit";
    private const int SettleFrames = 60;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null && Execute(line))
        {
        }
        PlayerPrefs.Save();
    }

    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("Menu");
        Engine.RunFrames(SettleFrames);
    }

    /// <summary>Runs one command and the frames after it; false on quit.</summary>
    public static bool Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // Every word after the verb counts as an argument. A word that does not parse becomes NaN,
        // so "key Space" still gives one number and reaches the key case.
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        // The case is picked by verb and argument count. "click 1.5 0.5" matches "click 2", while
        // "click 1.5" falls to the default and prints the usage.
        switch (words[0] + " " + numbers.Length)
        {
            case "quit 0":
                return false;
            case "wait 1":
                // Seconds become frames at 60 per second, so wait 0.5 runs 30 frames before the
                // settle frames below.
                Engine.RunFrames((int)Math.Round(numbers[0] * 60));
                break;
            case "key 1" when Enum.TryParse(words[1], true, out KeyCode key):
                Input.SetKey(key, true);
                Engine.RunFrame();
                Input.SetKey(key, false);
                break;
            case "hover 2":
                Pointer(numbers[0], numbers[1]);
                break;
            case "click 2":
                Pointer(numbers[0], numbers[1]);
                Mouse(true);
                Mouse(false);
                break;
            case "drag 4":
                Pointer(numbers[0], numbers[1]);
                Mouse(true);
                // The pointer moves in ten steps along the straight line, one frame each. For drag
                // 0 0 2 1, step 5 is at (1, 0.5). The button then stays down for ten more frames
                // before release.
                for (int i = 1; i <= 10; i++)
                    Pointer(numbers[0] + (numbers[2] - numbers[0]) * i / 10, numbers[1] + (numbers[3] - numbers[1]) * i / 10);
                Engine.RunFrames(10);
                Mouse(false);
                break;
            case "show 0":
                Show();
                return true;
            default:
                if (words[0] == "button")
                {
                    string name = string.Join(" ", words.Skip(1));
                    var button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
                    if (button != null) button.onClick.Invoke();
                    else Console.WriteLine("no active button " + name);
                    break;
                }
                Console.WriteLine(Commands);
                return true;
        }
        // Each handled command ends with the settle frames. Show and unknown input return earlier
        // and advance nothing.
        Engine.RunFrames(SettleFrames);
        return true;
    }

    private static void Pointer(float x, float y)
    {
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f)));
        Engine.RunFrame();
    }

    private static void Mouse(bool down)
    {
        Input.SetKey(KeyCode.Mouse0, down);
        Engine.RunFrame();
    }

    /// <summary>Each active object: its path, world position and, for a CanvasGroup, its alpha.</summary>
    private static void Show()
    {
        foreach (var t in Object.FindObjectsOfType<Transform>())
        {
            string path = t.name;
            for (var p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
            var group = t.GetComponent<CanvasGroup>();
            Console.WriteLine($"{path} {t.position}" + (group != null ? $" alpha {group.alpha:F2}" : ""));
        }
    }
}
