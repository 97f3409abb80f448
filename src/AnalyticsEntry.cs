/*
 * Starts the analytics SDK with logging on, then draws three stacked buttons that each load a
 * named scene when clicked.
 */
using UnityEngine;

public class AnalyticsEntry : MonoBehaviour {
	
	void Start () {
		Umeng.Analytics.Start();
		
		Umeng.Analytics.SetLogEnabled(true);
	}
	
	void OnGUI()
	{
		if (GUI.Button(new Rect(150 , 100 , 500 , 100) , "Dplus"))
		{
			Application.LoadLevel("Dplus");
			
		}
		if (GUI.Button(new Rect(150 , 300 , 500 , 100) , "Game"))
		{
			Application.LoadLevel("Game");
			
		}
		if (GUI.Button(new Rect(150 , 500 , 500 , 100) , "back"))
		{
			Application.LoadLevel("UmengDemo");	
		}
	}
}
