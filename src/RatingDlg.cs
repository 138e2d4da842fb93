/*
 * Builds the end-of-race results screen. show() runs init, which works out the finishing rank,
 * stars, score and bonus rows from GameUI and RaceScene data. init credits the gold, records
 * progress, tasks and analytics, then schedules ads. ShowAnimationEnd counts the score and coin
 * labels up and reveals the bonus rows one by one. The first click during that animation only
 * jumps to the final values; later clicks restart the race or return to the garage. The static
 * curLevelStarNum exposes the star count of the last finished race.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using XUtils;
using RiseSdkCli;

public class RatingDlg : BasePopupUI
{
	/// <summary>
	/// This is the vertical spacing between bonus rows: row n sits n * itemDisY below the template.
	/// </summary>
	public float itemDisY = 40f;
	/// <summary>
	/// Holds star + 1 from init, from 0 up to the number of star objects.
	/// </summary>
	public static int curLevelStarNum = 0;

	public Text rankIdx;
	public Text totalTime;
	public Text totalScore;
    public Text totalCoin;
	public Transform[] stars;
	public Transform itemPanel;
	private Vector3[] starsScale;

	List<RectTransform> tipItems;

	int totalScoreNum;
    
	/// <summary>
	/// While true, onClick finishes the count-up animation instead of acting on the button.
	/// </summary>
	bool tweening = true;

	private void Awake()
	{
		starsScale = new Vector3[stars.Length];
		for (int i = starsScale.Length - 1; i >= 0; --i)
		{
			starsScale[i] = (stars[i].localScale);
		}
	}

	public override void show(System.Action showCompleteEvent = null, object data = null)
	{
        XGlobal.instance.setUMPage(XGlobal.UM_PAGE.RatingGame);
		base.show(showCompleteEvent, data);
        
        // A free repair is offered with a 30% chance, and only when a rewarded ad is ready.
        XGlobal.canFreeRepair = UnityEngine.Random.Range(0, 100) < 30 && RiseSdk.Instance.HasRewardAd();
        init();
        LowVersionManager.updateCurBigLv(XGlobal.curBigLv);
        LowVersionManager.updateCurSubLv(XGlobal.curSubLv);
		// LocalDB.save() runs after init, so the gold, stars, best time and wear that init writes
		// are saved here too.
		LocalDB.save();


        RiseSdk.Instance.CloseBanner();
        // The interstitial ad opens two seconds after the screen, unless ads have been removed.
        DelayInvoke.delayDo(() =>
        {
            if (!LocalDB.hasFreeAd)
            {
                RiseSdk.Instance.ShowAd("passlevel");
            }
        }, 2f);

        // During the forced guide, restarting is blocked by disabling the button.
        if (LocalDB.hasForceGuide)
        {
            Transform t = trans.Find("BtnRestart");
            if (t != null && t.GetComponent<Button>() != null)
            {
                t.GetComponent<Button>().interactable = false;
            }
        }
	}

	private void init()
	{
		RectTransform item = itemPanel.Find("Item").GetComponent<RectTransform>();
		// The template row stays hidden; bonus rows are copies placed below its anchored position
		// and revealed later by ShowAnimationEnd or onClick.
		item.gameObject.SetActive(false);
		RectTransform tip = null;
		Vector2 startPos = item.anchoredPosition;
		tipItems = new List<RectTransform>();

		totalTime.text = GameUI.instance.totalTime.text;
		// Flight time is rounded to one decimal and scores 5 points per second, truncated: 3.25 s
		// becomes 3.2 and adds 16. The counters below score 10 each.
		float flyTime = (float)Math.Round(GameUI.instance.totalFlyTime, 1);
		if (flyTime > 0.1f)
		{
			tip = Tools.InstantiateRectTransform(item, itemPanel, new Vector2(startPos.x, startPos.y - itemDisY * tipItems.Count), item.localScale);
			tip.Find("Lab-ShowItems").GetComponent<Text>().text = "Fly Time x";
			tip.Find("Lab-ShowItemsValue").GetComponent<Text>().text = flyTime.ToString();
            tip.Find("Lab-ShowAddScore").GetComponent<Text>().text = ((int)(flyTime * 5)).ToString();
			tipItems.Add(tip);
		}
		int perfectDrift = GameUI.instance.perfectDrift;
		// Comparing an int counter with 0.1f means "at least one", so zero counts add no row.
		if (perfectDrift > 0.1f)
		{
			tip = Tools.InstantiateRectTransform(item, itemPanel, new Vector2(startPos.x, startPos.y - itemDisY * tipItems.Count), item.localScale);
			tip.Find("Lab-ShowItems").GetComponent<Text>().text = "Perfect Dirft x";
			tip.Find("Lab-ShowItemsValue").GetComponent<Text>().text = perfectDrift.ToString();
            tip.Find("Lab-ShowAddScore").GetComponent<Text>().text = (perfectDrift * 10).ToString();
			tipItems.Add(tip);
		}

		int nitroCount = GameUI.instance.perfectNitroCount;
		if (nitroCount > 0.1f)
		{
			tip = Tools.InstantiateRectTransform(item, itemPanel, new Vector2(startPos.x, startPos.y - itemDisY * tipItems.Count), item.localScale);
			tip.Find("Lab-ShowItems").GetComponent<Text>().text = "Perfect Nitro x";
			tip.Find("Lab-ShowItemsValue").GetComponent<Text>().text = nitroCount.ToString();
            tip.Find("Lab-ShowAddScore").GetComponent<Text>().text = (nitroCount * 10).ToString();
			tipItems.Add(tip);
		}

		int citybreak = GameUI.instance.cityBreakCount;
		if (citybreak > 0.1f)
		{
			tip = Tools.InstantiateRectTransform(item, itemPanel, new Vector2(startPos.x, startPos.y - itemDisY * tipItems.Count), item.localScale);
			tip.Find("Lab-ShowItems").GetComponent<Text>().text = "City Break x";
			tip.Find("Lab-ShowItemsValue").GetComponent<Text>().text = citybreak.ToString();
            tip.Find("Lab-ShowAddScore").GetComponent<Text>().text = (citybreak * 10).ToString();
			tipItems.Add(tip);
		}

		int safeDive = GameUI.instance.safeDriveCount;
		if (safeDive > 0.1f)
		{
			tip = Tools.InstantiateRectTransform(item, itemPanel, new Vector2(startPos.x, startPos.y - itemDisY * tipItems.Count), item.localScale);
			tip.Find("Lab-ShowItems").GetComponent<Text>().text = "Safe Drive x";
			tip.Find("Lab-ShowItemsValue").GetComponent<Text>().text = safeDive.ToString();
            tip.Find("Lab-ShowAddScore").GetComponent<Text>().text = (safeDive * 10).ToString();
			tipItems.Add(tip);
		}

		int scratch = GameUI.instance.brushPastCount;
		if (scratch > 0.1f)
		{
			tip = Tools.InstantiateRectTransform(item, itemPanel, new Vector2(startPos.x, startPos.y - itemDisY * tipItems.Count), item.localScale);
			tip.Find("Lab-ShowItems").GetComponent<Text>().text = "Brush Past x";
			tip.Find("Lab-ShowItemsValue").GetComponent<Text>().text = scratch.ToString();
            tip.Find("Lab-ShowAddScore").GetComponent<Text>().text = (scratch * 10).ToString();
			tipItems.Add(tip);
		}


		// Rank 4 is the default when a time trail meets no threshold, and it counts as an unplaced
		// finish.
		int rank = 4;
		int scoreRank = 1;
        float[] timeStar = XGlobal.instance.curCfgMatch.timeStar;
        if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.TimeTrail)
        {
            float time = RaceScene.instance.playerCarEngine.totalRunTime;
            // The loop scans thresholds from the last entry down and stops at the first one the
            // time meets. For example, with timeStar = [100, 80, 60] and a time of 70: 60 fails,
            // 80 passes at i = 1, so rank = 3 - 1 = 2. A time of 110 passes none and keeps rank 4.
            for (int i = timeStar.Length - 1; i >= 0; --i)
            {
                if (time <= timeStar[i])
                {
                    rank = timeStar.Length - i;
                    break;
                }
            }
        }
        else
        {
            rank = RaceScene.instance.playerCarEngine.rankIdx;
        }

        if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.OneVsOne)
        {
            //对战模式
            if (rank > 1)
            {
                // In one-vs-one, any loss becomes rank 4 for scoring and stars, while the label
                // still reads "2".
                rank = 4;
                rankIdx.text = "2";
            }
            else
            {
                rankIdx.text = "1";
            }
        }
        else
        {
            rankIdx.text = rank + string.Empty;
        }
        if (rank == 1)
		{
			// The rank multiplier is 8 for first, 4 for second, 2 for third and 1 for anything
			// else.
			scoreRank = 8;

			XGlobal.instance.updateTask(XGameConfigs.MissionType.Rank1st, 1);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Rank1st, 1);
		}
		else if (rank == 2)
		{
			scoreRank = 4;
		}
		else if (rank == 3)
		{
			scoreRank = 2;
		}
		// With three star objects, rank 1 gives star = 2 and shows all three stars. Rank 3 shows
		// one star, and rank 4 gives -1 and shows none. curLevelStarNum is star + 1.
		int star = stars.Length - rank;
		curLevelStarNum = star + 1;
		Transform s = null;
		for (int i = 0; i < stars.Length; i++)
		{
			s = stars[i];
			if (star >= i)
			{
				s.gameObject.SetActive(true);
			}
			else
			{
				s.gameObject.SetActive(false);
			}
		}

		int lv = 0;
		// lv counts every match in the earlier big levels plus curSubLv, which gives a running
		// level number that raises the base score.
		for (int i = XGlobal.curBigLv - 1; i >= 0; --i)
		{
            lv += XGameConfigs.instance.matchLevels[i].matches.Length;
		}
        lv += XGlobal.curSubLv;
        // Example: lv = 5 at rank 2 gives (30 + 25) * 4 = 220; adding flyTime 3.2 (16) and two
        // perfect drifts (20) totals 256.
        totalScoreNum = (30 + lv * 5) * scoreRank + (int)(flyTime * 5) + (perfectDrift + nitroCount + citybreak + safeDive + scratch) * 10;
		totalScore.text = "0";
        totalCoin.text = "0";

        float extraReward = 0;
        float carOff = 0;
        if (LocalDB.vipLv >= 0)
        {
            // A negative vipLv means no VIP bonus; otherwise the VIP tier adds a reward fraction
            // and a car-wear modifier.
            extraReward = XGlobal.instance.vipSet[LocalDB.vipLv].levelReward;
            carOff = XGlobal.instance.vipSet[LocalDB.vipLv].carDamageOff;
        }

        RiseSdk.Instance.UM_bonus("Gold", (int)(totalScoreNum * (1f + extraReward)), 1, 2);

        // The same truncated gold amount, score times (1 + VIP bonus), is reported and credited.
        // onClick and ShowAnimationEnd display it with the same formula.
        LocalDB.updateGold((int)(totalScoreNum * (1f + extraReward)));

        // The guide race only sends guide analytics. It records no stars, best time, wear or task
        // progress.
        if (LocalDB.hasForceGuide)
        {
            RiseSdk.Instance.TrackEvent("FinishLevel", "GuideLevel_time", ((int)(RaceScene.instance.playerCarEngine.totalRunTime)).ToString());
            RiseSdk.Instance.UM_finishLevel("level-0");
        }
        else
        {
            // Stars are counted from zero here, so star >= 2 means at least three stars are shown.
            XGlobal.isPlayerHappy = star >= 2;

            string trackTag = XGlobal.curBigLv + "_" + XGlobal.curSubLv;
            RiseSdk.Instance.TrackEvent("FinishLevel", trackTag + "_rank", rank.ToString());
            RiseSdk.Instance.TrackEvent("FinishLevel", trackTag + "_star", (star + 1).ToString());
            RiseSdk.Instance.TrackEvent("FinishLevel", trackTag + "_carId", LocalDB.curCarIdx.ToString());
            RiseSdk.Instance.TrackEvent("FinishLevel", trackTag + "_time", ((int)(RaceScene.instance.playerCarEngine.totalRunTime)).ToString());
            RiseSdk.Instance.UM_use("Level_Rank_" + rank, 1, 0);

            // Finishing fourth or worse is reported as a failed level. Both reports fire after
            // five seconds, using a one-based overall level number.
            if (rank > 3)
            {
                DelayInvoke.delayDo(() =>
                {
                    int totalLv = 0;
                    for (int i = XGlobal.curBigLv - 1; i >= 0; --i)
                    {
                        totalLv += XGameConfigs.instance.matchLevels[i].matches.Length;
                    }
                    RiseSdk.Instance.UM_failLevel("level-" + (totalLv + XGlobal.curSubLv + 1));
                }, 5);
            }
            else
            {
                DelayInvoke.delayDo(() =>
                {
                    int totalLv = 0;
                    for (int i = XGlobal.curBigLv - 1; i >= 0; --i)
                    {
                        totalLv += XGameConfigs.instance.matchLevels[i].matches.Length;
                    }
                    RiseSdk.Instance.UM_finishLevel("level-" + (totalLv + XGlobal.curSubLv + 1));
                }, 5);
            }

            LocalDB.updateSubLevelStar(XGlobal.curBigLv, XGlobal.curSubLv, star + 1);
            LocalDB.updateLevelBestTime(XGlobal.curBigLv, XGlobal.curSubLv, RaceScene.instance.playerCarEngine.totalRunTime);

            //赛车磨损更新
            if (LocalDB.isCarUnlocked(LocalDB.curCarIdx, XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx)))
            {
                LocalDB.updateCarReducedMaintainNum(LocalDB.curCarIdx, (int)(GameUI.instance.reduceMaintainNum * (1f + carOff)));
            }
            
            //更新任务完成度
            XGlobal.instance.updateTask(XGameConfigs.MissionType.TotalMatch, 1);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.TotalMatch, 1);
            switch (XGlobal.instance.curCfgMatch.type)
            {
                case XGameConfigs.MatchType.Classic:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.Classic, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Classic, 1);
                    break;
                case XGameConfigs.MatchType.Elimination:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.Elimination, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Elimination, 1);
                    break;
                case XGameConfigs.MatchType.OneVsOne:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.Vs, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vs, 1);
                    break;
                case XGameConfigs.MatchType.TestDrive:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.TestDrive, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.TestDrive, 1);
                    break;
                case XGameConfigs.MatchType.TimeTrail:
                    XGlobal.instance.updateTask(XGameConfigs.MissionType.Timer, 1);
                    XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Timer, 1);
                    break;
            }
            XGlobal.instance.updateTask(XGameConfigs.MissionType.DriftDistance, (int)GameUI.instance.totalDriftDis);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.DriftDistance, (int)GameUI.instance.totalDriftDis);

            XGlobal.instance.updateTask(XGameConfigs.MissionType.FlyTime, (int)GameUI.instance.totalFlyTime);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.FlyTime, (int)GameUI.instance.totalFlyTime);

            XGlobal.instance.updateTask(XGameConfigs.MissionType.BrushPast, GameUI.instance.brushPastCount);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.BrushPast, GameUI.instance.brushPastCount);

            XGlobal.instance.updateTask(XGameConfigs.MissionType.SafeDrive, GameUI.instance.safeDriveCount);
            XGlobal.instance.updateAchieve(XGameConfigs.MissionType.SafeDrive, GameUI.instance.safeDriveCount);
        }
    }

	public void onClick(GameObject obj)
	{
		// The first click while counting ends the animation: it kills the score tween, shows the
		// final score and coins, reveals all bonus rows and stops the count sound. It then
		// returns, so the clicked button does nothing this time.
		if (tweening)
		{
			Go.killAllTweensWithTarget(totalScore);
			totalScore.text = totalScoreNum.ToString();
            totalCoin.text = ((int)(totalScoreNum * (1f + (LocalDB.vipLv >= 0 ? XGlobal.instance.vipSet[LocalDB.vipLv].levelReward : 0f)))).ToString();
			for (int i = 0; i < tipItems.Count; i++)
			{
				Go.killAllTweensWithTarget(tipItems[i]);
				tipItems[i].gameObject.SetActive(true);
			}
			tweening = false;
			AudioPlayer.Instance.stopSound(XGlobal.GameSound.sfx_result_count.ToString());
			return;
		}
		string name = obj.name;
		switch (name)
		{
			case "BtnRestart":
				hide();
				MsgFacade.sendMsg(MsgFacade.MsgType.RestartGame);
				break;
			case "BtnUpload":
				// BtnUpload and BtnRank are accepted but take no action.
				break;
			case "BtnRank":
				break;
			case "BtnNext":
				hide();
				MsgFacade.sendMsg(MsgFacade.MsgType.BackToGarage);
				break;
		}
	}

	public override void ShowAnimationEnd()
	{
		base.ShowAnimationEnd();
		// The step is fixed from the current frame time: each update adds total * deltaTime * 0.8.
		// For example, a total of 1000 at 0.02 s per frame adds 16 per update, about 960 over 1.2
		// s, and completion then sets the exact value.
		float scoreInterval = totalScoreNum * Time.deltaTime * 0.8f;
		float scoreNum = 0;
        float vipExtraReward = 0;
        if (LocalDB.vipLv >= 0)
        {
            vipExtraReward = XGlobal.instance.vipSet[LocalDB.vipLv].levelReward;
        }
        float coinInterval = totalScoreNum * (1f + vipExtraReward) * Time.deltaTime * 0.8f;
        float coinNum = 0;
		// tweening is set before the tween starts, so a click during the count-up is caught by
		// onClick.
		tweening = true;

		AudioPlayer.Instance.playSound(XGlobal.GameSound.sfx_result_count.ToString());
		Go.to(totalScore, 1.2f, new GoTweenConfig().onUpdate((AbstractGoTween c) =>
		{
			scoreNum += scoreInterval;
            coinNum += coinInterval;
			totalScore.text = ((int)scoreNum).ToString();
            totalCoin.text = ((int)coinNum).ToString();
		})).setOnCompleteHandler((AbstractGoTween c) =>
		{
			totalScore.text = totalScoreNum.ToString();
            totalCoin.text = ((int)(totalScoreNum * (1f + vipExtraReward))).ToString();
			tweening = false;

			AudioPlayer.Instance.stopSound(XGlobal.GameSound.sfx_result_count.ToString());

		});
		for (int i = 0; i < tipItems.Count; i++)
		{
			RectTransform rt = tipItems[i];
			// An empty tween is used as a timer. Row i appears after i * 0.3 + 0.1 seconds, and rt
			// is declared inside the loop so each handler reveals its own row.
			Go.to(rt, i * 0.3f + 0.1f, new GoTweenConfig()).setOnCompleteHandler((AbstractGoTween c) =>
			{
                rt.gameObject.SetActive(true);
            });
		}
	}

	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd();
	}
}
