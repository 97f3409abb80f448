/*
 * Drives the settings alert. The toggles load from Settings when the view opens and write back to
 * it when changed. Sound goes through the global listener volume, while music goes through the
 * audio source of the active battle or lobby scene. Button visibility depends on that scene, and
 * the ad triangle shows only while the view is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SettingView : AnimationAlertView
{
	public Toggle soundToggle;
	public Toggle musicToggle;

	public Button shareButton;
	public Button homeButton;
	public Button exitButton;
	public Button retryButton;

	void OnEnable(){
		soundToggle.isOn = Settings.isSoundOn;
		musicToggle.isOn = Settings.isMusicOn;

		// Scenes other than these two leave the button visibility unchanged.
		if (SceneManager.GetActiveScene().name == "BattleScene"){
			shareButton.gameObject.SetActive(false);
			exitButton.gameObject.SetActive(true);
			retryButton.gameObject.SetActive(true);
		}
		else if (SceneManager.GetActiveScene().name == "LobbyScene"){
			shareButton.gameObject.SetActive(false);
			exitButton.gameObject.SetActive(false);
			retryButton.gameObject.SetActive(false);
		}

		BusinessManager.ShowAdTriangle();
	}

	void OnDisable(){
		BusinessManager.HideAdTriangle();
	}

	public void OnShareButtonClicked(){
		BusinessManager.ShareGame(null);
	}

	public void OnHomeButtonClicked(){
		BusinessManager.ShowFeedback();
	}

	public void OnSoundToggleValueChanged(bool value){
		Settings.isSoundOn = value;
		// The global volume affects every source except those ignoring listener volume, such as
		// the lobby music.
		AudioListener.volume = value ? 1 : 0;
	}

	public void OnMusicToggleValueChanged(bool value){
		Settings.isMusicOn = value;
		if (SceneManager.GetActiveScene().name == "BattleScene"){
			// If neither scene is active, only the saved setting changes.
			Battle.Instance.audioSource.volume = value ? 1 : 0;
		}
		else if(SceneManager.GetActiveScene().name == "LobbyScene"){
			Lobby.Instance.audioSource.volume = value ? 1 : 0;
		}
	}

	public void OnExitButtonClicked(){
		// The lobby loads from the hide callback, after the view has closed.
		AlertViewManager.Instance.HideAlertView(this, delegate {
			Director.Instance.LoadLobby(null);
		});
		BusinessManager.ReviewPort();
	}

	public void OnRetryButtonClicked(){
		EnterLevelAlertView enterLevelAlertView = (AlertViewManager.Instance.GetAlertViewByName("EnterLevelAlertView") as EnterLevelAlertView);
		// Retry reopens the enter-level view for the current battle level, then hides this view.
		enterLevelAlertView.levelId = Battle.Instance.levelId;
		AlertViewManager.Instance.ShowAlertView(enterLevelAlertView);
		AlertViewManager.Instance.HideAlertView(this, null);
	}

}
