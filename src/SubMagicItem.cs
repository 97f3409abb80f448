/*
 * Binds magic item kinds to item IDs made of the prefix plus the enum number, so MagicItem2 maps
 * to "magic_item_2"; these IDs key the counts kept in LocalUser. Create loads a prefab named after
 * the enum member. The MagicItem hooks fade the battle panel on creation and deduct one item after
 * launch.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SubMagicItem : MagicItem
{
    private const string kItemIdMagicItemPrefix = "magic_item_";

    // 道具类型
    public enum Type
    {
        None = 0,
        MagicItem1 = 1,
        MagicItem2 = 2,
        MagicItem3 = 3,
    }
    
    public Type type;

    public static bool IsMagicItemId(string itemId)
    {
        // Checks only the length and that the text after the prefix's length parses as an int; the
        // leading characters are not compared with the prefix.
        if (itemId.Length < kItemIdMagicItemPrefix.Length)
            return false;
        int type;
        if (!int.TryParse(itemId.Substring(kItemIdMagicItemPrefix.Length), out type))
            return false;
        return true;
    }

    /// <summary>
    /// 创建道具
    /// </summary>
    /// <param name="type">道具种类</param>
    /// <param name="parent">父节点</param>
    public static SubMagicItem Create(Type type, Transform parent)
    {
        var itemPrefatbName = type.ToString();
        var gameObj = Instantiate(DynamicResourceManager.GetPrefab(itemPrefatbName), parent);
        var item = gameObj.GetComponent<SubMagicItem>();
        item.type = type;
        return item;
    }

    // 获取魔法道具的数量
    public static int GetMagicItemCount(Type type)
    {
        return LocalUser.Instance.GetItemCount(kItemIdMagicItemPrefix + (int)type);
    }

    // 修改魔法道具数量
    public static void ChangeMagicItemCount(Type type, int change)
    {
        LocalUser.Instance.ChangeItemCount(kItemIdMagicItemPrefix + (int)type, change);
    }

    public static string GetItemMetaIdByType(Type type)
    {
        return kItemIdMagicItemPrefix + (int)type;
    }

    // 根据道具 item Id 获取道具类型
    public static Type GetItemTypeByMetaId(string metaId)
    {
        // IDs that are too short or non-numeric give None. Any parsed number is cast even if it
        // has no named member, so "magic_item_7" gives (Type)7.
        if (metaId.Length < kItemIdMagicItemPrefix.Length)
            return 0;
        int type;
        if (!int.TryParse(metaId.Substring(kItemIdMagicItemPrefix.Length), out type))
            return 0;
        return (Type)type;
    }

    public override void OnCreate(CallFunctionUtils.CallFunction callback)
    {
        Singleton<BattleUI>.Instance.RunBlackPanelFade(0, 0.6f);
        var magicItemCreate = Instantiate(DynamicResourceManager.GetPrefab("MagicItemCreate"), transform.parent);
        magicItemCreate.transform.localPosition = Vector3.zero;
        // The callback fires after 0.6 s, the same time passed to the panel fade above.
        CallFunctionUtils.CallDelay(this, 0.6f, callback);
    }

    public override ShooterBehaviour.LineType GetLineType()
    {
        return ShooterBehaviour.LineType.MagicItem;
    }

    protected override void AfterLaunch()
    {
        // One item of this kind is deducted per launch.
        ChangeMagicItemCount(type, -1);
        var param = new Dictionary<string, string>();
        param.Add("item_id", kItemIdMagicItemPrefix + (int)type);
        param.Add("level_id", Singleton<Battle>.Instance.levelId.ToString());
    }

    protected override BubbleBox.RemoveScoreType GetRemoveScoreType()
    {
        return BubbleBox.RemoveScoreType.MagicItem;
    }
}
