/*
 * Keeps one XGlobal alive across scenes, loads LocalDB on the first Awake and, on Start, asks
 * IvyCloudNew for the server time and then announces GetExtraDataSuccess. Static level, event and
 * flag fields tell curCfgMatch which configured match is being played. Daily tasks and
 * achievements turn progress reports into LocalDB mission updates against XGameConfigs. The static
 * billing and reward-ad methods go through RiseSdk, and their results come back as MsgFacade
 * messages or LocalDB grants.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

// The game's global state and services: the current match, VIP table, daily tasks and
// achievements, names and flags, billing and reward videos. Lives across scenes.
public class XGlobal : MonoBehaviour
{
	public enum RankType
	{
		Global,
	}

	public enum EventRewardType
	{
		FirstPos,
		Finish,
	}

	public enum UM_PAGE
	{
		RatingGame,
		MaintainCar,
		PauseGame,
	}

	public enum GameSound
	{
		sfx_finish_win,
		sfx_finish_lose,
		sfx_result_count,
	}

	[Serializable]
	public class VipSet
	{
		public float extraGetDiamond;
		public float levelReward;
		public float carDamageOff;
		public float achievementReward;
		public float taskReward;
	}

	// Data that a UIDataCart binds in the inspector.
	[Serializable]
	public class XVariant
	{
	}

	public class XReadOnly
	{
		public const string CarGift1Name = "Falcon";
		public static readonly string[] CarGift2Name = { "Cobra", "Phantom", "Raptor" };
		public static readonly string[] CarGift3Name = { "Stinger", "Vortex", "Tempest" };
		public static readonly string[] CarGift4Name = { "Titan", "Spectre", "Blaze" };
	}

	const int DAILY_TASK_NUM = 3;
	public const int FREE_GOLD_NUM = 100;
	const int FREE_DIAMOND_NUM = 2;
	const int REWARD_GOLD = 1;
	const int REWARD_DIAMOND = 2;
	const int REWARD_REPAIR = 3;

	public static XGlobal instance;

	public static int curBigLv = 0;
	public static int curSubLv = 0;
	public static int curEventIdx = 0;
	public static bool eventRacing = false;
	public static List<XGameConfigs.Match> eventsMatchList = new List<XGameConfigs.Match> ();

	public static int screenW;
	public static int screenH;

	public static bool hasNotice = false;
	public static bool canFreeRepair = false;
	public static bool isPlayerHappy = false;
	public static float beforeBillingDiamond = 0f;

	public VipSet[] vipSet = new VipSet[0];
	public Sprite globalCountry;
	public Sprite[] countryImgs = new Sprite[0];
	public Sprite[] majorCountryImgs = new Sprite[0];
	public Sprite[] carRangeImg = new Sprite[0];
	public string[] tips = new string[0];
	public string[] racerNames = new string[0];

	int taskDay = -1;
	int[] tasks;

	/// <summary>
	/// A second copy destroys itself before it touches instance, so the first object, its inspector
	/// data and the LocalDB it loaded stay in use; screen size is read only once here.
	/// </summary>
	void Awake ()
	{
		if (instance != null && instance != this) {
			Destroy (gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad (gameObject);
		screenW = Screen.width;
		screenH = Screen.height;
		LocalDB.load ();
	}

	void Start ()
	{
		// The callback sets extraDataGetted and sends GetExtraDataSuccess even when the reply does
		// not parse as a number, so listeners are not left waiting; only the server time is
		// skipped then.
		IvyCloudNew.Instance.RequestServerSecTime ((dataStr) => {
			long time;
			if (long.TryParse (dataStr, out time)) {
				LocalDB.updateServerTime (time);
			}
			LocalDB.extraDataGetted = true;
			MsgFacade.sendMsg (MsgFacade.MsgType.GetExtraDataSuccess);
		});
	}

	// The match being played: the event's when racing an event, else the level's.
	public XGameConfigs.Match curCfgMatch {
		get {
			// When eventRacing is set, curEventIdx must be a valid index of eventsMatchList;
			// otherwise curBigLv and curSubLv must index matchLevels and its matches.
			if (eventRacing) {
				return eventsMatchList [curEventIdx];
			}
			return XGameConfigs.instance.matchLevels [curBigLv].matches [curSubLv];
		}
	}

	// Indexes into XGameConfigs.dailyTasks of today's tasks, the same all day.
	public int[] taskIdxes {
		get {
			// Whole days counted from DateTime ticks of local time, so the selection changes at
			// local midnight and stays cached in taskDay and tasks until then.
			int day = (int) (DateTime.Now.Ticks / TimeSpan.TicksPerDay);
			if (day != taskDay) {
				taskDay = day;
				int total = XGameConfigs.instance.dailyTasks.Length;
				List<int> all = new List<int> ();
				for (int i = 0; i < total; i++) {
					all.Add (i);
				}
				// The day number is the seed, so rebuilding the cache on the same day, for example
				// after a restart, draws the same indexes in the same order.
				System.Random random = new System.Random (day);
				// At most DAILY_TASK_NUM tasks: with only 2 configured both are taken in random
				// order, and with none the array is empty.
				tasks = new int[Mathf.Min (DAILY_TASK_NUM, total)];
				for (int i = 0; i < tasks.Length; i++) {
					int n = random.Next (all.Count);
					tasks [i] = all [n];
					// Removing the drawn index keeps any task from appearing twice in one day.
					all.RemoveAt (n);
				}
			}
			return tasks;
		}
	}

	// Index of the first achievement finished but not paid, or -1.
	public static int firstAchieveRewardNoGettedIdx {
		get {
			XGameConfigs.MissionSet[] sets = XGameConfigs.instance.achievements;
			for (int i = 0; i < sets.Length; i++) {
				// A mission counts as finished once its progress reaches completeNum; the first
				// unpaid one in array order is returned.
				if (LocalDB.getMissionProgress (sets [i].type, MissionDlg.ContentType.Achieve, i) >= sets [i].completeNum
					&& !LocalDB.isMissionRewardGetted (sets [i].type, MissionDlg.ContentType.Achieve, i)) {
					return i;
				}
			}
			return -1;
		}
	}

	public void updateTask (XGameConfigs.MissionType type, int num = 1)
	{
		int[] idxes = taskIdxes;
		// Only today's tasks count; two chosen tasks of the same type both get the progress.
		for (int i = 0; i < idxes.Length; i++) {
			if (XGameConfigs.instance.dailyTasks [idxes [i]].type == type) {
				LocalDB.updateMissionProgress (type, MissionDlg.ContentType.Task, idxes [i], num);
			}
		}
	}

	public void updateAchieve (XGameConfigs.MissionType type, int num = 1)
	{
		XGameConfigs.MissionSet[] sets = XGameConfigs.instance.achievements;
		for (int i = 0; i < sets.Length; i++) {
			if (sets [i].type == type) {
				LocalDB.updateMissionProgress (type, MissionDlg.ContentType.Achieve, i, num);
			}
		}
	}

	public string getCarNameByIdx (int idx)
	{
		return XGameConfigs.instance.cars [idx].name;
	}

	public int getCarIdxByName (string name)
	{
		// Gives -1 when no car has that name.
		return XGameConfigs.instance.cars.FindIndex ((car) => car.name == name);
	}

	public string generateTips ()
	{
		return pick (tips);
	}

	public string generateRacerName ()
	{
		return pick (racerNames);
	}

	string pick (string[] list)
	{
		// An empty list gives an empty string; Random.Range with int bounds excludes the upper
		// one, so every index from 0 to Length - 1 can be picked.
		if (list.Length == 0) {
			return string.Empty;
		}
		return list [UnityEngine.Random.Range (0, list.Length)];
	}

	// Turns each marker "^_^ysk^_^XXXX" back into the character U+XXXX.
	public string decodeUserName (string name)
	{
		if (string.IsNullOrEmpty (name)) {
			return name;
		}
		// Exactly four hex digits follow the marker, so "^_^ysk^_^0041" becomes "A"; all other
		// text, and null or empty names, are returned unchanged.
		return Regex.Replace (name, @"\^_\^ysk\^_\^([0-9a-fA-F]{4})",
			(m) => ((char) Convert.ToInt32 (m.Groups [1].Value, 16)).ToString ());
	}

	public Sprite getCountryIconSprite (string countryCode)
	{
		for (int i = 0; i < countryImgs.Length; i++) {
			// Sprite names are compared without case, countryImgs first and majorCountryImgs
			// second; when neither matches, globalCountry is the answer.
			if (string.Equals (countryImgs [i].name, countryCode, StringComparison.OrdinalIgnoreCase)) {
				return countryImgs [i];
			}
		}
		for (int i = 0; i < majorCountryImgs.Length; i++) {
			if (string.Equals (majorCountryImgs [i].name, countryCode, StringComparison.OrdinalIgnoreCase)) {
				return majorCountryImgs [i];
			}
		}
		return globalCountry;
	}

	// The info JSON a leaderboard row carries (read by RankDlg). The nick is kept in
	// \uXXXX escapes so that it survives the server's quoting.
	public string makeRankUserInfo (string cid, string car, string nick, string tag)
	{
		StringBuilder escaped = new StringBuilder ();
		foreach (char c in nick) {
			if (c < 32 || c > 126 || c == '"' || c == '\\') {
				escaped.Append ("\\u").Append (((int) c).ToString ("x4"));
			} else {
				escaped.Append (c);
			}
		}
		// The car name is written twice, as "car" and as "<tag>_car".
		return "{\"nick\":\"" + escaped + "\",\"car\":\"" + car + "\",\"cid\":\"" + cid + "\",\"" + tag + "_car\":\"" + car + "\"}";
	}

	public void submitDriverName (string name)
	{
		IvyCloudNew.Instance.SubmitName (name, (dataStr) => {
			if (dataStr != null) {
				// The name is stored locally only when the reply is not null.
				LocalDB.updateDriverName (name);
			}
		});
	}

	public void setUMPage (UM_PAGE page)
	{
		RiseSdk.Instance.UM_onEvent ("Page", page.ToString ());
	}

	public static void gc ()
	{
		ObjectManager.Instance.clearAll ();
	}

	public static void DoBilling (int billingId)
	{
		// The diamond balance before the purchase is kept in beforeBillingDiamond; the Pay result
		// becomes PaySuccess or PayFailed with the billing id as the message body.
		beforeBillingDiamond = LocalDB.diamond;
		RiseSdk.Instance.Pay (billingId, (id, paid) => {
			MsgFacade.sendMsg (paid ? MsgFacade.MsgType.PaySuccess : MsgFacade.MsgType.PayFailed, id);
		});
	}

	// Grants what billing id bought (shared by the Garage and the race).
	public static void paySuccess (int billingId)
	{
		// Ids 1 to 6 grant diamonds and report a gold bonus through UM_bonus; ids 77 and 88 raise
		// the VIP level first and then grant vipSet at LocalDB.vipLv as read after that update, so
		// vipSet needs an entry for each level reached.
		if (billingId == 1) {
			RiseSdk.Instance.UM_bonus ("Gold", 20000, 1.0, 1);
			LocalDB.updateDiamond (40f);
		} else if (billingId == 4) {
			RiseSdk.Instance.UM_bonus ("Gold", 175000, 1.0, 1);
			LocalDB.updateDiamond (350f);
		} else if (billingId == 6) {
			RiseSdk.Instance.UM_bonus ("Gold", 500000, 1.0, 1);
			LocalDB.updateDiamond (1000f);
		} else if (billingId == 2) {
			RiseSdk.Instance.UM_bonus ("Gold", 50000, 1.0, 1);
			LocalDB.updateDiamond (100f);
		} else if (billingId == 5) {
			RiseSdk.Instance.UM_bonus ("Gold", 325000, 1.0, 1);
			LocalDB.updateDiamond (650f);
		} else if (billingId == 3) {
			RiseSdk.Instance.UM_bonus ("Gold", 110000, 1.0, 1);
			LocalDB.updateDiamond (220f);
		} else if (billingId == 77 || billingId == 88) {
			LocalDB.updateVipLevel (LocalDB.vipLv + 1);
			LocalDB.updateDiamond (XGlobal.instance.vipSet [LocalDB.vipLv].extraGetDiamond);
		} else if (billingId == 7) {
			// Ids 7, 8, 11 and 12 unlock gift cars by name, passing -1 as the index.
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift1Name, true);
		} else if (billingId == 8) {
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift2Name [0], true);
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift2Name [1], true);
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift2Name [2], true);
		} else if (billingId == 11) {
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift3Name [0], true);
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift3Name [1], true);
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift3Name [2], true);
		} else if (billingId == 12) {
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift4Name [0], true);
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift4Name [1], true);
			LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift4Name [2], true);
		}
		// Every non-negative id, including ones that match no branch above, calls
		// updateFreeAd(true); the two tracking events are sent for every id.
		if (billingId >= 0) {
			LocalDB.updateFreeAd (true);
		}
		RiseSdk.Instance.TrackEvent ("SuccessBilling", "BillingId", billingId.ToString (), 0);
		RiseSdk.Instance.UM_onEvent ("DoBilling_" + billingId, "Success");
	}

	public static void getFreeGold ()
	{
		// The ad callback passes its watched flag through, and onFreeGoldSuccess grants nothing
		// when the ad was not watched.
		RiseSdk.Instance.ShowRewardAd (REWARD_GOLD, (id, watched) => {
			onFreeGoldSuccess (watched, FREE_GOLD_NUM);
		});
	}

	public static void onFreeGoldSuccess (bool ok, int num)
	{
		// With ok false nothing changes and no message is sent.
		if (!ok) {
			return;
		}
		LocalDB.updateGold (num);
		LocalDB.updateFreeCoinStartTime ();
		MsgFacade.sendMsg (MsgFacade.MsgType.GetFreeMoneySuccess);
	}

	public static void getFreeDiamond ()
	{
		RiseSdk.Instance.ShowRewardAd (REWARD_DIAMOND, (id, watched) => {
			if (watched) {
				LocalDB.updateDiamond (FREE_DIAMOND_NUM);
				LocalDB.updateFreeDiamondStartTime ();
				MsgFacade.sendMsg (MsgFacade.MsgType.GetFreeMoneySuccess);
			}
		});
	}

	// The repair itself is done by the dialog that gets GetFreeRepairSuccess (body: the car).
	public static void getFreeRepair (int carIdx)
	{
		RiseSdk.Instance.ShowRewardAd (REWARD_REPAIR, (id, watched) => {
			if (watched) {
				// canFreeRepair is cleared only after a watched ad; an ad that was not watched
				// leaves it as it was.
				canFreeRepair = false;
				MsgFacade.sendMsg (MsgFacade.MsgType.GetFreeRepairSuccess, carIdx);
			}
		});
	}
}
