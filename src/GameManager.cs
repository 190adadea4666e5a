/*
 * Starts the game from the main menu by loading scene 1 asynchronously and showing progress on the
 * menu's load text. The menu survives the scene change through DontDestroyOnLoad. It is destroyed
 * when the OnTrafficFirstPass message arrives, which also shows the player canvas.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

    public static GameManager m_singleton;
    AsyncOperation _loadingOp;
    /*  DO NOT CHANGE THIS STUB ->
     *IT RECOGNIZE IS IT IMMORTAL OLD CLASS OR CURRENT GAMEMANAGER*/
    void Awake() { m_singleton = this; }
    void ImmortalAwake() { m_singleton = this; }
    public void StartGame()
    {
        MainMenu.m_singleton.mainMenuPanel.SetActive(false);
        MainMenu.m_singleton.settingsPanel.SetActive(false);
        MainMenu.m_singleton.m_LoadText.gameObject.SetActive(true);
        StartCoroutine(LoadLevel());
    }

    private IEnumerator LoadLevel()
    {
        _loadingOp = SceneManager.LoadSceneAsync(1);
        _loadingOp.allowSceneActivation = true;
        yield return _loadingOp;
    }

     void OnTrafficFirstPass()
     {
         Destroy(MainMenu.m_singleton.gameObject);
        PlayerCanvas.singleton.gameObject.SetActive(true);
     }
     void Start() { DontDestroyOnLoad(MainMenu.m_singleton.gameObject); }

    void Update() {
        if (_loadingOp != null) {
            if (_loadingOp.isDone) {
                if (MainMenu.m_singleton.m_LoadText)
                {
                    MainMenu.m_singleton.m_LoadText.text = "Spawning traffic...";
                }
                _loadingOp = null;
            }
            else {
                // Progress 0.45 shows as "45%". Once loading is done, the text becomes "Spawning
                // traffic..." and polling stops.
                MainMenu.m_singleton.m_LoadText.text = Mathf.RoundToInt(_loadingOp.progress * 100) + "%";
            }
        }
    }
}
