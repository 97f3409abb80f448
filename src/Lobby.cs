/*
 * Controls the lobby scene. It sets the music volume from Settings and mutes the music and stops
 * its scheduled updates while another scene is loaded additively, undoing this when that scene
 * unloads. On start it may prompt for a rating, and Escape opens the exit alert.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Lobby : Singleton<Lobby>, IUpdateSchedulable
{
	public LevelMap levelMap;

	public AudioSource audioSource;

	protected override void Awake() {
		// Only logs the error; setup still continues.
		if (Director.Instance == null) {
			Debug.LogError("Must Launch From Loading Scene");
		}
		base.Awake();
		audioSource = GetComponent<AudioSource>();
		// Ignoring the listener volume keeps the music independent of the sound toggle, which sets
		// AudioListener.volume.
		audioSource.ignoreListenerVolume = true;
		audioSource.volume = Settings.isMusicOn ? 1 : 0;
		// The scene events are static, so they are removed in OnDestroy; otherwise they would call
		// into a destroyed object.
		SceneManager.sceneLoaded += OnAdditiveSceneLoaded;
		SceneManager.sceneUnloaded += OnAdditiveSceneUnloaded;
	}

	void OnEnable()
	{
		UpdateManager.ScheduleUpdate(this);
	}

	void OnDisable(){
		UpdateManager.UnscheduleUpdate(this);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		SceneManager.sceneLoaded -= OnAdditiveSceneLoaded;
		SceneManager.sceneUnloaded -= OnAdditiveSceneUnloaded;
	}

	void OnAdditiveSceneUnloaded(Scene scene){
		// The lobby scene itself is excluded, so loading it does not mute its own music.
		if (scene.name != "LobbyScene"){
			audioSource.mute = false;
			UpdateManager.ScheduleUpdate(this);
		}
	}

	void OnAdditiveSceneLoaded(Scene scene, LoadSceneMode mode){
		if (scene.name != "LobbyScene"){
			audioSource.mute = true;
			UpdateManager.UnscheduleUpdate(this);
		}
	}

	public void SwitchToLevelMap(){
		levelMap.gameObject.SetActive(true);
	}

	void Start(){
		// With an interval of 5, battle counts 5, 10 and 15 qualify while today's prompts stay
		// under the daily cap; a count of 0 never does.
		if (Director.Instance.battleCount > 0 &&
		    Director.Instance.battleCount % LobbyMeta.rateRequestBattleInterval == 0 &&
		    BusinessManager.IsCanRate() &&
		    Settings.rateRequestToday < LobbyMeta.rateRequestCountEveryday) {
			BusinessManager.RateWithTip();
			Settings.rateRequestToday++;
		}
	}

	public void ScheduledUpdate(){
		// Escape only opens the exit view when no alert is showing.
		if (Input.GetKeyDown(KeyCode.Escape) && AlertViewManager.Instance.GetCurrentAlertView() == null) {
			ExitGameAlertView exitGameAlertView = (AlertViewManager.Instance.GetAlertViewByName("ExitGameAlertView") as ExitGameAlertView);
			AlertViewManager.Instance.ShowAlertView(exitGameAlertView);
		}
	}
}
