/*
 * Switch entry with an optional sprite and label, built from Elements[0] by SettingsViewer.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class SwitchSetting : BaseSetting
{
    public Sprite sprite;
    public string text;

    public int uiIndex
    {
        get
        {
            return 0;
        }
    }
}
