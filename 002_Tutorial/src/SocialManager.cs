/*
 * Wraps Google Play Games sign-in and level achievements behind a lazily created shared instance.
 * Authenticate activates the platform and shows a spinner while signing in. On success it loads
 * which tracked achievements are complete, then runs the callback. Progress is reported only at
 * every tenth level, for achievements not yet marked complete.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public class SocialManager {
	public delegate void AuthenticateCallback();
	
	private bool _isAuthenticated;
	private static SocialManager _instance;
	private string[] LEVEL_ACHIVMENT_IDS = new string[] {
		"YOUR_ACHIEVEMENT_ID_1","YOUR_ACHIEVEMENT_ID_2",
		"YOUR_ACHIEVEMENT_ID_3","YOUR_ACHIEVEMENT_ID_4",
		"YOUR_ACHIEVEMENT_ID_5","YOUR_ACHIEVEMENT_ID_6" };
	/// <summary>
	/// Indexed like the ID array; true marks an achievement already completed, so it is not
	/// reported again.
	/// </summary>
	private bool[] achivCompletionBitMap = new bool[6];
	
	public SocialManager() {
	}

	public static SocialManager Instance {
		get {
			if(_instance == null) {
				_instance = new SocialManager();
			}

			return _instance;
		}
	}
	
	public void Authenticate(AuthenticateCallback callback = null) {
		//authenticate google play games
		PlayGamesPlatform.Activate();

		TorchSpinner.Instance.ShowSpinner(true);
		
		Social.localUser.Authenticate((bool success) => {
			if(success) {
				PrepareAchivements();
				if(callback != null)
					callback();
			}

			// Hidden whether sign-in succeeded or failed.
			TorchSpinner.Instance.ShowSpinner(false);
		});
	}

	public void PrepareAchivements() {
		Social.LoadAchievements ((IAchievement[] achives) => {
			for (int i=0; i<LEVEL_ACHIVMENT_IDS.Length; i++) {
				// Reset first so an ID missing from the loaded list counts as incomplete.
				achivCompletionBitMap [i] = false;
				foreach(IAchievement temp in achives)
				{
					if(temp.id == LEVEL_ACHIVMENT_IDS [i] && temp.completed)
					{
						achivCompletionBitMap [i] = true;
						break;
					}
				}
			}

		});
	}

	public void SetLevelupAchivment(uint level)
	{
		if (level % 10 != 0)
			return;

		if (!Social.localUser.authenticated)
			return;

		// Level 10 gives index 0 and 60 gives 5; 70 gives 6 and returns below. Level 0 wraps
		// around in uint and also returns.
		uint achivIndex = (level - 1) / 10;
		
		if (achivIndex < 0 || achivIndex >= LEVEL_ACHIVMENT_IDS.Length)
			return;

		if (achivCompletionBitMap [achivIndex])
			return;

		// For a multiple of ten this is always 100, e.g. level 20: (19%10+1)*10.
		double achivPer = (float)((level - 1) % 10 + 1) * 10;
		
		Social.ReportProgress (LEVEL_ACHIVMENT_IDS [achivIndex], achivPer,
		           (bool success) => {
		           });
	}

	public void ShowAchivementsUIWithAuthentication() {
		if (!Social.localUser.authenticated) {
			Authenticate (() => {
				uint level = PridaRix.JDGameData.GetSelectedCharData().level;
				// Replays each reached milestone after sign-in, e.g. level 35 reports 10, 20 and
				// 30.
				for(int i=0 ; i<level / 10 ; i++) {
					SetLevelupAchivment((uint)(i + 1) * 10);
				}

				Social.ShowAchievementsUI ();
			});
		} else {
			Social.ShowAchievementsUI ();
		}
	}
}
