/*
 * One battle item button. It hides itself if the item is locked, and while enabled it tracks
 * item-count changes to show either a buy button or a count button. On the item's free level the
 * count button shows ∞ with a pulsing light. Clicks forward the item type either to BattleUI or to
 * the open buy view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MagicItemButton : MonoBehaviour
{
    public SubMagicItem.Type type;

    /// <summary>
    /// 当没有的时候显示的按钮
    /// </summary>
    public Button buyButton;

    /// <summary>
    /// 当拥有的时候显示的按钮
    /// </summary>
    public Button countButton;

    /// <summary>
    /// 文本：拥有的该道具的数量
    /// </summary>
    public Text countText;

    /// <summary>
    /// 折叠光亮动画
    /// </summary>
    public GameObject lightObj;

    private Coroutine _lightCoroutine;

    /// <summary>
    /// The item is locked when its unlock level is above the player's level and the battle is not
    /// on that level; the check runs once, in Start.
    /// </summary>
    private void Start()
    {
        string magicItemMetaId = SubMagicItem.GetItemMetaIdByType(type);

        double magicItemUnlockLevelId = ItemMeta.items[magicItemMetaId].unlockLevel;
        //如果该道具的解锁等级比当前玩家等级高，且不是当前战斗的关卡id，则该按钮不可用
        if (magicItemUnlockLevelId > LocalUser.Instance.level && Singleton<Battle>.Instance.levelId != magicItemUnlockLevelId)
        {           
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // Refreshes immediately on enable, since counts may have changed while the handler was
        // unsubscribed.
        OnItemCountChanged();
        LocalUser.kOnLocalUserItemCountChanged += OnItemCountChanged;
    }

    private void OnDisable()
    {
        LocalUser.kOnLocalUserItemCountChanged -= OnItemCountChanged;
    }

    IEnumerator RunLightAction()
    {
        if(lightObj == null)
        {
            yield break;
        }
        lightObj.SetActive(true);
        // Pulses forever in a 4 s cycle: fade to 0.3 over 1 s, hold, back to full over 1 s, hold.
        // The loop ends only through StopCoroutine or the object being disabled.
        while (true)
        {
            iTween.FadeTo(lightObj, iTween.Hash(
             "alpha", 0.3f,
             "time", 1,
             "easetype", iTween.EaseType.easeInOutQuad,
             "includechildren", false
             ));
            yield return new WaitForSeconds(2);
            iTween.FadeTo(lightObj, iTween.Hash(
             "alpha", 1,
             "time", 1,
             "easetype", iTween.EaseType.easeInOutQuad,
             "includechildren", false
             ));
            yield return new WaitForSeconds(2);
        }
    }

    private void OnItemCountChanged()
    {
        string magicItemMetaId = SubMagicItem.GetItemMetaIdByType(type);
     
        int magicItemUnlockLevelId = (int)ItemMeta.items[magicItemMetaId].unlockLevel;
        //如果当前战斗是该道具的免费关卡，则显示“∞”，无限次使用该道具
        if(Singleton<Battle>.Instance.levelId == magicItemUnlockLevelId)
        {
            countButton.gameObject.SetActive(true);
            buyButton.gameObject.SetActive(false);
            countText.text = "∞";
            // Any running pulse is stopped before a new one starts, so repeated count changes
            // never run two loops on the same light.
            if (_lightCoroutine != null)
            {
                StopCoroutine(_lightCoroutine);
            }
            _lightCoroutine = StartCoroutine(RunLightAction());
        }
        else
        {
            int magicItemCount = SubMagicItem.GetMagicItemCount(type);
            // With stock the count shows; at zero the buy button replaces it.
            if (magicItemCount > 0)
            {
                buyButton.gameObject.SetActive(false);
                countButton.gameObject.SetActive(true);
                countText.text = magicItemCount.ToString();
            }
            else
            {
                buyButton.gameObject.SetActive(true);
                countButton.gameObject.SetActive(false);
            }
        }       
    }

    public void OnClicked()
    {
        Singleton<BattleUI>.Instance.OnMagicItemButtonClicked(type);
    }

    public void OnClickedInBuyView()
    {
        // Valid only while BuyMagicItemView is the current alert view.
        BuyMagicItemView buyView = Singleton<AlertViewManager>.Instance.GetCurrentAlertView() as BuyMagicItemView;
        buyView.OnMagicItemButtonClicked(type);
    }
}
