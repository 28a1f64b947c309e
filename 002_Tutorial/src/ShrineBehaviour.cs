/*
 * Shrine that, when a player character uses it, fully refills health or mana by adding
 * float.MaxValue, replaces its idle effect with the open effect, and hides its water once the
 * opening clip has run.
 */
using UnityEngine;
using System.Collections;

public class ShrineBehaviour : BgObjBehaviour
{
	[System.Serializable]
	public enum eShrineType
	{
		Health = 0,
		Mana
	}
	public eShrineType _shrineType;

	public Renderer _shrineWaterRenderer;

	public Transform _idleEffect;
	public Transform _openEffect;

	public override bool Use(Transform pcChar)
	{
		// The base Use must accept the use first; a non-player user is then rejected, though the
		// base call has already run.
		if( !base.Use(pcChar) )		return false;

		TorchCharacterController charController = pcChar.GetComponent<TorchCharacterController>();
		if( null == charController || !charController._isPC )		return false;

		StartCoroutine("Process_Disappear");

		if( null != _openEffect )
		{
			if( null != _idleEffect )
			{
				Destroy(_idleEffect.gameObject, 0.0f);
			}
			Instantiate(_openEffect, transform.position, transform.rotation);
		}
		if( _shrineType == eShrineType.Health )
		{
			charController.AddHP(float.MaxValue);
		}
		else if( _shrineType == eShrineType.Mana )
		{
			charController.AddMana(float.MaxValue);
		}

		return true;
	}

	IEnumerator Process_Disappear()
	{
		// Waits the length of the base class's opening clip, so the water disappears when that
		// animation ends.
		yield return new WaitForSeconds(GetComponent<Animation>()[_openingClip.name].length);
		_shrineWaterRenderer.enabled = false;
	}
}
