namespace TorchItemDef
{
    /// <summary>
    /// The class an item or a character belongs to; the values are those of
    /// TorchRaceContext.eRaceID for the player classes.
    /// </summary>
    public enum CharClass
    {
        Unknown = 0,
        // an item of class 0 is bound to no class: every class may use it
        All = Unknown,
        NB = Unknown,
        Warrior = 1,
        Kunoichi = 2,
        DevilHunter = 3,
        Shaman = 4,
        Savage = 5,
        Max = 6
    }
}
