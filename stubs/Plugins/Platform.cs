// Inert stand-ins for two platform SDKs the game calls: Partytrack (Adways' install and payment
// tracking) and the Google Play Games plugin (PlayGamesPlatform). Nothing is sent anywhere.
using UnityEngine;

public static class Partytrack
{
	public static void start(int appId, string appKey)
	{
	}

	public static void openDebugInfo()
	{
	}

	public static void sendPayment(string itemName, int itemNum, string currency, double price)
	{
		Debug.Log(string.Format("Partytrack payment not sent: {0} x{1} {2} {3}", itemName, itemNum, price, currency));
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform s_instance;

		/// <summary>Makes Google Play Games the social platform (here: nothing to activate).</summary>
		public static PlayGamesPlatform Activate()
		{
			if (s_instance == null)
				s_instance = new PlayGamesPlatform();
			return s_instance;
		}
	}
}
