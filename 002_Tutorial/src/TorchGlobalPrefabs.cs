/*
 * Keeps a single object that lasts across scenes and holds effect prefabs and materials assigned
 * in the editor. It maps weapon elements, buffs and debuffs to the matching prefab. Instance
 * returns the cached object, or one already in the scene, or else instantiates the Effect_Prefabs
 * resource and searches again, so that resource must carry this component for the lookup to
 * succeed. Each Awake overwrites the cache, so the copy that woke most recently is the one
 * returned. The lookup methods return null when nothing matches or the matching slot is
 * unassigned.
 */
using UnityEngine;

public class TorchGlobalPrefabs : MonoBehaviour
{
	private static TorchGlobalPrefabs _instance = null;
	public static TorchGlobalPrefabs Instance
	{
		get
		{
			if(_instance == null)
			{
				// A copy already in the scene is used before any resource is loaded.
				_instance = FindObjectOfType(typeof(TorchGlobalPrefabs)) as TorchGlobalPrefabs;
				if (_instance == null)
				{
					// The loaded asset is only a template. The second search finds the component
					// on the instantiated copy, and the result stays null if the resource has
					// none.
					GameObject obj = Resources.Load("Effect_Prefabs") as GameObject;
					GameObject objRuntime = Instantiate(obj) as GameObject;
					_instance = FindObjectOfType(typeof(TorchGlobalPrefabs)) as TorchGlobalPrefabs;

					obj = null;
				}
			}
			
			return _instance;
		}
	}

	// Use this for initialization
    void Awake()
    {
        // Caching here lets Instance skip its searches once any copy has woken.
        _instance = this;

		// Keeping the object across scene loads keeps the cached reference valid after a level
		// change.
		GameObject.DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
	}

    /// <summary>
    /// One entry per character class, with an in-game and a menu prefab for the default look and
    /// for each of the four elements.
    /// </summary>
    [System.Serializable]
    public class CharClassWeaponElemental
    {
        public TorchRaceContext.eRaceID _charClass;

        public Transform _elementalEffect_Default_InGame;
        public Transform _elementalEffect_Default_Menu;

        public Transform _elementalEffect_Fire_InGame;
        public Transform _elementalEffect_Fire_Menu;

        public Transform _elementalEffect_Ice_InGame;
        public Transform _elementalEffect_Ice_Menu;

        public Transform _elementalEffect_Poison_InGame;
        public Transform _elementalEffect_Poison_Menu;

        public Transform _elementalEffect_Lightning_InGame;
        public Transform _elementalEffect_Lightning_Menu;
    }


    /// <summary>
    /// Pairs a legend set id with one body effect and one inventory body effect.
    /// </summary>
    [System.Serializable]
    public class LegendSetItemEffect
    {
        public int _setId;
        public Transform _setItemBodyEffect;
        public Transform _setItemBodyEffectInven;
    }

    public CharClassWeaponElemental[] _charWeaponElementalDisplay;

    /// <summary>
    /// Scans _charWeaponElementalDisplay and returns from the first entry whose class matches. The
    /// fire, ice, poison and light debuff options each pick their element, and any other option
    /// gives the default prefab. For example, ADD_DEBUFF_ICE with isInGame false returns
    /// _elementalEffect_Ice_Menu. A class with no entry yields null.
    /// </summary>
    public Transform GetPrefab_CharClassWeaponElemental(TorchRaceContext.eRaceID charClass, TorchItemDef.ItemData.OptionName elementalOption, bool isInGame)
    {
        // Returned only when no entry matches, so it is always null.
        Transform retVal = null;

        foreach (CharClassWeaponElemental charWeaponElemental in _charWeaponElementalDisplay)
        {
            if (charWeaponElemental._charClass == charClass)
            {
                if (elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_FIRE)
                {
                    return isInGame ? charWeaponElemental._elementalEffect_Fire_InGame : charWeaponElemental._elementalEffect_Fire_Menu;
                }
                else if (elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_ICE)
                {
                    return isInGame ? charWeaponElemental._elementalEffect_Ice_InGame : charWeaponElemental._elementalEffect_Ice_Menu;
                }
                else if (elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_POISON)
                {
                    return isInGame ? charWeaponElemental._elementalEffect_Poison_InGame : charWeaponElemental._elementalEffect_Poison_Menu;
                }
                else if (elementalOption == TorchItemDef.ItemData.OptionName.ADD_DEBUFF_LIGHT)
                {
                    return isInGame ? charWeaponElemental._elementalEffect_Lightning_InGame : charWeaponElemental._elementalEffect_Lightning_Menu;
                }
                else
                {
                    // Every option not named above lands here, so a matching class always returns
                    // one of its ten slots, which may still be unassigned.
                    return isInGame ? charWeaponElemental._elementalEffect_Default_InGame : charWeaponElemental._elementalEffect_Default_Menu;
                }
            }
        }

        

        return retVal;
    }



    /// <summary>
    /// One prefab slot for each SkillBuffType that GetPrefab_BuffEffect handles; a slot left empty
    /// in the editor makes that lookup return null.
    /// </summary>
    public Transform _buffEffect_AddArmor;
    public Transform _buffEffect_AddHP;
    public Transform _buffEffect_AddMP;
    public Transform _buffEffect_AddAttack;
    public Transform _buffEffect_OverallSpeed;
    public Transform _buffEffect_AttackSpeed;
    public Transform _buffEffect_MoveSpeed;
    public Transform _buffEffect_AddAllResist;
    public Transform _buffEffect_AddFireResist;
    public Transform _buffEffect_AddIceResist;
    public Transform _buffEffect_AddPoisonResist;
    public Transform _buffEffect_AddLightningResist;
    public Transform _buffEffect_SuperArmor;
    public Transform _buffEffect_AddAttackSuperArmor;
    public Transform _buffEffect_Rage;

    /// <summary>
    /// Each listed buff type returns its own field; any other value falls through and returns null.
    /// </summary>
    public Transform GetPrefab_BuffEffect(TorchCharacterController.SkillBuffType buffType)
    {
        Transform retVal = null;

        if (buffType == TorchCharacterController.SkillBuffType.Buff_AddArmor)
        {
            retVal = _buffEffect_AddArmor;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddHP)
        {
            retVal = _buffEffect_AddHP;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddMP)
        {
            retVal = _buffEffect_AddMP;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddAttack)
        {
            retVal = _buffEffect_AddAttack;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_Inc_OverallSpeed)
        {
            retVal = _buffEffect_OverallSpeed;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_Inc_AttackSpeed)
        {
            retVal = _buffEffect_AttackSpeed;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_Inc_MoveSpeed)
        {
            retVal = _buffEffect_MoveSpeed;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddAllResist)
        {
            retVal = _buffEffect_AddAllResist;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddFireResist)
        {
            retVal = _buffEffect_AddFireResist;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddIceResist)
        {
            retVal = _buffEffect_AddIceResist;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddPoisonResist)
        {
            retVal = _buffEffect_AddPoisonResist;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddLightningResist)
        {
            retVal = _buffEffect_AddLightningResist;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_SuperArmor)
        {
            retVal = _buffEffect_SuperArmor;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_AddAttackSuperArmor)
        {
            retVal = _buffEffect_AddAttackSuperArmor;
        }
        else if (buffType == TorchCharacterController.SkillBuffType.Buff_Rage)
        {
            retVal = _buffEffect_Rage;
        }

        return retVal;
    }

    /// <summary>
    /// Slots read by GetPrefab_DebuffEffect; the bloodsuck slot is returned only for
    /// Debuff_BloodSuck.
    /// </summary>
    public Transform _debuffEffect_Fire;
    public Transform _debuffEffect_Ice;
    public Transform _debuffEffect_Poison;
    public Transform _debuffEffect_Bleed;
    public Transform _debuffEffect_AddArmor;
    public Transform _debuffEffect_Slow;
    public Transform _debuffEffect_AddAllResist;
    public Transform _debuffEffect_AddFireResist;
    public Transform _debuffEffect_AddIceResist;
    public Transform _debuffEffect_AddPoisonResist;
    public Transform _debuffEffect_AddLightningResist;
    public Transform _debuffEffect_BloodSuck;
    
    /// <summary>
    /// Each listed debuff type maps to one prefab, and any other value gives null.
    /// </summary>
    public Transform GetPrefab_DebuffEffect(TorchCharacterController.DebuffType debuffType)
    {
        Transform retVal = null;

        if (debuffType == TorchCharacterController.DebuffType.Debuff_Fire)
        {
            retVal = _debuffEffect_Fire;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_Ice)
        {
            retVal = _debuffEffect_Ice;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_Poison)
        {
            retVal = _debuffEffect_Poison;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_Bleed)
        {
            retVal = _debuffEffect_Bleed;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddArmor)
        {
            retVal = _debuffEffect_AddArmor;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_Slow)
        {
            retVal = _debuffEffect_Slow;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddAllResist)
        {
            retVal = _debuffEffect_AddAllResist;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddFireResist)
        {
            retVal = _debuffEffect_AddFireResist;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddIceResist)
        {
            retVal = _debuffEffect_AddIceResist;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddPoisonResist)
        {
            retVal = _debuffEffect_AddPoisonResist;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddLightningResist)
        {
            retVal = _debuffEffect_AddLightningResist;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddHP)
        {
            // The hp, mp and attack debuff types reuse the buff prefabs instead of having slots of
            // their own.
            retVal = _buffEffect_AddHP;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddMP)
        {
            retVal = _buffEffect_AddMP;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_AddAttack)
        {
            retVal = _buffEffect_AddAttack;
        }
        else if (debuffType == TorchCharacterController.DebuffType.Debuff_BloodSuck)
        {
            retVal = _debuffEffect_BloodSuck;
        }

        return retVal;
    }

    /// <summary>
    /// The fields from here down have no lookup method in this class and are reached directly as
    /// public fields.
    /// </summary>
    public Transform _pvpEffect_Armor;
    public Transform _pvpEffect_AcquireUltimateSkill;

    public Transform[] _hitEffectList;
    public Transform _hitStunEffect;

    public LegendSetItemEffect[] _setItemEffects;

    public Material _xRayMat;
    public Material _deathDissolveMat;
    public Material _superArmorMat;

    public Material[] _precompileMaterials;
}
