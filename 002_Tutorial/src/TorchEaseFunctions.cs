/// <summary>
/// Easing from start to end as value runs from 0 to 1.
/// </summary>
public static class TorchEaseFunctions
{
	public static float easeInQuad(float start, float end, float value)
	{
		// end becomes the distance to travel, so each curve gives start at value 0 and end at
		// value 1.
		end -= start;
		return end * value * value + start;
	}

	public static float easeOutQuad(float start, float end, float value)
	{
		end -= start;
		return -end * value * (value - 2) + start;
	}

	public static float easeInCubic(float start, float end, float value)
	{
		end -= start;
		return end * value * value * value + start;
	}

	public static float easeOutCubic(float start, float end, float value)
	{
		// This runs the cube from -1 to 0. For example, start 0, end 10 and value 0.5 give
		// 10*(-0.125+1) = 8.75.
		value--;
		end -= start;
		return end * (value * value * value + 1) + start;
	}
}
