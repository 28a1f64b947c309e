namespace TorchItemDef
{
    /// <summary>
    /// Item types of the item table that the code handles by itself.
    /// </summary>
    public enum ItemID : uint
    {
        Common_PCEnergy = 900007,
        Common_PCTicket = 900008,
        Common_HP_Potion = 1700000,
        Common_MP_Potion = 1800000
    }
}
