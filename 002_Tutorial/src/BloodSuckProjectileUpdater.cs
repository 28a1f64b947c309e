/*
 * A projectile that speeds up toward its target so it arrives near _arriveTime seconds after
 * launch. When it touches that target, it changes the target's hp as a Debuff_AddHP hit, either
 * through a server request or directly, and then removes itself. Initialize must run to hook every
 * TriggerDetector under the object to HandleCollision; if there are none, it logs a warning and no
 * contact is ever seen. Start drops the projectile at once if it has no target or owner.
 */
using UnityEngine;

public class BloodSuckProjectileUpdater : ProjectileBase
{
    public float _arriveTime = 1.0f;

    private float _speed = 0f;

    private float _elpaseTime = 0f;

    public override void Initialize(TorchCharacterController.DamageType damageType, int damage, Transform owner, Transform target,
        uint skillIndex, uint comboIndex, TorchCharacterController.HitStatusAttr attr = null, Transform socket = null, bool critical = false, bool isChargeAttack = false, 
        float chargePct = 0f, float speedModifier = 1f, bool syncWithDamage = false, bool considerHeight = false)
    {
        base.Initialize(damageType, damage, owner, target, skillIndex, comboIndex, attr, socket, critical, isChargeAttack, chargePct, speedModifier, syncWithDamage, considerHeight);

        TriggerDetector[] triggerDetectors = transform.GetComponentsInChildren<TriggerDetector>();

        if (null == triggerDetectors || triggerDetectors.Length == 0)
        {
            DebugConsole.LogWarning("can`t detect projectile collision. attach TriggerDetector script in one of children");
            return;
        }

        foreach (TriggerDetector triggerDetector in triggerDetectors)
        {
            // Removing the handler before adding it keeps one subscription per detector even if
            // Initialize runs again on the same object.
            triggerDetector.EvtCollisionTrigger -= HandleCollision;
            triggerDetector.EvtCollisionTrigger += HandleCollision;
        }
    }

	// Use this for initialization
	void Start () 
    {
        if (null == _target || null == _Owner)
        {
            Destroy(gameObject);
            return;
        }

        _speed = 0f;
	}
	
	// Update is called once per frame
	void Update () 
    {
        Vector3 dir = _target.transform.position - transform.position;
        float distToTravel = dir.magnitude;

        // Acceleration is worked out again each frame from the remaining distance and time. With
        // 10 units left, _arriveTime 1 and nothing elapsed, it is 20; after a 0.1 s frame the
        // speed is 2, so the step is 0.2 units.
        float acceleration = 2 * distToTravel / (_arriveTime * _arriveTime - _elpaseTime * _elpaseTime);

        _elpaseTime += Time.deltaTime;

        _speed = acceleration * _elpaseTime;

        Vector3 prePos = transform.position;

        // Snapping to the target when the step would pass it keeps the projectile from
        // overshooting.
        if (_speed * Time.deltaTime > distToTravel)
        {
             transform.position = _target.position;
            
        }
        else
        {
            transform.position += _speed * Time.deltaTime * dir.normalized;
        }
	}


    void HandleCollision(Collider other)
    {
        // Contacts with anything but the target are ignored, and the flight goes on.
        if (other.gameObject.transform != _target)
        {
            return;
        }
            

        TorchCharacterController otherController = other.transform.GetComponent<TorchCharacterController>();
        if (null != otherController)
        {
            if (otherController.GetCharState() == TorchCharacterController.eCharState.e_Dead)
            {
                // ignore
            }
            else
            {
                // Under server control, the request is sent only when the target carries
                // TorchPCLocalController; otherwise the hp is changed directly here.
                if (JDConfig.Instance.IsServerControl())
                {
                    if (null != other.transform.GetComponent<TorchPCLocalController>())
                    {
                        Network.Instance.SendBloodSuckChangeHpReq(otherController.GetObjectId(), this._skillIndex, this._comboIndex, (uint)_damage);
                    }
                 }
                else
                {
                    otherController.ChangeHp(null, _damage, false, _damageType, TorchCharacterController.DebuffType.Debuff_AddHP, -1);
                }
            }
        }

        // Reached on every touch of the target, including a dead target or one without
        // TorchCharacterController.
        Destroy(gameObject);
    }
}
