/*
 * Places a damage zone at the owner's feet for a duration read from the owner's skill data, then
 * destroys itself. On the local player's copy only, the zone repeatedly hits characters within a
 * radius during that time. Initialize does all the setup and must be called. Unlike the base, it
 * clears target and socket, so the base LateUpdate neither chases nor follows a socket. Each
 * character is hit at most once per zone.
 */
using UnityEngine;
using System.Collections;

public class GroundStickyProjectileUpdater : ProjectileBase {
	public float	_affectRadii = 1.6f;

	float					_affectDuration;
	TorchPCLocalController	_localPCController;
	private System.Collections.Generic.List<Transform> _targetList		= new System.Collections.Generic.List<Transform>();

	public override void Initialize(	TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target
										, uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr, Transform socket, bool critical
										, bool isChargeAttack, float chargePct, float speedModifier, bool syncWithDamage, bool considerHeight = false ) {
		_damageType = damageType;
		_damage = damage;
		_Owner = owner;
		// Nulled so ProjectileBase.LateUpdate leaves the zone where it was placed.
		_target	= null;
		_Socket = null;
		_skillIndex = skillIndex;
		_comboIndex	= comboIndex;
		_speedModifier = speedModifier;
		_critical = critical;

		setHitStatusAttr(owner, skillIndex, attr);

		_skillStartPos 		= owner.position;
		_skillStartRotY		= owner.rotation.eulerAngles.y;

		_needToSyncWithDamage = syncWithDamage;

		base.transform.position = _skillStartPos;

		// Duration defaults to 1 second; for a local or simulated player it is taken from Arg1 of
		// the owner's skill level data.
		float affectDuration = 1.0f;
		_localPCController = _Owner.GetComponent<TorchPCLocalController>();
		if( null!=_localPCController ) {
			affectDuration = _localPCController._skillList[(int)skillIndex]._levelData.Arg1;

		} else {
			TorchPCSimulatedController tspController = _Owner.GetComponent<TorchPCSimulatedController>();
			if( null!=tspController ) {
				affectDuration	= tspController._skillList[(int)skillIndex]._levelData.Arg1;
			}
		}
		_affectDuration = affectDuration;

		// Only the local player's instance deals damage; other copies are visual and simply time
		// out.
		if( _Owner == ObjectManager.Instance.GetLocalPC() ) {
			base.StartCoroutine( Process_DetectEnemies() );
		}
		Destroy(transform.gameObject, _affectDuration);
	}

	IEnumerator Process_DetectEnemies() {
		float accumTime = 0.0f;

		_targetList.Clear();

		TorchPCLocalController pcController = _Owner.GetComponent<TorchPCLocalController>();
		bool isCampaignLocalAttacker = (JDConfig.Instance.IsSingleNormal() && null != pcController);

		while( accumTime < _affectDuration ) {
			Collider[] cols = Physics.OverlapSphere(base.transform.position, _affectRadii, TorchCharacterController.charLayerMask);
			foreach(var hit in cols) {
				TorchCharacterController controller = hit.transform.GetComponent<TorchCharacterController>();
				if(		controller != null
					&&	TorchCharacterController.eCharState.e_Dead != controller.GetCharState() ) {
					uint targetObjectId = controller.GetObjectId();

					TorchCharacterController ownerController = _Owner.GetComponent<TorchCharacterController>();
					if( null!=ownerController && false==controller.IsValidAttackTarget(ownerController, _damageType) ) {
						continue;
					}

					bool isDuplicatedHit = false;
					// Unlike the falling variant, repeats are always skipped here.
					for( int i=0; i<_targetList.Count; i++ ) {
						if( hit.transform == _targetList[i] ) {
							isDuplicatedHit = true;
							break;
						}
					}
					if( isDuplicatedHit ) {
						continue;
					}


					// This Initialize does not set the charge multiplier, so it stays 1.0 unless
					// UpdateChargeDamageRatio changed it. Adding 0.5 before the cast rounds the
					// result: 0.6 × 126 = 75.6, plus 0.5 is 76.1, which gives 76.
					int damage = (int)(_chargeDamageMultiplier * ownerController.CalcAttack((int)_skillIndex, _damage) + 0.5f);

					float pushRotation = _skillStartRotY;
					if( _pushFromAttackPosToTarget ) {
						Vector3 targetDir = (hit.transform.position - base.transform.position);
						targetDir.y = 0;

						Quaternion attackRot = Quaternion.LookRotation(targetDir);
						pushRotation = attackRot.eulerAngles.y;
					}

					if( isCampaignLocalAttacker && null!=_callBack_PreHitTarget ) {
						_callBack_PreHitTarget(controller, (int)_skillIndex, (int)_comboIndex);
					}
					bool isHit = controller.ProcessHit_Local(_Owner, _skillIndex, _comboIndex, 0, _damageType, damage, _applyAttr, true, _critical
 																,SkillStartPos, pushRotation);

					if( isHit ) {
						if( null!=pcController && false==_applyAttr.doNotApplyDamage ) {
							pcController.AddRageCount(1);

							if( isCampaignLocalAttacker && null!=_callBack_HitSuccess ) {
								_callBack_HitSuccess(pcController, controller, (int)_skillIndex, (int)_comboIndex, 0, _critical);
							}
						}
					}

					// Only the first target processed can take a critical hit.
					_critical	= false;

					_targetList.Add(hit.transform);
				}
			}
			// The zone sweeps about five times per second.
			yield return new WaitForSeconds(0.2f);

			accumTime += Time.deltaTime;
		}
	}

}
