/*
 * Lets the player buy item packs. On enable it shows only the cards whose items are unlocked and
 * selects the default item; selecting a card lights its border and loads that item's tutorial
 * animation and text. The cards, shadows and item buttons are matched by list index, cards are
 * also found by item type minus one and border lights by product id minus one, so all these lists
 * must share one order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuyMagicItemView : AnimationAlertView
{
    //默认选择的道具
    public SubMagicItem.Type defaultItemType = SubMagicItem.Type.MagicItem2;

    #region Buy Cards

    /// <summary>
    /// 卡片列表
    /// </summary>
    public List<BuyItemCard> cards;

    /// <summary>
    /// 边框光亮
    /// </summary>
    public List<GameObject> magicButtonBorderLights;

    /// <summary>
    /// 阴影
    /// </summary>
    public List<GameObject> magicButtonShadow;

    /// <summary>
    /// 道具按钮列表
    /// </summary>
    public List<MagicItemButton> magicItemButtons;

    /// <summary>
    /// 教程说明文本
    /// </summary>
    public Text tutorialText;

    /// <summary>
    /// 容纳教程动画的容器
    /// </summary>
    public Transform tutorialObjContainer;
    #endregion

    private void OnEnable()
    {
        int cardIndex = 0;
        foreach (BuyItemCard card in cards)
        {
            int itemId = (int)ProductMeta.itemProducts[card.itemProductId].itemId;
            string itemMetaId = SubMagicItem.GetItemMetaIdByType((SubMagicItem.Type)itemId);
            double requiredLevel = ItemMeta.items[itemMetaId].unlockLevel;

            //如果已经到了某个解锁等级，或者当前是某个解锁等级的关卡，则可以使用该道具
            if (requiredLevel <= LocalUser.Instance.level || Singleton<Battle>.Instance.levelId == requiredLevel)
            {
                card.gameObject.SetActive(true);
                magicButtonShadow[cardIndex].SetActive(true);
                // Selects the card for defaultItemType, which BattleUI sets before opening this
                // view.
                if (itemId == (int)defaultItemType)
                {
                    card.toggle.isOn = true;
                }
                magicItemButtons[cardIndex].gameObject.SetActive(true);
            }
            else
            {
                card.gameObject.SetActive(false);
                magicButtonShadow[cardIndex].SetActive(false);
                magicItemButtons[cardIndex].gameObject.SetActive(false);
            }
            cardIndex++;
        }
    }

    /// <summary>
    /// All toggles are cleared on close, so the next opening starts with only the default card
    /// selected.
    /// </summary>
    private void OnDisable()
    {
        foreach(BuyItemCard card in cards)
        {
            card.toggle.isOn = false;
        }
    }

    public void OnMagicItemButtonClicked(SubMagicItem.Type type)
    {
        // Type values start at 1 and map to cards in order, so type 2 selects cards[1].
        Toggle cardToggle = cards[(int)type - 1].toggle;
        cardToggle.isOn = true;
    }

    public void OnMagicItemCardToggleValueChanged(BuyItemCard card, bool isOn)
    {
        magicButtonBorderLights[card.itemProductId - 1].SetActive(isOn);
        if (isOn)
        {
            int itemId = (int)ProductMeta.itemProducts[card.itemProductId].itemId;
            string itemMetaId = SubMagicItem.GetItemMetaIdByType((SubMagicItem.Type)itemId);
            int buyTutorialMetaId = 0;
            // Finds the tutorial for this item. If several match, the last one seen wins; with
            // none, the id stays 0.
            foreach (TutorialMeta.Tutorial tutorial in TutorialMeta.tutorials.Values)
            {
                if (tutorial.itemId == itemMetaId)
                {
                    buyTutorialMetaId = (int)tutorial.metaId;
                }
            }
            // Only one tutorial animation exists at a time, so the previous one is destroyed
            // before the new one is made.
            if (_tutorialObj != null)
            {
                Destroy(_tutorialObj);
            }
            _tutorialObj = Instantiate(DynamicResourceManager.GetPrefab("Tutorial" + buyTutorialMetaId));
            // The prefab's local position and scale are saved and restored because reparenting
            // keeps the world transform by default, which would change them.
            Vector3 localPos = _tutorialObj.transform.localPosition;
            Vector3 localScale = _tutorialObj.transform.localScale;
            _tutorialObj.transform.SetParent(tutorialObjContainer);
            _tutorialObj.transform.localPosition = localPos;
            _tutorialObj.transform.localScale = localScale;
            tutorialText.text = TextManager.GetLocalizedText("tutorial_"+ buyTutorialMetaId);
        }
    }

    private GameObject _tutorialObj;
}
