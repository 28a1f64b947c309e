/// <summary>
/// The background theme of a stage (JDConfig.GetTheme), from 1; 0 is none.
/// </summary>
public enum SingleStageTheme
{
	AZURE = 1,
	CRIMSON,
	GOLDEN,
	VIOLET
}
