/// <summary>
/// Makes ready the skill events (the class's skill table with its hit, effect and sound events)
/// of a character class before its first skill is played.
/// </summary>
public static class TorchPCSkillEventManager
{
	public static void Init(TorchRaceContext.eRaceID raceId, bool isSimulated)
	{
		TorchPCSkillMgr.Instance.GetSkillList(raceId, isSimulated);
	}
}
