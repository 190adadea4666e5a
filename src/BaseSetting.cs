/*
 * Named game settings that read a value from a UI control under Controller in Update and store it
 * in PlayerPrefs under a key made of a type prefix plus name. Controller must be set before Update
 * runs. Save and Load do not use it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
public class BaseSetting
{
    public string name;

    [System.NonSerialized]
    public GameObject Controller;

    public virtual void Update() { }
    public virtual void Save() { }
    public virtual void Load() { }
}
 
[System.Serializable]
public class EnumSetting : BaseSetting
{
    public List<string> values;
    public int currentValue;
 
    public int uiIndex
    {
        get { return 0; }
    }
 
    public override void Save()
    {
        PlayerPrefs.SetInt("EnumSetting_currentValue_" + name, currentValue);
    }
 
    public override void Load()
    {
        // PlayerPrefs.GetInt returns 0 for a key that was never saved, so an unsaved setting loads
        // as 0.
        currentValue = PlayerPrefs.GetInt("EnumSetting_currentValue_" + name);
    }
 
    public override void Update()
    {
        // Reads the Dropdown on the child of Controller named after this setting. The values list
        // is not consulted here.
        currentValue = Controller.transform.FindChild(name).GetComponent<Dropdown>().value;
    }
}
 
[System.Serializable]
public class IntSetting : BaseSetting
{
    public int value;
    public string text;
    public Sprite Icon;
    public Sprite EmptyLevelIcon;
    public Sprite FillLevelIcon;
 
    public Sprite[] LevelSprites;
    public int uiIndex
    {
        get { return 1; }
    }
 
    public override void Save()
    {
        PlayerPrefs.SetInt("IntSetting_" + name, value);
    }
 
    public override void Load()
    {
        value = PlayerPrefs.GetInt("IntSetting_" + name);
    }
 
    public override void Update()
    {
        // Cycles 0,1,2,3,4,5,0: each call steps up one level, wraps to 0 after 5, and then redraws
        // the level icons.
        if (value < 5)
            value++;
        else
            value = 0;
 
        UpdateLevel();
    }
 
    public void UpdateLevel()
    {
        for (int i = 0; i < 5; i++)
        {
            // Child i is empty when i >= value. With value 3, children 0 to 2 get FillLevelIcon
            // and children 3 and 4 get EmptyLevelIcon. Value 0 leaves all five empty, and value 5
            // fills all five.
            if ((value - 1) < i)
            {
                Controller.transform.FindChild("Group").FindChild("Level").GetChild(i).GetComponent<Image>().sprite = EmptyLevelIcon;
            }
            else
            {
                Controller.transform.FindChild("Group").FindChild("Level").GetChild(i).GetComponent<Image>().sprite = FillLevelIcon;
            }
        }
    }
}
[System.Serializable]
public class FloatSetting : BaseSetting
{
    public float value;
    public float min, max;

    public int uiIndex
    {
        get { return 2; }
    }

    public override void Save()
    {
        PlayerPrefs.SetFloat("FloatSetting_" + name, value);
    }

    public override void Load()
    {
        value = PlayerPrefs.GetFloat("FloatSetting_" + name);
    }

    public override void Update()
    {
        value = Controller.transform.FindChild(name).GetComponent<Slider>().value;
    }
}

[System.Serializable]
public class BoolSetting : BaseSetting
{
    public bool value;

    public int uiIndex
    {
        get { return 3; }
    }

    public override void Save()
    {
        PlayerPrefs.SetInt("BoolSetting_" + name, value ? 1 : 0);
    }

    public override void Load()
    {
        // Only a stored 1 reads as true, so a missing key loads as false.
        value = PlayerPrefs.GetInt("BoolSetting_" + name) == 1;
    }

    public override void Update()
    {
        // Unlike the other settings, the Toggle is taken from Controller itself, not from a child
        // named after the setting.
        value = Controller.GetComponent<Toggle>().isOn;
    }
}
