/*
 * Plays a scripted decorative destruction. Start hides every child except the intact static meshes
 * and turns the explosion collision off. OnTriggered runs Process_Break, which shows the impact
 * meshes and plays the clip at _animSpeed. After the scaled impact time it reveals all children,
 * hides the intact meshes and enables the explosion collision. It then checks three times, 0.1 s
 * apart, for mobs standing over ring-out collision, kills them with a big explosion death, and
 * finally rescans the A* graph.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BgBreakableDecoBehaviour : MonoBehaviour
{
    public Transform[] _staticMeshes;
    public Transform[] _impactMeshes;
    public Transform _explosionCollision;
    public float _impactTime;
    public float _animSpeed = 1.0f;

    void Start()
    {
        _explosionCollision.gameObject.SetActive(false);

        for (int iChild = 0; iChild < transform.childCount; iChild++)
            transform.GetChild(iChild).gameObject.SetActive(false);

        foreach (Transform meshTrans in _staticMeshes)
            meshTrans.gameObject.SetActive(true);
    }

    public void OnTriggered(object triggerObject)
    {
        StartCoroutine("Process_Break");
    }

    IEnumerator Process_Break()
    {
        foreach (Transform impactMesh in _impactMeshes)
            impactMesh.gameObject.SetActive(true);

        GetComponent<Animation>()[GetComponent<Animation>().clip.name].speed = _animSpeed;
        GetComponent<Animation>().CrossFade(GetComponent<Animation>().clip.name, 0.0f, PlayMode.StopAll);
        if (_impactTime > 0.0f)
            yield return new WaitForSeconds(_impactTime / _animSpeed);

        _explosionCollision.gameObject.SetActive(true);
        for (int iChild = 0; iChild < transform.childCount; iChild++)
            transform.GetChild(iChild).gameObject.SetActive(true);

        foreach (Transform staticMesh in _staticMeshes)
            staticMesh.gameObject.SetActive(false);

        // Repeating the check catches mobs that reach the ring-out area after an earlier pass.
        for (int i = 0; i < 3; ++i)
        {
            foreach (TorchMobAIController aiController in ObjectManager.Instance.CharacterEnumarator<TorchMobAIController>())
            {
                Transform mob = aiController.transform;
                if (null == mob)
                    continue;

                if (null == aiController || aiController.IsDeadReserved())
                    continue;

                RaycastHit hit;
                // The ray starts 1 unit above the mob and reaches 3 units down, so it hits only
                // ring-out collision close under the mob's feet.
                if (Physics.Raycast(mob.position + Vector3.up, Vector3.down, out hit, 3.0f, TorchCharacterController.bgRingOutCollisionLayerMask))
                {
                    aiController.PlayBigExplosionDeath();
				}
            }

            // Delay enough to fly beyond the bgRingOutCollision(Add 3m of margin if necessary!)
            yield return new WaitForSeconds(0.1f);
        }

        // The rescan runs after the colliders change, so pathfinding uses the new geometry.
        AstarPath.active.Scan();
    }
}
