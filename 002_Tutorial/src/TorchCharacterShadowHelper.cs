/*
 * Forwards the camera's OnPreCull and OnPostRender callbacks to the TorchCharacterShadow on its
 * parent, and looks that component up again on each call.
 */
using UnityEngine;

[AddComponentMenu("")]
public class TorchCharacterShadowHelper : MonoBehaviour
{
	//---------------
   void OnPreCull()
	{
		TorchCharacterShadow weightMark = transform.parent.GetComponent<TorchCharacterShadow>() ;
		weightMark.OnPreCull() ;
	}
	
	void OnPostRender ()
	{
		TorchCharacterShadow weightMark = transform.parent.GetComponent<TorchCharacterShadow>() ;
		weightMark.OnPostRender();
	}
}
