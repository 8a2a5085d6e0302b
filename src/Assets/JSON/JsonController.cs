/*
 * Supplies localized strings by id. Each lookup re-reads the current and prior language codes from
 * PlayerPrefs, loads the matching translation file from Resources into a static cache when needed,
 * and searches it, falling back to the caller's text. The cache lasts across calls until a
 * language mismatch clears it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

public class JsonController
{
    private static TextContainer textContainer;
    
    private const string defaultLang = "EN";
    private static string currentLang;
    private static string priorLang;
    
    public static string GetText(TextID textId, string defaultText)
    {
        // On first run both keys get the default, so the languages match and no reload is forced.
        if (!PlayerPrefs.HasKey("actual_lang"))
        {
            PlayerPrefs.SetString("actual_lang", defaultLang);
            PlayerPrefs.SetString("prior_lang", defaultLang);
            PlayerPrefs.Save();
            currentLang = defaultLang;
            priorLang = defaultLang;
        }
        else
        {
            currentLang = PlayerPrefs.GetString("actual_lang");
            priorLang = PlayerPrefs.GetString("prior_lang");
        }

        string result = string.Empty;

        // While prior and actual differ, e.g. prior "EN" and actual "ES", the cache is cleared and
        // the Spanish file is reloaded on this call.
        if (priorLang != currentLang)
        {
            textContainer = null;
        }

        if (textContainer == null)
        {
            GetLanguage();
        }
        if (textContainer != null)
        {
            result = textContainer.GetText(textId.ToString());
        }
        // A missing or empty translation yields defaultText.
        if (string.IsNullOrEmpty(result))
        {
            result = defaultText;
        }
       
        return result;
    }

    private static void GetLanguage()
    {
        switch (currentLang)
        {
            case defaultLang:
                LoadJsonFile("english");
                break;
            case "CH":
                LoadJsonFile("chinese");
                break;
            case "ES":
                LoadJsonFile("spanish");
                break;
            // Unknown codes also fall back to the English file.
            default:
                LoadJsonFile("english");
                break;
        }
    }

    private static void LoadJsonFile(string name)
    {
        TextAsset file = Resources.Load<TextAsset>(name);
        if (file != null)
        {
            textContainer = JsonUtility.FromJson<TextContainer>(file.text);
        }
        else
        {
            // The cache stays null, so the next lookup tries the load again and callers get their
            // default text meanwhile.
            Debug.LogWarning("File " + name + " not found");
        }
    }
}

[System.Serializable]
public class TextContainer
{
    public List<Translation> translations;

    /// <summary>
    /// Linear search; the first entry with a matching id wins, and no match returns an empty
    /// string.
    /// </summary>
    public string GetText(string textoId)
    {
        for (int i = 0; i < translations.Count; i++)
        {
            if (translations[i].id == textoId)
            {
                return translations[i].value;
            }
        }
        return string.Empty;
    }
}

[System.Serializable]
public class Translation
{
    public string id;
    public string value;
}
