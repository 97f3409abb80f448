/*
 * Keeps the level folder path and version-control credentials, and drives save, update and commit
 * on that folder. Start fills the fields from PlayerPrefs and then loads config and text files one
 * after another. Each button handler checks the fields with InputCheck before doing anything else.
 * Update and commit save first, then pass the saved values to SvnExecuter. Every result goes
 * through ShowAlert, which writes a line to the output panel and shows the shared text alert.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Root of the editor: holds the level folder and version-control user (persisted in PlayerPrefs) and
/// password (kept for this session only), runs update and commit on that folder, and owns the shared
/// alert and log output.
/// </summary>
public class LevelEditor : Singleton<LevelEditor>
{
	public InputField levelConfigFilePathInputField;
	public InputField svnUsernameInputField;
	public InputField svnPasswordInputField;

	public string levelConfigFilePath { get; private set; }
	public string svnUsename { get; private set; }
	public string svnPassword { get; private set; }

	public LevelMeta levelMeta;
	public LevelInfoEditor infoEditor;
	public LevelMapEditor mapEditor;
	public Battle battle;
	public BattleUI battleUi;

	public Text outputText;
	public ScrollRect outputScrollView;

	/// <summary>
	/// Stored values are filled in before any config loads, so the fields show the last saved folder
	/// and user even while loading is still in progress; the password is typed again each session.
	/// </summary>
	IEnumerator Start()
	{
		levelConfigFilePath = PlayerPrefs.GetString("level_config_file_path", string.Empty);
		svnUsename = PlayerPrefs.GetString("svn_username", string.Empty);
		svnPassword = PlayerPrefs.GetString("svn_password", string.Empty);

		levelConfigFilePathInputField.text = levelConfigFilePath;
		svnUsernameInputField.text = svnUsename;
		svnPasswordInputField.text = svnPassword;

		// Each load starts only after the coroutine resumes from the previous yield, so the files
		// load strictly in this order, with the texts last.
		yield return ConfigManager.LoadConfigFile("Battle");
		yield return ConfigManager.LoadConfigFile("LevelInfo");
		yield return ConfigManager.LoadConfigFile("Lobby");
		yield return ConfigManager.LoadConfigFile("Item");
		yield return ConfigManager.LoadConfigFile("Tutorial");

		yield return TextManager.LoadTexts("Default");
	}

	public void OnSaveButtonClicked ()
	{
		if (!InputCheck ()) {
			return;
		}

		// InputCheck has already rejected empty text, so Length - 1 is at least 0. Only one
		// trailing slash is removed: "levels//" becomes "levels/".
		if (levelConfigFilePathInputField.text.Substring (levelConfigFilePathInputField.text.Length - 1) == "/") {
			levelConfigFilePathInputField.text = levelConfigFilePathInputField.text.Substring (0, levelConfigFilePathInputField.text.Length - 1);
		}

		// The stored path is the trimmed one, and it is what update and commit pass to
		// SvnExecuter.
		levelConfigFilePath = levelConfigFilePathInputField.text;
		PlayerPrefs.SetString ("level_config_file_path", levelConfigFilePath);
		svnUsename = svnUsernameInputField.text;
		PlayerPrefs.SetString ("svn_username", svnUsename);
		// The password is kept only in this property for the session, where update and commit read
		// it.
		svnPassword = svnPasswordInputField.text;
		// Not stored in plain text: this also clears a password that an older version stored.
		PlayerPrefs.SetString ("svn_password", string.Empty);
		PlayerPrefs.Save ();

		ShowAlert ("保存成功！", null);
	}

	bool InputCheck()
	{				
		// Checks run in order, and the first failure shows its own error and stops the rest, so
		// only one alert appears at a time.
		if (string.IsNullOrEmpty (levelConfigFilePathInputField.text)) {
			ShowErrorAlert ("关卡文件路径不能为空");
			return false;
		}
		if (string.IsNullOrEmpty (svnUsernameInputField.text)) {
			ShowErrorAlert ("SVN用户名不能为空");
			return false;
		} 
		if (string.IsNullOrEmpty (svnPasswordInputField.text)) {
			ShowErrorAlert ("SVN密码不能为空");
			return false;
		} 	

		// The existence check runs on the untrimmed text, before OnSaveButtonClicked strips a
		// trailing slash.
		if (!Directory.Exists (levelConfigFilePathInputField.text)) {
			ShowErrorAlert ("路径不存在");
			return false;
		}	

		return true;
	}

	public void OnUpdateAllLevelsButtonClicked ()
	{
		if (!InputCheck ()) {
			return;
		}
		// Saving first copies the current field values into the properties read below. Because it
		// repeats InputCheck and shows its own success alert, that alert is raised before the
		// update result.
		OnSaveButtonClicked ();
		
		// These static credentials are set again on every call, so they always match the latest
		// save.
		SvnExecuter.username = svnUsename;
		SvnExecuter.password = svnPassword;
		string output = null;
		string error = null;
		SvnExecuter.Update (levelConfigFilePath, out output, out error);
		// Any non-empty error text counts as failure, and the output is then not shown, even if
		// the command produced some.
		if (!string.IsNullOrEmpty (error)) {
			ShowErrorAlert (error);
		} else {
			ShowAlert ("更新成功！", output);
		}
	}

	public void OnCommitAllLevelsButtonClicked ()
	{
		if (!InputCheck ()) {
			return;
		}
		OnSaveButtonClicked ();

		SvnExecuter.username = svnUsename;
		SvnExecuter.password = svnPassword;
		string output = null;
		string error = null;
		// Every commit uses this same fixed message.
		SvnExecuter.Commit (levelConfigFilePath, "Commit by LevelEditor", out output, out error);
		if (!string.IsNullOrEmpty (error)) {
			ShowErrorAlert (error);
		} else {
			ShowAlert ("提交成功！", output);
		}
	}

	public void Output (string text)
	{
		outputText.text += "[" + System.DateTime.Now.ToString () + "] " + text + "\n";
		// A value of 0 scrolls the log to the bottom, so the newest line stays in view.
		outputScrollView.verticalNormalizedPosition = 0;
	}		

	public void ShowAlert (string title, string message)
	{
		// The alert view is fetched before the empty check, but when both strings are empty
		// nothing is shown or logged.
		TextAlertView alert = Singleton<AlertViewManager>.Instance.GetAlertViewByName ("TextAlert") as TextAlertView;
		if (string.IsNullOrEmpty (title) && string.IsNullOrEmpty (message)) {
			return;
		} else if (!string.IsNullOrEmpty (title) && string.IsNullOrEmpty (message)) {
			Output (title);
			alert.titleText.gameObject.SetActive (true);
			alert.contentText.gameObject.SetActive (false);
			alert.titleText.text = title;
		} else if (!string.IsNullOrEmpty (message) && string.IsNullOrEmpty (title)) {
			Output (message);
			alert.titleText.gameObject.SetActive (false);
			alert.contentText.gameObject.SetActive (true);
			alert.contentText.text = message;
		} else {
			Output (title + " : " + message);
			alert.contentText.gameObject.SetActive (true);
			alert.titleText.gameObject.SetActive (true);
			alert.titleText.text = title;
			alert.contentText.text = message;
		}
		Singleton<AlertViewManager>.Instance.ShowAlertView (alert);
	}

	public void ShowErrorAlert (string errorMessage)
	{
		// Errors reuse ShowAlert with a fixed title, so they are logged the same way.
		ShowAlert ("错误", errorMessage);
	}

}
