/*
 * Platform helpers. GetBuildNumber reads the Android version code, and two share-result delegates
 * are relayed by private handlers that fire them only when set.
 */
using UnityEngine;

public class ServiceManager : MonoBehaviour
{
    public delegate void ShareImageSuccessCallback();
    public ShareImageSuccessCallback kShareImageSuccessCallback;

    public delegate void ShareImageCancelCallback();
    public ShareImageCancelCallback kShareImageCancelCallback;

    public static string GetBuildNumber()
    {
        // Returns "0" in the editor and on every non-Android platform.
        if (Application.isEditor)
        {
            return "0";
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            // Goes through the current activity's PackageManager. getPackageInfo with flags 0 asks
            // for basic package info for this app's identifier, and its int versionCode field is
            // returned as text, so version code 42 gives "42".
            AndroidJavaObject pkManager = activity.Call<AndroidJavaObject>("getPackageManager");
            string packageName = Application.identifier;
            AndroidJavaObject pkinfo = pkManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
            string versionCode = pkinfo.Get<int>("versionCode").ToString();
            return versionCode;
        }
        else
        {
            return "0";
        }
    }

    public void ShareImage(Texture2D tex)
    {
        
    }

    private void OnShareImageSuccess()
    {
        if (kShareImageSuccessCallback != null)
        {
            kShareImageSuccessCallback();
        }
    }

    private void OnShareImageCancel()
    {
        if (kShareImageCancelCallback != null)
        {
            kShareImageCancelCallback();
        }
    }

    public static void SendMail(string toAddress, string subject, string body, string[] attachmentFilePaths)
    {
        if (Application.isEditor)
        {
            return;
        }
    }
}
