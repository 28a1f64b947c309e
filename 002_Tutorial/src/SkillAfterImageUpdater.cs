/*
 * Fades a set of after-image sub meshes over the timeline of this object's Animation clip.
 * Initialize saves each sub mesh material's original _Rim, _Inside and _TintColor values and hides
 * the renderer. Each LateUpdate reads the clip's current time. While that time is inside a
 * context's fade window, the sub mesh is shown and those values are scaled down linearly; after
 * the window it is hidden again. A sub mesh with no background found under it is moved to a
 * position taken from the owner. The effect returns itself to EffectFactory when the owner leaves
 * its attack state, and OnDestroy destroys the sub mesh materials.
 */
using UnityEngine;

public class SkillAfterImageUpdater : AnimSpeedSyncEffectHandler
{
    [System.Serializable]
    public class AfterImageFadeContext
    {
        public Transform _subMesh;
        public float _fadeStartTime;
        public float _fadeEndTime;

        /// <summary>
        /// Each _has flag means the material has the property and its original value is saved.
        /// </summary>
        [HideInInspector]
        public bool _hasRimPower = false;
        [HideInInspector]
        public float _originalRimPower = 0.0f;

        [HideInInspector]
        public bool _hasRimInside = false;
        [HideInInspector]
        public float _originalRimInside = 0.0f;

        [HideInInspector]
        public bool _hasTintColor = false;
        [HideInInspector]
        public Color _originalTintColor;
        
        /// <summary>
        /// The fallback position is taken once per use and cleared in Initialize, so a reused
        /// effect asks the owner again.
        /// </summary>
        [HideInInspector]
        public bool _isFailSafePosSet = false;
        [HideInInspector]
        public Vector3 _failSafePos = Vector3.zero;
    }

    public bool _ignoreAfterImageCollision = false;
    public AfterImageFadeContext[] _afterImageFadeContexts = null;

    /// <summary>
    /// The _has flags are never cleared, so on later calls the values saved the first time are
    /// kept. This stops values that LateUpdate has already faded from being saved as originals.
    /// </summary>
    public override void Initialize(TorchCharacterController ownerController, float ownerAnimDuration, float speedScale)
    {
        base.Initialize(ownerController, ownerAnimDuration, speedScale);

        for (int i = 0; i < _afterImageFadeContexts.Length; ++i)
        {
            if (null == _afterImageFadeContexts[i]._subMesh)
                continue;

            if (!_afterImageFadeContexts[i]._hasRimPower && _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material.HasProperty("_Rim"))
            {
                _afterImageFadeContexts[i]._hasRimPower = true;
                _afterImageFadeContexts[i]._originalRimPower = _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material.GetFloat("_Rim");
            }

            if (!_afterImageFadeContexts[i]._hasRimInside && _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material.HasProperty("_Inside"))
            {
                _afterImageFadeContexts[i]._hasRimInside = true;
                _afterImageFadeContexts[i]._originalRimInside = _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material.GetFloat("_Inside");
            }

            if (!_afterImageFadeContexts[i]._hasTintColor && _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material.HasProperty("_TintColor"))
            {
                _afterImageFadeContexts[i]._hasTintColor = true;
                _afterImageFadeContexts[i]._originalTintColor = _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material.GetColor("_TintColor");
            }

            // Each sub mesh stays hidden until its fade window starts.
            _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().enabled = false;

            _afterImageFadeContexts[i]._isFailSafePosSet = false;
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < _afterImageFadeContexts.Length; ++i)
        {
            if (null != _afterImageFadeContexts[i]._subMesh && null != _afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>())
            {
                // Renderer.material gives each renderer its own material copy, which is destroyed
                // here with the effect.
                GameObject.Destroy(_afterImageFadeContexts[i]._subMesh.GetComponent<Renderer>().material, 0.0f);
            }
        }
    }

    void LateUpdate()
    {
        // Owner가 공격 상태를 벗어 났으면 파괴
        if (null != _ownerController && !_ownerController.IsAttackState())
        {
            // Goes back to the pool instead of being destroyed; the return skips the fading below.
            EffectFactory.Instance.ReturnObject(gameObject);

            return;
        }

        // AnimationState.time is seconds into the clip, not a 0–1 value. The fade times are
        // compared in the same unit.
        float normalizedTime = GetComponent<Animation>()[GetComponent<Animation>().clip.name].time;

        for (int i = 0; i < _afterImageFadeContexts.Length; ++i)
        {
            AfterImageFadeContext ctx = _afterImageFadeContexts[i];

            if (null == ctx._subMesh)
                continue;

            // The window is half-open. If _fadeStartTime equals _fadeEndTime, no time falls inside
            // it, so the division below never runs with zero.
            if (normalizedTime >= ctx._fadeStartTime && normalizedTime < ctx._fadeEndTime)
            {
                RaycastHit hitResult;

                // The ray starts 3 units above the sub mesh and reaches 2 units below it. A miss
                // means no background under the after image.
                if (!_ignoreAfterImageCollision && !Physics.Raycast(ctx._subMesh.position + 3.0f * Vector3.up, Vector3.down, out hitResult, 5.0f, TorchCharacterController.bgLayerMask))
                {
                    if (!ctx._isFailSafePosSet)
                    {
                        ctx._isFailSafePosSet = true;
                        // Taken only once, so the sub mesh holds still for the rest of the fade.
                        ctx._failSafePos = _ownerController.GetCollisionSafePos();
                    }
                    ctx._subMesh.position = ctx._failSafePos;
                }

                ctx._subMesh.GetComponent<Renderer>().enabled = true;

                // With start 0.2, end 0.6 and time 0.3, this gives 1 − 0.1 / 0.4 = 0.75. The
                // factor falls from 1 at the start toward 0 at the end.
                float normalizedFadeT = 1.0f - ((normalizedTime - ctx._fadeStartTime) / (ctx._fadeEndTime - ctx._fadeStartTime));

                if (_afterImageFadeContexts[i]._hasRimPower)
                {
                    ctx._subMesh.GetComponent<Renderer>().material.SetFloat("_Rim", normalizedFadeT * ctx._originalRimPower);
                }

                if (_afterImageFadeContexts[i]._hasRimInside)
                {
                    ctx._subMesh.GetComponent<Renderer>().material.SetFloat("_Inside", normalizedFadeT * ctx._originalRimInside);
                }

                if (_afterImageFadeContexts[i]._hasTintColor)
                {
                    Color resultColor = ctx._originalTintColor;

                    // Only alpha fades; the tint's RGB stays at its original value.
                    resultColor.a *= normalizedFadeT;

                    ctx._subMesh.GetComponent<Renderer>().material.SetColor("_TintColor", resultColor);
                }
            }
            else if (normalizedTime >= ctx._fadeEndTime)
            {
                // Before its window a sub mesh stays hidden as Initialize left it.
                ctx._subMesh.GetComponent<Renderer>().enabled = false;
            }
        }
    }
}
