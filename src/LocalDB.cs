/*
 * Static access to the player's saved data in PlayerPrefs, with one key, or one key per index or
 * tag, for each value. Values are read fresh on every access, except the two volumes, which are
 * held in memory from load until saveAudioSet writes them back. Writes reach disk only through
 * save(). Daily task progress carries a stamp of the day it was written and reads as zero on any
 * later day.
 */
using UnityEngine;
using System;

// The player's saved data, kept in PlayerPrefs. Gold and diamond are real amounts;
// event best times are kept salted with SALT.
public static class LocalDB
{
	public enum ControlMode
	{
		Touch,
		Tilt,
	}

	/// <summary>
	/// Added when an event best time is written and not removed when it is read, so readers get the
	/// salted value. For example, 45000 ms is stored as 45000 + SALT.
	/// </summary>
	const int SALT = -928746;

	// not saved: true once XGlobal got the start-up data from the server
	public static bool extraDataGetted = false;

	/// <summary>
	/// Held in memory only. load() fills the volumes and saveAudioSet writes them, so setting a
	/// volume alone is lost on the next load.
	/// </summary>
	public static float musicVolume { get; private set; } = 1f;
	public static float soundVolume { get; private set; } = 1f;

	// reads the saved volumes and moves the login day on when a new day began
	public static void load()
	{
		musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
		soundVolume = PlayerPrefs.GetFloat("SoundVolume", 1f);
		// On the same local day the method returns after refreshing the volumes, leaving the login
		// day and reward untouched.
		if (PlayerPrefs.GetString("LastLoginDate", "") == today())
			return;
		PlayerPrefs.SetString("LastLoginDate", today());
		// loginDay is read before it is overwritten, so the day cycles 1 to 7: a stored 3 becomes
		// 4, and 7 becomes 1. The first ever login gets 1.
		PlayerPrefs.SetInt("LoginDay", PlayerPrefs.HasKey("LoginDay") ? loginDay % 7 + 1 : 1);
		// Each new day re-arms the login reward.
		updateLoginReward(true);
	}

	public static void save()
	{
		PlayerPrefs.Save();
	}

	static bool getBool(string key, bool def)
	{
		return PlayerPrefs.GetInt(key, def ? 1 : 0) == 1;
	}

	static void setBool(string key, bool state)
	{
		PlayerPrefs.SetInt(key, state ? 1 : 0);
	}

	static long getLong(string key)
	{
		// A missing key parses "0" to 0. A stored string that is not a number makes long.Parse
		// throw.
		return long.Parse(PlayerPrefs.GetString(key, "0"));
	}

	static string today()
	{
		// yyyyMMdd in local time, so two equal strings mean the same local day.
		return DateTime.Now.ToString("yyyyMMdd");
	}

	// seconds since 1970, counted as the maintain dialogs count them
	static long nowSeconds()
	{
		// Ticks count 100 ns, so dividing by 10,000,000 gives whole seconds. Both sides are local
		// times.
		return (DateTime.Now.Ticks - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).Ticks) / 10000000L;
	}

	#region money and vip

	public static int gold {
		get { return PlayerPrefs.GetInt("Gold", 0); }
	}

	public static int diamond {
		get { return PlayerPrefs.GetInt("Diamond", 0); }
	}

	public static void updateGold(float num)
	{
		// The amount is rounded with Mathf.RoundToInt before it is added (2.4 adds 2, 2.6 adds 3).
		// Negative amounts subtract, and nothing stops the total at zero.
		PlayerPrefs.SetInt("Gold", gold + Mathf.RoundToInt(num));
	}

	public static void updateDiamond(float num)
	{
		PlayerPrefs.SetInt("Diamond", diamond + Mathf.RoundToInt(num));
	}

	public static int vipLv {
		// -1 when no level has been saved.
		get { return PlayerPrefs.GetInt("VipLv", -1); }
	}

	public static void updateVipLevel(int lv)
	{
		PlayerPrefs.SetInt("VipLv", lv);
	}

	public static bool hasFreeAd {
		get { return getBool("FreeAd", false); }
	}

	public static void updateFreeAd(bool state)
	{
		setBool("FreeAd", state);
	}

	public static int freeCoinCount {
		get { return PlayerPrefs.GetInt("FreeCoinCount", 0); }
	}

	public static int freeRepairCount {
		get { return PlayerPrefs.GetInt("FreeRepairCount", 0); }
	}

	public static long getFreeCoinStartTime()
	{
		return getLong("FreeCoinStartTime");
	}

	public static long getFreeDiamondStartTime()
	{
		return getLong("FreeDiamondStartTime");
	}

	// the free coin / diamond countdown starts now
	public static void updateFreeCoinStartTime()
	{
		PlayerPrefs.SetString("FreeCoinStartTime", nowSeconds().ToString());
	}

	public static void updateFreeDiamondStartTime()
	{
		PlayerPrefs.SetString("FreeDiamondStartTime", nowSeconds().ToString());
	}

	#endregion

	#region player and cloud

	public static string cloudUid {
		get { return PlayerPrefs.GetString("CloudUid", "demo.user"); }
	}

	public static void updateCloudUid(string uid)
	{
		PlayerPrefs.SetString("CloudUid", uid);
	}

	public static string facebookUid {
		get { return PlayerPrefs.GetString("FacebookUid", "demo.user"); }
	}

	public static void updateFacebookUid(string uid)
	{
		PlayerPrefs.SetString("FacebookUid", uid);
	}

	public static void updateServerTime(long time)
	{
		PlayerPrefs.SetString("ServerTime", time.ToString());
	}

	// the name on the leaderboard, "NoneYsk" until the server knows one
	public static string getDriverName()
	{
		return PlayerPrefs.GetString("DriverName", "NoneYsk");
	}

	public static void updateDriverName(string name)
	{
		PlayerPrefs.SetString("DriverName", name);
	}

	// the name the player goes by, made up once
	public static string playerChangedName {
		get {
			// Range's int upper bound is exclusive, so the name gets a four-digit number from 1000
			// to 9999. It is stored the first time it is read.
			if (!PlayerPrefs.HasKey("PlayerName"))
				PlayerPrefs.SetString("PlayerName", "Racer" + UnityEngine.Random.Range(1000, 10000));
			return PlayerPrefs.GetString("PlayerName", "");
		}
	}

	public static string countryCode {
		get { return PlayerPrefs.GetString("CountryCode", "NONE"); }
	}

	// the country of the device's region settings (IvyCloudNew's address and country lookups name outside hosts)
	public static void checkCountryCode()
	{
		// The code comes from the device's region settings, such as "US", and the lookup itself
		// makes no network call.
		PlayerPrefs.SetString("CountryCode", System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName);
	}

	public static void updatePlayerRated(bool state)
	{
		setBool("PlayerRated", state);
	}

	public static bool hasForceGuide {
		// Defaults to true, so a fresh install starts with the guide pending until it is set to
		// false.
		get { return getBool("ForceGuide", true); }
	}

	public static void updateForceGuide(bool state)
	{
		setBool("ForceGuide", state);
	}

	#endregion

	#region settings

	public static void updateMusicVol(float value)
	{
		musicVolume = value;
	}

	public static void updateSoundVol(float value)
	{
		soundVolume = value;
	}

	public static bool soundOn {
		// Sound counts as off only when the volume is exactly 0.
		get { return soundVolume > 0f; }
	}

	public static void saveAudioSet()
	{
		PlayerPrefs.SetFloat("MusicVolume", musicVolume);
		PlayerPrefs.SetFloat("SoundVolume", soundVolume);
	}

	public static bool blurState {
		get { return getBool("Blur", true); }
	}

	public static void updateBlurState(bool state)
	{
		setBool("Blur", state);
	}

	public static bool shockState {
		get { return getBool("Shock", true); }
	}

	public static void updateShockState(bool state)
	{
		setBool("Shock", state);
	}

	public static bool isHighQuality()
	{
		return getBool("HighQuality", true);
	}

	public static void updateHighQuality(bool state)
	{
		setBool("HighQuality", state);
	}

	public static ControlMode controlMode {
		// The stored int is cast back to the enum unchecked. A missing key gives Touch.
		get { return (ControlMode)PlayerPrefs.GetInt("ControlMode", (int)ControlMode.Touch); }
	}

	public static void updateControlMode(ControlMode mode)
	{
		PlayerPrefs.SetInt("ControlMode", (int)mode);
	}

	#endregion

	#region cars

	public static int curCarIdx {
		get { return PlayerPrefs.GetInt("CurCarIdx", 0); }
		set { PlayerPrefs.SetInt("CurCarIdx", value); }
	}

	// idx -1: the car is found by its name
	public static bool isCarUnlocked(int idx, string name)
	{
		if (idx < 0)
			idx = XGlobal.instance.getCarIdxByName(name);
		// A name that is not found gives a negative index and returns false. Car 0 is unlocked
		// unless saved otherwise.
		return idx >= 0 && getBool("CarUnlocked" + idx, idx == 0);
	}

	public static void updateCarUnlocked(int idx, string name, bool state)
	{
		if (idx < 0)
			idx = XGlobal.instance.getCarIdxByName(name);
		if (idx >= 0)
			setBool("CarUnlocked" + idx, state);
	}

	// gift i (the shop's Car1..Car5) still holds a car the player lacks;
	// Car5 names no cars, so it stays on sale
	public static bool getCarGiftState(int i)
	{
		// Gift 1 holds a single name and is wrapped into an array. Gifts 2 to 4 are already
		// arrays, and any index from 4 up returns true.
		string[][] gifts = {
			new string[] { XGlobal.XReadOnly.CarGift1Name },
			XGlobal.XReadOnly.CarGift2Name,
			XGlobal.XReadOnly.CarGift3Name,
			XGlobal.XReadOnly.CarGift4Name,
		};
		if (i >= gifts.Length)
			return true;
		// One locked car is enough to keep the gift on sale. The gift is off only when every car
		// in it is unlocked.
		foreach (string name in gifts[i]) {
			if (!isCarUnlocked(-1, name))
				return true;
		}
		return false;
	}

	// wear 0..100; when it falls to 0 the repair is over
	public static int getCarReducedMaintainNum(int idx)
	{
		return PlayerPrefs.GetInt("CarWear" + idx, 0);
	}

	public static void updateCarReducedMaintainNum(int idx, int num)
	{
		// The wear is clamped to 0 to 100. For example, 95 + 10 stores 100, and 5 - 10 stores 0,
		// which also clears the repair start time.
		int wear = Mathf.Clamp(getCarReducedMaintainNum(idx) + num, 0, 100);
		PlayerPrefs.SetInt("CarWear" + idx, wear);
		if (wear == 0)
			PlayerPrefs.SetString("CarRepairStart" + idx, "0");
	}

	// seconds since 1970 when the repair began, 0 when not repairing
	public static long getCarStartMaintainTime(int idx)
	{
		return getLong("CarRepairStart" + idx);
	}

	public static void startMaintainCar(int idx)
	{
		PlayerPrefs.SetString("CarRepairStart" + idx, nowSeconds().ToString());
		// Starting a repair resets that car's repair value to -1. The value is keyed by the car's
		// name, not by its index.
		updatecurCarrepairvalue(XGameConfigs.instance.cars[idx].name, -1f);
	}

	// repair progress shown by the maintain dialogs, -1 when none
	public static float getcurCarrepairvalue(string carName)
	{
		return PlayerPrefs.GetFloat("CarRepairValue" + carName, -1f);
	}

	public static void updatecurCarrepairvalue(string carName, float value)
	{
		PlayerPrefs.SetFloat("CarRepairValue" + carName, value);
	}

	#endregion

	#region levels

	public static int getSubLevelStar(int big, int sub)
	{
		return PlayerPrefs.GetInt("Star" + big + "_" + sub, 0);
	}

	// keeps the best
	public static void updateSubLevelStar(int big, int sub, int star)
	{
		// A star count is written only when it beats the stored one, so a worse run never lowers
		// it.
		if (star > getSubLevelStar(big, sub))
			PlayerPrefs.SetInt("Star" + big + "_" + sub, star);
	}

	public static int getBigLevelStar(int big)
	{
		int num = 0;
		// Sums the stars over every match of that big level.
		for (int i = XGameConfigs.instance.matchLevels[big].matches.Length - 1; i >= 0; i--)
			num += getSubLevelStar(big, i);
		return num;
	}

	// seconds, -1 when never finished
	public static float getLevelBestTime(int big, int sub)
	{
		return PlayerPrefs.GetFloat("BestTime" + big + "_" + sub, -1f);
	}

	// keeps the best
	public static void updateLevelBestTime(int big, int sub, float time)
	{
		float best = getLevelBestTime(big, sub);
		// Written on the first finish, when the stored value is -1, or whenever the new time is
		// faster.
		if (best < 0f || time < best)
			PlayerPrefs.SetFloat("BestTime" + big + "_" + sub, time);
	}

	// unlocked when bought, or when all the stars reach its unlockStarNum
	public static bool isBigLevelUnlocked(int big)
	{
		// Big level 0 is always unlocked. Otherwise a bought or forced flag unlocks it, and
		// failing both, the star total across all big levels must reach this level's
		// unlockStarNum.
		if (big == 0 || getBool("BigLvUnlocked" + big, false) || getBool("BigLvForceUnlocked" + big, false))
			return true;
		int stars = 0;
		for (int i = XGameConfigs.instance.matchLevels.Length - 1; i >= 0; i--)
			stars += getBigLevelStar(i);
		return stars >= XGameConfigs.instance.matchLevels[big].unlockStarNum;
	}

	public static void updateBigLevelUnlocked(int big, bool state)
	{
		setBool("BigLvUnlocked" + big, state);
	}

	public static void updateBigLevelForceUnlocked(int big, bool state)
	{
		setBool("BigLvForceUnlocked" + big, state);
	}

	public static int getCurMaxBigLv()
	{
		// Searches from the highest level down and returns the first one unlocked. The loop never
		// tests level 0, which is the fallback.
		for (int i = XGameConfigs.instance.matchLevels.Length - 1; i > 0; i--) {
			if (isBigLevelUnlocked(i))
				return i;
		}
		return 0;
	}

	public static void updateLastPlayBigLv(int big)
	{
		PlayerPrefs.SetInt("LastPlayBigLv", big);
	}

	public static void updateLastPlaySubLv(int big, int sub)
	{
		PlayerPrefs.SetInt("LastPlaySubLv" + big, sub);
	}

	#endregion

	#region events

	// ms + SALT; -1 + SALT when there is none
	public static int getEventBestMillisecond(string tag)
	{
		// A missing entry reads as -1 + SALT, which is the salted form of "none".
		return PlayerPrefs.GetInt("EventBest" + tag, -1 + SALT);
	}

	public static void updateEventBestMillisecond(int ms, string tag)
	{
		PlayerPrefs.SetInt("EventBest" + tag, ms + SALT);
	}

	// true while the event's first place reward is still to be won
	public static bool getEvent1stRewardState(string tag)
	{
		return getBool("Event1stReward" + tag, true);
	}

	public static void updateEvent1stRewardState(bool state, string tag)
	{
		setBool("Event1stReward" + tag, state);
	}

	public static bool getEventFinishRewardState(string tag)
	{
		return getBool("EventFinishReward" + tag, true);
	}

	public static void updateEventFinishRewardState(bool state, string tag)
	{
		setBool("EventFinishReward" + tag, state);
	}

	// gives the event reward of that type
	public static void updateEventRewardGold(string tag, XGlobal.EventRewardType type, int num)
	{
		updateGold(num);
	}

	public static void updateEventRewardDiamond(string tag, XGlobal.EventRewardType type, int num)
	{
		updateDiamond(num);
	}

	public static string getCurRankData(XGlobal.RankType type, string tag)
	{
		return PlayerPrefs.GetString("Rank" + type + "_" + tag, "");
	}

	public static void updateCurRankData(XGlobal.RankType type, int eventIdx, string tag, string data, bool isLast)
	{
		PlayerPrefs.SetString("Rank" + type + "_" + tag, data);
	}

	#endregion

	#region login reward

	public static int loginDay {
		get { return PlayerPrefs.GetInt("LoginDay", 1); }
	}

	public static bool hasLoginReward {
		get { return getBool("LoginReward", false); }
	}

	public static void updateLoginReward(bool state)
	{
		setBool("LoginReward", state);
	}

	// true when day i gave its car, false when it gave the other reward
	public static bool loginRewardCar(int day)
	{
		return getBool("LoginRewardCar" + day, false);
	}

	public static void updateLoginRewardCar(int day, bool state)
	{
		setBool("LoginRewardCar" + day, state);
	}

	#endregion

	#region missions

	// a daily task's progress and paid flag hold for the day they were written
	static string missionKey(XGameConfigs.MissionType type, MissionDlg.ContentType tp, int id)
	{
		// Builds a key such as "MissionTask_2_Classic". The same prefix, with _Day or _Got added,
		// holds the day stamp and the paid flag.
		return "Mission" + tp + "_" + id + "_" + type;
	}

	static bool isOld(string key, MissionDlg.ContentType tp)
	{
		// Only Task entries expire, and only when their _Day stamp is not today. Entries of any
		// other content type never expire.
		return tp == MissionDlg.ContentType.Task && PlayerPrefs.GetString(key + "_Day", "") != today();
	}

	public static int getMissionProgress(XGameConfigs.MissionType type, MissionDlg.ContentType tp, int id)
	{
		string key = missionKey(type, tp, id);
		// Progress from an earlier day reads as 0 without being erased.
		return isOld(key, tp) ? 0 : PlayerPrefs.GetInt(key, 0);
	}

	public static void updateMissionProgress(XGameConfigs.MissionType type, MissionDlg.ContentType tp, int id, int num)
	{
		string key = missionKey(type, tp, id);
		// On a new day the paid flag is cleared first, which also zeroes the progress and stamps
		// today. The addition below therefore starts from 0.
		if (isOld(key, tp))
			updateMissionRewardGetted(type, tp, id, false);
		PlayerPrefs.SetInt(key, getMissionProgress(type, tp, id) + num);
	}

	public static bool isMissionRewardGetted(XGameConfigs.MissionType type, MissionDlg.ContentType tp, int id)
	{
		string key = missionKey(type, tp, id);
		// A paid flag from an earlier day counts as not paid.
		return !isOld(key, tp) && getBool(key + "_Got", false);
	}

	public static void updateMissionRewardGetted(XGameConfigs.MissionType type, MissionDlg.ContentType tp, int id, bool state)
	{
		string key = missionKey(type, tp, id);
		if (isOld(key, tp))
			PlayerPrefs.SetInt(key, 0);
		setBool(key + "_Got", state);
		// Every write of the paid flag re-stamps the day, which is what marks the entry as
		// current.
		PlayerPrefs.SetString(key + "_Day", today());
	}

	#endregion
}
