using System.Collections.Generic;
using obritia.Client;

/// <summary>
/// A row of the passive skill table (TableSkillData_Passive).
/// </summary>
public class PassiveSkillLevelData : SkillLevelDataBase
{
	public int IconIndex;
	public List<TableSkillData_Passive.SkillOption> SkillOptions;
}
