using UnityEngine;

/// <summary>
/// Sends payments to the Android activity and receives the results by method name.
/// </summary>
public class Pay : MonoBehaviour {
	static private Pay _instance;
	static public Pay Instance
	{
		get{
			// Found lazily in the scene and cached. This stays null when no Pay component exists.
			if(_instance == null)
			{
				_instance = GameObject.FindObjectOfType<Pay>();
			}
			return _instance;
		}
	}

	// Use this for initialization
	void Start () {
		
	}

	/// <summary>
	/// 支付.
	/// </summary>
	/// <param name="money">Money.</param>
	/// <param name="str">String.</param>
	/// <param name="s">S.</param>
	public void DoPay(int money,string str,string s)
	{
		//java jar包调用
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// Needs the Android player, because UnityPlayer.currentActivity exists only in Android
		// builds.
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		// The activity must expose a Java method named "Pay" that takes (int, String, String).
		jo.Call("Pay", money, str, s);
	}

	/// <summary>
	/// 支付成功回调.
	/// </summary>
	/// <param name="str">String.</param>
	public void _onSuccess(string str)
	{
		Debug.Log("onSuccess-----" + str);

		// With no callback registered, the result is only logged.
		if(BusinessManager.kOnPaymentSuccessCallback != null)
		{
			Debug.Log(BusinessManager.kOnPaymentSuccessCallback);
			BusinessManager.kOnPaymentSuccessCallback(str);
		}
	}
	/// <summary>
	/// 支付失败回调.
	/// </summary>
	/// <param name="str">String.</param>
	public void _onFailure(string str)
	{
		Debug.Log("onFailure-----" + str);

		if(BusinessManager.kOnPaymentFailCallback != null)
		{
			Debug.Log(BusinessManager.kOnPaymentSuccessCallback);
			BusinessManager.kOnPaymentFailCallback(str);
		}
	}
}
