/*
 * Text setting persisted in PlayerPrefs under "StringSetting_" plus its name. Update copies the
 * text from the InputField that SettingsViewer builds from Elements[1].
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class StringSetting : BaseSetting
{
    public string value;

    public int uiIndex
    {
        get
        {
            return 1;
        }
    }

    public override void Save()
    {
        PlayerPrefs.SetString("StringSetting_" + name, value);
    }

    public override void Load()
    {
        value = PlayerPrefs.GetString("StringSetting_" + name);
    }

    public override void Update()
    {
        value = Controller.transform.FindChild(name).GetComponent<InputField>().text;
    }
}
