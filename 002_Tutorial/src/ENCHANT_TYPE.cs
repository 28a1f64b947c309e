/// <summary>
/// How an enchant is paid: gold, gems, or up to the maximum level at once.
/// </summary>
public enum ENCHANT_TYPE
{
	normal,
	gem,
	max_level
}
