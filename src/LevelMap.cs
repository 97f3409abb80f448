using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Scrolling level map: finds the star-locked level, fills the module cells and positions the
/// player icon and scroll offset.
/// </summary>
public class LevelMap : MonoBehaviour
{
    public ScrollRect levelListPanel;
    public LevelMapModule firstLevelModule;
    public CollectionView levelMapCollectionView;

    public GameObject localUserIcon;

    public bool moveNext;

    private int _nextLockLevelId;

    public enum LevelState
    {
        Close,
        Open,
        Crossed,
    }

    public LevelState GetLevelState(int levelId)
    {
        // Levels up to the user's level are crossed, the next one is open and later ones are
        // closed.
        if (levelId > LocalUser.Instance.level + 1)
        {
            return LevelState.Close;
        }
        else if (levelId == LocalUser.Instance.level + 1)
        {
            return LevelState.Open;
        }
        else if (levelId <= LocalUser.Instance.level)
        {
            return LevelState.Crossed;
        }
        else
        {
            return LevelState.Close;
        }
    }

    public bool IsLevelLock(int levelId)
    {
        return levelId == _nextLockLevelId;
    }

    private IEnumerator Start()
    {
        // Level ids run from 1 to Count; the first level after the user's level whose star
        // requirement isn't met becomes the single lock. If none, _nextLockLevelId stays 0 and no
        // level is locked.
        for (int i = LocalUser.Instance.level + 1; i <= LevelInfoMeta.levelInfos.Count; ++i)
        {
            var levelInfo = LevelInfoMeta.levelInfos[i];
            if (LocalUser.Instance.stars < levelInfo.unlockStars)
            {
                _nextLockLevelId = i;
                break;
            }
        }

        levelListPanel.verticalNormalizedPosition = 0;
        firstLevelModule.Refresh();

        levelMapCollectionView.cellResetCallback = (cellObj, index) =>
        {
            LevelMapModuleCell levelMapModuleCell = cellObj.GetComponent<LevelMapModuleCell>();
            // Cells are counted in reverse so module numbers rise as the map goes up; with
            // cellsCount 9, index 0 maps to module 10 and index 8 to module 2. Module 1 is
            // firstLevelModule.
            levelMapModuleCell.moduleIndex = levelMapCollectionView.cellsCount - index + 1;
            levelMapModuleCell.Refresh();
        };
        levelMapCollectionView.cellsCount = (int)LobbyMeta.levelMapModulesCount - 1;
        levelMapCollectionView.ReloadData();

        // Two frames are waited so the collection view and layout have placed their cells before
        // positions are measured.
        yield return null;
        yield return null;

        // 40 units above the next level's button, where the player icon sits.
        Vector2 toPos = GetLevelButtonPosInContent(LocalUser.Instance.level + 1) + Vector2.up * 40;
        if (moveNext)
        {
            moveNext = false;
            localUserIcon.transform.localPosition = GetLevelButtonPosInContent(LocalUser.Instance.level) + Vector2.up * 40;
            iTween.MoveTo(localUserIcon, iTween.Hash(
                "position", (Vector3)toPos,
                "islocal", true,
                "time", 0.8f,
                "easetype",iTween.EaseType.easeInOutQuad
            ));
        }
        else
        {
            localUserIcon.transform.localPosition = toPos;
        }

        levelListPanel.verticalNormalizedPosition = GetLevelListPanelOffset(LocalUser.Instance.level + 1);
    }

    public void OnSettingButtonClicked()
    {
        Singleton<AlertViewManager>.Instance.ShowAlertView("SettingView");
    }

    public void OnLevelButtonClicked(LevelButton button)
    {
        EnterLevel(button.levelId);
    }

    public void EnterLevel(int levelId)
    {
        if (IsLevelLock(levelId))
        {
            var lockView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("LockAlertView") as LockAlertView;
            lockView.lockLevelId = levelId;
            Singleton<AlertViewManager>.Instance.ShowAlertView(lockView);
            return;
        }
        else if (LevelInfoMeta.levelInfos[levelId].levelHeader.gameMode == ((int)LevelMeta.LevelMode.Boss).ToString())
        {
            var enterLevelAlertView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("EnterBossLevelAlertView") as EnterLevelAlertView;
            enterLevelAlertView.levelId = levelId;
            Singleton<AlertViewManager>.Instance.ShowAlertView(enterLevelAlertView);
            return;
        }
        else
        {
            var enterLevelAlertView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("EnterLevelAlertView") as EnterLevelAlertView;
            enterLevelAlertView.levelId = levelId;
            Singleton<AlertViewManager>.Instance.ShowAlertView(enterLevelAlertView);
        }
    }

    private Vector2 GetLevelButtonPosInContent(int levelId)
    {
        // Ids past the last level fall back to the last level, so a user who has cleared
        // everything still gets a valid position.
        if (!LevelInfoMeta.levelInfos.ContainsKey(levelId))
        {
            levelId = LevelInfoMeta.levelInfos.Count;
        }
        var levelInfo = LevelInfoMeta.levelInfos[levelId];
        var firstModuleTransform = firstLevelModule.transform as RectTransform;
        Vector2 localPosition = new Vector2((float)levelInfo.localPositionX, (float)levelInfo.localPositionY);
        Vector2 worldPosition = Vector2.zero;
        if (levelInfo.moduleIndex > 1)
        {
            // Modules above the first are assumed 750 units tall and stacked from the top edge of
            // the first module; module 2's centre is half the first module's height plus 375 above
            // its centre.
            Vector2 localPositionInFirstModule = new Vector2(localPosition.x, (float)(levelInfo.moduleIndex - 2) * 750 + firstModuleTransform.rect.height / 2 + 375 + localPosition.y);
            worldPosition = firstModuleTransform.TransformPoint(localPositionInFirstModule);
        }
        else
        {
            worldPosition = firstLevelModule.transform.GetChild(0).TransformPoint(localPosition);
        }
        Vector2 posInContent = levelListPanel.content.InverseTransformPoint(worldPosition);
        return posInContent;
    }

    private float GetLevelListPanelOffset(int levelId)
    {
        if (!LevelInfoMeta.levelInfos.ContainsKey(levelId))
        {
            levelId = LevelInfoMeta.levelInfos.Count;
        }

        Vector2 pos = GetLevelButtonPosInContent(levelId);

        Rect viewPortrect = levelListPanel.viewport.rect;
        Rect contentRect = levelListPanel.content.rect;
        // The content range is shrunk by the viewport height and shifted by half of it so the
        // normalized value centres the button in the viewport.
        contentRect.height -= viewPortrect.height;
        Vector2 contentRectPosition = contentRect.position;
        contentRectPosition.y += viewPortrect.height / 2;
        contentRect.position = contentRectPosition;

        return Rect.PointToNormalized(contentRect, pos).y;
    }
}
