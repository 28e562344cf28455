// Stand-in for the Unity engine's modules: scene loading, events, UI buttons, sorting groups and
// tilemaps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes, events, a button, a sorting group and tilemaps shaped like Unity's modules.
    /// LoadScene only records a pending name, and ApplyPending later unloads through Engine and
    /// runs the stored build action.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// The host adds the scenes in build order, each with the code that builds it; a load takes
    /// effect at the start of the next frame.
    /// </summary>
    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static string active = "", pending;

        public static int sceneCountInBuildSettings => scenes.Count;

        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        public static Scene GetActiveScene() => new Scene { name = active };

        public static void LoadScene(string sceneName)
        {
            if (scenes.Any(s => s.name == sceneName)) pending = sceneName;
            else Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
        }

        internal static void ApplyPending()
        {
            if (pending == null) return;
            active = pending;
            pending = null;
            Engine.Unload();
            Engine.Build(scenes.First(s => s.name == active).build);
        }

        internal static void Reset()
        {
            scenes.Clear();
            active = "";
            pending = null;
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path is built from the scene's name under a fixed Assets/Scenes folder, while Unity
        /// returns the path the scene actually has.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < SceneManager.scenes.Count ? "Assets/Scenes/" + SceneManager.scenes[buildIndex].name + ".unity" : "";
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (var call in calls.ToList()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Button : EventSystems.UIBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tile : TileBase
    {
    }

    /// <summary>Cells of one unit, with the tilemap's position as the corner of cell (0, 0).</summary>
    public class Tilemap : Behaviour
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public void SetTile(Vector3Int position, TileBase tile) => tiles[position] = tile;
        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var tile) ? tile : null;

        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0) return new BoundsInt();
                var min = new Vector3Int(tiles.Keys.Min(p => p.x), tiles.Keys.Min(p => p.y), tiles.Keys.Min(p => p.z));
                var max = new Vector3Int(tiles.Keys.Max(p => p.x), tiles.Keys.Max(p => p.y), tiles.Keys.Max(p => p.z));
                return new BoundsInt(min, new Vector3Int(max.x - min.x + 1, max.y - min.y + 1, max.z - min.z + 1));
            }
        }

        public Vector3 GetCellCenterWorld(Vector3Int position) => transform.position + new Vector3(position.x + 0.5f, position.y + 0.5f, position.z);
    }
}
