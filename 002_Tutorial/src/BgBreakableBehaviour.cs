/*
 * Turns a background prop into a breakable target. At start, Init runs, then the object joins the
 * background-object team and shows only its intact mesh. A hit from the local player, or a kill
 * credited to anyone else, calls BreakIt. BreakIt starts one break sequence that swaps in the
 * broken pieces and plays the effect, animation and sound. The sequence may also damage nearby
 * characters, then drops an item and destroys the object. SetActiveBreakState switches between
 * intact and broken visuals and keeps BreakObjectManager's list in step with that switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SecureTypeForUnity;

public class BgBreakableBehaviour : TorchCharacterController
{
    public Transform _staticObj;
    public bool _isBreaked = false;
    public AudioClip[] _breakSounds;
    public Transform _breakEffect;
    public HitStatusAttr _hitStatusAttr;
    public bool _isContainedBlockingCollision = false;

    /// <summary>
    /// Area damage on break runs only when this is above Mathf.Epsilon, so the default of -1 turns
    /// it off.
    /// </summary>
    public float _damageDealRadius = -1.0f;
    public int _damageToDeal = 200;
    public bool _applyBreakFadeOut = false;
    public bool _isDropable = true;

    /// <summary>
    /// The override does not call base.Awake, so the base class's Awake logic does not run for this
    /// type.
    /// </summary>
    protected override void Awake()
    {
    }

    protected override void Start()
    {
        // Init runs first so subclasses can set up object id and HP before the team and visual
        // state are applied.
        Init();

        SetTeamID(TeamID.e_BgObject);
        SetActiveBreakState(false);
    }

    protected virtual void Init()
    {
    }

    protected virtual bool isStaticObj(Transform trans)
    {
        return _staticObj == trans;
    }

    /// <summary>
    /// Children picked out by isStaticObj get the opposite state of every other child. For example,
    /// false shows the intact mesh and hides all broken pieces, while true does the reverse.
    /// </summary>
    protected void SetActiveBreakState(bool bActive)
    {
        {
            Transform childTrans;
            for (int iChild = 0; iChild < transform.childCount; iChild++)
            {
                childTrans = transform.GetChild(iChild);
                if (!isStaticObj(childTrans))
                    childTrans.gameObject.SetActive(bActive);
                else
                    childTrans.gameObject.SetActive(!bActive);
            }
        }

        if (null != _breakEffect)
        {
            _breakEffect.gameObject.SetActive(bActive);
            if (bActive)
            {
                // Each emitter under the break effect fires one burst only when the broken state
                // is switched on.
                ParticleEmitter[] emitters = _breakEffect.GetComponentsInChildren<ParticleEmitter>();
                foreach (ParticleEmitter emitter in emitters)
                    emitter.Emit();
            }
        }

        if (bActive)
            BreakObjectManager.Instance.Add(this);
        else
            BreakObjectManager.Instance.Remove(this);
    }

    /// <summary>
    /// Only a hit whose attacker is the local player's transform can start the break, and under
    /// server control that hit is also sent to the server. Returns true only when this call started
    /// the break; in any other case, including a repeat hit after the break, it returns false.
    /// </summary>
    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY)
    {
        Transform pcTrans = ObjectManager.Instance.GetLocalPC();
        bool bBreakit = false;

        TorchPCLocalController controller = pcTrans.GetComponent<TorchPCLocalController>();
        if (null != controller)
        {
            if (attacker == pcTrans)
            {
                if (BreakIt(true))
                {
                    if(JDConfig.Instance.IsServerControl())
                        Network.Instance.SendHitReq(controller, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical);

                    bBreakit = true;
                }
            }

            // If the player was auto-targeting this object, the auto target is set again so it
            // moves off the prop.
            if (controller.GetCurrentAutoTarget() == this.transform)
                controller.SetAutoTarget(15.0f);
        }

        return bBreakit;
    }

    /// <summary>
    /// Kills by the local player already broke the object through ProcessHit_Local, so only other
    /// killers trigger BreakIt here, with isLocalHit false so no area damage is dealt.
    /// </summary>
    public override void Kill(Transform attacker, Vector3 attackPos)
    {
        base.Kill(attacker, attackPos);
        if (attacker != ObjectManager.Instance.GetLocalPC())
            BreakIt(false);
    }

    public bool BreakIt(bool isLocalHit)
    {
        // The dead state works as a once-only guard. It is set on the coroutine's first step,
        // which runs before StartCoroutine returns, so a second call here returns false.
        if (_charState == eCharState.e_Dead)
            return false;

        // The object is removed from the manager here, and the coroutine's
        // SetActiveBreakState(true) then adds it back.
        BreakObjectManager.Instance.Remove(this);
        StartCoroutine("Process_BreakObj", isLocalHit);
        return true;
    }

    IEnumerator Process_BreakObj(bool isLocalHit)
    {
        _charState = eCharState.e_Dead;
        _isBreaked = true;

        ObjectManager.Instance.GetLocalPCController().ReCheckAutoTarget();
        SetActiveBreakState(true);

        // ClampForever holds the last frame, so the broken pose stays after the clip ends.
        GetComponent<Animation>().clip.wrapMode = WrapMode.ClampForever;
        GetComponent<Animation>().Play();



        // Props that block movement trigger a path rescan so characters can walk through the gap.
        if (_isContainedBlockingCollision)
            ObjectManager.Instance.RescanPathCollision();

        if (_breakSounds != null && _breakSounds.Length > 0)
            AudioManager.Instance.Play3DSound(_breakSounds[Random.Range(0, _breakSounds.Length)], transform.position, 1.0f, Random.Range(0.98f, 1.02f));

        // Only the client that landed the hit deals area damage, using the character layer mask
        // within _damageDealRadius.
        if (isLocalHit && _damageDealRadius > Mathf.Epsilon)
        {
            Collider[] cols = Physics.OverlapSphere(transform.position, _damageDealRadius, charLayerMask);
            foreach (Collider hit in cols)
            {
                TorchCharacterController charController = hit.transform.GetComponent<TorchCharacterController>();
                if (null == charController)
                    continue;

                TorchCharacterController.eCharState charState = charController.GetCharState();
                if (IsKnockdowned() || charState == eCharState.e_Dead)
                    continue;

                charController.ProcessHit_Local_ByObj(transform, DamageType.Damage_Physical, _damageToDeal, _hitStatusAttr);
            }
        }

        // The item drops 0.1 s in, and the next wait subtracts that 0.1 s. For a 1.2 s clip, the
        // drop happens at 0.1 s and the sequence continues at 1.2 s.
        yield return new WaitForSeconds(0.1f);

		if (_isDropable)
			TorchItemManager.Instance.DropItemToStage(ProtoLevelSceneHandler.Instance._levelConfig._dropBoxIdByMobGrade[0], transform.position);

		yield return new WaitForSeconds(GetComponent<Animation>().clip.length - 0.1f);

        // Over 1.5 s, alpha eases from 1.0 to 0.1 on every active child that has a Renderer,
        // updated once per frame. For example, at 0.75 s the alpha is 0.55.
        if (_applyBreakFadeOut)
        {
            float fadeOutTime = 1.5f;
            float accumTime = 0.0f;
            float alpha = 1.0f;
            while (accumTime < fadeOutTime)
            {
                yield return null;
                accumTime += Time.deltaTime;
                float ratio = accumTime / fadeOutTime;
                alpha = Mathf.Lerp(1.0f, 0.1f, ratio);

                for (int iChild = 0; iChild < transform.childCount; iChild++)
                {
                    Transform meshTransform = transform.GetChild(iChild);
                    if (false == meshTransform.gameObject.activeSelf)
                        continue;

                    if (null == meshTransform.GetComponent<Renderer>())
                        continue;

                    Color meshColor = meshTransform.GetComponent<Renderer>().material.color;
                    meshColor.a = alpha;
                    meshTransform.GetComponent<Renderer>().material.color = meshColor;
                }
            }


            // Removal goes through ObjectManager first, and Destroy is called directly only when
            // that returns false. Without the fade, that Destroy is delayed by 1 s.
            if (!ObjectManager.Instance.DestroyObject(GetObjectId()))
                Destroy(transform.gameObject);
        }
        else
            if (!ObjectManager.Instance.DestroyObject(GetObjectId()))
                Destroy(transform.gameObject, 1.0f);
    }
}
