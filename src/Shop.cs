/*
 * Sells ShopItems for money that is kept in PlayerPrefs. Awake registers the instance as mainShop
 * and loads the bought flags and the money. ShopViewer builds a button for each item, and the
 * button calls BuyItem with that item's id. A purchase marks the item bought, saves, and raises
 * OnBuying, which Start wires to give the player's soldier a weapon. It then deducts the price
 * through the money setter, which saves and refreshes the UI text. Saving runs again on destroy
 * and on quit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Shop : MonoBehaviour
{
    public event ShopItemFunc OnBuying;
    public event PriceFunc OnWithdrawMoney;

    /// <summary>
    /// Static backing value. Load writes it directly, so loading neither saves nor updates the UI.
    /// </summary>
    static int _money;
    public static int money
    {
        get
        {
            return _money;
        }
        set
        {
            _money = value;
            PlayerPrefs.SetInt("money", _money);
            Debug.Log("Saved " + _money + " money");
            if (PlayerCanvas.singleton)
            {
                PlayerCanvas.singleton.MoneyTxt.text = _money + "$";
            }

        }
    }


    public List<ShopItem> items;
    public List<Category> categories;
    public static Shop mainShop;


    private void Awake()
    {
        mainShop = this;
        Load();
    }

    void Start()
    {
        OnBuying += delegate (ShopItem item)
        {
            // The prefab is looked up by the item's name in the "Weapons" group, so the item name
            // must match the prefab key.
            Weapon weapon = Instantiate<GameObject>(PrefabManager.singleton["Weapons"][item.name].m_prefab).GetComponent<Weapon>();
            CharacterSystem.SoldierController soldier = CharacterSystem.HumanInput.m_singleton.GetComponent<CharacterSystem.SoldierController>();
            soldier.AddItem(weapon);
            // weaponItem gets the last index of m_items, which is Count - 1 after the add above.
            soldier.weaponItem = soldier.m_items.Count - 1;
        };
    }

    public int GetCategoryIndex(int id)
    {

        return categories.IndexOf(categories.Find(x => x.id == id));

    }

    public string[] CategoriesToStringArray()
    {
        string[] strs = new string[categories.Count];
        for (int i = 0; i < categories.Count; i++)
        {
            strs[i] = categories[i].ToString();
        }
        return strs;
    }
    public List<ShopItem> GetItemsInCategory(int categoryID)
    {
        return items.FindAll(pred => pred.categoryID == categoryID);
    }
    public List<ShopItem> GetItemsInCategory(string categoryName)
    {
        // The category lookup by name runs again for every item being tested.
        return items.FindAll(pred => pred.categoryID == categories.Find(catPred => catPred.name == categoryName).id);
    }



    /// <summary>
    /// execute action for every item that's been bought
    /// </summary>
    public static void ForEachBought(string category, ShopItemFunc action)
    {
        // If no category has this name, cat stays -1. If several do, the id of the last one wins.
        int cat = -1;
        for (int i = 0;i < mainShop.categories.Count;i++)
        {
            if (mainShop.categories[i].name == category)
                cat = mainShop.categories[i].id;
        }

        mainShop.items.ForEach(delegate (ShopItem item)
        {
            if (item.bought && item.categoryID == cat)
                action.Invoke(item);
        });
    }

    /// <summary>
    /// Buy item with id
    /// </summary>
    public void BuyItem(int id)
    {
        // The id must exist in items; an item already bought is not sold again. The bought flag is
        // saved before money is withdrawn, and OnBuying runs before the deduction.
        ShopItem item = items.Find(pred => pred.id == id);
        // Purchases that cost more than the current money are rejected as well.
        if (money < item.price || item.bought) return;

        item.bought = true;
        Save();

        if (OnBuying != null)
            OnBuying.Invoke(item);
        money -= item.price;

        if (OnWithdrawMoney != null)
            OnWithdrawMoney.Invoke(item.price);
    }

    public void Save()
    {
        items.ForEach(delegate (ShopItem item)
        {
            // The key joins the name and the id. For example, name "Rifle" with id 3 gives
            // "ItemBoughtRifle3", and Load reads the same key.
            PlayerPrefs.SetInt("ItemBought" + item.name + item.id, item.bought ? 1 : 0);
        });
        PlayerPrefs.SetInt("money", _money);
    }
    public void Load()
    {
        items.ForEach(delegate (ShopItem item)
        {
            // A missing key reads as 0, so the item counts as not bought.
            item.bought = PlayerPrefs.GetInt("ItemBought" + item.name + item.id) == 1;
        });
        _money = PlayerPrefs.GetInt("money");
    }

    void OnDestroy()
    {
        Save();
        // Flushes the values set by Save to persistent storage.
        PlayerPrefs.Save();
    }
    void OnApplicationQuit()
    {
        Save();
        PlayerPrefs.Save();
    }
}



[System.Serializable]
public class ShopItem
{
    public string name;
    public GameObject item;
    public Sprite icon;
    public int id;
    public int price;
    public bool bought;
    public int categoryID;

    public string Description()
    {
        return name + "\n" + price + "$";
    }

    public ShopItem()
    {

    }
}


[System.Serializable]
public class ShopViewer : MonoBehaviour
{
    public GameObject sellButton;


    /// <summary>
    /// This is an index into shop.categories, not a category id. A negative value shows every item.
    /// </summary>
    public int categoryIndex;
    public Shop shop;
    int _selectedID = 0;

    // Use this for initialization
    void Awake()
    {
        FindShop();
    }
    void Start()
    {
        Debug.Log("Test " + categoryIndex);
        FillPanel();
    }

    public void FillPanel()
    {
        Debug.Log("Test" + shop.name);

        // For example, with categoryIndex 1, the items shown are those whose categoryID equals
        // shop.categories[1].id.
        List<ShopItem> items = (categoryIndex >= 0) ? shop.items.FindAll(pred => pred.categoryID == shop.categories[categoryIndex].id) : shop.items;

        for (int i = 0; i < items.Count; i++)
        {
            GameObject currBtn = Instantiate(sellButton);
            currBtn.name = items[i].name;

            currBtn.transform.FindChild("Icon").GetComponent<Image>().sprite = items[i].icon;
            currBtn.transform.FindChild("Description").GetComponent<Text>().text = items[i].Description();

            // The id is copied into a local so that each button's listener buys its own item.
            int id = items[i].id;
            currBtn.GetComponent<Button>().onClick.AddListener(delegate ()
            {
                shop.BuyItem(id);
            });
            currBtn.transform.SetParent(this.transform);
        }
    }


    public void FindShop()
    {
        // Needs a GameObject tagged "Global" that carries a Shop. It runs in Awake, so shop is set
        // before Start calls FillPanel.
        shop = GameObject.FindGameObjectWithTag("Global").GetComponent<Shop>();
    }
}
