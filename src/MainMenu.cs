/*
 * Main menu that wires its buttons to starting the game, quitting, and switching between the menu
 * and settings panels, and shows the top ad banner. It registers itself as the static singleton
 * that GameManager uses.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

    public static MainMenu m_singleton;

    public Button m_StartGameBtn;
    public Button m_ExitBtn;
    public Button m_SettingBtn;
    public Button m_ApplySettingBtn;
    public GameObject mainMenuPanel;
    public GameObject settingsPanel;
    public Text m_LoadText;
    void Awake() { m_singleton = this; }
    /// <summary>
    /// Same stub as GameManager's, setting the singleton.
    /// </summary>
    void ImmortalAwake() { m_singleton = this; }
    void Start () {
        m_StartGameBtn.onClick.AddListener(() => GameManager.m_singleton.StartGame());
        m_ExitBtn.onClick.AddListener(() => Application.Quit());
        m_SettingBtn.onClick.AddListener(() => ShowSettings());
        m_ApplySettingBtn.onClick.AddListener(() => ShowMainMenu());
        AdController.singleton.ShowTopBanner();
    }

    public void ShowSettings()
    {
        mainMenuPanel.SetActive(false);
        settingsPanel.SetActive(true);
    }

    public void ShowMainMenu()
    {
        mainMenuPanel.SetActive(true);
        settingsPanel.SetActive(false);
    }
}
