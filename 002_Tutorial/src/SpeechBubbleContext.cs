using System;

/// <summary>
/// What one speech bubble shows: the string-table key of its text, the side its tail points from
/// and the widest its text may grow.
/// </summary>
public class SpeechBubbleContext
{
	public enum Dir
	{
		TOP_LEFT,
		TOP_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_RIGHT,
	}

	public string key;
	public Dir dir = Dir.BOTTOM_LEFT;
	public float maxWidth = 400f;

	public static Dir ParseDir(string dir)
	{
		return (Dir)Enum.Parse(typeof(Dir), dir, true);
	}
}
