/*
 * Runs the startup sequence as one coroutine. It loads the cover texts, updates resources, reads
 * the config files and default texts, loads asset bundles outside editor mode, and reads the saved
 * archive, updating the status text and a dot animation at each step. Taps on the
 * NonDrawingGraphic raycast target are enabled only at the end of Load. From then on the pointer
 * handlers animate the status text, and a completed click stops the pulse and loads the lobby.
 * Each animation coroutine is kept in a field so it can be stopped or restarted.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class Loading : Singleton<Loading>
{
	/// <summary>
	/// Receives the update error string; Load invokes it only for the new-package error.
	/// </summary>
	public delegate void LoadErrorCallback(string error);

	public Text loadingText;
	public Text doingWhatText;
	public Text versionText;

	/// <summary>
	/// Stopped when loading ends and restarted after the start click, so the dots show again while
	/// the lobby loads.
	/// </summary>
	private Coroutine _loadingTextCoroutine;
	private Coroutine _startTextCoroutine;

	/// <summary>
	/// Each step waits on the one before it, so the order below is also the load order; the caller
	/// must run this as a coroutine.
	/// </summary>
	public IEnumerator Load(LoadErrorCallback callback){
		_loadingTextCoroutine = StartCoroutine(LoadingTextAction());
		// The Cover texts load first so every later status message can be localized; the
		// TextLocalizer is turned on only once they exist.
		yield return TextManager.LoadTexts("Cover");
		doingWhatText.GetComponent<TextLocalizer>().enabled = true;
		doingWhatText.text = TextManager.GetLocalizedText("cover_update_res", "Cover");

		string error = null;
		// The error is captured through the closure; null or empty means the update succeeded.
		yield return DynamicResourceManager.UpdateResource(delegate(string updateError) {
			error = updateError;
		});
		if (!string.IsNullOrEmpty(error)) {
			// Only this error aborts startup; any other error is logged and loading continues with
			// the local resources.
			if (error == "need_new_package_error") {
				doingWhatText.text = TextManager.GetLocalizedText("cover_new_package", "Cover");
				if (callback != null) {
					callback(error);
				}
				if (_loadingTextCoroutine != null) {
					StopCoroutine(_loadingTextCoroutine);
				}
				// Ends here with the new-package message showing, the dots stopped and touch never
				// enabled.
				yield break;
			} else {
				Debug.Log(error);
			}
		}

		doingWhatText.text = TextManager.GetLocalizedText("cover_read_config", "Cover");
		yield return ConfigManager.LoadConfigFile("Battle");
		yield return ConfigManager.LoadConfigFile("LevelInfo");
		yield return ConfigManager.LoadConfigFile("Lobby");
		yield return ConfigManager.LoadConfigFile("Product");
		yield return ConfigManager.LoadConfigFile("Item");

		yield return ConfigManager.LoadConfigFile("Tutorial");

		yield return TextManager.LoadTexts("Default");

		// In editor mode no bundles are loaded and this status message is skipped.
		if (!DynamicResourceManager.isEditorMode) {
			doingWhatText.text = TextManager.GetLocalizedText("cover_load_scene", "Cover");
			yield return AssetBundleManager.LoadBundle("Prefabs/sound");
			yield return AssetBundleManager.LoadBundle("Prefabs/atlas");
			yield return AssetBundleManager.LoadBundle("Prefabs/prefabs");
			yield return AssetBundleManager.LoadBundle("Prefabs/scenes");
		}

		// The archive is read only after configs, texts and bundles have loaded.
		doingWhatText.text = TextManager.GetLocalizedText("cover_read_archive", "Cover");
		Director.Instance.InitTimeDiff();
		LocalUser.Instance.LoadArchive();
		if (_loadingTextCoroutine != null) {
			StopCoroutine(_loadingTextCoroutine);
		}
		doingWhatText.text = TextManager.GetLocalizedText("cover_touch_start", "Cover");
		// Turning on raycasts lets the OnAnyWhere handlers receive taps.
		GetComponent<NonDrawingGraphic>().raycastTarget = true;
		_startTextCoroutine = StartCoroutine(StartTextAction());
		loadingText.gameObject.SetActive(false);
		
		RefreshVersionText();
	}

	/// <summary>
	/// Cycles every 0.5 seconds: i=0 shows nothing, 1 ".", 2 "..", 3 "...", then i=4 wraps back to
	/// empty; it loops until stopped.
	/// </summary>
	IEnumerator LoadingTextAction(){
		int i = 0;
		while (true) {
			switch (i % 4) {
			case 0:
				loadingText.text = string.Empty;
				break;
			case 1:
				loadingText.text = ".";
				break;
			case 2:
				loadingText.text = "..";
				break;
			case 3:
				loadingText.text = "...";
				break;
			}
			yield return new WaitForSeconds(0.5f);
			++i;
		}
	}

	void RefreshVersionText(){
		versionText.text = "v" + Application.version + "." + ServiceManager.GetBuildNumber() + "." + DynamicResourceManager.GetResourceVersion();
	}

	/// <summary>
	/// Every 2 seconds runs a chained squash (1.2 by 0.8, 0.1s), stretch (0.8 by 1.6, 0.1s) and
	/// spring back to normal size (0.5s); the 0.7s chain ends before the next one starts.
	/// </summary>
	IEnumerator StartTextAction(){
		while (true) {
			iTween.ScaleTo(doingWhatText.gameObject, iTween.Hash(
				"scale", new Vector3(1.2f, 0.8f, 1f),
				"time", 0.1f,
				"easetype", iTween.EaseType.easeInQuad,
				"oncomplete", new iTween.iTweenCallbackType(
					delegate(System.Object param) {
						iTween.ScaleTo(doingWhatText.gameObject, iTween.Hash(
							"scale", new Vector3(0.8f, 1.6f, 1f),
							"time", 0.1f,
							"easetype", iTween.EaseType.easeOutQuad,
							"oncomplete",
							new iTween.iTweenCallbackType(delegate(System.Object param1) {
								iTween.ScaleTo(doingWhatText.gameObject, iTween.Hash(
									"scale", Vector3.one,
									"time", 0.5f,
									"easetype", iTween.EaseType.spring
								));
							})));
					}
				)));
			yield return new WaitForSeconds(2f);
		}
	}

	/// <summary>
	/// Pressing enlarges the text to 1.1; cancel or click scales it back to normal.
	/// </summary>
	public void OnAnyWherePointerDown(){
		iTween.ScaleTo(doingWhatText.gameObject, iTween.Hash(
			"scale", Vector3.one * 1.1f, 
			"time", 0.2f
		));
	}

	public void OnAnyWhereCancel(){
		iTween.ScaleTo(doingWhatText.gameObject, iTween.Hash(
			"scale", Vector3.one, 
			"time", 0.1
		));
	}

	/// <summary>
	/// Work waits for the shrink tween to complete, so the lobby starts loading only after the text
	/// is back to normal size.
	/// </summary>
	public void OnAnyWhereClicked(){
		iTween.ScaleTo(doingWhatText.gameObject, iTween.Hash(
			"scale", Vector3.one, 
			"time", 0.1,
			"oncomplete", new iTween.iTweenCallbackType(delegate(System.Object a) {
				doingWhatText.transform.localScale = Vector3.one;
				loadingText.gameObject.SetActive(true);
				doingWhatText.text = TextManager.GetLocalizedText("cover_enter_game", "Cover");
				// Stops any pulse tween still running on the text so it cannot override the reset
				// scale.
				iTween.Stop(doingWhatText.gameObject);
				if (_startTextCoroutine != null) {
					StopCoroutine(_startTextCoroutine);
				}
				_loadingTextCoroutine = StartCoroutine(LoadingTextAction());
				Director.Instance.InitAlertViewManager();
				// The big picture is shown only after the lobby finishes loading, and only when
				// enabled.
				Director.Instance.LoadLobby(delegate() {
					if (BusinessManager.IsLaunchBigPicEnable()) {
						BusinessManager.ShowBigPic();
					}
				});
			})));
	}
}
