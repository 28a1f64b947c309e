namespace TorchItemDef
{
    /// <summary>
    /// Which icon template (TorchItemManager._itemIconTemplates) an item icon is built from.
    /// </summary>
    public enum ItemIconType
    {
        IconType_Inven = 0,
        IconType_Shop,
        IconType_Reward,
        IconType_VIP,
        IconType_ItemBible,
        IconType_ItemBibleSet,
        IconType_BossReward,
        IconType_GuildTowerUpgrade
    }
}
