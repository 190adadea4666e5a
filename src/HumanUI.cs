/*
 * Keeps the player HUD in step with the soldier. OnItemTake, sent by TakeItem, shows the weapon
 * panel with icon and name only when the held item is exactly a Weapon. OnGUI refreshes the ammo
 * text and sets the health bar fill from hp.m_normalized.
 */
using UnityEngine;
using UnityEngine.UI;
using CharacterSystem;

public class HumanUI : MonoBehaviour {

    SoldierController _soldier;
    HumanStats _stat;
	void Awake () {
        _soldier = GetComponent<SoldierController>();
        _stat = GetComponent<HumanStats>();
	}
    void Start()
    {
        PlayerCanvas.singleton.EnableWpnInfoPanel(false);
    }
    Weapon wpn;
    void OnItemTake()
    {
        if (_soldier.m_currentItem >= 0)
        {
            if (_soldier.m_items[_soldier.m_currentItem].GetType() == typeof(Weapon))
            {
                wpn = _soldier.m_items[_soldier.m_currentItem] as Weapon;
                PlayerCanvas.singleton.WpnIcon.sprite = wpn.m_icon;
                PlayerCanvas.singleton.WpnNameTxt.text = wpn.m_name;
                PlayerCanvas.singleton.EnableWpnInfoPanel(true);
            }
            else
            {
                wpn = null;
                PlayerCanvas.singleton.EnableWpnInfoPanel(false);
            }
        }
        else
        {
            wpn = null;
            PlayerCanvas.singleton.EnableWpnInfoPanel(false);
        }
    }

    void OnGUI()
    {
        if (wpn != null)
            PlayerCanvas.singleton.AmmoNumTxt.text = wpn.AmmoCount;
        
            PlayerCanvas.singleton.HpBar.fillAmount = _stat.hp.m_normalized;
    }
}
