/*
 * Chooses the next level and match, using the position stored in PlayerPrefs. checkNextLv reads
 * that position and steps to the next match, moving to the next level when a level's matches run
 * out. After the last level it picks a random level and match. The chosen entries are published to
 * XGlobal and marked unlocked in LocalDB.
 */
using UnityEngine;

public class LowVersionManager{
	static bool hasInit=false;
	public LowVersionManager()
    {

    }
	static string CUR_BIG_LV="CurBigLv";
	static string CUR_SUB_LV="CurSubLv";

	public static void init()
	{
		if (hasInit)
			return;

		hasInit=true;
	}

	/// <summary>
	/// 检测下一个关卡的序号 方便今后的重用
	/// </summary>
	public static void checkNextLv(out int bigLv, out int subLv)
	{
		// The defaults 0 and -1 make the first call pick level 0, match 0, because sub -1 is
		// incremented to 0.
		int index=getCurBigLv();
		int subMatch=getCurSubLv ();

		// The out values start as the stored position and change only when a valid entry is
		// selected below.
		bigLv=index;
		subLv=subMatch;

		// A stored big level below 0 selects a random level and a random match within it.
		if (index < 0) {
			index=UnityEngine.Random.Range(0, XGameConfigs.instance.matchLevels.Length);
			subMatch=UnityEngine.Random.Range(0, XGameConfigs.instance.matchLevels[index].matches.Length);
		} else {
            if (XGameConfigs.instance.matchLevels.Length > index)
            {
                // Example: at sub 2 of a level with 3 matches, sub becomes 3, wraps to 0 and moves
                // to the next level.
                subMatch++;
                if (subMatch >= XGameConfigs.instance.matchLevels[index].matches.Length)
                {
                    subMatch = 0;
                    index++;
                    if (index >= XGameConfigs.instance.matchLevels.Length)
                    {
                        // Past the last level, -1 is stored and the call repeats, taking the
                        // random branch. Its out values stand, because the index here fails the
                        // check below.
                        updateCurBigLv(-1);
                        checkNextLv(out bigLv, out subLv);
                    }
                }
            }
		}

		if (index<XGameConfigs.instance.matchLevels.Length &&
            subMatch<XGameConfigs.instance.matchLevels[index].matches.Length) {

            XGameConfigs.MatchLevel matchLv=XGameConfigs.instance.matchLevels[index];
            // The selected entries are assigned unlock stars 0, the first car as sale car, needed
            // car -1 and range None.
            matchLv.unlockStarNum=0;
            matchLv.saleCarName=XGameConfigs.instance.cars[0].name;
            XGameConfigs.Match match=matchLv.matches[subMatch];
            match.needCarIdx = -1;
            match.needCarRange= XGameConfigs.CarRange.None;

			XGlobal.curBigLv=bigLv=index;
			XGlobal.curSubLv=subLv=subMatch;
			LocalDB.updateBigLevelUnlocked(index, true);
		}
	}
		
	/// <summary>
	/// 保存当前最大解锁关卡
	/// </summary>
	/// <param name="lv">Lv.</param>
	public static void updateCurBigLv(int lv)
	{
		PlayerPrefs.SetInt(CUR_BIG_LV, lv);
    }
	
	/// <summary>
	/// 找到当前最大解锁大关卡
	/// </summary>
	public static int getCurBigLv()
	{
		return PlayerPrefs.GetInt(CUR_BIG_LV, 0);
	}
	
	/// <summary>
	/// 保存当前解绑小关卡
	/// </summary>
	/// <param name="lv">Lv.</param>
	public static void updateCurSubLv(int lv)
	{
		PlayerPrefs.SetInt(CUR_SUB_LV, lv);
    }
	
	/// <summary>
	/// 找到当前最大解绑小关卡
	/// </summary>
	public static int getCurSubLv()
	{
		return PlayerPrefs.GetInt(CUR_SUB_LV, -1);
	}
}
