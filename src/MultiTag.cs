/*
 * Gives a GameObject any number of string tags and keeps a static registry of every tag seen, so a
 * lookup for a name nobody declared logs a warning as a likely typo. Tags enter the registry when
 * Awake or OnValidate scans the serialized list and when AddTag adds one. RemoveTag and
 * ClearAllTags change only this object's list and leave the registry as it is. The static finders
 * scan every loaded MultiTag with FindObjectsOfType, which skips inactive objects, and test each
 * one through HasTag.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiTag : MonoBehaviour
{
    // 在Inspector中显示的标签列表
    [SerializeField]
    private List<string> tags = new List<string>();

    // 静态集合，用于跟踪所有已声明的标签
    private static HashSet<string> allDeclaredTags = new HashSet<string>();

    // 获取所有声明的标签
    public static HashSet<string> GetAllDeclaredTags()
    {
        // Returns a copy, so callers can change the set without altering the registry.
        return new HashSet<string>(allDeclaredTags);
    }

    /// <summary>
    /// Returns false for an object without a MultiTag; otherwise it defers to HasTag, which may
    /// also log an undeclared-tag warning.
    /// </summary>
    public static bool CompareTag(GameObject obj, string tag)
    {
        if (obj.TryGetComponent<MultiTag>(out var multiTag))
        {
            return multiTag.HasTag(tag);
        }
        return false;
    }

    void Awake()
    {
        // 在Awake中注册所有现有标签
        foreach (var tag in tags.ToArray())
        {
            if (string.IsNullOrEmpty(tag))
            {
                Debug.LogWarning("Attempting to add empty or null tag!", this);
                continue;
            }

            if (!allDeclaredTags.Contains(tag))
            {
                allDeclaredTags.Add(tag);
            }
        }
    }

    // 添加标签
    public void AddTag(string tag)
    {
        if (string.IsNullOrEmpty(tag))
        {
            Debug.LogWarning("Attempting to add empty or null tag!", this);
            return;
        }

        // A duplicate is rejected with a warning instead of being stored twice, so a tag added
        // through this method appears at most once.
        if (!tags.Contains(tag))
        {
            tags.Add(tag);

            // 将新标签添加到全局标签集合中
            if (!allDeclaredTags.Contains(tag))
            {
                allDeclaredTags.Add(tag);
            }

            Debug.Log($"Added tag: {tag} to object {gameObject.name}", this);
        }
        else
        {
            Debug.LogWarning($"Tag '{tag}' already exists in object {gameObject.name}!", this);
        }
    }

    // 移除标签
    public void RemoveTag(string tag)
    {
        if (tags.Contains(tag))
        {
            tags.Remove(tag);
            Debug.Log($"Removed tag: {tag} from object {gameObject.name}", this);
        }
        else
        {
            Debug.LogWarning($"Tag '{tag}' does not exist in object {gameObject.name}!", this);
        }
    }

    // 检查是否有特定标签
    public bool HasTag(string tag)
    {
        // 检查标签是否存在
        bool exists = tags.Contains(tag);

        // 检查该标签是否是已声明的
        if (!allDeclaredTags.Contains(tag))
        {
            Debug.LogWarning($"Detected tag '{tag}' is not in any declared tags! Possible typo or undefined tag.", this);
        }

        // The result depends only on this object's list; the registry check above only logs.
        return exists;
    }

    // 静态方法：检查标签是否已声明
    public static bool IsTagDeclared(string tag)
    {
        bool exists = allDeclaredTags.Contains(tag);
        if (!exists)
        {
            Debug.LogWarning($"Tag '{tag}' is not declared in the system!");
        }
        return exists;
    }

    // 静态方法：查找所有具有特定标签的对象
    public static List<GameObject> FindGameObjectsWithTag(string tag)
    {
        List<GameObject> result = new List<GameObject>();

        // 检查标签是否已声明
        if (!allDeclaredTags.Contains(tag))
        {
            Debug.LogWarning($"Searching for tag '{tag}' which is not in any declared tags!");
        }

        // Each call scans all loaded MultiTag components, and results come back in whatever order
        // Unity returns them.
        MultiTag[] objects = FindObjectsOfType<MultiTag>();

        foreach (MultiTag obj in objects)
        {
            if (obj.HasTag(tag))
            {
                result.Add(obj.gameObject);
            }
        }

        return result;
    }

    // 静态方法：查找第一个具有特定标签的对象
    public static GameObject FindGameObjectWithTag(string tag)
    {
        List<GameObject> objects = FindGameObjectsWithTag(tag);
        // Because the list order comes from FindObjectsOfType, this code does not decide which
        // matching object counts as first.
        return objects.Count > 0 ? objects[0] : null;
    }

    // 获取此对象的所有标签
    public List<string> GetTags()
    {
        // Returns a copy, so editing the result never changes this object's tags.
        return new List<string>(tags);
    }

    // 清除此对象的所有标签
    public void ClearAllTags()
    {
        tags.Clear();
        Debug.Log($"Cleared all tags from object {gameObject.name}", this);
    }

    // 检查并清理不再使用的标签
    private void CheckAndCleanupTag(string tag)
    {
        MultiTag[] objects = FindObjectsOfType<MultiTag>();
        bool tagStillInUse = false;

        foreach (MultiTag obj in objects)
        {
            if (obj.tags.Contains(tag))
            {
                tagStillInUse = true;
                break;
            }
        }

        if (!tagStillInUse)
        {
            allDeclaredTags.Remove(tag);
            Debug.Log($"Tag '{tag}' has been removed from global tag list as no objects are using it anymore");
        }
    }

    // 在编辑器中确保所有标签都被正确注册
    void OnValidate()
    {
        // Runs in the editor when Inspector values change and registers the typed tags; unlike in
        // Awake, blank entries are skipped without a warning.
        foreach (string tag in tags)
        {
            if (!string.IsNullOrEmpty(tag) && !allDeclaredTags.Contains(tag))
            {
                allDeclaredTags.Add(tag);
            }
        }
    }

    // 打印所有声明的标签
    [ContextMenu("Print All Declared Tags")]
    public void PrintAllDeclaredTags()
    {
        Debug.Log($"Current number of declared tags in system: {allDeclaredTags.Count}");
        foreach (string tag in allDeclaredTags)
        {
            Debug.Log($"- {tag}");
        }
    }

    // 打印当前对象的所有标签
    [ContextMenu("Print Current Object Tags")]
    public void PrintCurrentObjectTags()
    {
        Debug.Log($"Number of tags on object {gameObject.name}: {tags.Count}");
        foreach (string tag in tags)
        {
            Debug.Log($"- {tag}");
        }
    }
}
