// Stand-in for UnityEngine's AssetBundle loading, headless: bundle data can't be read, so every bundle comes back empty.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) =>
            new AssetBundleCreateRequest(new AssetBundle());

        public bool Contains(string name) => false;
        public T LoadAsset<T>(string name) where T : Object => null;
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    // Done on a later frame, as the engine's async operations are.
    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle bundle;
        internal AssetBundleCreateRequest(AssetBundle bundle) : base(() => { }) { this.bundle = bundle; }
        public AssetBundle assetBundle => isDone ? bundle : null;
    }
}
