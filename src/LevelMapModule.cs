using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One section of the map; level slots are created lazily and reused, showing a button, a closed
/// image or a lock per slot.
/// </summary>
public class LevelMapModule : MonoBehaviour
{
    public Transform[] levelButtonTransfroms;
    /// <summary>
    /// Must have at least as many entries as levelButtonTransfroms; the two arrays are matched by
    /// index.
    /// </summary>
    public int[] levelButtonIds;

    private LevelButton[] _levelButtons;
    private Image[] _levelCloseImages;

    private LevelLock[] _levelLocks;

    private void Awake()
    {
        _levelLocks = new LevelLock[levelButtonTransfroms.Length];
        _levelCloseImages = new Image[levelButtonTransfroms.Length];
        _levelButtons = new LevelButton[levelButtonTransfroms.Length];
    }

    public void Refresh()
    {
        for (int i = 0; i < levelButtonTransfroms.Length; i++)
        {
            int levelId = levelButtonIds[i];
            var levelState = Singleton<Lobby>.Instance.levelMap.GetLevelState(levelId);
            if (levelState == LevelMap.LevelState.Open || levelState == LevelMap.LevelState.Crossed)
            {
                // Buttons, closed images and locks are created once per slot and later only
                // toggled, so repeated Refresh calls do not duplicate them.
                if (_levelButtons[i] == null)
                {
                    var levelButtonPrefab = DynamicResourceManager.GetPrefab("LevelButton");

                    GameObject levelButtonObj = GameObject.Instantiate(levelButtonPrefab, levelButtonTransfroms[i]);
                    levelButtonObj.transform.localPosition = Vector3.zero;
                    levelButtonObj.transform.localScale = Vector3.one;
                    LevelButton levelButton = levelButtonObj.GetComponent<LevelButton>();
                    levelButton.levelId = levelButtonIds[i];
                    _levelButtons[i] = levelButton;
                }
                else
                {
                    _levelButtons[i].gameObject.SetActive(true);
                }
                _levelButtons[i].Refresh();
                if (_levelCloseImages[i] != null)
                {
                    _levelCloseImages[i].gameObject.SetActive(false);
                }
            }
            else
            {
                if (_levelButtons[i] != null)
                {
                    _levelButtons[i].gameObject.SetActive(false);
                }
                if (_levelCloseImages[i] != null)
                {
                    _levelCloseImages[i].gameObject.SetActive(true);
                }
                else
                {
                    GameObject closeLevelImageObj = new GameObject("CloseLevelImage");
                    closeLevelImageObj.transform.SetParent(levelButtonTransfroms[i]);
                    closeLevelImageObj.transform.localPosition = Vector3.zero;
                    closeLevelImageObj.transform.localScale = Vector3.one;

                    Image closeLevelImge = closeLevelImageObj.AddComponent<Image>();
                    closeLevelImge.sprite = ResourceCarrier.GetSpriteByName("CloseLevel");
                    closeLevelImge.SetNativeSize();

                    _levelCloseImages[i] = closeLevelImge;
                }
            }

            // The lock is independent of open or closed state and is drawn on top of whichever the
            // slot shows.
            if (Singleton<Lobby>.Instance.levelMap.IsLevelLock(levelId))
            {
                if (_levelLocks[i] != null)
                {
                    _levelLocks[i].gameObject.SetActive(true);
                }
                else
                {
                    var levelLockPrefab = DynamicResourceManager.GetPrefab("LevelLock");
                    GameObject levelLockObj = GameObject.Instantiate(levelLockPrefab, levelButtonTransfroms[i]);
                    levelLockObj.transform.localPosition = Vector3.zero;
                    levelLockObj.transform.localScale = Vector3.one;
                    LevelLock levelLock = levelLockObj.GetComponent<LevelLock>();
                    levelLock.levelId = levelId;
                    _levelLocks[i] = levelLock;
                }
            }
            else if (_levelLocks[i] != null)
            {
                _levelLocks[i].gameObject.SetActive(false);
            }
        }
    }
}
