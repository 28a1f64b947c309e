using System.Collections.Generic;
using SecureTypeForUnity;
using obritia.Client;

/// <summary>
/// A row of the active skill table (TableSkillData_Active). The values a fight reads are kept
/// as secure types.
/// </summary>
public class ActiveSkillLevelData : SkillLevelDataBase
{
	public int ClassType;
	public int SkillGroup;
	public bool AutoLearn;
	public SecureFloat Cooltime;
	public SecureFloat ManaCost;
	public SecureInt DamageRate100;
	public TorchCharacterController.SkillBuffType BuffType;
	public SecureFloat BuffValue;
	public SecureFloat BuffDuration;
	public float BuffInterval;
	// the duration of what a ground-sticky projectile leaves
	public float Arg1;
	public List<TableSkillData_Active.Debuff> Debuffs = new List<TableSkillData_Active.Debuff>();
}
