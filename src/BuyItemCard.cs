/*
 * Represents one purchasable item card in the buy view. It fills its icon, cost and count from the
 * product entry at itemProductId and buys with gems. It reports its toggle state to parentView,
 * which keeps the border light and tutorial panel in step.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// BuyMagicItemView里的一个卡片
/// </summary>
public class BuyItemCard : MonoBehaviour
{
    /// <summary>
    /// 商品ID
    /// </summary>
    public int itemProductId;

    /// <summary>
    /// 道具图标
    /// </summary>
    public Image itemIcon;

    /// <summary>
    /// 道具数量图标
    /// </summary>
    public Text countText;

    /// <summary>
    /// 购买花费文本
    /// </summary>
    public Text buyCostText;

    /// <summary>
    /// 动画
    /// </summary>
    public Animator animator;

    public Toggle toggle;

    /// <summary>
    /// 道具名称
    /// </summary>
    public Text magicItemNameText;

    /// <summary>
    /// 父View
    /// </summary>
    public BuyMagicItemView parentView;



    /// <summary>
    /// On each enable the animator and parent view are synced to the toggle's current state, so a
    /// card that is already on shows as selected.
    /// </summary>
    void OnEnable()
    {
        ProductMeta.ItemProduct itemProduct = ProductMeta.itemProducts[itemProductId];
        animator.SetBool("on", toggle.isOn);
        itemIcon.sprite= ResourceCarrier.GetSpriteByName("Props0"+ (int)itemProduct.itemId);
        parentView.OnMagicItemCardToggleValueChanged(this, toggle.isOn);
        buyCostText.text = ((int)itemProduct.gemCost).ToString();
        countText.text = "x" + (int)itemProduct.itemCount;
    }

    /// <summary>
    /// 点击购买按钮
    /// </summary>
    public void OnBuyButtonClicked()
    {
        ProductMeta.ItemProduct itemProduct = ProductMeta.itemProducts[itemProductId];
        int buyCost = (int)itemProduct.gemCost;

        // ChangeGem reports whether the gems were spent; items are added only then, with the
        // product's item id used as the SubMagicItem type.
        if (LocalUser.Instance.ChangeGem(-buyCost))
        {
            SubMagicItem.Type itemId = (SubMagicItem.Type)((int)itemProduct.itemId);

            int itemCountAdd = (int)itemProduct.itemCount;

            SubMagicItem.ChangeMagicItemCount(itemId, itemCountAdd);
        }
    }

    public void OnToggleValueChanged(bool isOn)
    {
        animator.SetBool("on", isOn);
        // The name text changes only when a card turns on, so it keeps the name of the last
        // selected card.
        if (isOn)
        {
            magicItemNameText.text = TextManager.GetLocalizedText("magic_item_" + (int)ProductMeta.itemProducts[itemProductId].itemId + "_name");
        }
        this.parentView.OnMagicItemCardToggleValueChanged(this, isOn);
    }
}
