/*
 * Static front for payments, ads, rating, sharing and remote parameters. The first instance to
 * wake looks up ZYTools on its own GameObject, and outside the editor also AndroidIABService; it
 * attaches handlers and sets _isInited. Until that has happened, the static calls return early or
 * report defaults; afterwards they work through the stored components. Results come back through
 * the static k-prefixed delegates, which callers assign. In the editor, payments succeed at once,
 * video ads count as available and finished, and platform calls are skipped.
 */
using System.IO;
using UnityEngine;
using ZYAdAggregate;

public class BusinessManager : MonoBehaviour
{
    /// <summary>
    /// Static so the static calls can reach the components found by whichever instance initialized.
    /// OnDestroy of that instance detaches the handlers but leaves these references set.
    /// </summary>
    private static ZYTools _zyTools = null;

    private static AndroidIABService _androidIab;

    /// <summary>
    /// Shared across instances. It is true from the first Awake until OnDestroy of the instance
    /// that set it, and most static calls check it before they touch _zyTools.
    /// </summary>
    private static bool _isInited = false;

    // Whether this instance did the setup, so only it undoes the setup when destroyed.
    private bool _didInit = false;

    public delegate void OnPaymentSuccessCallback(string product);
    public static OnPaymentSuccessCallback kOnPaymentSuccessCallback;

    public delegate void OnPaymentFailCallback(string error);
    public static OnPaymentFailCallback kOnPaymentFailCallback;

    public delegate void OnRequestProductInfoSuccessCallback(string productId, string productTitle, string productDescription, string price);
    public static OnRequestProductInfoSuccessCallback kOnRequestProductInfoSuccessCallback;

    public delegate void OnRequestProductInfoFailCallback(string productId);
    public static OnRequestProductInfoFailCallback kOnRequestProductInfoFailCallback;

    public delegate void OnVideoAdFinished(bool isCompleted);
    public static OnVideoAdFinished kOnVideoAdFinished;

    public delegate void OnVideoAdAvailable(bool available);
    public static OnVideoAdAvailable kOnVideoAdAvailable;

    public static bool ifshowvideo = false;

    /// <summary>
    /// Stored by ShareGame outside the editor; only the latest caller's callback is kept.
    /// </summary>
    private static ShareGameCallback _shareGameCallback;
    public delegate void ShareGameCallback(bool success);

    #region Aggregate

    private void Aggregate_KRefreshRemoteConfigSucccessEvent()
    {

    }

    private void Aggregate_KRefreshRemoteConfigFailedEvent(string errorMessage)
    {

    }

    /// <summary>
    /// These ad-aggregate handlers act only for the video zone. A failed load or a display reports
    /// not available, a received ad reports available, a skip reports finished false, and a
    /// completion reports finished true.
    /// </summary>
    private void Aggregate_KAdFailToReceiveEvent(ZYAGAdPlatformConfig config)
    {
        if (config.zoneType == ZYAGAdZoneType.Video)
        {
            if (kOnVideoAdAvailable != null)
            {
                kOnVideoAdAvailable(false);
            }
        }
    }

    private void Aggregate_KAdReceivedEvent(ZYAGAdPlatformConfig config)
    {
        if (config.zoneType == ZYAGAdZoneType.Video)
        {
            if (kOnVideoAdAvailable != null)
            {
                kOnVideoAdAvailable(true);
            }
        }
    }

    private void Aggregate_KAdSkippedEvent(ZYAGAdPlatformConfig config)
    {
        if (config.zoneType == ZYAGAdZoneType.Video)
        {
            if (kOnVideoAdFinished != null)
            {
                kOnVideoAdFinished(false);
            }
        }
    }

    private void Aggregate_KAdRequestEvent(ZYAGAdPlatformConfig config)
    {

    }

    private void Aggregate_KAdCompleteEvent(ZYAGAdPlatformConfig config)
    {
        if (config.zoneType == ZYAGAdZoneType.Video)
        {
            if (kOnVideoAdFinished != null)
            {
                kOnVideoAdFinished(true);
            }
        }
    }

    private void Aggregate_KAdDisplayEvent(ZYAGAdPlatformConfig config)
    {
        if (config.zoneType == ZYAGAdZoneType.Video)
        {
            if (kOnVideoAdAvailable != null)
            {
                kOnVideoAdAvailable(false);
            }
        }
    }

    #endregion

    void OnDestroy()
    {
        // Only the instance that did the setup removes the handlers, and clearing the flag lets a
        // later Awake set things up again.
        if (!_isInited || !_didInit)
        {
            return;
        }

        _zyTools.kOnGetParamBack -= ZYToolsOnGetParamBack;
        _zyTools.kOnGetParamError -= ZYToolsOnGetParamError;
        _zyTools.kOnGetAdGift -= ZYToolsOnGetAdGift;
        _zyTools.kOnRateBlock -= ZYToolsOnRateBlock;

        // _androidIab is only set outside the editor, so in the editor only the ZYTools handlers
        // are removed.
        if (_androidIab != null)
        {
            _androidIab.kPaymentPurchasedCallback -= OnPaymentSuccess;
            _androidIab.kPaymentFailCallback -= OnPaymentFail;
            _androidIab.kProductInfoReceivedCallback -= OnRequestProductInfoSuccess;
            _androidIab.kProductInfoFailCallback -= OnRequestProductInfoFail;
        }

        _isInited = false;
    }

    void Awake()
    {
        // Only the first instance initializes. A later one leaves _didInit false, so its own
        // OnDestroy does nothing.
        if (!_isInited)
        {
            // ZYTools must be on this same GameObject. Handlers are attached before Init, so any
            // event raised during Init already reaches them.
            _zyTools = GetComponent<ZYTools>();
            _zyTools.kOnGetParamBack += ZYToolsOnGetParamBack;
            _zyTools.kOnGetParamError += ZYToolsOnGetParamError;
            _zyTools.kOnGetAdGift += ZYToolsOnGetAdGift;
            _zyTools.kOnRateBlock += ZYToolsOnRateBlock;

            _zyTools.Init("YOUR_APP_KEY", "taptap", "null");
            _zyTools.InitAdsdk();

            if (!Application.isEditor)
            {
                // The billing service is looked up only outside the editor, which is why Pay and
                // RequestProductInfo check isEditor before using _androidIab.
                _androidIab = GetComponent<AndroidIABService>();
                _androidIab.Init();
                _androidIab.kPaymentPurchasedCallback += OnPaymentSuccess;
                _androidIab.kPaymentFailCallback += OnPaymentFail;
                _androidIab.kProductInfoReceivedCallback += OnRequestProductInfoSuccess;
                _androidIab.kProductInfoFailCallback += OnRequestProductInfoFail;
            }

            _isInited = true;
            _didInit = true;
        }
    }

    #region Payment

    /// <summary>
    /// These methods bridge the billing service's delegates to the static ones. Each forwards only
    /// when a listener is set, so an unassigned static delegate silently drops the result.
    /// </summary>
    public static void OnPaymentSuccess(string productId)
    {
        if (kOnPaymentSuccessCallback != null)
        {
            kOnPaymentSuccessCallback(productId);
        }
    }

    public static void OnPaymentFail(string error)
    {
        if (kOnPaymentFailCallback != null)
        {
            kOnPaymentFailCallback(error);
        }
    }

    private static void OnRequestProductInfoSuccess(string productId, string productTitle, string productDescription, string price)
    {
        if (kOnRequestProductInfoSuccessCallback != null)
        {
            kOnRequestProductInfoSuccessCallback(productId, productTitle, productDescription, price);
        }
    }

    private static void OnRequestProductInfoFail(string productId)
    {
        if (kOnRequestProductInfoFailCallback != null)
        {
            kOnRequestProductInfoFailCallback(productId);
        }
    }

    /// <summary>
    /// In the editor the purchase is reported successful synchronously, before Pay returns, so
    /// listeners must already be assigned. On device this needs a prior Awake outside the editor;
    /// otherwise _androidIab is null and the call throws NullReferenceException.
    /// </summary>
    public static void Pay(string productId)
    {
        if (Application.isEditor)
        {
            OnPaymentSuccess(productId);
            return;
        }

        _androidIab.Pay(productId);
    }

    /// <summary>
    /// In the editor no product info is requested, and neither info callback fires.
    /// </summary>
    public static void RequestProductInfo(string productId)
    {
        if (Application.isEditor)
        {
            return;
        }

        _androidIab.RequestProductInfo(productId);
    }

    #endregion

    #region Video Ad

    private static void OnVideoAdPlayableEvent(bool playable)
    {
        if (kOnVideoAdAvailable != null)
        {
            kOnVideoAdAvailable(playable);
        }
    }

    /// <summary>
    /// After init this is true in the editor and false on device. Before init it is false
    /// everywhere.
    /// </summary>
    public static bool IsVideoAdAvailable()
    {
        if (!_isInited)
        {
            return false;
        }

        if (Application.isEditor)
        {
            return true;
        }

        return false;
    }

    public static void PlayVideoAd()
    {
        if (!_isInited)
        {
            return;
        }

        if(!IsVideoAdAvailable())
        {
            return;
        }

        // In the editor a completed video is reported immediately through
        // kOnVideoAdFinished(true).
        if (Application.isEditor)
        {
            if(kOnVideoAdFinished!=null)
            {
                kOnVideoAdFinished(true);
            }

            return;
        }

        AudioListener.pause = true;

        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("ShowVideo");
    }
    /// <summary>
    /// Sets the shared ifshowvideo flag: "1" gives true and any other string gives false. A null
    /// string throws at Equals.
    /// </summary>
    public void IFSHOW(string str)
    {
        if (str.Equals("1"))
        {
            ifshowvideo = true;
        }else
        {
            ifshowvideo = false;
        }
    }
    public static bool IsInterstitialAdAvailable()
    {
        if (!_isInited)
        {
            return false;
        }

        if (Application.isEditor)
        {
            return true;
        }


        return false;
    }

    /// <summary>
    /// Unlike PlayVideoAd, this does not check availability. On device it calls a
    /// ShowVerticalInterstitial method on the current Android activity through JNI; in the editor
    /// it does nothing after init.
    /// </summary>
    public static void PlayInterstitialAd()
    {
        Debug.LogWarning("播放插屏");
        if (!_isInited)
        {
            return;
        }
        
        if (Application.isEditor)
        {
            
            return;
        }

        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("ShowVerticalInterstitial");
    }

    #endregion

    #region Umeng

    public static void SendEvent(string eventName, int eventValue)
    {
        if (!_isInited)
        {
            return;
        }
    }

    public static void SendEvent(string eventName, string label)
    {
        if (!_isInited)
        {
            return;
        }
    }

    public static void SendEvent(string eventName)
    {
        if (!_isInited)
        {
            return;
        }
    }

    #endregion

    #region Zyads

    /// <summary>
    /// The editor check comes before the init check, so in the editor this is true even before any
    /// Awake. On device it needs init and a remote parameter equal to exactly "1".
    /// </summary>
    public static bool IsLaunchBigPicEnable()
    {
        if (Application.isEditor)
        {
            return true;
        }

        if (!_isInited)
        {
            return false;
        }

        return _zyTools.GetParamOf("launch_big_pic") == "1";
    }

    /// <summary>
    /// Same order of checks as IsLaunchBigPicEnable, reading the gem_offer_enable parameter
    /// instead.
    /// </summary>
    public static bool IsGemProductOfferEnable()
    {
        if (Application.isEditor)
        {
            return true;
        }

        if (!_isInited)
        {
            return false;
        }

        return _zyTools.GetParamOf("gem_offer_enable") == "1";
    }

    public static void ReviewPort()
    {
        if (!_isInited)
        {
            return;
        }

        _zyTools.ReviewPort();
    }

    public static bool IsCanRate()
    {
        if (!_isInited)
        {
            return false;
        }

        return _zyTools.IsCanRate();
    }

    public static void RateWithTip()
    {
        if (!_isInited)
        {
            return;
        }

        // The texts are looked up at call time, so the prompt follows the language active at that
        // moment.
        _zyTools.RateWithTip(
            TextManager.GetLocalizedText("rate_title"),
            TextManager.GetLocalizedText("rate_message"),
            TextManager.GetLocalizedText("rate_yes"),
            TextManager.GetLocalizedText("rate_no"),
            TextManager.GetLocalizedText("rate_success"));
    }

    public static void ShowFeedback()
    {
        if (!_isInited)
        {
            return;
        }

        ZYFeedback.ShowFeedback();
    }

    /// <summary>
    /// Writes the language's share image as a PNG before checking init, so the file is saved even
    /// when nothing is set up. After init, the callback is either stored for later (device) or
    /// called with true at once (editor). Before init the callback is never called.
    /// </summary>
    public static void ShareGame(ShareGameCallback callback)
    {
        Debug.Log("ShareGame go");
        string screenShotPath = Path.Combine(Application.persistentDataPath, "screen_shot");

        if (!Directory.Exists(screenShotPath))
        {
            Directory.CreateDirectory(screenShotPath);
        }
        Debug.Log("ShareGame go 1");
        // The name is the MD5 of the current timestamp's text, so two shares with the same
        // timestamp value write to the same file, and the second overwrites the first.
        string shotFileName = Encrypter.GetMd5(TimerManager.GetCurrentTimeStamp().ToString()) + ".png";
        string fullPath = Path.Combine(screenShotPath, shotFileName);

        Texture2D shareImage = null;
        Debug.Log("ShareGame go 2");
        // Chinese and simplified Chinese systems get the CN image, and every other language gets
        // the EN one. If the base texture is missing, the carrier prefab is instantiated before
        // the lookup.
        if(Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified)
        {
            if (ResourceCarrier.GetTextureByName("ShareImageCN") == null)
            {
                Instantiate(DynamicResourceManager.GetPrefab("ShareImageCarrier"));
            }
            Debug.Log("ShareGame go 3");
            shareImage = ResourceCarrier.GetTextureByName("ShareImageCN_ad") as Texture2D;
        }
        else
        {
            if (ResourceCarrier.GetTextureByName("ShareImageEN") == null)
            {
                Instantiate(DynamicResourceManager.GetPrefab("ShareImageCarrier"));
            }
            Debug.Log("ShareGame go 4");
            shareImage = ResourceCarrier.GetTextureByName("ShareImageEN_ad") as Texture2D;
        }
        // If the lookup returned null or something that is not a Texture2D, shareImage is null
        // here and Apply throws NullReferenceException.
        shareImage.Apply();
        Debug.Log("ShareGame go 5");

        byte[] bytes = shareImage.EncodeToPNG();

        File.WriteAllBytes(fullPath, bytes);

        if (!_isInited)
        {
            return;
        }
        Debug.Log("ShareGame go 6");
        if (!Application.isEditor)
        {
            _shareGameCallback = callback;
            Debug.Log("ShareGame go 7");
        }
        else
        {
            if (callback != null)
            {
                callback(true);
            }
        }
    }

    /// <summary>
    /// Captures the full screen into an RGB24 texture and saves it as a PNG, using the same folder
    /// and naming scheme as ShareGame. The file is written whether or not init has happened.
    /// </summary>
    public static void ShareScreenShoot()
    {
        string screenShotPath = Path.Combine(Application.persistentDataPath, "screen_shot");

        if (!Directory.Exists(screenShotPath))
        {
            Directory.CreateDirectory(screenShotPath);
        }

        string shotFileName = Encrypter.GetMd5(TimerManager.GetCurrentTimeStamp().ToString()) + ".png";
        string fullPath = Path.Combine(screenShotPath, shotFileName);

        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // ReadPixels copies the screen-sized area of the active render target, starting at the
        // bottom-left corner, into the texture.
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenShot.Apply();

        byte[] bytes = screenShot.EncodeToPNG();

        File.WriteAllBytes(fullPath, bytes);

        if (!_isInited)
        {
            return;
        }

        if (!Application.isEditor)
        {
        }
    }

    private static void ZYToolsOnGetParamBack(string msg)
    {

    }

    private static void ZYToolsOnGetParamError(string msg)
    {

    }

    private static void ZYToolsOnGetAdGift(string msg)
    {

    }

    private static void ZYToolsOnRateBlock()
    {
        // Grants LobbyMeta.rateRewardGem gems, cast to int, when ZYTools raises its rate-block
        // event.
        LocalUser.Instance.ChangeGem((int)LobbyMeta.rateRewardGem);
    }

    #endregion

    public void Start()
    {
        // Runs for every instance, not only the one that initialized, and does not wait on
        // _isInited.
        Umeng.Analytics.Start();
    }

    public static void ShowAdCircle()
    {
        if (!_isInited)
        {
            return;
        }
    }

    public static void ShowAdTriangle()
    {
        if (!_isInited)
        {
            return;
        }

        _zyTools.ShowAdTriangle();
    }

    public static void ShowBigPic()
    {
        if (!_isInited)
        {
            return;
        }

        _zyTools.ShowBigPic();
    }


    public static void HideAdCircle()
    {
        if (!_isInited)
        {
            return;
        }
    }

    public static void HideAdTriangle()
    {
        if (!_isInited)
        {
            return;
        }

        _zyTools.HideAdTriangle();
    }
}
