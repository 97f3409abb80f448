/*
 * Keeps game resources up to date by comparing a bundled resource manifest with a downloaded one,
 * and serves files from whichever set is newer. UpdateResource reads the bundled Config.zyc, then
 * any copy saved by an earlier update, then the server's. It then downloads each changed file into
 * the persistent folder and checks its md5. GetCurrentResourceConfig decides which manifest is
 * current, and GetResourceBytes reads from the matching folder. Files stay encrypted on disk and
 * are decrypted on read. Paths and URLs are static fields set in Awake, so Awake must run before
 * any static method is used.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class DynamicResourceManager : MonoBehaviour
{
    public static bool isEditorMode = true;

    private static string dynamicResourceUrlDebug;
    private static string dynamicResourceUrlRelease;
    private static DynamicResourceConfig dynamicResourceConfig = new DynamicResourceConfig();
    private static DynamicResourceConfig localResourceConfig = new DynamicResourceConfig();
    /// <summary>
    /// Shared by both download loops. It counts seconds of waiting and is reset to 0 after each
    /// wait, so each request gets its own 30 second limit.
    /// </summary>
    private static float timeoutTimer;
    private static float timeout = 30f;
    public static string localResourcePath;
    public static string dynamicResourcePath;

    public delegate void GetResourceByteCallback(byte[] bytes, string error);
    public delegate void GetResourceStringCallback(string str, string error);
    public delegate void UpdateResourceErrorCallback(string error);
 
    private class DynamicResourceInfo
    {
        public string name;
        public string md5;

        public void Decode(JsonData jsonData)
        {
            name = (string)jsonData["name"];
            md5 = (string)jsonData["md5"];
        }
    }

    /// <summary>
    /// A new instance has version 0 and no entries, and that is what gets compared when a manifest
    /// could not be loaded.
    /// </summary>
    private class DynamicResourceConfig
    {
        public int version;
        public int compatibleVersion;
        public Dictionary<string, DynamicResourceInfo> resInfos = new Dictionary<string, DynamicResourceInfo>();

        /// <summary>
        /// Expects res_version and compatible_res_version integers and a res_infos object whose
        /// values carry name and md5. Entries are keyed by their name field, not by the JSON key. A
        /// repeated name makes Dictionary.Add throw, and every caller catches that as a parse
        /// error.
        /// </summary>
        public void Decode(JsonData jsonData)
        {
            version = (int)jsonData["res_version"];
            compatibleVersion = (int)jsonData["compatible_res_version"];
            resInfos.Clear();
            foreach (string key in jsonData["res_infos"].Keys)
            {
                JsonData data = jsonData["res_infos"][key];
                DynamicResourceInfo resInfo = new DynamicResourceInfo();
                resInfo.Decode(data);
                resInfos.Add(resInfo.name, resInfo);
            }
        }

        public void Decode(string jsonString)
        {
            Decode(JsonMapper.ToObject(jsonString));
        }
    }

    void Awake()
    {
        dynamicResourceUrlDebug = "https://www.resources.example:88/dyn_res/bubble_debug";
        // The release folder is named by the major.minor part of the version, read and written
        // the same way whatever the device's culture.
        string[] versionParts = Application.version.Split('.');
        float majorMinor = float.Parse(versionParts.Length > 1 ? versionParts[0] + "." + versionParts[1] : versionParts[0], System.Globalization.CultureInfo.InvariantCulture);
        // For version "1.3.2" this parses 1.3, caps it at 1.1 and gives the suffix "1.1". For
        // "1.0.5" it gives 1.0, which prints as "1".
        dynamicResourceUrlRelease = "https://www.resources.example:88/dyn_res/bubble_release_" + Mathf.Min(majorMinor, 1.1f).ToString(System.Globalization.CultureInfo.InvariantCulture);
        localResourcePath = Application.streamingAssetsPath;
        dynamicResourcePath = Application.persistentDataPath + "/dy_res";
        Debug.Log("dynamicResourcePath = " + dynamicResourcePath);
        if (!Directory.Exists(dynamicResourcePath))
        {
            Directory.CreateDirectory(dynamicResourcePath);
        }
    }

    static string GetFileUrlByPath(string filePath)
    {
        if(Application.isEditor)
            return "file://" + filePath;

        if (filePath.Contains("jar:"))
        {
            return filePath;
        }
        else
        {
            return "file://" + filePath;
        }
    }

    /// <summary>
    /// Failures are reported through callback and end the update. An unreadable saved manifest,
    /// being offline, or a timed-out manifest download end it without any callback.
    /// </summary>
    public static IEnumerator UpdateResource(UpdateResourceErrorCallback callback)
    {
        string error = null;

        yield return InitLocalResourceConfig((initError) =>
        {
            error = initError;
        });

        if (!string.IsNullOrEmpty(error))
        {
            if (callback != null)
            {
                callback(error);
            }
            yield break;
        }

        // Passing null ignores errors. When no saved manifest exists, dynamicResourceConfig keeps
        // version 0.
        yield return InitDynamicResourceConfig(null);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return null;
            yield break;
        }

        DynamicResourceConfig remoteConfig = new DynamicResourceConfig();
        WWW dynamicConfigWWW = new WWW((Debug.isDebugBuild ? dynamicResourceUrlDebug : dynamicResourceUrlRelease) + "/Config.json" + UrlRandomSuffix());

        // Polls once per frame, adding frame time. Past 30 seconds the request is disposed and
        // nulled, which skips the block below.
        while (!dynamicConfigWWW.isDone)
        {
            if (timeoutTimer > timeout)
            {
                dynamicConfigWWW.Dispose();
                dynamicConfigWWW = null;
                break;
            }
            timeoutTimer += Time.deltaTime;
            yield return null;
        }
        // After a timeout, remoteConfig still has version 0, so for any non-negative current
        // version the check below fails and nothing is downloaded.
        timeoutTimer = 0;

        if (dynamicConfigWWW != null)
        {
            if (!string.IsNullOrEmpty(dynamicConfigWWW.error))
            {
                if (callback != null)
                {
                    callback(dynamicConfigWWW.error);
                }
                yield break;
            }

            // The server's Date header gives network time. timeDiff receives server time minus
            // local time in seconds, for example 90 when the device clock is 90 seconds behind.
            string dateHeader = dynamicConfigWWW.responseHeaders["DATE"];
            DateTime time = DateTime.Parse(dateHeader);

            TimerManager.timeDiff = (time - DateTime.Now).TotalSeconds;

            Debug.Log("internet date : " + time.ToLongDateString());

            byte[] remoteConfigData = null;

            try
            {
                // An empty result or a thrown decrypt, for example from bad padding, ends the
                // update with a decrypt error.
                remoteConfigData = Encrypter.Decrypt(dynamicConfigWWW.bytes);
                if (remoteConfigData == null || remoteConfigData.Length <= 0)
                {
                    if (callback != null)
                    {
                        callback("decrypt error");
                    }
                    yield break;
                }
            }
            catch (System.Exception e)
            {
                if (callback != null)
                {
                    callback("decrypt error: " + e.Message);
                }
                yield break;
            }

            string remoteConfigContent = Encoding.UTF8.GetString(remoteConfigData);

            Debug.Log(remoteConfigContent);

            try
            {
                remoteConfig.Decode(remoteConfigContent);
            }
            catch (System.Exception e)
            {
                if (callback != null)
                {
                    callback("Config.json parse error: " + e.Message);
                }
                yield break;
            }
        }

        DynamicResourceConfig currentConfig = GetCurrentResourceConfig();

        // Only a newer remote version triggers downloads. With current 5 and remote 7, compatible
        // 6 exceeds 5, so the caller gets kRequireNewPackageErrorMessage. Compatible 5 lets the
        // update proceed.
        if (remoteConfig.version > currentConfig.version)
        {
            if (remoteConfig.compatibleVersion > currentConfig.version)
            {
                if (callback != null)
                {
                    callback(kRequireNewPackageErrorMessage);
                }
                yield break;
            }

            foreach (string resName in remoteConfig.resInfos.Keys)
            {
                // Files with a .zya or .assetbundle extension are fetched only when their name
                // contains _android.
                if(Path.GetExtension(resName) == ".zya" && !resName.Contains("_android"))
                    continue;

                // Files whose md5 already matches the current manifest are not fetched again and
                // keep being read from where they are.
                if (currentConfig.resInfos.ContainsKey(resName) && currentConfig.resInfos[resName].md5 == remoteConfig.resInfos[resName].md5)
                {
                    continue;
                }

                if (Path.GetExtension(resName) == ".assetbundle" && !resName.Contains("_android"))
                    continue;

                WWW www = new WWW((Debug.isDebugBuild ? dynamicResourceUrlDebug : dynamicResourceUrlRelease) + "/" + resName + UrlRandomSuffix());
                
                Debug.Log(www.url);
                
                while (!www.isDone)
                {
                    if (timeoutTimer > timeout)
                    {
                        www.Dispose();
                        www = null;
                        break;
                    }
                    timeoutTimer += Time.deltaTime;
                    yield return null;
                }
                timeoutTimer = 0;

                if (www == null)
                {
                    if (callback != null)
                    {
                        callback("timeout: " + resName);
                    }
                    yield break;
                }

                if (www != null)
                {
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        if (callback != null)
                        {
                            callback(www.error);
                        }
                        yield break;
                    }

                    if (www.bytes != null)
                    {
                        byte[] remoteData = null;

                        try
                        {
                            remoteData = Encrypter.Decrypt(www.bytes);
                            if (remoteData == null || remoteData.Length <= 0)
                            {
                                if (callback != null)
                                {
                                    callback("decrypt error");
                                }
                                yield break;
                            }
                        }
                        catch (System.Exception e)
                        {
                            if (callback != null)
                            {
                                callback("decrypt error: " + e.Message);
                            }
                            yield break;
                        }

                        // The hash is taken over the decrypted bytes, so manifest md5 values must
                        // be lowercase hex of the plain content, the form GetMd5 produces.
                        string remoteMd5 = Encrypter.GetMd5(remoteData);

                        if (remoteMd5 != remoteConfig.resInfos[resName].md5)
                        {
                            if (callback != null)
                            {
                                callback("md5 error:" + resName + " download: " + remoteMd5 + " config: " + remoteConfig.resInfos[resName].md5);
                            }
                            yield break;
                        }

                        // "Configs/Level.json" is saved as dy_res/Configs/Level.zyc. That is the
                        // name ConfigManager asks for.
                        string fullPath = dynamicResourcePath + "/" + resName;

                        if (Path.GetExtension(fullPath) == ".json")
                        {
                            fullPath = Path.ChangeExtension(fullPath, ".zyc");
                        }
                        else if (Path.GetExtension(fullPath) == ".assetbundle")
                        {
                            fullPath = Path.ChangeExtension(fullPath, ".zya");
                        }

                        // Rejects names that resolve outside dy_res, such as ones containing ../,
                        // before anything is written.
                        if (!IsInDynamicResourcePath(fullPath))
                        {
                            if (callback != null)
                            {
                                callback("path error: " + resName);
                            }
                            yield break;
                        }
                        
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        // The download is stored still encrypted, since GetResourceBytes decrypts
                        // on each read. Nested folders in the name are created first.
                        File.WriteAllBytes(fullPath, www.bytes);
                    }
                }
            }

            // Saving the manifest and switching to it happen only after every changed file
            // succeeded. Any earlier break leaves the previous manifest in effect.
            File.WriteAllBytes(dynamicResourcePath + "/Config.zyc", dynamicConfigWWW.bytes);
            dynamicResourceConfig = remoteConfig;
        }
    }

    /// <summary>
    /// Any error here is passed to callback, and UpdateResource stops when it gets one.
    /// </summary>
    static IEnumerator InitLocalResourceConfig(UpdateResourceErrorCallback callback)
    {
        WWW www = new WWW(GetFileUrlByPath(localResourcePath + "/Config.zyc"));

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            if (callback != null)
            {
                callback(www.error);
            }
            yield break;
        }

        string localConfigContent = null;
        try
        {
            localConfigContent = Encoding.UTF8.GetString(Encrypter.Decrypt(www.bytes));
        }
        catch (System.Exception e)
        {
            if (callback != null)
            {
                callback("Local Resource Config decrypt error: " + e.Message);
            }
            yield break;
        }

        try
        {
            localResourceConfig.Decode(localConfigContent);
        }
        catch (System.Exception e)
        {
            if (callback != null)
            {
                callback("Local Resource Config parse error: " + e.Message);
            }
        }
    }

    static IEnumerator InitDynamicResourceConfig(UpdateResourceErrorCallback callback)
    {
        WWW www = new WWW(GetFileUrlByPath(dynamicResourcePath + "/Config.zyc"));

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            if (callback != null)
            {
                callback(www.error);
            }

            yield break;
        }

        string dynamicConfigContent = null;
        try
        {
            dynamicConfigContent = Encoding.UTF8.GetString(Encrypter.Decrypt(www.bytes));
        }
        catch(System.Exception e)
        {
            if (callback != null)
            {
                callback("Dynamic Resource Config decrypt error: " + e.Message);
            }

            yield break;
        }
        
        try
        {
            dynamicResourceConfig.Decode(dynamicConfigContent);
        }
        catch(System.Exception e)
        {
            if (callback != null)
            {
                callback("Dynamic Resource Config parse error: " + e.Message);
            }

            yield break;
        }

        // When the bundled manifest is at least as new as the saved one, for example a version 6
        // package installed over version 5 downloads, all downloads are deleted and an empty
        // dy_res is recreated. dynamicResourceConfig keeps version 5, but GetCurrentResourceConfig
        // then picks the bundled one.
        if (localResourceConfig.version >= dynamicResourceConfig.version)
        {
            try
            {
                Directory.Delete(dynamicResourcePath, true);
                Directory.CreateDirectory(dynamicResourcePath);
            }
            catch(System.Exception e)
            {
                if (callback != null)
                {
                    callback("Dynamic Resource Config IO error: " + e.Message);
                }

                yield break;
            }
           
        }
    }

    /// <summary>
    /// Both paths are resolved to absolute form, and the base gets a trailing separator, so a
    /// sibling folder such as dy_res2 fails the prefix test.
    /// </summary>
    static bool IsInDynamicResourcePath(string path)
    {
        string basePath = Path.GetFullPath(dynamicResourcePath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Random.Range with int arguments excludes the maximum, so values run from 10000 to 89999.
    /// </summary>
    static string UrlRandomSuffix()
    {
        return "?p=" + UnityEngine.Random.Range(10000, 90000);
    }

    public const string kRequireNewPackageErrorMessage = "need_new_package_error";

    /// <summary>
    /// The saved manifest wins only when strictly newer. On a tie, the bundled one is used.
    /// </summary>
    static DynamicResourceConfig GetCurrentResourceConfig()
    {
        if(localResourceConfig.version < dynamicResourceConfig.version)
        {
            return dynamicResourceConfig;
        }

        return localResourceConfig;
    }

    public static int GetResourceVersion()
    {
        return GetCurrentResourceConfig().version;
    }

    public static GameObject GetPrefab(string name)
    {
        if (isEditorMode)
        {
            return Resources.Load("Prefabs/" + name) as GameObject;
        }
        else
        {
            return AssetBundleManager.LoadGameObject(name);
        }
    }

    /// <summary>
    /// In editor mode this checks the .prefab file under the project's Assets folder, where
    /// Application.dataPath points in the editor.
    /// </summary>
    public static bool IsPrefabExists(string name)
    {
        if (isEditorMode)
        {
            return File.Exists(Application.dataPath + "/Resources/Prefabs/" + name + ".prefab");
        }
        else
        {
            return AssetBundleManager.ContainsGameObject(name);
        }
    }

    public static IEnumerator GetResourceText(string name, string ext, GetResourceStringCallback callback)
    {
        string ret = null;
        string error = null;
        byte[] retData = null;

        yield return GetResourceBytes(name, ext, (bytes, bytesError) =>
        {
            retData = bytes;
            error = bytesError;
        });

        if (string.IsNullOrEmpty(error))
        {
            ret = Encoding.UTF8.GetString(retData);
            error = null;
        }

        if (callback != null)
        {
            callback(ret, error);
        }
    }

    public static IEnumerator GetResourceBytes(string name, string ext, GetResourceByteCallback callback)
    {
        DynamicResourceConfig currentResourceConfig = GetCurrentResourceConfig();

        WWW www = null;

        if(currentResourceConfig == dynamicResourceConfig)
        {
            www = new WWW(GetFileUrlByPath(dynamicResourcePath + "/" + name + ext));
            yield return www;
        }

        if(currentResourceConfig == localResourceConfig || !string.IsNullOrEmpty(www.error))
        {
            www = new WWW(GetFileUrlByPath(localResourcePath + "/" + name + ext));
            yield return www;
        }

        byte[] ret = null;
        string error = null;

        if (string.IsNullOrEmpty(www.error))
        {
            // A failed decrypt reports only the exception message, through the callback inside the
            // catch.
            try
            {
                ret = Encrypter.Decrypt(www.bytes);
            }
            catch (Exception e)
            {
                if (callback != null)
                {
                    callback(null, e.Message);
                }
                yield break;
            }
        }
        else
        {
            error = www.error;
        }

        if (callback != null)
        {
            callback(ret, error);
        }
    }
}
