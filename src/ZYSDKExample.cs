/*
 * Demo behaviour for an ad and rating SDK. Awake initializes zyTools with the inspector key, the
 * app id and an iOS platform string, starts the ad module, and subscribes four callbacks that
 * write status text to outputText. OnDestroy removes the same four callbacks. Button handlers
 * forward straight to zyTools, and the review check reports its boolean through a callback.
 */
using UnityEngine;
using UnityEngine.UI;

//此脚本仅用于Demo，可进行参考
//SDK的相关接口说明请使用浏览器打开Documentation/ZYSDK 接口说明.html 进行浏览
public class ZYSDKExample : MonoBehaviour
{
	/// <summary>
	/// Must be assigned in the inspector, because Awake and OnDestroy use it directly.
	/// </summary>
	public ZYTools zyTools;
    public string zyKey;
    public string appId;
	
	public Text outputText;
	
	void Awake()
	{
        //初始化函数，在加载Unity时执行，将zyKey设置为智云后台开发者服务对应应用的zyKey，可在开发者服务的密钥管理中找到
        zyTools.Init(zyKey,"iOS", appId);
       
        zyTools.InitAdsdk();
        zyTools.kOnGetParamBack += OnGetParamSuccess;
        zyTools.kOnRateBlock += OnRateSuccess;
        zyTools.kOnBigPicClose += OnBigPicAdClose;
        zyTools.kOnGetParamError += OnGetParamError;

    }
	
	/// <summary>
	/// Removes each handler added in Awake, so the tools object keeps no references to this
	/// destroyed behaviour.
	/// </summary>
	void OnDestroy()
	{
        zyTools.kOnGetParamBack -= OnGetParamSuccess;
        zyTools.kOnRateBlock -= OnRateSuccess;
        zyTools.kOnBigPicClose -= OnBigPicAdClose;
        zyTools.kOnGetParamError -= OnGetParamError;
    }
	//获取在线参数失败
    void OnGetParamError(string errorMessage)
	{
		outputText.text = "在线参数错误";
		Debug.Log ("在线参数错误：" +errorMessage);
	}

    //获取在线参数成功
    void OnGetParamSuccess(string msg)
	{
		outputText.text = "初始化成功";
		Debug.Log ("在线参数：" + msg);
	}
	void OnRateSuccess()
	{
		outputText.text = "评论成功";
	}
   

    void OnBigPicAdClose()
    {
        outputText.text = "开屏广告已关闭";
    }

	public void OnZYSDKShowBigPicButtonClicked()
	{
        //进入游戏的时候调用此接口显示开屏广告
        zyTools.ShowBigPic();

    }
	public void OnZYSDKShowTriangleAdButtonClicked()
	{
        //显示小图标广告
        zyTools.ShowAdTriangle();

    }
	public void OnZYSDKHideTriangleAdButtonClicked()
	{
        //隐藏小图标广告
        zyTools.HideAdTriangle();

    }
	public void OnZYSDKShowCircleAdButtonClicked()
	{
        //显示小猫渐变广告
        zyTools.ShowAdCircle();
    }
	public void OnZYSDKHideCircleAdButtonClicked()
	{
        //隐藏小猫渐变广告
        zyTools.HideAdCircle();

    }
	public void OnZYSDKReviewPortButtonClicked()
	{
        //进入导量墙界面
        zyTools.ReviewPort();

    }
	public void OnZYSDKRateButtonClicked()
	{
        //弹窗评论游戏
        zyTools.RateWithTip(
            "玩的开心吗？", 
            "良心游戏不容易，给个好评暖暖心？", 
            "好嘞！", 
            "不去！",
            "评论成功！"
        );
	}
	public void OnZYSDKCheckSecondReviewButtonClicked()
    {
        // The status comes through the callback rather than a return value, and true and false
        // each write a different line to outputText.
        zyTools.CheckSecondReviewStatus(delegate(bool isReviewStatus)
        {
            if (isReviewStatus)
            {
                outputText.text = "当前处于复查状态";
            }
            else
            {
                outputText.text = "当前不处于复查状态";
            }
        });
	}
}
