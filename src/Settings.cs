/*
 * Central registry of typed settings. Awake publishes it as a static singleton, and six lists hold
 * the float, int, bool, enum, string and switch settings. ParametersList and ParametersID form a
 * parallel name-to-ID table that UpdateParametersList keeps in step with those lists.
 * LoadAllParameters and SaveAllParameters forward to each setting's own persistence, the Get
 * methods look values up by name, and Elements plus the two level icons are shared UI assets that
 * SettingsViewer hands out.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[Serializable]
public class Settings : MonoBehaviour
{
    /// <summary>
    /// Set by whichever Settings runs Awake last; a later instance overwrites an earlier one.
    /// </summary>
    public static Settings singleton;
    public List<FloatSetting> FloatParameters;
    public List<IntSetting> IntParameters;
    public List<BoolSetting> BoolParameters;
    public List<EnumSetting> EnumParameters;
    public List<StringSetting> StringParameters;
    public List<SwitchSetting> SwitchParameters;
    /// <summary>
    /// Index i of ParametersList and ParametersID describes the same entry, and every add and
    /// remove touches both lists.
    /// </summary>
    public List<string> ParametersList;
    public List<int> ParametersID;
    /// <summary>
    /// Prefabs are picked by each setting's uiIndex, for example Elements[1] for string settings.
    /// </summary>
    public GameObject[] Elements;
    public Sprite EmptyLevelIcon;
    public Sprite FillLevelIcon;

	// Use this for initialization
	void Awake ()
    {
        singleton = this;
	}

    /// <summary>
    /// The new ID is the last ID plus one, or 0 for an empty table; for example, IDs [0, 1, 4] give
    /// 5. IDs are appended in rising order, so the last is the largest, but removing the last entry
    /// lets its ID come back: [0, 1, 2] minus 2 yields 2 again.
    /// </summary>
    private void _addNewParameter(string name)
    {
        if (ParametersID.Count == 0)
        {
            ParametersID.Add(0);
        }
        else
        {
            ParametersID.Add(ParametersID[ParametersID.Count - 1] + 1);
        }
        ParametersList.Add(name);
    }

    public void UpdateParametersList()
    {
        // The first pass drops names that match no setting in any of the six lists.
        for (int paramIndex = 0; paramIndex < ParametersList.Count; paramIndex++)
        {
            if (FloatParameters.Find(x => x.name == ParametersList[paramIndex]) == null)
                if (IntParameters.Find(x => x.name == ParametersList[paramIndex]) == null)
                    if (BoolParameters.Find(x => x.name == ParametersList[paramIndex]) == null)
                        if (EnumParameters.Find(x => x.name == ParametersList[paramIndex]) == null)
                            if (StringParameters.Find(x => x.name == ParametersList[paramIndex]) == null)
                                if (SwitchParameters.Find(x => x.name == ParametersList[paramIndex]) == null)
                                {
                                    ParametersList.RemoveAt(paramIndex);
                                    ParametersID.RemoveAt(paramIndex);
                                    // RemoveAt shifts the next entry into this index, so the
                                    // counter steps back to recheck that slot instead of skipping
                                    // it.
                                    paramIndex--;
                                }
        }

        // The second pass appends each setting name not yet in the table, in the order float, int,
        // bool, enum, string, switch. A name shared by two settings is added only once.
        foreach (FloatSetting floatSet in FloatParameters)
        {
            if (ParametersList.Find(x => x == floatSet.name) == null)
            {
                _addNewParameter(floatSet.name);
            }
        }

        foreach (IntSetting intSet in IntParameters)
        {
            if (ParametersList.Find(x => x == intSet.name) == null)
            {
                _addNewParameter(intSet.name);
            }
        }

        foreach (BoolSetting boolSet in BoolParameters)
        {
            if (ParametersList.Find(x => x == boolSet.name) == null)
            {
                _addNewParameter(boolSet.name);
            }
        }

        foreach (EnumSetting enumSet in EnumParameters)
        {
            if (ParametersList.Find(x => x == enumSet.name) == null)
            {
                _addNewParameter(enumSet.name);
            }
        }

        foreach (StringSetting stringSet in StringParameters)
        {
            if (ParametersList.Find(x => x == stringSet.name) == null)
            {
                _addNewParameter(stringSet.name);
            }
        }

        foreach (SwitchSetting switchSet in SwitchParameters)
        {
            if (ParametersList.Find(x => x == switchSet.name) == null)
            {
                _addNewParameter(switchSet.name);
            }
        }
    }

    /// <summary>
    /// Switch settings are not loaded here, and SaveAllParameters does not save them either.
    /// </summary>
    public void LoadAllParameters()
    {
        foreach (FloatSetting floatSet in FloatParameters)
        {
            floatSet.Load();
        }

        foreach (IntSetting intSet in IntParameters)
        {
            intSet.Load();
        }

        foreach (BoolSetting boolSet in BoolParameters)
        {
            boolSet.Load();
        }

        foreach (EnumSetting enumSet in EnumParameters)
        {
            enumSet.Load();
        }

        foreach (StringSetting stringSet in StringParameters)
        {
            stringSet.Load();
        }
    }

    public void SaveAllParameters()
    {
        foreach (FloatSetting floatSet in FloatParameters)
        {
            floatSet.Save();
        }

        foreach (IntSetting intSet in IntParameters)
        {
            intSet.Save();
        }

        foreach (BoolSetting boolSet in BoolParameters)
        {
            boolSet.Save();
        }

        foreach (EnumSetting enumSet in EnumParameters)
        {
            enumSet.Save();
        }

        foreach (StringSetting stringSet in StringParameters)
        {
            stringSet.Save();
        }
    }

    /// <summary>
    /// Each getter returns the first setting with a matching name. For a missing name, Find returns
    /// null and the member access throws NullReferenceException.
    /// </summary>
    public float GetFloat(string name)
    {
        return FloatParameters.Find(x => x.name == name).value;
    }

    public int GetInt(string name)
    {
        return IntParameters.Find(x => x.name == name).value;
    }

    public bool GetBool(string name)
    {
        return BoolParameters.Find(x => x.name == name).value;
    }

    public int GetEnum(string name)
    {
        return EnumParameters.Find(x => x.name == name).currentValue;
    }

    public string GetString(string name)
    {
        return StringParameters.Find(x => x.name == name).value;
    }

    /// <summary>
    /// Returns the Button on the switch's instantiated Controller so callers can attach click
    /// handling. Controller is only set once a SettingsViewer has built the widget.
    /// </summary>
    public Button GetSwitch(string name)
    {
        return SwitchParameters.Find(x => x.name == name).Controller.GetComponent<Button>();
    }
}
