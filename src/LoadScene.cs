/*
 * Switches scenes from a UI button click or a key press, choosing the target from a fixed name,
 * the next numbered level, or the current scene, and stores level unlocks in PlayerPrefs. Before
 * loading, it either hands the current mask placements to MaskLoadCache when reloading the same
 * scene or clears that cache when going elsewhere, so MaskAccepter can restore masks after a
 * restart.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class LoadScene : MonoBehaviour
{
    public string sceneName;
    public KeyCode keyCode;
    public bool isNextScene;

    private const string UNLOCK_KEY_PREFIX = "Level_Unlocked_";
    
    private void Start()
    {
        // Start needs a Button component on the same GameObject.
        gameObject.GetComponent<Button>().onClick.AddListener(Load);
        
        // A button for a fixed level that is still locked hides its own GameObject; next-level
        // buttons stay visible because they unlock their target when used.
        if (!isNextScene && !string.IsNullOrEmpty(sceneName))
        {
            if (!IsLevelUnlocked(sceneName))
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(keyCode))
        {
            Load();
        }
    }

    private void Load()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;
        if (isNextScene)
        {
            // Expects the active scene to be named "Level N". For example, "Level 3" splits to
            // "3", which gives "Level 4", and that level is unlocked before loading.
            sceneName = "Level " + (int.Parse(currentSceneName.Split(' ')[1]) + 1);
            UnlockLevel(sceneName);
        }

        // An empty target means reloading the current scene.
        if (string.IsNullOrEmpty(sceneName))
        {
            sceneName = currentSceneName;
        }

        // Any name not found in build settings falls back to the menu.
        if (!SceneExists(sceneName))
        {
            sceneName = "Menu";
        }

        // Only a same-scene reload keeps mask placements; any other destination drops them.
        if (sceneName == currentSceneName)
        {
            MaskLoadCache.SaveForReload(currentSceneName, MaskAccepter.GetCurrentMaskSourceNames());
        }
        else
        {
            MaskLoadCache.Clear();
        }

        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Compares against the file names of build-settings scene paths, so a scene that is not added
    /// to build settings counts as missing.
    /// </summary>
    private bool SceneExists(string targetSceneName)
    {
        int sceneCount = SceneManager.sceneCountInBuildSettings;
        for (int i = 0; i < sceneCount; i++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(i);
            string name = Path.GetFileNameWithoutExtension(path);
            if (name == targetSceneName)
            {
                return true;
            }
        }
        return false;
    }

    // ========== 关卡解锁系统API ==========
    public static bool IsLevelUnlocked(string levelName)
    {
        // Level 1 and Menu are always open. Other levels need their stored flag to equal 1, and a
        // missing flag reads as 0, which means locked.
        if (levelName == "Level 1" || levelName == "Menu")
        {
            return true;
        }
        
        return PlayerPrefs.GetInt(UNLOCK_KEY_PREFIX + levelName, 0) == 1;
    }

    public static void UnlockLevel(string levelName)
    {
        PlayerPrefs.SetInt(UNLOCK_KEY_PREFIX + levelName, 1);
        PlayerPrefs.Save();
    }

    public static void ResetAllLevels()
    {
        // Deletes every PlayerPrefs key, not just the unlock flags.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
