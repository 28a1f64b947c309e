/// <summary>
/// Item types of the consumables a stage can be started with.
/// </summary>
public static class BaseItem
{
	public const uint HP_POTION_TYPE = 1700000;
	public const uint MP_POTION_TYPE = 1800000;
	public const uint EXP_BOOST_TYPE = 2100000;
	public const uint SPEED_BOOST_TYPE = 2200000;
}
