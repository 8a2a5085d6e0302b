/*
 * Keeps one persistent component that switches the UI language: it records the old and new
 * language codes in PlayerPrefs, where the text lookup reads them, then reloads the main scene so
 * localized texts are fetched again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeLanguage : MonoBehaviour
{
    private static ChangeLanguage _instance;
    public static ChangeLanguage instance
    {
        get
        {
            return _instance;
        }
    }

    private static string currentLang;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // Only this duplicate component is removed; its GameObject stays.
            GameObject.Destroy(this);
        }
    }

    public void ChangeSelectedLanguage(string language)
    {
        currentLang = PlayerPrefs.GetString("actual_lang");
        PlayerPrefs.SetString("prior_lang", currentLang);
        PlayerPrefs.SetString("actual_lang", language);
        PlayerPrefs.Save();

        SceneManager.LoadScene("MainScene");
        // To get inout channel gain's default value
        CommManager.currentState = CommManager.States.WaitingForHWAlive;
        
    }
}
