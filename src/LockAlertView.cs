/*
 * When enabled, shows current stars over the stars needed to unlock lockLevelId, such as
 * "(12/15)".
 */
using UnityEngine;
using UnityEngine.UI;

public class LockAlertView : AnimationAlertView
{
	public Text starText;
	public int lockLevelId;

	void OnEnable(){
		int needStars = (int)LevelInfoMeta.levelInfos[lockLevelId].unlockStars;
		starText.text = "(" + LocalUser.Instance.stars + "/"+ needStars+")";
	}
}
