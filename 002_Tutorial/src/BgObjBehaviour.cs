/*
 * Controls a usable background object. It registers with BgObjectManager in Awake and leaves in
 * OnDestroy. Update polls the local player's distance and calls Use once the player is closer than
 * the collider's larger horizontal size plus 1 unit. Use marks the object used and dead, plays the
 * opening clip forward and turns off its light and particles. Simulated_Use jumps straight to the
 * clip's end, and Regen plays the clip backward and restores the effects. Without server control,
 * a positive _regenTimeInSec schedules Regen after that many seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BgObjBehaviour : TorchCharacterController
{
    /// <summary>
    /// 625 is 25 squared, so a player farther than 25 units is polled less often.
    /// </summary>
    private const float maxSqrDistViewRange = 625.0f;

    public AudioClip[] _useSoundClips;
    public AnimationClip _openingClip;
    public int _regenTimeInSec;
    public bool _playOpenAnim = true;

    protected bool _isUsed = false;
    protected Transform _localPC;

    private float thresholdDist = 0.0f;
    private float _checkTime = 0.0f;

    protected override void Awake()
    {
        BgObjectManager.Instance.AddBgObject(this);
    }

	protected override void OnDestroy()
	{
        base.OnDestroy();

        BgObjectManager.Instance.RemoveBgObject(this);
    }

    protected override void Start()
    {
        SetTeamID(TeamID.e_BgObject);
        _openingClip.wrapMode = WrapMode.ClampForever;
        // For a collider 2 wide and 4 deep, the threshold is 5, and Use fires when the squared
        // distance drops below 25.
        thresholdDist = Mathf.Max(GetComponent<Collider>().bounds.size.x, GetComponent<Collider>().bounds.size.z) + 1.0f;
    }

    void Update()
    {
        // The threshold stays 0 until Start runs, so Update does nothing before then.
        if (thresholdDist < 0.01f)
            return;

        if (_isUsed)
            return;

        // _checkTime is not reset while the player is in range, so polling then happens every
        // frame until Use succeeds.
        _checkTime -= Time.deltaTime;
        if (_checkTime > 0.01f)
            return;

        _localPC = ObjectManager.Instance.GetLocalPC();
        if (null != _localPC)
        {
            float sqrDist = (transform.position - _localPC.position).sqrMagnitude; 
            if (sqrDist < thresholdDist * thresholdDist)
            {
                if (Use(_localPC))
                {
                    if(JDConfig.Instance.IsServerControl())
                        Network.Instance.SendUseObject(GetObjectId());

                    if (_useSoundClips.Length > 0)
                        PlaySound(_useSoundClips[Random.Range(0, _useSoundClips.Length)]);
                }
            }
            else
                _checkTime = sqrDist > maxSqrDistViewRange ? 3.0f : 0.3f;
        }
        else
            _checkTime = 4.0f;
    }

    IEnumerator RegenObject()
    {
        yield return new WaitForSeconds(_regenTimeInSec);
        Regen();
    }

    public virtual bool Use(Transform pcChar)
    {
        if (_isUsed)
            return false;

        _isUsed = true;
        // The dead state comes before ReCheckAutoTarget so the player's auto target moves off this
        // object.
        _charState = eCharState.e_Dead;

        ObjectManager.Instance.GetLocalPCController().ReCheckAutoTarget();

        if (_playOpenAnim)
        {
            Animation anim = GetComponent<Animation>();
            // The Animation may sit on a child instead of this object.
            if (null == anim)
                anim = transform.GetComponentInChildren<Animation>();

            if (null != anim)
            {
                anim[_openingClip.name].time = 0;
                anim[_openingClip.name].speed = 1.0f;
                anim.Play(_openingClip.name);
            }
        }

        showEffect(false);

        // Under server control, no regen is scheduled from here.
        if (!JDConfig.Instance.IsServerControl())
        {
            if (_regenTimeInSec > 0)
                StartCoroutine("RegenObject");
        }

        return true;
    }

    public bool IsUsed()
    {
        return _isUsed;
    }

    public virtual void Simulated_Use()
    {
        _isUsed = true;
        _charState = eCharState.e_Dead;

        ObjectManager.Instance.GetLocalPCController().ReCheckAutoTarget();

        if(_playOpenAnim)
        {
            GetComponent<Animation>()[_openingClip.name].speed = 1.0f;
            // Starting 0.01 s before the end shows the final open pose at once without replaying
            // the opening.
            GetComponent<Animation>()[_openingClip.name].time = (GetComponent<Animation>()[_openingClip.name].length - 0.01f);
            GetComponent<Animation>().Play(_openingClip.name);
        }

        showEffect(false);

    }

    public virtual void Regen()
    {
		if (!_isUsed) return;


        _isUsed = false;
        _charState = eCharState.e_Idle;

        if(_playOpenAnim)
        {
            // Speed -1 from the clip's end plays the opening backward, which closes the object.
            GetComponent<Animation>()[_openingClip.name].speed = -1.0f;
            GetComponent<Animation>()[_openingClip.name].time = GetComponent<Animation>()[_openingClip.name].length;
            GetComponent<Animation>().Play(_openingClip.name);
        }

        showEffect(true);

        StartCoroutine("CheckForAutomaticUse");
    }

    private void showEffect(bool show)
    {
        // Each of the three lookups takes the first matching component on this object or its
        // children, and any of them may be absent.
        Light effectLight = transform.GetComponentInChildren<Light>() as Light;
        ParticleEmitter effectParticle = transform.GetComponentInChildren<ParticleEmitter>() as ParticleEmitter;
        ParticleRenderer effectRenderer = transform.GetComponentInChildren<ParticleRenderer>() as ParticleRenderer;

        if (null != effectLight)
            effectLight.enabled = show;

        if (null != effectParticle)
            effectParticle.enabled = show;

        if (null != effectRenderer)
            effectRenderer.enabled = show;
    }
}
