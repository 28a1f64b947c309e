/*
 * Keeps a single persistent component that stores monster info records under string keys and loads
 * a mob debuff skill table from game data. Awake registers the component as the singleton, keeps
 * it across scene loads and builds the debuff table once. AddMobInfo and GetMobInfo share a
 * Hashtable keyed by index, section, enchant type and level. ReplaceMobDamageTypeAndDebuffInfo
 * looks up each skill's hit or projectile entry in the debuff table by a dotted five-part key. It
 * then assigns that entry's damage type, damage and debuff values to the mob's attack contexts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using obritia.Client;
using obritia.Common;

/// MobTable. 몬스터 데이터 테이블 기능을 제공한다.
public class MobTable : MonoBehaviour {
    #region Factory
    /// <summary>
    /// Set by Awake or by the Instance getter, and cleared by DestroyInstance.
    /// </summary>
    private static MobTable _instance;
    /// <summary>
    /// Finds an existing component in the scene first. Otherwise it creates a GameObject named
    /// MobTable and adds the component, whose Awake assigns _instance, then searches again.
    /// </summary>
    public static MobTable Instance {
        get {
            if( _instance == null ) {
                _instance = FindObjectOfType( typeof( MobTable ) ) as MobTable;
                if( _instance == null ) {
                    GameObject obj = new GameObject();
                    obj.AddComponent<MobTable>();
                    obj.name = "MobTable";

                    // finish initialize of Singleton
                    _instance = FindObjectOfType( typeof( MobTable ) ) as MobTable;
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Destroys the whole host GameObject and clears the static reference, so the next Instance
    /// access finds or creates a fresh one.
    /// </summary>
    public static void DestroyInstance() {
        if( null != _instance ) {
            UnityEngine.Object.Destroy( _instance.gameObject );
            _instance = null;
        }
    }
    #endregion

    // data table
    private Hashtable _table = new Hashtable();
    /// <summary>
    /// Used only to deserialize the debuff table in LoadSkillTable_MobDebuff.
    /// </summary>
    private MessageSerializer _serializer = new MessageSerializer();

    // SkillDataTable_MobDebuff
    private Dictionary<string, TableSkillData_MobDebuff.Record> _tableMobDebuff;

    /// <summary>
    /// Loading here makes the debuff table ready as soon as the component exists, including when it
    /// is created through the Instance getter.
    /// </summary>
    private void Awake() {
        _instance = this;
        DontDestroyOnLoad( gameObject );
        DontDestroyOnLoad( this );

        LoadSkillTable_MobDebuff();
    }

    /// <summary>
    /// Joins the five values with dots: mobType 3, section 1, enchantType 0, skillIndex 2,
    /// hitDetectIndex 1 gives "3.1.0.2.1". Loading and lookup both build keys this way, so they
    /// must stay in step.
    /// </summary>
    private string GetSkillKey( uint mobType, uint section, uint enchantType, uint skillIndex, uint hitDetectIndex ) {
        return string.Format( "{0}.{1}.{2}.{3}.{4}", mobType, section, enchantType, skillIndex, hitDetectIndex );
    }

    private void LoadSkillTable_MobDebuff() {
        // Guard so the table is built at most once.
        if(_tableMobDebuff != null) {
            return;
        }
        MemoryStream st = AssetBundleManager.Instance.getGameData( "SkillDataTable_MobDebuff" );
        TableSkillData_MobDebuff info = null;
        // If deserialization throws, the method returns with _tableMobDebuff still null.
        try {
            info = _serializer.Deserialize( st, null, typeof( TableSkillData_MobDebuff ) ) as TableSkillData_MobDebuff;
        }
        catch {
            return;
        }
        _tableMobDebuff = new Dictionary<string, TableSkillData_MobDebuff.Record>();
        foreach( TableSkillData_MobDebuff.Record r in info.records ) {
            string key = GetSkillKey( r.classType, r.section, r.enchantType, r.skillIndex, r.hitDetectIndex );
            // When several records share a key, the first one read is kept and later ones are
            // skipped.
            if( _tableMobDebuff.ContainsKey( key ) ) {
                continue;
            }

            _tableMobDebuff.Add( key, r );
        }
    }

    /// 몬스터 정보를 등록한다.
    public void AddMobInfo( MobInfo mobInfo ) {
        // Key is mobIndex.section.enchantType.level, the same form GetMobInfo builds.
        string key = mobInfo.mobIndex + "." + mobInfo.section + "." + mobInfo.enchantType + "." + mobInfo.level;

        // A second call with the same key replaces the stored MobInfo, so the latest registration
        // wins.
        if( _table.ContainsKey( key ) == false ) {
            _table.Add( key, mobInfo );
        } else {
            _table[key] = mobInfo;
        }
    }

    /// 몬스터 정보를 얻는다.
    public MobInfo GetMobInfo( uint mobIndex, uint section, uint enchantType, uint level ) {
        string key = mobIndex + "." + section + "." + enchantType + "." + level;
        // A missing key gives null rather than throwing.
        if( _table.ContainsKey( key ) == false ) {
        	return null;
        }
        return _table[key] as MobInfo;
    }
    
    /// 데이터 테이블상의 최고 레벨을 얻는다.
    public int GetMaxLevel() { return 60; }

    /// AI 에서 사용되는 DamageType 과 DebuffInfo 를 스킬 테이블상의 값으로 대체한다.
    public bool ReplaceMobDamageTypeAndDebuffInfo(TorchMobAIController mob) {
        // Walks every skill index of the mob. The skill index and the detector index become the
        // last two key parts, after the mob's object type, the current room's section type and the
        // mob's current enchant type.
        for( uint skillCount = mob.GetSkillCount(), sk = 0; sk < skillCount; ++sk ) {
            TorchMobAIController.AttackContext attack = mob.GetAttackContextBySkillIndex(sk);
            // Melee and Summon attacks carry their entries in hitDetects, and every other attack
            // type uses projDetectors.
            if( attack.attackType == TorchMobAIController.AIAttackType.Melee ||
                attack.attackType == TorchMobAIController.AIAttackType.Summon) {
                for( uint hdCount = ( uint )attack.hitDetects.Length, hd = 0; hd < hdCount; ++hd ) {
                    string key =  GetSkillKey( ( uint )mob.GetObjectType(), ( uint )Network.Instance._roomContext.sectionType_, ( uint )mob.aiContext._currEnchantType, sk, hd );
                    // Returns false at the first missing key; contexts assigned before that point
                    // keep their new values.
                    if( _tableMobDebuff.ContainsKey( key ) == false ) {
                        return false;
                    }
                    TableSkillData_MobDebuff.Record r = _tableMobDebuff[key];
                    // Rejects a record whose hitDetectIndex falls outside the array before it is
                    // used as an index.
                    if((uint)r.hitDetectIndex >= (uint)attack.hitDetects.Length) {
                        return false;
                    }
                    TorchMobAIController.HitDetectContext hitInfo = attack.hitDetects[ r.hitDetectIndex ];
                    hitInfo.hitDamageType                       = ( TorchCharacterController.DamageType ) r.damageType;
                    // damageRate100 is cast to int and stored as the hit damage.
                    hitInfo.hitDamage                           = ( int ) r.damageRate100;
                    hitInfo.applyAttr._debuffContext._debuffType        = ( TorchCharacterController.DebuffType ) r.debuffType;
                    hitInfo.applyAttr._debuffContext._debuffDuration    = r.debuffDuration;
                    hitInfo.applyAttr._debuffContext._debuffInterval    = r.debuffInterval;
                    hitInfo.applyAttr._debuffContext._debuffValue       = r.debuffValue;
                }
            } else {
                // Same steps as the hit-detect branch, with the projector index used as the
                // hitDetectIndex part of the key.
                for( uint pdCount = ( uint )attack.projDetectors.Length, pd = 0; pd < pdCount; ++pd ) {
                    string key =  GetSkillKey( ( uint )mob.GetObjectType(), ( uint )Network.Instance._roomContext.sectionType_, ( uint )mob.aiContext._currEnchantType, sk, pd );
                    if( _tableMobDebuff.ContainsKey( key ) == false ) {
                        return false;
                    }
                    TableSkillData_MobDebuff.Record r = _tableMobDebuff[key];
                    if((uint)r.hitDetectIndex >= (uint)attack.projDetectors.Length) {
                        return false;
                    }
                    TorchMobAIController.ProjectileSpawnContext projContext = attack.projDetectors[ r.hitDetectIndex ];
                    projContext.damageType                      = ( TorchCharacterController.DamageType ) r.damageType;
                    projContext.damage                          = ( int ) r.damageRate100;
                    projContext.applyAttr._debuffContext._debuffType        = ( TorchCharacterController.DebuffType ) r.debuffType;
                    projContext.applyAttr._debuffContext._debuffDuration    = r.debuffDuration;
                    projContext.applyAttr._debuffContext._debuffInterval    = r.debuffInterval;
                    projContext.applyAttr._debuffContext._debuffValue       = r.debuffValue;
                }
            }
        }
        // True only when every hit or projectile entry of every skill found a matching record.
        return true;
    }
}
