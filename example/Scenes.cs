/*
 * Builds each scene's objects in code and registers the builders by name with SceneManager. Menu
 * and both levels begin with Common's camera and music player. Level first creates inactive
 * templates, then the game manager with its child managers and a tilemap whose spawner maps tiles
 * to templates. It then walks the map, placing tiles, the player, movers and lying masks, and adds
 * the win, lose and UI objects last. The mask view and mask item templates are shared by the
 * player, the movers and the board masks, and private fields are filled through Set.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, built in code from src/'s classes the way the scene files would hold them.
/// Map rows run from the top; '.' cell, 'D' door, '^' spike, 'P' player, 'O' environment mover,
/// 'm' a mask lying on the board.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Rows read top down, but y counts up from the bottom row. In Level1Map the P in the last row
    /// sits on tile (0, 0), and the D in the first row sits on tile (4, 2).
    /// </summary>
    public static readonly string[] Level1Map = { "....D", ".....", "P.^.." };
    public static readonly string[] Level2Map = { "O...O", ".....", "P.m.D" };

    public static void Register()
    {
        SceneManager.AddScene("Menu", Menu);
        SceneManager.AddScene("Level 1", () => Level(Level1Map,
            new[] { Mask.right_end, Mask.up_end, Mask.pause, Mask.up },
            new[] { Mask.right }, new Mask[0][], new Mask[0]));
        // The arguments are, in order: the icon masks, the masks already placed on the player, one
        // list per O mover in reading order, and one mask per m. The mover and board arrays need
        // at least as many entries as the map has O and m cells, or the indexing in Level throws.
        SceneManager.AddScene("Level 2", () => Level(Level2Map,
            new[] { Mask.right, Mask.up, Mask.right_end, Mask.pause },
            new Mask[0], new[] { new[] { Mask.right }, new[] { Mask.left } }, new[] { Mask.right_end }));
    }

    private static void Common()
    {
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(2.5f, 1f, -10f);
        var bgm = new GameObject("BGM").AddComponent<BGM>();
        bgm.audioSource = bgm.gameObject.AddComponent<AudioSource>();
        bgm.bgmClip = Resources.Load<AudioClip>("Music");
    }

    private static void Menu()
    {
        Common();
        SceneButton("Level 1", KeyCode.Alpha1).sceneName = "Level 1";
        SceneButton("Level 2", KeyCode.Alpha2).sceneName = "Level 2";
    }

    private static void Level(string[] map, Mask[] icons, Mask[] preordered, Mask[][] movers, Mask[] boardMasks)
    {
        Common();
        var templates = new GameObject("Templates");
        // The holder goes inactive before anything is added, so the templates under it never wake
        // or run. Instantiate copies a template's own active flag, which stays true, so copies
        // placed elsewhere do run.
        templates.SetActive(false);
        var maskView = MaskView(templates.transform);
        var cell = Child(templates.transform, "Cell");
        cell.AddComponent<GridBase>();
        cell.AddComponent<SpriteJitterSeedSetter>();
        var door = Child(templates.transform, "Door").AddComponent<Door>();
        door.autoRegister = false;
        var spike = Child(templates.transform, "Spike").AddComponent<CiItem>();
        spike.autoRegister = false;
        spike.ci = Child(spike.transform, "ci");
        var maskItem = Child(templates.transform, "MaskItem").AddComponent<MaskItem>();
        maskItem.sortingGroup = maskItem.gameObject.AddComponent<SortingGroup>();
        maskItem.layerHelper = maskItem.gameObject.AddComponent<LayerHelper>();
        // The mask item carries its own copy of the mask view as a child. A copy of the item
        // therefore brings its own view along, and its playerMask points at that view.
        maskItem.playerMask = Object.Instantiate(maskView, maskItem.transform).GetComponent<PlayerMask>();

        var pauseUI = new GameObject("PauseUI");
        var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.inputManager = gameManager.gameObject.AddComponent<InputManager>();
        gameManager.pauseUI = pauseUI;
        Child(gameManager.transform, "BroadcastManager").AddComponent<BroadcastManager>();
        Child(gameManager.transform, "GridManager").AddComponent<GridManager>();
        var stepManager = Child(gameManager.transform, "StepManager").AddComponent<StepManager>();
        Child(gameManager.transform, "ClickManager").AddComponent<ClickManager>();
        Child(gameManager.transform, "SoundManager").AddComponent<SoundManager>();

        var tilemap = new GameObject("Tilemap").AddComponent<Tilemap>();
        var spawner = tilemap.gameObject.AddComponent<TilePrefabSpawner>();
        spawner.defaultPrefab = cell;
        // The three Tile instances hold no data. Door and spike tiles are told apart only by
        // object identity in the mappings, and the plain tile has no mapping.
        TileBase plain = new Tile(), doorTile = new Tile(), spikeTile = new Tile();
        spawner.mappings.Add(new TilePrefabSpawner.TilePrefabPair { tile = doorTile, prefab = door.gameObject });
        spawner.mappings.Add(new TilePrefabSpawner.TilePrefabPair { tile = spikeTile, prefab = spike.gameObject });

        int moverIndex = 0, boardIndex = 0;
        for (int row = 0; row < map.Length; row++)
        {
            for (int x = 0; x < map[row].Length; x++)
            {
                char c = map[row][x];
                // Cell centres sit at half units. The spike in Level1Map, at column 2 of the last
                // of three rows, gives (2.5, 0.5).
                var position = new Vector3(x + 0.5f, map.Length - 1 - row + 0.5f, 0f);
                tilemap.SetTile(new Vector3Int(x, map.Length - 1 - row, 0), c == 'D' ? doorTile : c == '^' ? spikeTile : plain);
                if (c == 'P') Player(position, maskView, maskItem, icons, preordered);
                if (c == 'O')
                {
                    var mover = Mover("Mover " + (moverIndex + 1), position, maskView, maskItem);
                    mover.isOther = true;
                    // A fresh list per mover keeps the movers from sharing one list. The private
                    // _mask field is set by reflection.
                    Set(mover, "_mask", new List<Mask>(movers[moverIndex++]));
                }
                if (c == 'm')
                {
                    // With no parent, the copy lands at the root. In Level 2 the m gives a mask
                    // item named Board right_end at (2.5, 0.5).
                    var lying = Object.Instantiate(maskItem, null);
                    lying.name = "Board " + boardMasks[boardIndex];
                    lying.mask = boardMasks[boardIndex++];
                    lying.transform.position = position;
                }
            }
        }

        var win = new GameObject("Win").AddComponent<WinLoseUI>();
        win.gameObject.AddComponent<CanvasGroup>();
        var lose = new GameObject("Lose").AddComponent<WinLoseUI>();
        lose.gameObject.AddComponent<CanvasGroup>();
        lose.iswin = false;
        var hint = new GameObject("SpaceHint").AddComponent<spacehint>();
        hint.spriteRenderer = hint.gameObject.AddComponent<SpriteRenderer>();
        hint.spaceHintSprite = new Sprite();
        var dieEffect = new GameObject("DieEffect").AddComponent<DieEfeect>();
        dieEffect.particle = Child(dieEffect.transform, "Particle");
        dieEffect.particle.SetActive(false);

        UiButton("Step", stepManager.Step);
        UiButton("Pause", gameManager.Pause);
        // Resume is moved under the pause UI, which is switched off last, so Resume starts hidden
        // along with that panel.
        UiButton("Resume", gameManager.Resume).transform.SetParent(pauseUI.transform);
        SceneButton("Restart", KeyCode.R);
        SceneButton("Next", KeyCode.N).isNextScene = true;
        SceneButton("Menu", KeyCode.M).sceneName = "Menu";
        pauseUI.SetActive(false);
    }

    private static void Player(Vector3 position, GameObject maskView, MaskItem maskItem, Mask[] icons, Mask[] preordered)
    {
        var player = Mover("Player", position, maskView, maskItem);
        player.gameObject.AddComponent<CircleCollider2D>().radius = 0.45f;
        var button = player.gameObject.AddComponent<ColliderButton>();
        // The hover events live in private fields of ColliderButton. They are filled by reflection
        // with events that call the player's hover handlers.
        Set(button, "onHoverEnter", Event(player.MouseHoverEnter));
        Set(button, "onHoverExit", Event(player.MouseHoverExit));
        var accepter = Child(player.transform, "MaskAccepter").AddComponent<MaskAccepter>();
        accepter.gameObject.AddComponent<CircleCollider2D>();
        accepter.player = player;

        // Preordered masks come first. In Level 1 the list is right, right_end, up_end, pause, up,
        // laid out from (0.5, -1) to (4.5, -1) below the map, and only Icon 1 right is handed to
        // the accepter.
        var all = new List<Mask>(preordered);
        all.AddRange(icons);
        for (int i = 0; i < all.Count; i++)
        {
            var icon = new GameObject("Icon " + (i + 1) + " " + all[i]).AddComponent<DragableMask>();
            icon.transform.position = new Vector3(i + 0.5f, -1f, 0f);
            icon.gameObject.AddComponent<CircleCollider2D>().radius = 0.4f;
            icon.mask = all[i];
            icon.playerMask = Object.Instantiate(maskView, icon.transform).GetComponent<PlayerMask>();
            if (i < preordered.Length) accepter.preOrderedMasks.Add(icon);
        }
    }

    private static Player Mover(string name, Vector3 position, GameObject maskView, MaskItem maskItem)
    {
        // Every mover, the player included, gets the same templates and offsets. Only Player adds
        // a collider, a hover button and a mask accepter on top.
        var mover = new GameObject(name).AddComponent<Player>();
        mover.transform.position = position;
        mover.sortingGroup = mover.gameObject.AddComponent<SortingGroup>();
        mover.gameObject.AddComponent<LayerHelper>();
        mover.MaskPrefab = maskView;
        mover.MaskItemPrefab = maskItem.gameObject;
        mover.MaskOffset = new Vector3(0f, 0.5f, 0f);
        mover.EachMaskOffset = new Vector3(0f, 0.1f, 0f);
        mover.HoverMaskOffset = new Vector3(0f, 0.6f, 0f);
        mover.EachMaskOffsetWhenHover = new Vector3(0.3f, 0f, 0f);
        return mover;
    }

    /// <summary>A mask view: PlayerMask with its nine visuals in the order it expects.</summary>
    private static GameObject MaskView(Transform parent)
    {
        var view = Child(parent, "MaskView").AddComponent<PlayerMask>();
        view.sortingGroup = view.gameObject.AddComponent<SortingGroup>();
        // Nine children, named after the Mask members other than none and kept in the enum's
        // order, are listed in masks.
        foreach (var name in new[] { "up", "down", "left", "right", "up_end", "down_end", "left_end", "right_end", "pause" })
            view.masks.Add(Child(view.transform, name));
        return view.gameObject;
    }

    private static Button UiButton(string name, UnityAction onClick)
    {
        var button = new GameObject(name).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    private static LoadScene SceneButton(string name, KeyCode keyCode)
    {
        var loadScene = new GameObject(name).AddComponent<Button>().gameObject.AddComponent<LoadScene>();
        loadScene.keyCode = keyCode;
        return loadScene;
    }

    private static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    private static UnityEvent Event(UnityAction action)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(action);
        return unityEvent;
    }

    /// <summary>Sets a private serialized field, as the scene loader does.</summary>
    private static void Set(object target, string field, object value)
    {
        // GetField does not return private fields declared on base classes, so each type up the
        // chain is searched in turn. A name found nowhere is silently ignored.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (info == null) continue;
            info.SetValue(target, value);
            return;
        }
    }
}
