/*
 * Holds a text id with per-language values and resolves it to display text. When an
 * EasyLocalizeManager instance exists, the lookup is handed to it. Otherwise the first non-empty
 * value in list order is returned, whatever its language, and an empty list yields "Text Lost: "
 * followed by the id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LocalizedString
{
    public string id;
    public List<LocalizedStringItem> strings;

    public string str
    {
        get
        {
            EasyLocalizeManager easyLocalizeManager = EasyLocalizeManager.GetInstance();
            if (easyLocalizeManager != null)
            {
                return easyLocalizeManager.GetLocalizedString(this);
            }
            else
            {
                if (this.strings != null && this.strings.Count > 0)
                {
                    foreach (var str in this.strings)
                    {
                        if (!string.IsNullOrEmpty(str.value))
                        {
                            return str.value;
                        }
                    }
                }
                return "Text Lost: " + this.id; //如果没有找到字符串，返回一个错误信息
            }
        }
    }

    public LocalizedString()
    {
        this.strings = new List<LocalizedStringItem>();
    }

    [System.Serializable]
    public class LocalizedStringItem
    {
        public string language;
        public string value;
    }
}
