using UnityEngine;

/// <summary>
/// 本地化管理器：按当前语言从 <see cref="LocalizedString"/> 中挑选文本。
/// </summary>
public class EasyLocalizeManager : MonoBehaviour
{
    private static EasyLocalizeManager instance;

    // 当前语言，与 LocalizedStringItem.language 对应
    public string language = "en";

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A destroyed instance compares equal to null, so callers see no manager once it is gone.
    /// </summary>
    public static EasyLocalizeManager GetInstance()
    {
        return instance;
    }

    public string GetLocalizedString(LocalizedString localizedString)
    {
        foreach (var item in localizedString.strings)
        {
            if (item.language == language && !string.IsNullOrEmpty(item.value))
            {
                return item.value;
            }
        }
        return "Text Lost: " + localizedString.id;
    }
}
