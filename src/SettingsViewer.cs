using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[Serializable]
public class SettingsViewer : MonoBehaviour
{
    /// <summary>
    /// Controls are created under this transform in list order. Types are tried as Int, Float,
    /// Bool, Enum, String, then Switch, so a name shared by two types builds only the first.
    /// Unknown names are skipped.
    /// </summary>
    public List<string> selectedSettings;
    public List<int> choiceIndex;
    public Settings settingsController;

    public int GetParameterIndex(int id)
    {
        // Returns -1 when the ID is not known.
        return settingsController.ParametersID.IndexOf(id);
    }

    void Awake()
    {
        // Needs an object tagged "Global" with a Settings component. Stored values are loaded
        // first so the controls below show them.
        settingsController = GameObject.FindGameObjectWithTag("Global").GetComponent<Settings>();
        settingsController.LoadAllParameters();

        for (int settingIndex = 0; settingIndex < selectedSettings.Count; settingIndex++)
        {
            if (settingsController.IntParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var temp = settingsController.IntParameters.Find(x => x.name == selectedSettings[settingIndex]);
                // uiIndex selects which prefab in Elements the control is built from.
                temp.Controller = Instantiate(settingsController.Elements[temp.uiIndex]);
                temp.Controller.transform.SetParent(transform, false);
                temp.EmptyLevelIcon = settingsController.EmptyLevelIcon;
                temp.FillLevelIcon = settingsController.FillLevelIcon;
                temp.UpdateLevel();
                temp.Controller.name = temp.name;
                Button F_Button = temp.Controller.GetComponent<Button>();
                // Update methods find their control by the setting's name, so this renaming is
                // required.
                F_Button.name = temp.name;
                F_Button.transform.FindChild("Image").GetComponent<Image>().sprite = temp.Icon;
                // An empty text hides the label instead of showing a blank one.
                if (temp.text == string.Empty)
                    F_Button.transform.FindChild("Group").FindChild("Text").gameObject.SetActive(false);
                else
                    F_Button.transform.FindChild("Group").FindChild("Text").GetComponent<Text>().text = temp.text;
                // temp is declared inside the loop, so each listener updates its own setting.
                F_Button.onClick.AddListener(delegate { temp.Update(); });
            }
            else if (settingsController.FloatParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var temp = settingsController.FloatParameters.Find(x => x.name == selectedSettings[settingIndex]);
                temp.Controller = Instantiate(settingsController.Elements[temp.uiIndex]);
                temp.Controller.transform.SetParent(transform, false);
                temp.Controller.name = temp.name;
                Slider F_Slider = temp.Controller.transform.FindChild("Slider").GetComponent<Slider>();
                temp.Controller.transform.FindChild("Text").GetComponent<Text>().text = temp.name;
                F_Slider.name = temp.name;
                F_Slider.maxValue = temp.max;
                F_Slider.minValue = temp.min;
                // Set before the listener is attached, so the initial value does not call Update.
                F_Slider.value = temp.value;
                F_Slider.onValueChanged.AddListener(delegate { temp.Update(); });
            }
            else if (settingsController.BoolParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var temp = settingsController.BoolParameters.Find(x => x.name == selectedSettings[settingIndex]);
                temp.Controller = Instantiate(settingsController.Elements[temp.uiIndex]);
                temp.Controller.transform.SetParent(transform, false);
                temp.Controller.name = temp.name;
                Toggle toggle = temp.Controller.GetComponent<Toggle>();
                toggle.name = temp.name;
                toggle.isOn = temp.value;
                toggle.transform.FindChild("Label").GetComponent<Text>().text = temp.name;
                toggle.onValueChanged.AddListener(delegate { temp.Update(); });
            }
            else if (settingsController.EnumParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var temp = settingsController.EnumParameters.Find(x => x.name == selectedSettings[settingIndex]);
                temp.Controller = Instantiate(settingsController.Elements[temp.uiIndex]);
                temp.Controller.transform.SetParent(transform, false);
                temp.Controller.name = temp.name;
                Dropdown F_DropDwon = temp.Controller.transform.FindChild("Dropdown").GetComponent<Dropdown>();
                temp.Controller.transform.FindChild("Text").GetComponent<Text>().text = temp.name;
                F_DropDwon.name = temp.name;
                // currentValue must be a valid index into values.
                F_DropDwon.transform.FindChild("Label").GetComponent<Text>().text = temp.values[temp.currentValue];
                foreach (string enumElement in temp.values)
                {
                    // Options are appended after any the prefab already has, so indices match
                    // values only if it starts empty.
                    F_DropDwon.options.Add(new Dropdown.OptionData() { text = enumElement });
                }
                F_DropDwon.value = temp.currentValue;
                F_DropDwon.onValueChanged.AddListener(delegate { temp.Update(); });
            }
            else if (settingsController.StringParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var temp = settingsController.StringParameters.Find(x => x.name == selectedSettings[settingIndex]);
                temp.Controller = Instantiate(settingsController.Elements[temp.uiIndex]);
                temp.Controller.transform.SetParent(transform, false);
                temp.Controller.name = temp.name;
                InputField F_InputField = temp.Controller.transform.FindChild("InputField").GetComponent<InputField>();
                temp.Controller.transform.FindChild("Text").GetComponent<Text>().text = temp.name;
                F_InputField.name = temp.name;
                F_InputField.text = temp.value;
                F_InputField.onEndEdit.AddListener(delegate { temp.Update(); });
            }
            else if (settingsController.SwitchParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var temp = settingsController.SwitchParameters.Find(x => x.name == selectedSettings[settingIndex]);
                temp.Controller = Instantiate(settingsController.Elements[temp.uiIndex]);
                temp.Controller.transform.SetParent(transform, false);
                temp.Controller.name = temp.name;
                if (temp.sprite != null)
                {
                    temp.Controller.transform.FindChild("Image").GetComponent<Image>().sprite = temp.sprite;
                }
                // No listener is attached; callers reach the Button through Settings.GetSwitch.
                temp.Controller.transform.FindChild("Text").GetComponent<Text>().text = temp.text;
            }
        }
    }

    void OnDestroy()
    {
        // Values are saved whenever this menu is destroyed.
        settingsController.SaveAllParameters();
    }
}
