/*
 * Unity component whose only content is a public TorchPCSkillMgr.PCSkill field, carried on its
 * GameObject.
 */
using UnityEngine;

public class TorchPCActiveSkill : MonoBehaviour
{
    public TorchPCSkillMgr.PCSkill _pcSkill;
}
