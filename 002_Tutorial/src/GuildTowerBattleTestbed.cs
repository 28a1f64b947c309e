/// <summary>
/// Exposes a single static boolean flag, is_lussia_test, initialized to true.
/// </summary>
public static class GuildTowerBattleTestbed
{
	public static bool is_lussia_test = true;
}
