/*
 * Adds hit points to the breakable prop. Each local-player hit lowers HP or, under server control,
 * is only sent to the server. The hit then either hides the HP bar and breaks the object at zero
 * HP, or shows the bar and plays a hit reaction. Init registers the object for an id before base
 * setup and seeds HP from _initialHp. An optional spawn clip plays with the broken pieces shown
 * and then restores the intact look. An optional life time then breaks the object by itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SecureTypeForUnity;

public class BgHitableBehaviour : BgBreakableBehaviour
{
    public List<Transform> _staticObjs;
    public AnimationClip _hitReacting;
    public AnimationClip _initialSpawn;
    public float _initialHp;
    public float _customLifeTime;

    protected override void Init()
    {
        uint id = ObjectManager.Instance.RegistObject(gameObject);
        // A returned id of 0 is treated as a failed registration, so the current id is kept.
        if (id != 0)
            SetObjectId(id);

        base.Init();

        _MaxHP = _initialHp;
        _currHP = _initialHp;
    }

    protected override void Start()
    {
        base.Start();

        if (null != _initialSpawn)
            StartCoroutine("Process_InitialSpawn");
    }

    IEnumerator Process_InitialSpawn()
    {
        // During the spawn clip the non-static children are shown and the object sits in
        // BreakObjectManager's list; the later false call reverses both.
        SetActiveBreakState(true);
        GetComponent<Animation>().Play(_initialSpawn.name, PlayMode.StopAll);
        yield return new WaitForSeconds(_initialSpawn.length);
        SetActiveBreakState(false);

        if (_customLifeTime > 0.0f)
        {
            yield return new WaitForSeconds(_customLifeTime);
            // A life-time break counts as a local hit, so area damage applies if a radius is set.
            BreakIt(true);
        }
    }

    protected override bool isStaticObj(Transform trans)
    {
        // The inherited single static transform still counts, in addition to the listed ones.
        return _staticObjs.Contains(trans) || (_staticObj == trans);
    }

    public override bool ProcessHit_Local(Transform attacker, uint skillIndex, uint comboIndex, uint hitDetectIndex, DamageType damageType, int damage, HitStatusAttr applyAttr, bool isProjectile, bool isCritical, Vector3 skillStartPos, float skillStartRotY)
    {
        // Stone walls ignore hits and report none.
        if (GetObjectType() == TorchRaceContext.eRaceID.e_StoneWall)
            return false;

        Transform pcTrans = ObjectManager.Instance.GetLocalPC();
        bool bBreakit = false;

        TorchPCLocalController controller = pcTrans.GetComponent<TorchPCLocalController>();
        if (null != controller)
        {
            if (attacker == pcTrans)
            {
                if (!JDConfig.Instance.IsServerControl())
                    ChangeHp(attacker, -damage, isCritical, damageType, applyAttr._debuffContext._debuffType);
                else
                    Network.Instance.SendHitReq(controller, this, skillIndex, comboIndex, hitDetectIndex, skillStartRotY, isCritical);

                if (null == _uiController)
                    _uiController = UIManager.instance.uiCameras[0].camera.GetComponent<UIRootController>();

                // The value is cast to float and then truncated to int, so for example 0.6 HP
                // counts as 0 and breaks the object. Under server control this method changes no
                // HP, so it reads whatever _currHP holds.
                if ((int)(float)_currHP <= 0)
                {
                    _uiController.HideMobHP(transform);
                    if (BreakIt(true))
                        bBreakit = true;
                }
                else
                {
                    _uiController.ShowMobHP(transform);
                    if (_hitReacting)
                        GetComponent<Animation>().CrossFade(_hitReacting.name, 0.0f);
                }
            }

            if (controller.GetCurrentAutoTarget() == this.transform)
                controller.SetAutoTarget(15.0f);
        }

        // Unlike the base class, this returns true for every hit that gets past the stone-wall
        // check, whether or not it broke the object.
        return true;
    }
}
