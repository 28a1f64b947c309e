/*
 * GateManager keeps a list of gates, and each gate adds itself in Awake. Every open or close runs
 * through one Process_Gate coroutine. Awake starts it with the inspector's initial state, and Open
 * and Close restart it unless the gate is already in the requested state. Process_Gate plays a
 * sound and clip and turns off dynamic-obstacle box colliders during the animation, then turns
 * them back on. After opening, only X-ray layer colliders stay enabled. Process_WhenApproached
 * polls every 0.4 s until the approacher is close enough to open the gate, or far enough away and
 * behind it to close it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GateManager : MonobehaviourSingleton<GateManager>
{
    List<GateBehaviour> gate_list = new List<GateBehaviour>();

    public void Start()
    {
        MonobehaviourSingleton<GateManager>.don_destroy_enable = false;
    }

    public void AddGate(GateBehaviour gate)
    {
        gate_list.Add(gate);
    }

    public IEnumerable<GateBehaviour> GateEnumator()
    {
        foreach (GateBehaviour gate in gate_list)
        {
            // Destroyed gates compare equal to null and are skipped.
            if (gate != null)
                yield return gate;
        }
    }
}


public class GateBehaviour : MonoBehaviour
{
    [System.Serializable]
    public class GateSoundContext
    {
        public AudioClip _openSound;
        public AudioClip _closeSound;
    }

    public AnimationClip _gateOpenClip;
    public AnimationClip _gateCloseClip;
    public GateSoundContext[] _gateSounds;
    public bool _isOpened = false;

    private bool _isAnimPlaying = false;
    /// <summary>
    /// One sound set is picked per gate, so its open and close sounds always come from the same
    /// pair; -1 means no sets are assigned.
    /// </summary>
    private int _soundUsingIndex = -1;

    void Awake()
    {
        // Running the full process at start also plays the sound and clip for the initial state.
        StartCoroutine("Process_Gate", _isOpened);

        if (_gateSounds.Length > 0)
            _soundUsingIndex = Random.Range(0, _gateSounds.Length);

        GateManager.Instance.AddGate(this);
    }

    private void PlayGateSound(bool isOpen)
    {
        if (_soundUsingIndex == -1)
            return;

        AudioManager.Instance.Play3DSound(isOpen ? _gateSounds[_soundUsingIndex]._openSound : _gateSounds[_soundUsingIndex]._closeSound, transform.position, 1.0f, Random.Range(0.98f, 1.02f));
    }

    protected IEnumerator Process_Gate(bool isOpen)
    {
        // 필드사운드 재생.
        PlayGateSound(isOpen);

        BoxCollider[] colliders = null;
        // Closing first turns every box collider back on, undoing the open step that left only
        // X-ray colliders enabled.
        if (!isOpen)
        {
            colliders = transform.GetComponentsInChildren<BoxCollider>();
            foreach (BoxCollider collider in colliders) { collider.enabled = true; }
        }

        _isOpened = isOpen;
        _isAnimPlaying = true;

        // 1. Play animation whether it is opened or closed.
        AnimationClip clipToPlay = (isOpen) ? _gateOpenClip : _gateCloseClip;
        // AlwaysAnimate keeps the clip running even when the gate is off screen.
        GetComponent<Animation>().cullingType = AnimationCullingType.AlwaysAnimate;
        GetComponent<Animation>().Play(clipToPlay.name);

        // 2. Set dynamic obstacles!
        colliders = transform.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in colliders)
            if (collider.gameObject.layer == TorchCharacterController.bgDynamicObstacleLayer)
                collider.enabled = false;

        // Dynamic-obstacle colliders stay off for the whole clip length.
        yield return new WaitForSeconds(clipToPlay.length);

        colliders = transform.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in colliders)
            if (collider.gameObject.layer == TorchCharacterController.bgDynamicObstacleLayer)
                collider.enabled = true;

        // 3. For opened gates, turn X-ray on to Non X-ray
        if (isOpen)
        {
            // After opening, every collider not on the X-ray layer is turned off, including the
            // dynamic obstacles just turned back on.
            colliders = transform.GetComponentsInChildren<BoxCollider>();
            foreach (BoxCollider collider in colliders)
                if (collider.gameObject.layer != TorchCharacterController.bgXRayCollisionLayer)
                    collider.enabled = false;
        }

        _isAnimPlaying = false;
    }

    public void Open(Transform[] openEffects = null)
    {
        if (_isOpened)
            return;

        if (openEffects != null)
        {
            foreach (Transform effectTrans in openEffects)
            {
                effectTrans.gameObject.SetActiveRecursively(true);

                ParticleEmitter[] emitters = effectTrans.GetComponentsInChildren<ParticleEmitter>();
                foreach (ParticleEmitter emitter in emitters)
                    emitter.Emit();
            }
        }

        // Any running transition is stopped before the new one starts; the string name matches how
        // the coroutine was started.
        StopCoroutine("Process_Gate");
        StartCoroutine("Process_Gate", true);
    }

    public void Process_WhenApproached(Transform approacher, float threshold, bool open, Transform[] effects)
    {
        StartCoroutine(Process_CheckApproach(approacher, threshold, open, effects));
    }

    IEnumerator Process_CheckApproach(Transform approacher, float threshold, bool open, Transform[] effects)
    {
	    // The loop has no limit and ends only when its condition is met.
	    while (true)
	    {
		    Vector3 distToGate = approacher.position - transform.position;
		    distToGate.y = 0;

		    if (open)
		    {
			    if (distToGate.sqrMagnitude < threshold * threshold)
				    break;
		    }
		    else
		    {
			    // With a threshold of 5, the gate closes once the approacher is at least 5
			    // horizontal units away and on its back side, where the dot product with forward
			    // is negative.
			    if (distToGate.sqrMagnitude >= threshold * threshold && Vector3.Dot(transform.forward, distToGate) < 0)
				    break;
		    }

		    yield return new WaitForSeconds(0.4f);
	    }

        if (open)
            Open(effects);
        else
            Close();
    }

    public void Close()
    {
        if (!_isOpened)
            return;

        StopCoroutine("Process_Gate");
        StartCoroutine("Process_Gate", false);
    }
}
