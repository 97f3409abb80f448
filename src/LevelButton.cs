using sprited;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level node on the map; it picks a boss or normal icon, the mode's target icon, and shows 0
/// to 3 stars.
/// </summary>
public class LevelButton : MonoBehaviour
{
    public int levelId;
    public Button button;
    public Text levelIdtext;

    public GameObject oneStarObj;
    public GameObject twoStarObj;
    public GameObject threeStarObj;

    public Image targetIcon;

    public Image levelButtonImage;

    public void Refresh()
    {
        var levelInfo = LevelInfoMeta.levelInfos[levelId];
        var gameMode = int.Parse(levelInfo.levelHeader.gameMode);

        if (gameMode == (int)LevelMeta.LevelMode.Boss)
        {
            levelButtonImage.sprite = ResourceCarrier.GetSpriteByName("LevelIconBoss");
        }
        else
        {
            levelButtonImage.sprite = ResourceCarrier.GetSpriteByName("LevelIconNormal");
        }

        targetIcon.sprite = ResourceCarrier.GetSpriteByName("LevelButtonTargetIcon" + gameMode);
        targetIcon.SetNativeSize();
        levelIdtext.text = levelId.ToString();
        // All stars are hidden first so a star count outside 1 to 3 shows none.
        oneStarObj.SetActive(false);
        twoStarObj.SetActive(false);
        threeStarObj.SetActive(false);
        int star = 0;
        if (LocalUser.Instance.levelInfos.ContainsKey(levelId))
        {
            star = LocalUser.Instance.levelInfos[levelId].star;
        }
        if (star == 1)
        {
            oneStarObj.SetActive(true);
            twoStarObj.SetActive(false);
            threeStarObj.SetActive(false);
        }
        else if (star == 2)
        {
            oneStarObj.SetActive(true);
            twoStarObj.SetActive(true);
            threeStarObj.SetActive(false);
        }
        else if (star == 3)
        {
            oneStarObj.SetActive(true);
            twoStarObj.SetActive(true);
            threeStarObj.SetActive(true);
        }
    }

    public void OnClicked()
    {
        Singleton<Lobby>.Instance.levelMap.OnLevelButtonClicked(this);
    }
}
