using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Dialog shown before a level: level number, mode text, earned stars, target icon and the life
/// cost.
/// </summary>
public class EnterLevelAlertView : AnimationAlertView
{
    public int levelId;
    public Text titleText;
    public Text levelModeText;
    public List<GameObject> starObjs;

    public List<GameObject> targetImageObjs;

    public Text lifeCostText;

	private bool _lock;
    private Vector2 _originLifeCostTextPosition;

    private void OnEnable()
    {
        // Saved so OnDisable can put the cost label back after the fly-up animation moved it.
        _originLifeCostTextPosition = (lifeCostText.transform as RectTransform).anchoredPosition;
        lifeCostText.text = ((int)(-LobbyMeta.lifeCostPerBattle)).ToString();
        titleText.text = levelId.ToString();
        int gameMode = int.Parse(LevelInfoMeta.levelInfos[levelId].levelHeader.gameMode);
        levelModeText.text = TextManager.GetLocalizedText("ui_level_mode_" + gameMode, "Default");
        int star = 0;
        if (LocalUser.Instance.levelInfos.ContainsKey(levelId))
        {
            star = LocalUser.Instance.levelInfos[levelId].star;
        }
        for (int i = 0; i < starObjs.Count; i++)
        {
            starObjs[i].SetActive(i < star);
        }
        // Boss levels keep the target images as laid out; other modes show only the image whose
        // index equals the mode, which assumes modes 0 to 2.
        if (gameMode != (int)LevelMeta.LevelMode.Boss)
        {
            for (int i = 0; i < 3; i++)
            {
                targetImageObjs[i].gameObject.SetActive(gameMode == i);
            }
        }
    }

    void OnDisable()
    {
        (lifeCostText.transform as RectTransform).anchoredPosition = _originLifeCostTextPosition;
        lifeCostText.color = Color.white;
        // The view is already inactive here, so the heart is looked up among inactive children.
        lifeCostText.GetComponentInChildren<Image>(true).color = Color.white;
		_lock = false;
    }

    public void OnEnterButtonClicked()
	{
		// Blocks repeated taps once lives have been spent until the dialog is disabled.
		if (_lock)
		{
			return;
		}
        // ChangeLife returning false leaves the dialog open and nothing is spent.
        if (LocalUser.Instance.ChangeLife(-(int)LobbyMeta.lifeCostPerBattle))
        {
			_lock = true;
			iTween.MoveBy(this.lifeCostText.gameObject, iTween.Hash(
				"amount", Vector3.up * 0.6f, 
				"time", 0.3f,
				"oncomplete", (iTween.iTweenCallbackType)((object param) => {
					iTween.FadeTo(lifeCostText.gameObject, iTween.Hash(
						"alpha", 0,
						"time", 0.3f,
						"includechildren", true,
						"easetype", iTween.EaseType.linear,
						"oncomplete", (iTween.iTweenCallbackType)((object param2) => {
							// The battle is loaded only after the dialog has finished hiding.
							Singleton<AlertViewManager>.Instance.HideAlertView(this, () => Singleton<Director>.Instance.LoadBattle(levelId));
						})));
            })));
        }
    }
}
