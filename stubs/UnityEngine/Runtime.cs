// Stand-in for the Unity engine: time, input, camera, 2D point queries, audio, saved preferences,
// resources, logging and the plain components and attributes the game uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Time, input, camera, point queries, audio, preferences, resources, logging and plain
    /// attributes shaped like Unity's. Each Advance steps one fixed frame scaled by timeScale.
    /// EndFrame copies held keys so that Down and Up compare with the last frame. Every Debug call
    /// goes through Application.Log.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly this long, unlike Unity, which measures real elapsed time.
        /// </summary>
        private const float FrameLength = 1f / 60f;

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaledTime += FrameLength;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            Random.Reset();
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Mouse0, Mouse1, Mouse2
    }

    /// <summary>
    /// Keys and mouse buttons as the host holds them; Down and Up are true on their frame only.
    /// </summary>
    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        private static Vector3 mouse, previousMouse;

        public static Vector3 mousePosition => mouse;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        public static void SetMousePosition(Vector3 position) => mouse = position;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>Keys give -1, 0 or 1 at once; the mouse axes give the pointer's movement this frame.</summary>
        public static float GetAxisRaw(string axisName) => axisName switch
        {
            "Horizontal" => Pair(KeyCode.RightArrow, KeyCode.D) - Pair(KeyCode.LeftArrow, KeyCode.A),
            "Vertical" => Pair(KeyCode.UpArrow, KeyCode.W) - Pair(KeyCode.DownArrow, KeyCode.S),
            "Mouse X" => mouse.x - previousMouse.x,
            "Mouse Y" => mouse.y - previousMouse.y,
            _ => throw new ArgumentException($"Input Axis {axisName} is not setup."),
        };

        /// <summary>
        /// Returns the raw value, with none of the smoothing Unity applies to key axes.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        private static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;

        internal static void EndFrame()
        {
            previous = new HashSet<KeyCode>(held);
            previousMouse = mouse;
        }

        internal static void Reset()
        {
            held.Clear();
            previous.Clear();
            mouse = previousMouse = Vector3.zero;
        }
    }

    /// <summary>Orthographic, a fixed number of pixels per unit, centred on its position.</summary>
    public class Camera : Behaviour
    {
        public const float pixelsPerUnit = 100f;
        public int pixelWidth = 1600, pixelHeight = 900;

        /// <summary>
        /// Takes the first enabled camera, while Unity picks the camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - pixelWidth / 2f) / pixelsPerUnit, c.y + (position.y - pixelHeight / 2f) / pixelsPerUnit, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) * pixelsPerUnit + pixelWidth / 2f, (position.y - c.y) * pixelsPerUnit + pixelHeight / 2f, position.z - c.z);
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Tests only circle colliders, with an unscaled radius; Unity tests every collider shape
        /// and scales the radius with the transform.
        /// </summary>
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = ~0)
            => Object.FindObjectsOfType<CircleCollider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                            && Vector2.Distance((Vector2)c.transform.position + c.offset, point) <= c.radius)
                .ToArray<Collider2D>();
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            // The stack trace is always empty here, while Unity passes the real one.
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Application.Log(message?.ToString() ?? "Null", LogType.Log);
        public static void LogWarning(object message, Object context = null) => Application.Log(message?.ToString() ?? "Null", LogType.Warning);
        public static void LogError(object message, Object context = null) => Application.Log(message?.ToString() ?? "Null", LogType.Error);
        public static void LogException(Exception exception) => Application.Log(exception.ToString(), LogType.Exception);
    }

    /// <summary>Kept in a file; Save writes it, and a new start of the program reads it back.</summary>
    public static class PlayerPrefs
    {
        public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, int> values;

        private static Dictionary<string, int> Values => values ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('\t')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();
        /// <summary>
        /// Only this call writes the file; Unity also saves preferences when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(path, Values.Select(p => p.Key + "\t" + p.Value));

        internal static void Reload() => values = null;
    }

    /// <summary>Loads clips from the Resources folder beside the program: Resources/NAME.wav.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (typeof(T) != typeof(AudioClip) || !File.Exists(file)) return null;
            return (T)(Object)AudioClip.FromWav(path, File.ReadAllBytes(file));
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        internal static AudioClip FromWav(string name, byte[] data)
        {
            int byteRate = 1, dataSize = 0;
            for (int at = 12; at + 8 <= data.Length; at += 8 + BitConverter.ToInt32(data, at + 4))
            {
                string id = System.Text.Encoding.ASCII.GetString(data, at, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(data, at + 16);
                if (id == "data") dataSize = BitConverter.ToInt32(data, at + 4);
            }
            return new AudioClip { name = name, length = (float)dataSize / byteRate };
        }
    }

    /// <summary>Plays nothing aloud: it keeps the playback state, in unscaled time.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool playOnAwake = true;
        private bool playing;
        private float startedAt;

        public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - startedAt < clip.length);

        public void Play()
        {
            playing = true;
            startedAt = Time.unscaledTime;
        }

        public void Pause() => playing = false;
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float value) ? value : 0f;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            floats.Clear();
            foreach (var pair in other.floats) floats[pair.Key] = pair.Value;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }

        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }
    }
}
