/*
 * Keeps the first GameObject of each name alive across scene loads. A later one whose name is
 * already registered sends ImmortalAwake to same-named Immortals instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class Immortal : MonoBehaviour {
    private static List<string> loaded;
    void Awake()
    {
        if (loaded == null) loaded = new List<string>();
        if (loaded.Contains(gameObject.name))
        {
            foreach (Immortal kept in FindObjectsOfType(typeof(Immortal)))
                if (kept != this && kept.name == name) kept.SendMessage("ImmortalAwake");
        }
        else
        {
            loaded.Add(gameObject.name);
            DontDestroyOnLoad(gameObject);
        }
    }
}
