// Stand-in for Ivy's RiseSdk (ads, billing, analytics, config, Facebook sign-in):
// nothing is shown or sent. Every call is recorded in `events` and logged; settings
// come from environment variables; billing and reward videos answer what a test set.
using System;
using System.Collections.Generic;
using System.Globalization;

public enum LibConfigID {
	PackageName,
	IvyBaseUrl
}

public enum DisplayAdPosition {
	DISPLAY_AD_POSITION_BOTTOM
}

public class RiseSdk {
	static readonly RiseSdk instance = new RiseSdk ();
	public static RiseSdk Instance { get { return instance; } }

	public readonly List<string> events = new List<string> ();
	// Only a test sets these.
	public bool billingPaid;
	public bool rewardAdReady;

	public void Reset () {
		billingPaid = false;
		rewardAdReady = false;
		events.Clear ();
	}

	void record (string call, params object[] args) {
		string[] parts = new string[args.Length];
		for (int i = 0; i < args.Length; i++)
			parts[i] = Convert.ToString (args[i], CultureInfo.InvariantCulture);
		string entry = call + "(" + string.Join (", ", parts) + ")";
		events.Add (entry);
		UnityEngine.Debug.Log ("RiseSdk." + entry);
	}

	public string GetConfig (int id) {
		switch ((LibConfigID) id) {
		case LibConfigID.IvyBaseUrl:
			return Environment.GetEnvironmentVariable ("IVY_BASE_URL") ?? "http://localhost:8765";
		case LibConfigID.PackageName:
			return Environment.GetEnvironmentVariable ("IVY_PACKAGE_NAME") ?? "com.example.racing";
		}
		return string.Empty;
	}

	// Facebook sign-in: never signed in here.
	public string Me () {
		return string.Empty;
	}

	public void OnExit () {
		record ("OnExit");
		UnityEngine.Application.Quit ();
	}

	public void Rate () { record ("Rate"); }
	public void ShowBanner (DisplayAdPosition pos) { record ("ShowBanner", pos); }
	public void CloseBanner () { record ("CloseBanner"); }
	public void ShowAd (string tag) { record ("ShowAd", tag); }

	public bool HasRewardAd () {
		return rewardAdReady;
	}

	public void ShowRewardAd (int rewardId, Action<int, bool> onRewardResult) {
		record ("ShowRewardAd", rewardId);
		onRewardResult (rewardId, rewardAdReady);
	}

	public void Pay (int billingId, Action<int, bool> onPayResult) {
		record ("Pay", billingId);
		onPayResult (billingId, billingPaid);
	}

	public void TrackEvent (string category, string action, string label, int value = 0) {
		record ("TrackEvent", category, action, label, value);
	}

	public void UM_onEvent (string eventId, string label) { record ("UM_onEvent", eventId, label); }
	public void UM_bonus (string item, int num, double price, int trigger) { record ("UM_bonus", item, num, price, trigger); }
	public void UM_buy (string item, int num, double price) { record ("UM_buy", item, num, price); }
	public void UM_use (string item, int num, double price) { record ("UM_use", item, num, price); }
	public void UM_finishLevel (string level) { record ("UM_finishLevel", level); }
	public void UM_failLevel (string level) { record ("UM_failLevel", level); }
}

// Namespaces that src/ imports but whose members it does not use.
namespace RiseSdkCli { internal class Placeholder {} }
namespace Cloud.Easy { internal class Placeholder {} }
namespace ShareSystem { internal class Placeholder {} }
