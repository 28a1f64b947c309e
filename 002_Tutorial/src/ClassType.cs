/// <summary>
/// The classes of the labyrinth's other players; a value less one is the class icon's tile.
/// </summary>
public enum ClassType
{
	Guardian = 1,
	Paladin,
	Hacker,
	Assassin
}
