/*
 * Picks one of four class icons by shifting a UIButton's material texture offset sideways. It
 * remembers the class so that the icon is applied again whenever the object is re-enabled.
 */
using UnityEngine;

public class ClassIconSelector : MonoBehaviour {
	
	uint	_classType;
	
	void OnEnable()
	{
		if(_classType > 0)
		{
			Show(_classType);
		}
	}
	
	public void Show(uint classType)
	{
		_classType = classType;
		
		UIButton	btn = transform.GetComponent<UIButton>();
		
		if(null == btn)
			return;
		
		Material	skinMat = btn.GetComponent<Renderer>().material;
		
		// Each known class selects a quarter-width column: Rook 0, Striker 0.25, Magician 0.5,
		// Dawn 0.75. Any other value leaves the offset unchanged.
		switch(classType)
		{
		case (uint)obritia.Common.CharacterClass.e_Striker:
			skinMat.SetTextureOffset("_MainTex", new Vector2(0.25f, 0.0f));
			break;

		case (uint)obritia.Common.CharacterClass.e_Rook:
			skinMat.SetTextureOffset("_MainTex", new Vector2(0, 0.0f));
			break;
			
		case (uint)obritia.Common.CharacterClass.e_Magician:
			skinMat.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.0f));
			break;
			
		case (uint)obritia.Common.CharacterClass.e_Dawn:
			skinMat.SetTextureOffset("_MainTex", new Vector2(0.75f, 0.0f));
			break;
			
		default:
			break;
		}
	}
}
