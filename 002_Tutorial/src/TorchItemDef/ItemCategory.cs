namespace TorchItemDef
{
    /// <summary>
    /// The category column of the item table. The equipped slots run from Weapon to Seal, the
    /// clothes from Helmet to Boots (Cloth_* name the same slots), the jewels from RedGem to
    /// BlackPearl.
    /// </summary>
    public enum ItemCategory
    {
        None = 0,
        Weapon = 1,
        Helmet = 2,
        Chest = 3,
        Cloak = 4,
        Boots = 5,
        Cloth_Hair = Helmet,
        Cloth_Body = Chest,
        Cloth_Gloves = Cloak,
        Cloth_Boots = Boots,
        Amulet = 6,
        Ring = 7,
        Talisman = 8,
        Wing = 9,
        Seal = 10,
        PassTicket = 11,
        AvatarWeapon = 12,
        AvatarCostume = 13,
        RedGem = 14,
        Jewel_Garnet,
        Jewel_Ruby,
        Jewel_Zircon,
        Jewel_Topaz,
        Jewel_Emerald,
        Jewel_Opal,
        Jewel_Sapphire,
        Jewel_Amethyst,
        Jewel_Diamond,
        BlackPearl,
        Rune,
        Unidentified,
        HealthPotion,
        ManaPotion,
        BuffBall,
        EXP_item,
        Materials,
        GachaTicket,
        GachaTicket_Select,
        Discount_Ticket,
        Gold,
        Gem,
        FriendPoint,
        MaxValue
    }
}
