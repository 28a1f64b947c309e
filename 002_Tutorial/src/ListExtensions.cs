using System.Collections.Generic;

/// <summary>
/// Shuffle: puts a list in a random order in place (Fisher-Yates, with the engine's Random).
/// </summary>
public static class ListExtensions
{
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; --i)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}
}
