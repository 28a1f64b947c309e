using obritia.Game;

/// <summary>
/// The guild tower battle in progress: the floor entered, and the defending character whose copy
/// the player fights (its name and full info, taken when it spawns).
/// </summary>
public class TowerContext : MonobehaviourSingleton<TowerContext>
{
	public int floor;
	public string user_name;
	public CharacterTotalInfo character_info;
}
