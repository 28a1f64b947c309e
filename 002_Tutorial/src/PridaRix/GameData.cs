namespace PridaRix
{
	public class GameData
	{
		/// <summary>
		/// The playable classes, numbered as the character's classType.
		/// </summary>
		public enum ClassTypeVal
		{
			WARRIOR		= 1,
			ARCHER		= 2,
			ASSASSIN	= 3,
			WIZARD		= 4,
			DEATHKNIGHT	= 5,
		}
	}
}
