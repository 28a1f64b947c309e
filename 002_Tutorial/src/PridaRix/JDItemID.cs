namespace PridaRix
{
	/// <summary>
	/// Item types of the currencies that a product's price is paid in (ProductInfo.priceInfo.priceItemType);
	/// the same ids JDGameData reads the player's stacks under.
	/// </summary>
	public static class JDItemID
	{
		public const uint Gold			= 900005;
		public const uint Gem			= 900006;
		public const uint Energy		= 900007;
		public const uint DCoin			= 3900101;
		public const uint GachaTicket	= 4040000;
	}
}
