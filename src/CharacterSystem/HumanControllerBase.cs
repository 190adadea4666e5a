/*
 * Base for humanoid controllers. It holds a state string, the current interaction and an inventory
 * list with a selected index. Subclasses supply move, aim, state changes and per-frame input.
 * AddItem registers an item and leaves it released, and TakeItem releases the held item before
 * taking another. Save and Load store weapons in PlayerPrefs under numbered keys so the inventory
 * survives between sessions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace CharacterSystem
{
    [Serializable]
    public abstract class HumanControllerBase : MonoBehaviour {
        protected string m_state;
        public InteractObj m_curInteraction;
        public List<iInventoryItem> m_items;
        public int m_currentItem;

        public abstract Vector3 move
        {
            get;
            set;
        }

        public abstract Vector3 aim
        {
            get;
            set;
        }

        /// <summary>
        /// Writes go through the abstract SetState, so the subclass decides how m_state changes.
        /// </summary>
        public string state
        {
            get { return m_state; }
            set { SetState(value); }
        }
        public abstract void SetState(string newstate);

        public void ClearInteraction() { m_curInteraction = null; }

        public void AddItem(iInventoryItem item) { item.AddItem(this); item.OnRelease(this); }

        /// <summary>
        /// An index of -1 means empty hands. The old item is released before the new one is taken,
        /// then OnItemTake lets listeners such as HumanUI refresh.
        /// </summary>
        public void TakeItem(int index)
        {
            if (m_currentItem >= 0)
                m_items[m_currentItem].OnRelease(this);
            m_currentItem = index;
            if (index >= 0)
                m_items[m_currentItem].OnTake(this);
            SendMessage("OnItemTake", SendMessageOptions.DontRequireReceiver);
        }
        protected HumanControllerBase()
        {
            if (m_items == null)
                m_items = new List<iInventoryItem>();
            m_currentItem = -1;
            foreach (var i in m_items)
                i.OnRelease(this);
        }
        public abstract void UniqueInput();

        public void Save()
        {
            int weapIter = 0;
            m_items.ForEach((item) =>
            {
                // The exact-type test skips subclasses of Weapon as well as other items. With two
                // weapons it writes weapon0, weapon0Ammo, weapon0Clips, then the same three keys
                // for weapon1, and weaponCount becomes 2.
                if (item.GetType() == typeof(Weapon))
                {
                    PlayerPrefs.SetString("weapon" + weapIter, (item as Weapon).m_name);
                    Debug.Log("Saved " + (item as Weapon).m_name);
                    //ammos in weapon
                    PlayerPrefs.SetInt("weapon" + weapIter +"Ammo", (item as Weapon).m_ammos);
                    //count of clips
                    PlayerPrefs.SetInt("weapon" + weapIter + "Clips", (item as Weapon).m_clips);
                    weapIter++;
                }

            });
            PlayerPrefs.SetInt("weaponCount", weapIter);
            PlayerPrefs.Save();
            
        }

        public void Load()
        {
            int weaponCount = PlayerPrefs.GetInt("weaponCount", 0);

            // A count of zero, as on a first run with no saved keys, gives the character a single
            // M9 instead.
            if(weaponCount > 0)
            {
                for (int counter = 0; counter < weaponCount; counter++)
                {
                    string weaponName = PlayerPrefs.GetString("weapon" + counter, "error");
                    // "error" is the fallback for a missing name key, so that entry is skipped.
                    if (weaponName != "error")
                    {
                        // The saved name picks a prefab from PrefabManager's "Weapons" category,
                        // and the new instance gets its saved ammo and clips before AddItem.
                        Weapon loadedWeap = Instantiate(PrefabManager.singleton["Weapons"][weaponName].m_prefab).GetComponent<Weapon>();
                        loadedWeap.m_ammos = PlayerPrefs.GetInt("weapon" + counter + "Ammo", 0);
                        loadedWeap.m_clips = PlayerPrefs.GetInt("weapon" + counter + "Clips", 0);
                        AddItem(loadedWeap);
                    }
                }
            }
            else
            {
                AddItem(Instantiate(PrefabManager.singleton["Weapons"]["M9"].m_prefab).GetComponent<Weapon>());
            }
            
        }
        
    }
}
