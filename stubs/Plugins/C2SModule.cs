// Stand-in for C2SModule, the C# bridge to the publisher's platform SDK (sign-in, in-app purchase,
// push, promotion). A plain stand-in: a guest sign-in answers the device's guest user id, an account
// sign-in the user id of the device's account, each kept in PlayerPrefs (an account signed in from a guest's
// session, not used before, takes over the guest's user id); the sign-in's type is kept until
// a logout, for the next start's auto sign-in. Every purchase answers unpaid (cancelled) unless a test's own call made the next one paid, and push,
// promotion and the SDK's own screens answer OK and show nothing. As from the SDK, each result
// arrives on a later frame, through the common result delegate and the call's completion handler.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class C2SModule
{
	public enum Api
	{
		Social_Initialize,
		Sns_Login, Sns_Logout, Sns_User, Sns_Session, Sns_Message,
		Inapp_Description, Inapp_Purchase, Inapp_Restore, Inapp_Finish
	}

	/// <summary>The SDK's argument and result maps.</summary>
	public class Parameter : Dictionary<string, object>
	{
	}

	public class Error
	{
		public enum Code { OK, CancelOperation, OperationPending }

		public Code code;
		public string message;

		public Error(Code code, string message)
		{
			this.code = code;
			this.message = message;
		}
	}

	public static class ErrorCodes
	{
		public const Error.Code OK = Error.Code.OK;
	}

	public delegate void ResultHandler(Api api, Parameter arg, Error error);

	public delegate void CompletionHandler(Parameter arg, Error error);

	const string GuestIdKey = "C2SModule.guestVid";
	const string AccountIdKey = "C2SModule.accountVid";
	const string LoginTypeKey = "C2SModule.loginType";

	static ResultHandler s_resultHandler;
	static readonly Queue<Action> s_pending = new Queue<Action>();
	static readonly List<string> s_pids = new List<string>();
	static Parameter s_nextPaidReceipt;

	// Answers on a later frame, as the SDK does.
	static void Answer(Api api, Parameter arg, Error error, CompletionHandler handler = null)
	{
		lock (s_pending)
		{
			s_pending.Enqueue(delegate
			{
				if (handler != null)
					handler(arg, error);
				if (s_resultHandler != null)
					s_resultHandler(api, arg, error);
			});
		}
		Runner.Ensure();
	}

	/// <summary>Hands the answers on, on the main thread, one frame after the call.</summary>
	class Runner : MonoBehaviour
	{
		static Runner s_runner;

		internal static void Ensure()
		{
			if (s_runner != null)
				return;
			GameObject go = new GameObject("C2SModule");
			DontDestroyOnLoad(go);
			s_runner = go.AddComponent<Runner>();
		}

		void Update()
		{
			while (true)
			{
				Action next;
				lock (s_pending)
				{
					if (s_pending.Count == 0)
						return;
					next = s_pending.Dequeue();
				}
				next();
			}
		}
	}

	// A user id of this device (its guest's or its account's, by key): made on the first sign-in and kept in PlayerPrefs.
	static string UserId(string key)
	{
		string vid = PlayerPrefs.GetString(key, string.Empty);
		if (vid.Length == 0)
		{
			vid = Guid.NewGuid().ToString("N").Substring(0, 16);
			PlayerPrefs.SetString(key, vid);
			PlayerPrefs.Save();
		}
		return vid;
	}

	// The user id of the sign-in kept (a guest's or an account's).
	static string SignedInId()
	{
		return UserId(Sns.GetLoginType() == "guest" ? GuestIdKey : AccountIdKey);
	}

	// Notes the product ids of arg's "pidList" and answers a description (no price: there is no
	// store) for each product id known.
	static void DescribeProducts(Parameter arg)
	{
		List<string> pids = arg == null || !arg.ContainsKey("pidList") ? null : arg["pidList"] as List<string>;
		if (pids != null)
			foreach (string pid in pids)
				if (!s_pids.Contains(pid))
					s_pids.Add(pid);
		List<object> list = new List<object>();
		foreach (string pid in s_pids)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["pid"] = pid;
			item["formattedString"] = string.Empty;
			item["localizedTitle"] = pid;
			item["localizedDescription"] = string.Empty;
			item["currencyCode"] = string.Empty;
			item["amountMicros"] = 0L;
			list.Add(item);
		}
		Parameter res = new Parameter();
		res["list"] = list;
		Answer(Api.Inapp_Description, res, null);
	}

	/// <summary>
	/// For a test's own use only: the next Inapp.Purchase answers paid, with a receipt whose JSON
	/// holds the given order id. Nothing in the game or the start calls it.
	/// </summary>
	public static void MakeNextPurchasePaidForTest(string orderId)
	{
		s_nextPaidReceipt = new Parameter();
		s_nextPaidReceipt["orderId"] = orderId;
	}

	public static class Social
	{
		public static void SetCommonResultDelegate(ResultHandler d)
		{
			s_resultHandler = d;
		}

		public static bool Initialize(Parameter arg, out Error err)
		{
			err = null;
			Parameter res = new Parameter();
			res["did"] = SystemInfo.deviceUniqueIdentifier;
			res["isAuthorized"] = false;
			string loginType = Sns.GetLoginType();
			if (loginType != null)
				res["autoLoginType"] = loginType;
			Answer(Api.Social_Initialize, res, null);
			DescribeProducts(arg != null && arg.ContainsKey("Inapp") ? arg["Inapp"] as Parameter : null);
			return true;
		}

		public static bool Show(Parameter arg, out Error err)
		{
			err = null;
			return true;
		}
	}

	public static class Sns
	{
		/// <summary>The kept sign-in's type: "guest", "platform" (an account), or null (none: a first session, or logged out).</summary>
		public static string GetLoginType()
		{
			string type = PlayerPrefs.GetString(LoginTypeKey, string.Empty);
			return type.Length > 0 ? type : null;
		}

		/// <summary>A guest sign-in (arg's "type" "guest") answers this device's guest user id, any other its account's; the type is kept.
		/// An account signed in from a guest's session links the guest: an account not used before takes over the guest's
		/// user id; one used before by another answers "select" with both ids, and the select sign-in that follows answers the account's own.</summary>
		public static bool Login(Parameter arg, out Error err)
		{
			err = null;
			string type = arg != null && arg.ContainsKey("type") ? arg["type"] as string : null;
			Parameter res = new Parameter();
			if (type == null && GetLoginType() == "guest")
			{
				string guestVid = UserId(GuestIdKey);
				if (PlayerPrefs.GetString(AccountIdKey, string.Empty).Length == 0)
				{
					PlayerPrefs.SetString(AccountIdKey, guestVid);
					PlayerPrefs.DeleteKey(GuestIdKey);   // the guest is the account's now: a later guest is a new one
				}
				else if (UserId(AccountIdKey) != guestVid)
				{
					res["type"] = "select";
					res["currentVid"] = guestVid;
					res["usedVid"] = UserId(AccountIdKey);
					Answer(Api.Sns_Login, res, null);
					return true;
				}
			}
			PlayerPrefs.SetString(LoginTypeKey, type == "guest" ? "guest" : "platform");
			PlayerPrefs.Save();
			string vid = SignedInId();
			res["vid"] = vid;
			res["uid"] = vid;
			res["sessionToken"] = Guid.NewGuid().ToString("N");
			Answer(Api.Sns_Login, res, null);
			return true;
		}

		/// <summary>Forgets the kept sign-in: the next start signs in anew.</summary>
		public static bool Logout(Parameter arg, out Error err, CompletionHandler h)
		{
			err = null;
			PlayerPrefs.DeleteKey(LoginTypeKey);
			PlayerPrefs.Save();
			Answer(Api.Sns_Logout, new Parameter(), null, h);
			return true;
		}

		public static bool User(Parameter arg, out Error err)
		{
			err = null;
			Parameter res = new Parameter();
			if (arg != null && arg.ContainsKey("type") && "facebook".Equals(arg["type"]))
			{
				res["service"] = "facebook";
			}
			else
			{
				Dictionary<string, object> user = new Dictionary<string, object>();
				user["vid"] = SignedInId();
				user["nickName"] = (GetLoginType() == "guest" ? "Guest_" : "User_") + SignedInId().Substring(0, 8);
				res["list"] = new List<object> { user };
			}
			Answer(Api.Sns_User, res, null);
			return true;
		}

		public static bool Session(Parameter arg, out Error err)
		{
			err = null;
			Parameter res = new Parameter();
			res["isAuthorized"] = false;
			res["sessionToken"] = Guid.NewGuid().ToString("N");
			Answer(Api.Sns_Session, res, null);
			return true;
		}

		/// <summary>No social network is reached: the message goes to nobody.</summary>
		public static bool Message(Parameter arg, out Error err)
		{
			err = null;
			Parameter res = new Parameter();
			if (arg != null && arg.ContainsKey("service"))
				res["service"] = arg["service"];
			res["facebookId"] = new List<object>();
			Answer(Api.Sns_Message, res, null);
			return true;
		}

		public static bool Show(Parameter arg, out Error err)
		{
			err = null;
			return true;
		}
	}

	public static class Inapp
	{
		public static bool Prepare(Parameter arg, out Error err)
		{
			err = null;
			DescribeProducts(arg);
			return true;
		}

		/// <summary>Answers unpaid (the user cancelled), unless a test made this one paid.</summary>
		public static bool Purchase(Parameter arg, out Error err, CompletionHandler h)
		{
			err = null;
			Parameter res = new Parameter();
			res["pid"] = arg != null && arg.ContainsKey("pid") ? arg["pid"] : string.Empty;
			Parameter paid = s_nextPaidReceipt;
			s_nextPaidReceipt = null;
			if (paid == null)
			{
				Answer(Api.Inapp_Purchase, res, new Error(Error.Code.CancelOperation, "cancelled"), h);
				return true;
			}
			Dictionary<string, object> receipt = new Dictionary<string, object>();
			receipt["GOOGLEPLAY_RECEIPT"] = "{\"orderId\":\"" + paid["orderId"] + "\",\"productId\":\"" + res["pid"] + "\"}";
			receipt["GOOGLEPLAY_SIGNATURE"] = string.Empty;
			res["receipt"] = receipt;
			Answer(Api.Inapp_Purchase, res, null, h);
			return true;
		}

		/// <summary>Nothing was bought before, so nothing is restored.</summary>
		public static bool Restore(Parameter arg, out Error err, CompletionHandler h)
		{
			err = null;
			Answer(Api.Inapp_Restore, null, null, h);
			return true;
		}

		public static bool Finish(Parameter arg, out Error err)
		{
			err = null;
			Answer(Api.Inapp_Finish, arg, null);
			return true;
		}
	}

	public static class Push
	{
		public static bool Description(Parameter arg, out Error err)
		{
			err = null;
			return true;
		}

		public static bool Register(Parameter arg, out Error err)
		{
			err = null;
			return true;
		}

		public static bool Unregister(Parameter arg, out Error err)
		{
			err = null;
			return true;
		}
	}

	public static class Promotion
	{
		public static bool Show(Parameter arg, out Error err)
		{
			err = null;
			return true;
		}
	}
}
