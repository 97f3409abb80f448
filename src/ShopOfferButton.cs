/*
 * A free-reward button is visible only while today's reward is unclaimed. Its visibility is
 * rechecked on start and on each scheduled update, and clicking it grants 30 gems.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopOfferButton : MonoBehaviour, IUpdateSchedulable
{
	public Text timerText;

	public void ScheduledUpdate() {
		// Hiding the object triggers OnDisable, which unschedules it, so this check cannot show
		// the button again on its own.
		gameObject.SetActive(!Settings.freeRewardToday);
	}

	void Awake() {
	}

	void Start(){
		gameObject.SetActive(!Settings.freeRewardToday);
	}

	void OnDestroy(){
	}

	void OnEnable() {
		UpdateManager.ScheduleUpdate(this);
	}

	void OnDisable(){
		UpdateManager.UnscheduleUpdate(this);
	}

	void OnLocalUserShopOfferOver() {
		gameObject.SetActive(!Settings.freeRewardToday);
	}

	void OnLocalUserShopOfferBought() {
		gameObject.SetActive(!Settings.freeRewardToday);
	}

	void OnLocalUserShopOfferStart() {
		gameObject.SetActive(!Settings.freeRewardToday);
	}

	public void OnClicked() {
		// The flag is set before the gems are granted, so repeat clicks give nothing.
		if (!Settings.freeRewardToday) {
			Settings.freeRewardToday = true;
			LocalUser.Instance.ChangeGem(30, true);
		}
	}
}
