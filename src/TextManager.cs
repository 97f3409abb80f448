using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextManager 
{
    public const string kDefaultTextFileName = "Default";

    private static Dictionary<string, Dictionary<string, Dictionary<string, string>>> _texts;
    private static Dictionary<SystemLanguage, string> _languageKeyMap;

    static TextManager()
    {
        _languageKeyMap = new Dictionary<SystemLanguage, string>();
        _languageKeyMap.Add(SystemLanguage.Chinese, "cn");
        _languageKeyMap.Add(SystemLanguage.ChineseSimplified, "cn");
        _languageKeyMap.Add(SystemLanguage.English, "en");
        _texts = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
    }

    public static IEnumerator LoadTexts(string fileName)
    {
        string textContent = null;
        string error = null;

        yield return DynamicResourceManager.GetResourceText(
            "Texts/" + fileName, ".zyc",

            (str, textError) =>
            {
                textContent = str;
                error = textError;
            });

        if (!string.IsNullOrEmpty(error))
        {
            Debug.Log(error);
            yield break;
        }

        // Expects an object of keys whose values map language codes to strings, for example
        // {"play":{"en":"Play"}}.
        JsonData textJsonData = JsonMapper.ToObject(textContent);

        Dictionary<string, Dictionary<string, string>> fileTexts = new Dictionary<string, Dictionary<string, string>>();

        foreach(string textKey in textJsonData.Keys)
        {
            Dictionary<string, string> languageTexts = new Dictionary<string, string>();

            foreach(string languageKey in textJsonData[textKey].Keys)
            {
                languageTexts.Add(languageKey, (string)textJsonData[textKey][languageKey]);
            }

            fileTexts.Add(textKey, languageTexts);
        }

        // Loading the same file twice makes Add throw. A failed load adds nothing, so lookups in
        // that file return keys.
        _texts.Add(fileName, fileTexts);
    }

    /// <summary>
    /// Returns the key itself when the file is not loaded or lacks the key. An entry without the
    /// chosen language throws KeyNotFoundException.
    /// </summary>
    public static string GetLocalizedText(string key, string fileName = kDefaultTextFileName)
    {
        if(!_texts.ContainsKey(fileName)){
            Debug.LogError("Text not loaded : " + fileName);
            return key;
        }

        if(!_texts[fileName].ContainsKey(key)){
            return key;
        }

        // Chinese and simplified Chinese map to cn; every other language, English included, ends
        // up with en.
        string languageKey = "en";

        if(_languageKeyMap.ContainsKey(Application.systemLanguage))
        {
            languageKey = _languageKeyMap[Application.systemLanguage];
        }

        return _texts[fileName][key][languageKey];
    }
}
