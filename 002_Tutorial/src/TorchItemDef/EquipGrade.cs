namespace TorchItemDef
{
    /// <summary>
    /// Equipment grades that the evolve rules name, as item grades.
    /// </summary>
    public static class EquipGrade
    {
        public const ItemData.Grade Epic = ItemData.Grade.EPIC;
        public const ItemData.Grade Ancient = ItemData.Grade.ANCIENT;
    }
}
