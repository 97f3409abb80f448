/*
 * Bridges the game to an Android Java class through static AndroidJavaClass calls for setup,
 * remote parameters, rating and ad display. In the editor each call returns early, giving an empty
 * string or false where a value is expected. Init and RateWithUrl pass this GameObject's name to
 * the Java side. The private methods forward incoming string or empty messages to the public
 * delegate fields when those fields are set.
 */
using UnityEngine;

public class ZYTools : MonoBehaviour
{
    /// <summary>
    /// Callers assign these to receive results; each is called from the matching private method
    /// below, and a null field drops the message.
    /// </summary>
    public GetParamBackEvent kOnGetParamBack;
    public GetParamErrorEvent kOnGetParamError;
    public GetAdGiftEvent kOnGetAdGift;
    public RateBlockEvent kOnRateBlock;
    public RateBlockEvent kOnRateTipOkBlock;
    public RateBlockEvent kOnRateTipCancelBlock;
    public BigPicCloseEvent kOnBigPicClose;
    public BigPicOpenEvent kOnBigPicOpen;

    public delegate void GetParamBackEvent(string msg);
    public delegate void GetParamErrorEvent(string errorMsg);
    public delegate void GetAdGiftEvent(string msg);
    public delegate void RateBlockEvent();
    public delegate void BigPicOpenEvent();
    public delegate void BigPicCloseEvent();

    /// <summary>
    /// Passes the message on unchanged; the other private handlers below follow the same null
    /// check.
    /// </summary>
    void GetParamBack(string msg){
        if (this.kOnGetParamBack != null) {
            kOnGetParamBack(msg);
        }
    }
    void GetParamError(string errorMsg){
        if (this.kOnGetParamError != null) {
            kOnGetParamError(errorMsg);
        }
    }
    void GetAdGift(string msg){
        if (this.kOnGetAdGift != null) {
            kOnGetAdGift(msg);
        }
    }
    void RateBlock(){
        if (this.kOnRateBlock != null) {
            kOnRateBlock();
        }
    }
    void RateTipOkBlock(){
        if (this.kOnRateTipOkBlock != null) {
            kOnRateTipOkBlock();
        }
    }
    void RateTipCancelBlock(){
        if (this.kOnRateTipCancelBlock != null) {
            kOnRateTipCancelBlock();
        }
    }
    void BigPicOpen(){
        if (this.kOnBigPicOpen != null) {
            kOnBigPicOpen();
        }
    }
    void BigPicClose(){
        if (this.kOnBigPicClose != null) {
            kOnBigPicClose();
        }
    }
    
    public void ReviewPort(){
        if (Application.isEditor) {
            return;
        }
    }

    public void Init(string zykey, string zyChannel, string appId) {
        if (Application.isEditor) {
            return;
        }
        // A new AndroidJavaClass is made on each call; this GameObject's name goes first, then key
        // and channel.
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("Init", this.name, zykey, zyChannel);
    }

    public void InitAdsdk()
    {
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("InitAdSdk");
    }
    
    /// <summary>
    /// Returns whatever string the Java method gives for key; in the editor the result is always
    /// empty.
    /// </summary>
    public string GetParamOf(string key){
        if (Application.isEditor) {
            return string.Empty;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        string s = kZYSDKU3D.CallStatic<string>("GetParamOf", key);
        return s;
    }
    
    /// <summary>
    /// In the editor the result is always false, and no Java call is made.
    /// </summary>
    public bool IsCanRate() {
        if (Application.isEditor) {
            return false;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        bool value = kZYSDKU3D.CallStatic<bool>("IsCanRate");
        return value;
    }

    public void RateWithTip(string title, string message, string yesButton, string noButton, string rateSuccessMessage){
        Debug.Log("评价-true");
    }

    public void RateWithUrl(string rateSuccessMessage){
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("RateWithUrl", this.name, rateSuccessMessage);
    }
    public void ShowAdCircle(){
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        // The three floats are passed straight to the Java method, and their meaning is set on
        // that side.
        kZYSDKU3D.CallStatic("ShowAdCircle", 0.8f, 0.85f, 1f);
    }

    public void HideAdCircle(){
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("HideAdCircle");
    }

    public void ShowAdTriangle(){
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("ShowAdTriangle", 1f);
    }
    
    public void HideAdTriangle(){
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("HideAdTriangle");
    }
    
    public void ShowBigPic(){
        if (Application.isEditor) {
            return;
        }
        AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
        kZYSDKU3D.CallStatic("ShowBigPic");
    }

    void OnApplicationFocus(bool focus)
    {
        if (Application.isEditor) {
            return;
        }
        // Only regaining focus calls OnResume on the Java side; losing focus does nothing.
        if (focus == true) {
            AndroidJavaClass kZYSDKU3D = new AndroidJavaClass("com.garnoto.zysdk.unity.ZYSDKU3D");
            kZYSDKU3D.CallStatic("OnResume");
        }
    }

    // 审核版本
    private event CheckSecondReviewStatusCallback kCheckSecondReviewStatusCallback;
    public delegate void CheckSecondReviewStatusCallback(bool isReviewStatus);

    /// <summary>
    /// Calls the callback with false at once, in the editor and on device alike, and makes no Java
    /// call.
    /// </summary>
    public void CheckSecondReviewStatus(CheckSecondReviewStatusCallback callback)
    {
        if (Application.isEditor)
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }
        if (callback != null)
        {
            callback(false);
        }
    }

    void OnSecondReviewCallback(string isReviewStatusStr)
    {
        // bool.Parse accepts only "True" or "False" in any case, with surrounding spaces allowed,
        // and throws on anything else.
        bool isReviewStatus = bool.Parse(isReviewStatusStr);
        if (kCheckSecondReviewStatusCallback != null)
        {
            kCheckSecondReviewStatusCallback(isReviewStatus);
        }
    }
}
