/// <summary>
/// Which way MessageDisplay stacks its lines.
/// </summary>
public enum BuildDirection
{
	TopToBottom,
	BottomToTop
}
