/*
 * Keeps parsed JSON configs in one static dictionary, keyed by exactly the name or path they were
 * loaded with. LoadConfigFile reads "Configs/<name>.zyc" through DynamicResourceManager's
 * decrypting text loader as a coroutine, while LoadConfigFileAtPath reads a plain file at once.
 * GetConfig looks the parsed JsonData up under that same key.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ConfigManager
{
    //Statics
    public const string kEncryptConfigExt = ".zyc";
    private static Dictionary<string, JsonData> configJsonDatas;

    static ConfigManager()
    {
        configJsonDatas = new Dictionary<string, JsonData>();
    }

    public static void UnloadConfigFile(string fileName)
    {
        if (configJsonDatas.ContainsKey(fileName))
        {
            // Clear empties the JsonData itself, so callers still holding it from GetConfig see it
            // empty too.
            configJsonDatas[fileName].Clear();
            configJsonDatas.Remove(fileName);
        }
    }

    public static IEnumerator LoadConfigFile(string fileName)
    {
        // Dropping the old entry first lets a reload Add under the same key. If the new load then
        // fails, the name stays unloaded and GetConfig returns null for it.
        if (configJsonDatas.ContainsKey(fileName))
        {
            configJsonDatas.Remove(fileName);
        }

        string configContent = null;
        string error = null;

        yield return DynamicResourceManager.GetResourceText(
            "Configs/" + fileName,
            kEncryptConfigExt,

            (str, textError) =>
            {
                configContent = str;
                error = textError;
            });

        if (!string.IsNullOrEmpty(error))
        {
            Debug.Log(error);
            yield break;
        }

        JsonData configJsonData = JsonMapper.ToObject(configContent);

        configJsonDatas.Add(fileName, configJsonData);
    }

    /// <summary>
    /// The key is the path string as passed, so GetConfig must be given that same path.
    /// </summary>
    public static void LoadConfigFileAtPath(string filePath)
    {
        if (configJsonDatas.ContainsKey(filePath))
        {
            configJsonDatas.Remove(filePath);
        }

        string fileContent = File.ReadAllText(filePath);

        JsonData configJsonData = JsonMapper.ToObject(fileContent);

        configJsonDatas.Add(filePath, configJsonData);
    }

    public static JsonData GetConfig(string fileName)
    {
        if (!configJsonDatas.ContainsKey(fileName))
        {
            Debug.LogError("Config not loaded : " + fileName);
            return null;
        }

        JsonData configJsonData = configJsonDatas[fileName];

        return configJsonData;
    }
}
