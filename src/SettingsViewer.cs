/*
 * Builds the settings UI for one panel. Awake finds the Settings component on the object tagged
 * Global, loads all saved values, then for each name in selectedSettings instantiates that
 * setting's prefab under this transform, fills it from the setting and wires its change event to
 * the setting's Update. The first list holding the name decides the kind, checked in the order
 * int, float, bool, enum, string, switch, and names found nowhere are skipped. When this object is
 * destroyed, every setting is saved back.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[Serializable]
public class SettingsViewer : MonoBehaviour
{
    public List<string> selectedSettings;
    public List<int> choiceIndex;
    public Settings settingsController;

    public int GetParameterIndex(int id)
    {
        // Maps an ID to its position in the parallel ParametersList/ParametersID table, or -1 when
        // the ID is absent.
        return settingsController.ParametersID.IndexOf(id);
    }

    void Awake()
    {
        settingsController = GameObject.FindGameObjectWithTag("Global").GetComponent<Settings>();
        // Loading before building means each widget starts from the stored value.
        settingsController.LoadAllParameters();

        for (int settingIndex = 0; settingIndex < selectedSettings.Count; settingIndex++)
        {
            if (settingsController.IntParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var setting = settingsController.IntParameters.Find(x => x.name == selectedSettings[settingIndex]);
                // Controller is stored on the setting so that its Update and Settings.GetSwitch
                // can reach the widget later.
                setting.Controller = Instantiate(settingsController.Elements[setting.uiIndex]);
                // worldPositionStays false keeps the prefab's local layout rather than its world
                // position.
                setting.Controller.transform.SetParent(transform, false);
                setting.EmptyLevelIcon = settingsController.EmptyLevelIcon;
                setting.FillLevelIcon = settingsController.FillLevelIcon;
                setting.UpdateLevel();
                setting.Controller.name = setting.name;
                Button F_Button = setting.Controller.GetComponent<Button>();
                F_Button.name = setting.name;
                F_Button.transform.FindChild("Image").GetComponent<Image>().sprite = setting.Icon;
                // An empty text hides the label object instead of showing a blank one.
                if (setting.text == string.Empty)
                    F_Button.transform.FindChild("Group").FindChild("Text").gameObject.SetActive(false);
                else
                    F_Button.transform.FindChild("Group").FindChild("Text").GetComponent<Text>().text = setting.text;
                // setting is declared inside the loop, so each listener updates its own setting.
                F_Button.onClick.AddListener(delegate { setting.Update(); });
            }
            else if (settingsController.FloatParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var setting = settingsController.FloatParameters.Find(x => x.name == selectedSettings[settingIndex]);
                setting.Controller = Instantiate(settingsController.Elements[setting.uiIndex]);
                setting.Controller.transform.SetParent(transform, false);
                setting.Controller.name = setting.name;
                Slider F_Slider = setting.Controller.transform.FindChild("Slider").GetComponent<Slider>();
                setting.Controller.transform.FindChild("Text").GetComponent<Text>().text = setting.name;
                F_Slider.name = setting.name;
                // The range is set before the value so the slider doesn't clamp it to the prefab's
                // old limits; a value of 5 set under a 0..1 range would become 1.
                F_Slider.maxValue = setting.max;
                F_Slider.minValue = setting.min;
                F_Slider.value = setting.value;
                // Slider listeners fire on each change while dragging, so setting.Update can run
                // many times in one drag.
                F_Slider.onValueChanged.AddListener(delegate { setting.Update(); });
            }
            else if (settingsController.BoolParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var setting = settingsController.BoolParameters.Find(x => x.name == selectedSettings[settingIndex]);
                setting.Controller = Instantiate(settingsController.Elements[setting.uiIndex]);
                setting.Controller.transform.SetParent(transform, false);
                setting.Controller.name = setting.name;
                Toggle toggle = setting.Controller.GetComponent<Toggle>();
                toggle.name = setting.name;
                // The initial value is assigned before the listener is added, so it doesn't
                // trigger Update.
                toggle.isOn = setting.value;
                toggle.transform.FindChild("Label").GetComponent<Text>().text = setting.name;
                toggle.onValueChanged.AddListener(delegate { setting.Update(); });
            }
            else if (settingsController.EnumParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var setting = settingsController.EnumParameters.Find(x => x.name == selectedSettings[settingIndex]);
                setting.Controller = Instantiate(settingsController.Elements[setting.uiIndex]);
                setting.Controller.transform.SetParent(transform, false);
                setting.Controller.name = setting.name;
                Dropdown F_DropDown = setting.Controller.transform.FindChild("Dropdown").GetComponent<Dropdown>();
                setting.Controller.transform.FindChild("Text").GetComponent<Text>().text = setting.name;
                F_DropDown.name = setting.name;
                // The label is read directly from values[currentValue], so currentValue must be a
                // valid index into values.
                F_DropDown.transform.FindChild("Label").GetComponent<Text>().text = setting.values[setting.currentValue];
                foreach (string enumElement in setting.values)
                {
                    // Options are appended after any options the prefab's dropdown already lists.
                    F_DropDown.options.Add(new Dropdown.OptionData() { text = enumElement });
                }
                F_DropDown.value = setting.currentValue;
                F_DropDown.onValueChanged.AddListener(delegate { setting.Update(); });
            }
            else if (settingsController.StringParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var setting = settingsController.StringParameters.Find(x => x.name == selectedSettings[settingIndex]);
                setting.Controller = Instantiate(settingsController.Elements[setting.uiIndex]);
                setting.Controller.transform.SetParent(transform, false);
                setting.Controller.name = setting.name;
                InputField F_InputField = setting.Controller.transform.FindChild("InputField").GetComponent<InputField>();
                setting.Controller.transform.FindChild("Text").GetComponent<Text>().text = setting.name;
                // Renamed so that StringSetting.Update can find this InputField under Controller
                // by the setting's name.
                F_InputField.name = setting.name;
                F_InputField.text = setting.value;
                // onEndEdit fires when editing finishes, not on each keystroke, so Update reads
                // the final text.
                F_InputField.onEndEdit.AddListener(delegate { setting.Update(); });
            }
            else if (settingsController.SwitchParameters.Find(x => x.name == selectedSettings[settingIndex]) != null)
            {
                var setting = settingsController.SwitchParameters.Find(x => x.name == selectedSettings[settingIndex]);
                setting.Controller = Instantiate(settingsController.Elements[setting.uiIndex]);
                setting.Controller.transform.SetParent(transform, false);
                setting.Controller.name = setting.name;
                // The image is replaced only when a sprite is assigned; otherwise the prefab's
                // image stays.
                if (setting.sprite != null)
                {
                    setting.Controller.transform.FindChild("Image").GetComponent<Image>().sprite = setting.sprite;
                }
                // No listener is attached for switches; click handling goes through
                // Settings.GetSwitch.
                setting.Controller.transform.FindChild("Text").GetComponent<Text>().text = setting.text;
            }
        }
    }

    void OnDestroy()
    {
        // Saves every setting in Settings, not only the ones shown here, using the values their
        // widgets last wrote.
        settingsController.SaveAllParameters();
    }
}
