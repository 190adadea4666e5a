/*
 * In-game HUD reached through the static singleton. It holds the weapon, ammo, money and health
 * widgets plus the car and shop panels. Start wires the shop, menu and free-money buttons, then
 * hides the canvas until GameManager shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PlayerCanvas : MonoBehaviour {

    public static PlayerCanvas singleton;

    public Image WpnIcon;
    public Text WpnNameTxt;
    public Text AmmoNumTxt;
    public Text MoneyTxt;
    public GameObject WpnInfoPanel;
    public GameObject CarControlPanel;
    public GameObject ShopPanel;
    public Image HpBar;
    public Button WpnChangeBtn;
    public Button ToMenuBtn;
    public Button ShopButton;
    public Button AddFreeMoney;
    //enable panel about weapon in hand of human
    public void EnableWpnInfoPanel(bool enable) { WpnInfoPanel.SetActive(enable); }

    void Awake()
    {
        singleton = this;
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            // Debug.Break pauses the editor when P is pressed.
            Debug.Break();
        }
    }

    void Start()
    {
        AdController.singleton.ShowTopBanner();
        AdController.singleton.LoadRewardedVideo();
        // The money text is set only once, here.
        MoneyTxt.text = Shop.money + "$";
        ShopButton.onClick.AddListener(() => ShowOrHideShopPanel());
        ToMenuBtn.onClick.AddListener(() => ToMenu());
        AddFreeMoney.onClick.AddListener(() => GameObject.FindGameObjectWithTag("AdController").GetComponent<AdController>().ShowRewardedVideo());
        gameObject.SetActive(false);
    }

    public void ToMenu()
    {        
        SceneManager.LoadScene(0);
    }

    public void ShowOrHideShopPanel()
    {
        ShopPanel.SetActive(!ShopPanel.activeSelf);
        AdController.singleton.LoadRewardedVideo();
        // The free-money button shows only when AdController reports a loaded rewarded video.
        AddFreeMoney.gameObject.SetActive(AdController.singleton.videoWasLoaded);
    }

}
