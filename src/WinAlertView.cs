/*
 * Win screen for a finished battle. On enable it records the result in the local user's save and
 * shows the level id and score. It then plays one star effect per earned star on a delay and shows
 * the triangle ad. On disable it destroys those effects and hides the ad. The close and next
 * buttons both hide the view, load the lobby and use a one-shot sceneLoaded handler to set up the
 * level map; the next button also enters the following level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WinAlertView : AnimationAlertView
{
    public Text scoreText;
    public List<GameObject> starObjs;
    public Text levelIdText;

    /// <summary>
    /// Star effects created by the delayed calls; the list is recreated on each enable and emptied
    /// on disable.
    /// </summary>
    private List<GameObject> _starEffectObjs;

    void OnEnable()
    {
        _starEffectObjs = new List<GameObject>();

        // The save is updated before the texts are set, and both read the same Battle.Instance
        // values.
        WinHandle();

        levelIdText.text = Battle.Instance.levelId.ToString();

        scoreText.text = Battle.Instance.score.ToString();

        int star = Battle.Instance.GetStar();
        // With 3 stars the effects start at 1.0, 1.3 and 1.6 seconds. n copies i so that each
        // delayed call uses its own index, and starObjs needs at least as many entries as there
        // are stars.
        for (int i = 0; i < star; i++)
        {
            int n = i;
            CallFunctionUtils.CallDelay(this, n*0.3f+1, () =>
            {
                GameObject starEffectObj = Instantiate(DynamicResourceManager.GetPrefab("Star"));
                starEffectObj.transform.position = starObjs[n].transform.position;
                starEffectObj.transform.SetParent(starObjs[n].transform);
                starEffectObj.GetComponentInChildren<Animator>().SetTrigger("win");
                _starEffectObjs.Add(starEffectObj);
            });
        }


        BusinessManager.ShowAdTriangle();
    }

    private void WinHandle()
    {
        int levelId = Battle.Instance.levelId;
        int score = Battle.Instance.score;

        // First win of this level: store its stars and score, and add all its stars to the total.
        // Raise the user's level if this one is higher, and give one of each item whose
        // unlockLevel is this level.
        if (!LocalUser.Instance.levelInfos.ContainsKey(levelId))
        {
            LocalUser.LevelInfo info = new LocalUser.LevelInfo();
            info.levelId = levelId;
            info.star = Battle.Instance.GetStar();
            info.maxScore = score;

            LocalUser.Instance.levelInfos.Add(levelId, info);
            LocalUser.Instance.stars += info.star;
            LocalUser.Instance.level = Mathf.Max(levelId, LocalUser.Instance.level);

            //首胜奖励
            foreach (ItemMeta.Item item in ItemMeta.items.Values)
            {
                if (levelId == item.unlockLevel)
                {
                    LocalUser.Instance.ChangeItemCount(item.metaId, 1);
                }
            }
        }
        else
        {
            LocalUser.LevelInfo info = LocalUser.Instance.levelInfos[levelId];
            int newStar = Battle.Instance.GetStar();

            // On a replay only the improvement counts: a stored 1 star and a new 3 adds 2 to the
            // total. Fewer stars leave both unchanged, while the best score is tracked separately.
            if (newStar > info.star)
            {
                LocalUser.Instance.stars += newStar - info.star;
                info.star = newStar;
            }

            info.maxScore = Mathf.Max(info.maxScore, score);
        }

        // Runs on every win, first or not, and the save follows after all changes.
        LocalUser.Instance.ChangeLife((int)LobbyMeta.lifeCostPerBattle);

        LocalUser.Instance.SaveArchive();

        // Integer division groups levels by hundreds: levels 1 to 100 give cross_level_0, and 101
        // gives cross_level_1. attr2 pads the id to four digits, so level 7 with 3 stars gives
        // 0007_3. Both values are only logged.
        string attr1 = string.Format("cross_level_{0}", (levelId - 1) / 100);
        string attr2 = string.Format("{0:0000}_{1}", levelId, Battle.Instance.GetStar());

        Debug.Log("attr1 is " + attr1 + ", attr2 is " + attr2);
    }

    void OnDisable()
    {
        foreach (GameObject starEffectObj in _starEffectObjs)
        {
            Destroy(starEffectObj);
        }
        _starEffectObjs.Clear();

        BusinessManager.HideAdTriangle();
    }

    public override void OnCloseButtonClicked()
    {
        // Read before hiding, so the handler uses this battle's level after the scene changes.
        int levelId = Battle.Instance.levelId;

        AlertViewManager.Instance.HideAlertView(this, () =>
        {
            Director.Instance.LoadLobby();

            // Declared null first so the lambda can refer to itself to unsubscribe. It removes
            // itself on the first load of any scene but acts only for LobbyScene.
            UnityAction<Scene, LoadSceneMode> callback = null;
            callback = (Scene scene, LoadSceneMode mode) =>
            {
                if (scene.name.Equals("LobbyScene"))
                {
                    // When there is no next level the handler unsubscribes and returns.
                    if (!LevelInfoMeta.levelInfos.ContainsKey(levelId + 1))
                    {
                        SceneManager.sceneLoaded -= callback;
                        return;
                    }
                    // moveNext is true only when the won level is the user's highest level.
                    Lobby.Instance.levelMap.moveNext = levelId == LocalUser.Instance.level;
                }

                SceneManager.sceneLoaded -= callback;
            };
            SceneManager.sceneLoaded += callback;
        });
    }

    public void OnNextButtonClicked()
    {
        int levelId = Battle.Instance.levelId;

        AlertViewManager.Instance.HideAlertView(this, () =>
        {
            Director.Instance.LoadLobby();

            UnityAction<Scene, LoadSceneMode> callback = null;
            callback = (Scene scene, LoadSceneMode mode) =>
            {
                if (scene.name.Equals("LobbyScene"))
                {
                    if (!LevelInfoMeta.levelInfos.ContainsKey(levelId + 1))
                    {
                        SceneManager.sceneLoaded -= callback;
                        return;
                    }
                    Lobby.Instance.levelMap.moveNext = levelId == LocalUser.Instance.level;

                    // After the same setup as closing, the next level is entered one second later
                    // through the lobby. With level 12 won and level 13 defined, EnterLevel(13)
                    // runs.
                    CallFunctionUtils.CallDelay(Lobby.Instance, 1f, () =>
                    {
                        Lobby.Instance.levelMap.EnterLevel(levelId + 1);
                    });
                }

                SceneManager.sceneLoaded -= callback;
            };
            SceneManager.sceneLoaded += callback;
        });
    }

    public void OnShareButtonClicked()
    {
        // No callback is passed; ShareGame checks for null before calling it in the editor and
        // only stores it on device.
        BusinessManager.ShareGame(null);
    }
}
