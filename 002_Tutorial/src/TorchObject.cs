/// <summary>
/// Object types of the result screens' player rows; a value less one is the class icon's tile.
/// </summary>
public class TorchObject
{
	public enum ObjectType
	{
		Warrior = 1,
		Archor,
		Mage,
		Cleric,
		Specialized
	}
}
