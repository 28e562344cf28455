/*
 * Acts as a scene-wide singleton that collects ManagerBase components, initialises them, forwards
 * Unity's frame callbacks to them and owns the pause state. Awake fills two lists: managers holds
 * the Inspector-assigned inputManager plus any ManagerBase on a direct child, and subManagers
 * holds ManagerBase components found deeper below those children. Only managers receive Init, the
 * per-frame hooks and Release; sub-managers are reached only through GetManager. The negative
 * execution order lets other scripts' Awake read Instance and call GetManager.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// GameManager 负责管理所有子管理。它的执行顺序应尽可能靠前。
/// </summary>
[DefaultExecutionOrder(-200)]
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }
    public InputManager inputManager;

    ///<summary>
    ///可以直接管理的子管理，需要从 GameManager 挂载
    ///</summary>
    private List<ManagerBase> managers;

    /// <summary>
    /// 像<see cref="BroadcastManager"/> 这样的次级的管理器，需要从它们的父管理器挂载
    /// </summary>
    private List<ManagerBase> subManagers;
    /// <summary>
    /// Searches managers first, then subManagers, and returns the first entry whose type is T or
    /// derives from it; when nothing matches it logs an error and returns null.
    /// </summary>
    public T GetManager<T>() where T : ManagerBase
    {
        foreach (var mgr in managers)
        {
            if (mgr is T) return mgr as T;
        }
        foreach (var mgr in subManagers)
        {
            if (mgr is T) return mgr as T;
        }
        Debug.LogError("Manager " + typeof(T).Name + " not found");
        return null;
    }

    private void Awake()
    {
        Debug.Log("GameManager Awake");

        if (Instance != null)
        {
            Debug.LogWarning("Replacing GameManager Instance!");
        }
        // The newest instance always wins, so a second GameManager in the scene takes over
        // Instance after the warning.
        Instance = this;

        managers = new List<ManagerBase>
        {
            inputManager, // 输入管理器
        };
        foreach (Transform child in transform)
        {
            if (child.TryGetComponent<ManagerBase>(out var mgr))
            {
                managers.Add(mgr);
            }
        }

        subManagers = new List<ManagerBase>();
        // GetComponentsInChildren returns the child itself and all its descendants, inactive ones
        // too; skipping the child keeps a direct-child manager from landing in both lists.
        foreach (Transform parent in transform)
        {
            foreach (var child in parent.GetComponentsInChildren<Transform>(true))
            {
                if (child == parent) continue;
                if (child.TryGetComponent<ManagerBase>(out var mgr))
                {
                    subManagers.Add(mgr);
                }
            }
        }


        foreach (var manager in managers)
        {
            manager.Init();
        }
        Time.timeScale = 1f; // 确保游戏开始时时间正常流逝
    }
    private void Update()
    {
        if (pause) return; // 如果游戏暂停，则不执行任何更新
        foreach (var manager in managers)
        {
            manager.OnUpdate();
        }
    }

    private void FixedUpdate()
    {
        if (pause) return; // 如果游戏暂停，则不执行任何更新
        foreach (var manager in managers)
        {
            manager.OnFixedUpdate();
        }
    }

    private void LateUpdate()
    {
        if (pause) return; // 如果游戏暂停，则不执行任何更新
        foreach (var manager in managers)
        {
            manager.OnLateUpdate();
        }
    }

    private void OnDestroy()
    {
        Debug.Log("GameManager OnDestroy");
        // A manager that was already replaced leaves the new Instance in place.
        if (Instance == this) Instance = null;
        foreach (var manager in managers)
        {
            manager.Release();
        }
    }




    #region Pause Logic
    [field: SerializeField]
    public bool pause { get; private set; } = false;
    public GameObject pauseUI;

    public void Pause()
    {
        pause = true;
        Time.timeScale = 0f;
        pauseUI.SetActive(true);
    }

    public void Resume()
    {
        pause = false;
        Time.timeScale = 1f;
        pauseUI.SetActive(false);
    }
    #endregion
}
