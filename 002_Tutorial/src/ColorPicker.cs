using UnityEngine;

/// <summary>
/// On a ground object: the colour that a character's blob shadow takes where it stands on it.
/// </summary>
public class ColorPicker : MonoBehaviour
{
	public Color _pickColor = Color.white;
}
