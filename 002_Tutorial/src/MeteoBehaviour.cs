/*
 * Drops meteors near the local player while toggled on. A coroutine spawns one meteor per interval
 * at a ground point around the player and queues it, and Update handles the oldest queued meteor:
 * it explodes the meteor once the hit-detect time has passed and destroys it once its lifetime has
 * passed. Because Update looks only at the head of the queue, a later meteor is handled no earlier
 * than the frame after the one ahead of it is dequeued. Spawning skips a tick while the player is
 * under auto control, and clearing the level ends the coroutine, which then destroys every queued
 * meteor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MeteoBehaviour : MonoBehaviour
{
	public Transform _meteoPrefab;
	public Transform _meteoExplosionPrefab;

	public float _meteoFallingInterval;
	public float _meteoFallingLifeTime;
	public float _meteoDamageRadii = 3.0f;
	public float _meteoFallingHitDetectTime;
	public float _meteoCamShakeDuration = 3.0f;
	public int _meteoDamage;
	public string _meteoCamShakeName;

	public TorchCharacterController.HitStatusAttr _hitAttr = new TorchCharacterController.HitStatusAttr();

	private Queue<MeteoContext> _meteoQueue = new Queue<MeteoContext>();
	private bool _isMeteoActivated = false;

	public void OnTriggered(object triggerObject)
	{
		// Each trigger flips the state, so triggers alternate between starting and stopping the
		// coroutine. Stopping it by name skips its cleanup, and meteors already queued are left
		// for Update to finish.
		_isMeteoActivated = !_isMeteoActivated;

		if( _isMeteoActivated )
		{
			StartCoroutine("Process_ActivateMeteoDrop");
		}
		else
		{
			StopCoroutine("Process_ActivateMeteoDrop");
		}
	}

	void Update()
	{
		if( _meteoQueue.Count > 0 )
		{
			MeteoContext ctx = _meteoQueue.Peek();
			float pastTime = (Time.time - ctx._meteoCreateTime);

			// Explosion and removal happen on separate frames: the first frame past the hit-detect
			// time explodes, and a later frame past the lifetime dequeues.
			if( pastTime > _meteoFallingHitDetectTime && !ctx._isHitDetected )		// explode
			{
				Instantiate(_meteoExplosionPrefab, ctx._meteoInst.position, ctx._meteoInst.rotation);

				Collider[] colliders = Physics.OverlapSphere(ctx._meteoInst.position, _meteoDamageRadii, TorchCharacterController.charLayerMask);
				foreach(Collider collider in colliders)
				{
					TorchCharacterController charController = collider.transform.GetComponent<TorchCharacterController>();
					if( null != charController )
					{
						// For a player the meteor's position and yaw are passed as the hit origin;
						// other characters get the shorter overload.
						if( charController._isPC )
						{
							charController.ProcessHit_Local(transform, 0, 0, 0,
																	TorchCharacterController.DamageType.Damage_Physical,
																	_meteoDamage,
																	_hitAttr, false, false, ctx._meteoInst.position, ctx._meteoInst.rotation.eulerAngles.y);
						}
						else
						{
							charController.ProcessHit_Local_ByObj(transform, TorchCharacterController.DamageType.Damage_Physical, _meteoDamage, _hitAttr);
						}
					}
				}

				IsometricCameraController camController = Camera.main.GetComponent<IsometricCameraController>();
				if( null != camController )
				{
					camController.AddCamShake_iTweenPath(_meteoCamShakeName, _meteoCamShakeDuration, 0.0f, true);
				}

				// Set so the explosion, damage and camera shake happen once per meteor.
				ctx._isHitDetected = true;
			}
			else if( pastTime > _meteoFallingLifeTime )
			{
				Destroy(ctx._meteoInst.gameObject, 0.0f);
				_meteoQueue.Dequeue();
			}
		}
	}

	Vector3 getMeteoDropPosition()
	{
		// Tries forward, right, back and left offsets of up to 9 units in turn, casting down from 2
		// units above to find ground within 10 units.
		Vector3[] checkDir = new Vector3[]{Vector3.forward, Vector3.right, Vector3.back, Vector3.left};
		for(int i=0; i<4; i++)
		{
			RaycastHit hitInfo;
			if( Physics.Raycast(ObjectManager.Instance.GetLocalPC().position + UnityEngine.Random.Range(0.0f,9.0f)*checkDir[i] + (2.0f*Vector3.up), Vector3.down, out hitInfo, 10.0f, TorchCharacterController.bgLayerMask) )
			{
				return hitInfo.point + 0.1f*Vector3.up;
			}
		}
		// Used when all four rays miss the background: the player's own position, raised 0.1
		// units.
		return ObjectManager.Instance.GetLocalPC().position + 0.1f*Vector3.up;
	}

	IEnumerator Process_ActivateMeteoDrop()
	{
		while( !ProtoLevelSceneHandler.Instance._levelConfig.IsLevelCleared() )
		{
			yield return new WaitForSeconds(_meteoFallingInterval);

			TorchPCLocalController localPCController = ObjectManager.Instance.GetLocalPCController();
			// A skipped tick spawns nothing, and the loop waits a full interval again before the
			// next try.
			if( localPCController != null && localPCController.IsAutoControl() )
			{
				continue;
			}

			MeteoContext ctx = new MeteoContext();
			ctx._meteoInst = Instantiate(_meteoPrefab, getMeteoDropPosition(), transform.rotation) as Transform;
			ctx._meteoCreateTime = Time.time;

			_meteoQueue.Enqueue(ctx);
		}

		// Reached only once the level is cleared, because the loop above has no other exit.
		System.Collections.IEnumerator denum = _meteoQueue.GetEnumerator();
		while( denum.MoveNext() )
		{
			MeteoContext ctx = (MeteoContext)denum.Current;
			if( null != ctx._meteoInst )
			{
				Destroy(ctx._meteoInst.gameObject, 0.0f);
			}
		}
		_meteoQueue.Clear();
	}

	/// <summary>
	/// Per-meteor record: the spawned instance, its spawn time used for both time thresholds, and
	/// whether it has already exploded.
	/// </summary>
	protected class MeteoContext
	{
		public Transform _meteoInst;
		public float _meteoCreateTime;
		public bool _isHitDetected = false;
	}
}
