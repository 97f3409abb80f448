/*
 * Shows the life count, the life timer and the gem count in the top bar. Life and gems are redrawn
 * from LocalUser events that are subscribed in Awake and removed in OnDestroy. The timer is polled
 * on each scheduled update and redrawn only when its value changes. Each text field may be null,
 * and a null field is simply skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBar : MonoBehaviour, IUpdateSchedulable
{
	public Text lifeText;
	public Text lifeTimerText;
	public Text gemText;

	public GameObject maxHealthTextObj;

	/// <summary>
	/// Last timer value drawn; an equal value skips the redraw.
	/// </summary>
	private double _preLifeTime = 0;
	void Awake() {
		LocalUser.kOnLocalUserGemChanged += OnGemChanged;
		LocalUser.kOnLocalUserLifeChanged += OnLifeChanged;
	}

	void OnDestroy() {
		LocalUser.kOnLocalUserGemChanged -= OnGemChanged;
		LocalUser.kOnLocalUserLifeChanged -= OnLifeChanged;
	}

	void Start(){
		if (lifeText != null) {
			RefreshLife();
		}
		if (lifeTimerText != null) {
			RefreshLifeTimer();
		}
		if (gemText != null) {
			RefreshGem();
		}
	}

	void OnEnable()
	{
		UpdateManager.ScheduleUpdate(this);
	}

	void OnDisable(){
		UpdateManager.UnscheduleUpdate(this);
	}

	void OnLifeChanged() {
		if (lifeText != null){
			RefreshLife();
		}
	}

	void OnGemChanged() {
		if (gemText != null){
			RefreshGem();
		}
	}

	void RefreshGem() {
		gemText.text = LocalUser.Instance.gem.ToString();
	}

	void RefreshLife() {
		lifeText.text = LocalUser.Instance.life.ToString();
		// At max life the timer is hidden and the max label shown; below max, the timer is shown
		// only by RefreshLifeTimer when it is running.
		if (LocalUser.Instance.life >= LobbyMeta.maxLife) {
			if (lifeTimerText != null) {
				lifeTimerText.gameObject.SetActive(false);
			}
			maxHealthTextObj.SetActive(true);
		}
	}

	void RefreshLifeTimer() {
		if (LocalUser.Instance.lifeTimer.running) {
			maxHealthTextObj.SetActive(false);
			lifeTimerText.gameObject.SetActive(true);
			double time = LocalUser.Instance.lifeTimer.time;
			// The cast happens before dividing: time 125.7 becomes 125, giving minute 2 and second
			// 5, shown as "02:05".
			int minute = (int)time / 60;
			int second = (int)time % 60;
			lifeTimerText.text = string.Format("{0:D2}:{1:D2}",
				minute, second);
		}
	}

	/// <summary>
	/// lifeTimerText is checked first because RefreshLifeTimer uses it without a null check.
	/// </summary>
	public void ScheduledUpdate() {
		if (lifeTimerText != null &&
		    LocalUser.Instance.lifeTimer.running &&
		    _preLifeTime != LocalUser.Instance.lifeTimer.time) {
			_preLifeTime = LocalUser.Instance.lifeTimer.time;
			RefreshLifeTimer();
		}
	}

	public void OnAddLifeButtonClicked(){
		AlertViewManager.Instance.ShowAlertView("BuyHealthView");
	}

	public void OnAddGemButtonClicked(){
		Director.Instance.LoadShop();
	}
}
