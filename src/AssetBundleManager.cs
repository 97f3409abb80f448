/*
 * Loads asset bundles by name into one static dictionary that every other method here reads.
 * LoadBundle is a coroutine that fetches the bytes through DynamicResourceManager, builds the
 * bundle from memory and stores it, so a bundle must finish loading before GetBundle, the prefab
 * helpers or UnloadBundle can use it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
    AssetBundle Loading & caching
 */
public class AssetBundleManager 
{
    // assetbundle分割符
    public const string kAssetBundleSuffix = "_android";
    public const string kAssetBundleExt = ".zya";
    
    /// <summary>
    /// Keys are bundle names with the suffix removed, because LoadBundle strips it before storing.
    /// </summary>
    public static Dictionary<string, AssetBundle> loadedBundles;
    
    static AssetBundleManager()
    {
        loadedBundles = new Dictionary<string, AssetBundle>();
    }
    
    public static IEnumerator LoadBundle(string bundleName)
    {
        byte[] bundleContent = null;
        string error = null;
        // 动态下载的ab和本地系统自带的ab 命名方式不一样
        if (bundleName.Contains(kAssetBundleSuffix))
        {
            // Example: "ui_android" becomes "ui", then the suffix and ".zya" are added back for
            // the fetch, so both naming styles reach the same file and the same key.
            bundleName = bundleName.Replace(kAssetBundleSuffix, string.Empty);
        }
        yield return DynamicResourceManager.GetResourceBytes(bundleName+kAssetBundleSuffix, kAssetBundleExt, (bytes, bytesError) =>
        {
            bundleContent = bytes;
            error = bytesError;
        });
		if (!string.IsNullOrEmpty(error)) 
		{
			Debug.Log(error);
			// After a failed fetch nothing is stored, so GetBundle for this name later logs an
			// error and returns null.
			yield break;
		}
		AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(bundleContent);
		yield return request;
		// Dictionary.Add throws if this key is already present, so a name is loaded once until
		// UnloadBundle removes it.
		loadedBundles.Add(bundleName, request.assetBundle);
    }
    
    public static AssetBundle GetBundle(string bundleName)
    {
        if(!loadedBundles.ContainsKey(bundleName))
        {
            Debug.LogError("Bundle not loaded : " + bundleName);
            return null;
        }
        return loadedBundles[bundleName];
    }
    
    public static GameObject LoadGameObject(string name)
    {
        AssetBundle bundle = GetBundle("Prefabs/prefabs");
        GameObject prefab = bundle.LoadAsset<GameObject>(name);    
        return prefab;
    }
    
    public static bool ContainsGameObject(string name)
    {
        AssetBundle bundle = GetBundle("Prefabs/prefabs");
        return  bundle.Contains(name);
    }
    
    public static void UnloadBundle(string bundleName)
    {
        if (!loadedBundles.ContainsKey(bundleName))
        {
            return;
        }
        AssetBundle bundle = loadedBundles[bundleName];
        bundle.Unload(true);
        loadedBundles.Remove(bundleName);
    }
}
