/*
 * Provides named groups of named prefabs through a static singleton, set by the most recent Awake.
 * Set and item lookups scan their lists in order, return the first name match and give null when
 * nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabManager : MonoBehaviour {
    #region Sets

    [System.Serializable]
    public class PrefabSet {
        public List<ItemInfo> m_list;
        public string m_name = "New group";

        public ItemInfo this[string itemName] {
            get {
                foreach (var pn in m_list)
                {
                    if (pn.m_name == itemName) return pn;
                }
                return null;
            }
        }
    }
    [System.Serializable]
    public class ItemInfo {
        public GameObject m_prefab;
        public string m_name = "New item";
    }

    #endregion

    public static PrefabManager singleton;
    public List<PrefabSet> m_sets;

    public PrefabSet GetAt(string setName) {
        foreach (var ps in m_sets)
        {
            if (ps.m_name == setName) return ps;
        }
        return null;
    }

    public PrefabSet this[string setName] {
        // The indexer just calls GetAt, so manager[set][item] returns null for a missing item but
        // throws for a missing set.
        get { return GetAt(setName); }
    }

    private void Awake() {
        singleton = this;
    }


}
