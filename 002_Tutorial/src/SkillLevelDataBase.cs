/// <summary>
/// One row of a skill table: a skill at one level, as SkillTable builds it from the table's
/// record.
/// </summary>
public class SkillLevelDataBase
{
	public int SkillId;
	public int SkillIndex;
	public int SkillLevel;
	public string SkillName;
	public int PCLevelCap;
	public int PreSkillId;
	public int Gold;
	public int Gem;
}
