/*
 * Shows the post-race result popup for an event. It works out the finishing place, grants one-time
 * rewards, records analytics and mission progress, then uploads the run time and builds a
 * leaderboard view around the player. show calls init and then uploadScore; uploadScore hands off
 * to getMyRank, which calls setRankInfo and then showMyRankPanel. Each network step races a timer,
 * and the uploading and rankGetting flags let only the first of the callback and the timer do the
 * work.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XUtils;

public class EventRatingDlg : BasePopupUI
{
	/// <summary>
	/// Guards uploadScore against re-entry and marks the upload as still pending: the submit
	/// callback and the 5-second timeout each proceed only while it is true and clear it, so
	/// getMyRank is reached once.
	/// </summary>
	private bool uploading;
	/// <summary>
	/// Same role as uploading, for getMyRank: only the first of the leaderboard reply or its
	/// timeout proceeds.
	/// </summary>
	private bool rankGetting;
	/// <summary>
	/// Stored best time for this event in milliseconds with a fixed offset added in uploadScore;
	/// getMyRank compares the current run against it to decide whether to fetch fresh leaderboard
	/// data.
	/// </summary>
	private int lastBestRacingTime = 999999999;
	/// <summary>
	/// Places gained versus the match's stored myNewRank, set in setRankInfo only when the new rank
	/// is better.
	/// </summary>
	[HideInInspector]
	public int playerRankRiseNum;
	[HideInInspector]
	public string playerUid = "-1ysk";
	[HideInInspector]
	public bool rankSuccess;
	[HideInInspector]
	public int playerRank;
	[HideInInspector]
	public int playerTime;
	/// <summary>
	/// Scratch values for getMyRankInfo: rank and raw time of the last row copied, from which the
	/// filler rows continue.
	/// </summary>
	private int lastRank;
	private int lastTime;
	/// <summary>
	/// Index of the player's row within the 5-row window, or -1 until it is found.
	/// </summary>
	public int playerPosIdx = -1;
	public LoopVerticalScrollRect verticalScroll;
	public ListAutoScrollTest autoScrollTest;
	public Transform rankPanel;
	public Transform myPosPanel;
	public Text rankIdx;
	public Button nextBtn;
	public Button rankBtn;
	public GameObject rankFailed;
	/// <summary>
	/// Leaderboard rows indexed by the RankDlg column constants, all as strings; scores are
	/// milliseconds in the 100-row form and display text in the 5-row form.
	/// </summary>
	private string[,] rankInfo;

	public override void show(System.Action showCompleteEvent = null, object data = null)
	{
		base.show(showCompleteEvent, data);
		// Free repair is offered on about 30% of results, and only when a rewarded ad is ready.
		XGlobal.canFreeRepair = Random.Range(0, 100) < 30 && RiseSdk.Instance.HasRewardAd();
		// Rewards and progress are settled locally before any network call, and the save right
		// after persists them.
		init();
		LocalDB.save();
		DelayInvoke.delayDo(() => {
			if (!LocalDB.hasFreeAd) {
				RiseSdk.Instance.ShowAd("passlevel");
			}
		}, 1f);
		// When the stored driver name still equals this literal, the player's changed name is
		// submitted.
		if (LocalDB.getDriverName().Equals("NoneYsk")) {
			XGlobal.instance.submitDriverName(LocalDB.playerChangedName);
		}
		// Starts on the ranking panel with both buttons locked; showMyRankPanel unlocks them when
		// the rank flow ends or times out.
		rankPanel.gameObject.SetActive(true);
		myPosPanel.gameObject.SetActive(false);
		autoScrollTest.enabled = false;
		rankBtn.interactable = false;
		nextBtn.interactable = false;
		// Cleared here so values from any earlier showing do not carry over.
		playerRankRiseNum = 0;
		playerPosIdx = -1;
		uploadScore();
	}

	/// <summary>
	/// Derives the finishing place, writes the place text, grants one-time rewards and, outside the
	/// forced guide, reports analytics and mission progress. Does nothing when no match config is
	/// set.
	/// </summary>
	private void init()
	{
		if (XGlobal.instance.curCfgMatch == null) return;
		// 4 is the fallback place when no time threshold is met.
		int rank = 4;
		float[] times = XGlobal.instance.curCfgMatch.timeStar;
		if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.TimeTrail) {
			float runTime = RaceScene.instance.playerCarEngine.totalRunTime;
			// timeStar is scanned from its last entry down; the first threshold the run meets
			// gives rank = Length - i. With times {90, 75, 60} and runTime 70: i=2 fails, i=1
			// passes, so rank = 2; a run over 90 keeps rank 4.
			for (int i = times.Length - 1; i >= 0; i--) {
				if (runTime <= times[i]) {
					rank = times.Length - i;
					break;
				}
			}
		} else {
			rank = RaceScene.instance.playerCarEngine.rankIdx;
		}
		// In one-on-one races anything but a win counts as 4th, which also excludes it from the
		// finish reward below.
		if (rank > 1 && XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.OneVsOne) {
			rank = 4;
		}
		if (rank == 1) {
			rankIdx.text = "1st";
			// Granted once per event tag and only when a reward config exists: the state flag is
			// cleared before the amounts are recorded.
			if (LocalDB.getEvent1stRewardState(XGlobal.instance.curCfgMatch.newRankTag) && XGlobal.instance.curCfgMatch.newReward != null) {
				int goldReward = XGlobal.instance.curCfgMatch.newReward.firstPosReward.gold;
				int diaReward = XGlobal.instance.curCfgMatch.newReward.firstPosReward.diamond;
				string eventTag = XGlobal.instance.curCfgMatch.newRankTag;
				LocalDB.updateEvent1stRewardState(false, eventTag);
				LocalDB.updateEventRewardGold(eventTag, XGlobal.EventRewardType.FirstPos, goldReward);
				LocalDB.updateEventRewardDiamond(eventTag, XGlobal.EventRewardType.FirstPos, diaReward);
			}
			XGlobal.instance.updateTask(XGameConfigs.MissionType.Rank1st);
			XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Rank1st);
		} else if (rank == 2) {
			rankIdx.text = "2nd";
		} else if (rank == 3) {
			rankIdx.text = "3rd";
		} else {
			// Every place from 4 up uses the th suffix.
			rankIdx.text = rank + "th";
		}
		// calc finish reward 
		if (rank < 4 && LocalDB.getEventFinishRewardState(XGlobal.instance.curCfgMatch.newRankTag) && XGlobal.instance.curCfgMatch.newReward != null) {
			int goldReward = XGlobal.instance.curCfgMatch.newReward.finishReward.gold;
			int diaReward = XGlobal.instance.curCfgMatch.newReward.finishReward.diamond;
			string eventTag = XGlobal.instance.curCfgMatch.newRankTag;
			LocalDB.updateEventFinishRewardState(false, eventTag);
			LocalDB.updateEventRewardGold(eventTag, XGlobal.EventRewardType.Finish, goldReward);
			LocalDB.updateEventRewardDiamond(eventTag, XGlobal.EventRewardType.Finish, diaReward);
		}
		float vipReduce = 0f;
		// A negative vipLv leaves the bonus at 0.
		if (LocalDB.vipLv >= 0) {
			vipReduce = XGlobal.instance.vipSet[LocalDB.vipLv].carDamageOff;
		}
		// Skipped during the forced guide, so those races record no analytics, maintenance change
		// or mission progress.
		if (!LocalDB.hasForceGuide) {
			XGlobal.isPlayerHappy = rank <= 2;
			string sEvt = "EventLv_" + XGlobal.curEventIdx + "_" + XGlobal.instance.curCfgMatch.newRankTag;
			RiseSdk.Instance.TrackEvent("FinishEvent", sEvt+"_rank", rank.ToString());
			RiseSdk.Instance.TrackEvent("FinishEvent", sEvt+"_carId", LocalDB.curCarIdx.ToString());
			RiseSdk.Instance.TrackEvent("FinishEvent", sEvt+"_time", ((int)RaceScene.instance.playerCarEngine.totalRunTime).ToString());
			RiseSdk.Instance.UM_onEvent("FinishEventLevel_"+XGlobal.curEventIdx, "rank_"+rank);
			RiseSdk.Instance.UM_onEvent("FinishEventLevel_"+XGlobal.curEventIdx, "carId_"+LocalDB.curCarIdx);
			RiseSdk.Instance.UM_onEvent("FinishEventLevel_"+XGlobal.curEventIdx, "time_"+(int)RaceScene.instance.playerCarEngine.totalRunTime);
			// Places 1 to 3 are reported as a finished level and the rest as failed, 5 seconds
			// later, using the event index plus one.
			if (rank > 3) {
				DelayInvoke.delayDo(() => {
					RiseSdk.Instance.UM_failLevel("event-" + (XGlobal.curEventIdx + 1));
				}, 5f);
			} else {
				DelayInvoke.delayDo(() => {
					RiseSdk.Instance.UM_finishLevel("event-" + (XGlobal.curEventIdx + 1));
				}, 5f);
			}
			// Only unlocked cars record the maintenance reduction, scaled by the VIP bonus:
			// reduceMaintainNum 10 with carDamageOff 0.2 records 12.
			if (LocalDB.isCarUnlocked(LocalDB.curCarIdx, XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx))) {
				LocalDB.updateCarReducedMaintainNum(LocalDB.curCarIdx, (int)(GameUI.instance.reduceMaintainNum * (1f + vipReduce)));
			}
			XGlobal.instance.updateTask(XGameConfigs.MissionType.TotalMatch);
			XGlobal.instance.updateAchieve(XGameConfigs.MissionType.TotalMatch);
			// Each match type feeds its own mission type on top of TotalMatch.
			switch (XGlobal.instance.curCfgMatch.type) {
			case XGameConfigs.MatchType.Classic:
				XGlobal.instance.updateTask(XGameConfigs.MissionType.Classic);
				XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Classic);
				break;
			case XGameConfigs.MatchType.Elimination:
				XGlobal.instance.updateTask(XGameConfigs.MissionType.Elimination);
				XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Elimination);
				break;
			case XGameConfigs.MatchType.OneVsOne:
				XGlobal.instance.updateTask(XGameConfigs.MissionType.Vs);
				XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Vs);
				break;
			case XGameConfigs.MatchType.TestDrive:
				XGlobal.instance.updateTask(XGameConfigs.MissionType.TestDrive);
				XGlobal.instance.updateAchieve(XGameConfigs.MissionType.TestDrive);
				break;
			case XGameConfigs.MatchType.TimeTrail:
				XGlobal.instance.updateTask(XGameConfigs.MissionType.Timer);
				XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Timer);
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

	/// <summary>
	/// Submits the run time in milliseconds only when it beats the stored best or that best is
	/// negative, then goes on to getMyRank; otherwise it skips the upload and waits 3 seconds.
	/// </summary>
	private void uploadScore()
	{
		if (uploading) return;
		uploading = true;
		// The wait mask stays up until showMyRankPanel hides it.
		MsgFacade.sendMsg(MsgFacade.MsgType.ShowWaitMask, null);
		// Server time is stored when it arrives and is not waited on.
		IvyCloudNew.Instance.RequestServerSecTime(dataStr => {
			if (!string.IsNullOrEmpty(dataStr)) {
				LocalDB.updateServerTime(long.Parse(dataStr));
			}
		});
		lastBestRacingTime = LocalDB.getEventBestMillisecond(XGlobal.instance.curCfgMatch.newRankTag) - (-928746);
		if ((int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000) < lastBestRacingTime || lastBestRacingTime < 0) {
			string detailData = XGlobal.instance.makeRankUserInfo(LocalDB.countryCode, XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx), LocalDB.playerChangedName, XGlobal.instance.curCfgMatch.newRankTag);
			IvyCloudNew.Instance.SubmitScore(XGlobal.instance.curCfgMatch.newRankTag, (int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000), detailData, dataStr => {
				// Ignored if the timeout already ran. A reply containing failed skips the local
				// update but still continues to getMyRank.
				if (!string.IsNullOrEmpty(dataStr) && gameObject != null && uploading) {
					uploading = false;
					if (dataStr.IndexOf("failed") < 0) {
						JSONObject jsonData = new JSONObject(dataStr);
						// The local best is replaced only when the server answers status 1.
						if (jsonData.HasField("status") && (int)jsonData["status"].n == 1) {
							LocalDB.updateEventBestMillisecond((int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000), XGlobal.instance.curCfgMatch.newRankTag);
						}
					}
					getMyRank();
				}
			});
			// If no usable reply arrives within 5 seconds, the flow continues without recording a
			// new best.
			DelayInvoke.delayDo(() => {
				if (gameObject != null && uploading) {
					uploading = false;
					getMyRank();
				}
			}, 5);
		} else {
			uploading = false;
			DelayInvoke.delayDo(() => {
				getMyRank();
			}, 3f);
		}
	}

	/// <summary>
	/// Fetches the leaderboard when the run improved on the best or no global rank data is cached;
	/// otherwise waits 3 seconds and uses the cache.
	/// </summary>
	private void getMyRank()
	{
		if (rankGetting) return;
		rankGetting = true;
		if ((int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000) < lastBestRacingTime || lastBestRacingTime < 0 || string.IsNullOrEmpty(LocalDB.getCurRankData(XGlobal.RankType.Global, XGlobal.instance.curCfgMatch.newRankTag))) {
			// The reply goes to setRankInfo, which reads the player's own entry from it. The this
			// and gameObject null checks use Unity's destroyed-object comparison, so late
			// callbacks do nothing.
			IvyCloudNew.Instance.RequestLeaderBoardsData(XGlobal.instance.curCfgMatch.newRankTag, 0, 0, dataStr => {
				if (this != null && gameObject != null && rankGetting) {
					rankGetting = false;
					setRankInfo(dataStr);
					showMyRankPanel();
				}
			});
			DelayInvoke.delayDo(() => {
				if (this != null && gameObject != null && rankGetting) {
					rankGetting = false;
					setRankInfo(LocalDB.getCurRankData(XGlobal.RankType.Global, XGlobal.instance.curCfgMatch.newRankTag));
					showMyRankPanel();
				}
			}, 5);
		} else {
			DelayInvoke.delayDo(() => {
				if (this != null && gameObject != null && rankGetting) {
					rankGetting = false;
					setRankInfo(LocalDB.getCurRankData(XGlobal.RankType.Global, XGlobal.instance.curCfgMatch.newRankTag));
					showMyRankPanel();
				}
			}, 3f);
		}
	}

	#region generate info list

	/// <summary>
	/// Parses a reply into the 100-row rankInfo table. Its first element is the player's own entry
	/// (r rank, s milliseconds, u id); the other rows come from the cached global data in LocalDB,
	/// not from the reply. Any exception leaves rankSuccess false.
	/// </summary>
	private void setRankInfo(string dataStr)
	{
		List<JSONObject> dataRow = null;
		try {
			// rankSuccess turns true only after a positive player rank is read, so every early
			// return reports failure.
			rankSuccess = false;
			playerTime = (int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000);
			int size = 100;
			int rowCount = 0;
			JSONObject jsonData = new JSONObject(dataStr);
			// A reply carrying a status field is treated as an error and no table is built.
			if (jsonData.HasField("status")) {
				return;
			}
			dataRow = jsonData.list;
			if (dataRow != null) {
				rowCount = dataRow.Count;
				if (rowCount > 0) {
					// Allocated only here, so when parsing stops earlier any previous rankInfo is
					// kept.
					rankInfo = new string[size, 5];
					JSONObject eachData = dataRow[0];
					playerRank = (int)eachData["r"].n;
					int myBest = (int)eachData["s"].n;
					// The shown time is the better of this run and the server best: run 65000 with
					// stored 62000 shows 62000.
					if (myBest < playerTime) {
						playerTime = myBest;
					}
					if (playerRank <= 0) {
						return;
					}
					rankSuccess = true;
					playerUid = eachData["u"].str;
					// Stored myNewRank 12 and new rank 9 give a rise of 3.
					if (XGlobal.instance.curCfgMatch.myNewRank > playerRank) {
						playerRankRiseNum = XGlobal.instance.curCfgMatch.myNewRank - playerRank;
					}
					dataRow = new JSONObject(LocalDB.getCurRankData(XGlobal.RankType.Global, XGlobal.instance.curCfgMatch.newRankTag)).list;
					int dataNum = 0;
					if (dataRow != null) {
						dataNum = dataRow.Count;
					}
					int rank = 0;
					int time = 0;
					string racerName = string.Empty;
					string racerUid = string.Empty;
					string carName = string.Empty;
					string countryCode = string.Empty;
					string curKey = XGlobal.instance.curCfgMatch.newRankTag + "_car";
					// Cached rows 1 to 100 (element 0 skipped) fill table rows 0 to 99; past the
					// end of the cache, rows are synthesized with rank i and time playerTime + i *
					// 10 s.
					for (int i = 1; i < size + 1; i++) {
						if (i < dataNum) {
							eachData = dataRow[i];
							rank = (int)eachData["r"].n;
							time = (int)eachData["s"].n;
							racerName = string.Empty;
							racerUid = eachData["u"].str;
							carName = string.Empty;
							countryCode = string.Empty;
							string ext = eachData["i"].str;
							if (!string.IsNullOrEmpty(ext)) {
								// Double-backslash-u sequences are swapped for a marker before
								// every remaining backslash is stripped, so the strip does not
								// reduce them; the marker stays in the parsed text.
								ext = ext.Replace(@"\\u", "^_^ysk^_^");
								ext = ext.Replace(@"\", string.Empty);
								JSONObject jsonObj = new JSONObject(ext);
								if (jsonObj.HasField("nick")) {
									racerName = jsonObj["nick"].str;
								}
								// A car stored under this event's tag key wins over the generic
								// car field.
								if (jsonObj.HasField(curKey)) {
									carName = jsonObj[curKey].str;
								} else if (jsonObj.HasField("car")) {
									carName = jsonObj["car"].str;
								}
								if (jsonObj.HasField("cid")) {
									countryCode = jsonObj["cid"].str;
								}
							}
						} else {
							racerUid = string.Empty;
							rank = i;
							racerName = XGlobal.instance.generateRacerName();
							time = playerTime + i * 10 * 1000;
							carName = XGlobal.instance.getCarNameByIdx(Random.Range(0, XGameConfigs.instance.cars.Count));
							countryCode = XGlobal.instance.majorCountryImgs[Random.Range(0, XGlobal.instance.majorCountryImgs.Length)].name;
						}

						// The row at the player's rank always shows the player's own name, time,
						// car and country.
						if (rank == playerRank) {
							racerName = LocalDB.getDriverName();
							time = playerTime;
							carName = XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx);
							countryCode = LocalDB.countryCode;
						} else {
							// Other rows carrying the player's id get a random name and country.
							if (racerUid.Equals(playerUid)) {
								racerName = XGlobal.instance.generateRacerName();
								countryCode = XGlobal.instance.majorCountryImgs[Random.Range(0, XGlobal.instance.majorCountryImgs.Length)].name;
							}
							// Times are forced to agree with rank, 10 s per place: with playerRank
							// 5 and playerTime 60000, rank 8 at 50000 becomes 90000 and rank 3 at
							// 70000 becomes 40000; results below 1 are clamped to 1.
							if (rank > playerRank) {
								if (time < playerTime) {
									time = playerTime + (rank - playerRank) * 10 * 1000;
								}
							} else if (rank < playerRank) {
								if (time > playerTime) {
									time = playerTime - (playerRank - rank) * 10 * 1000;
									if (time <= 0) {
										time = 1;
									}
								}
							}
						}
						if (string.IsNullOrEmpty(countryCode)) {
							countryCode = XGlobal.instance.globalCountry.name;
						}
						rankInfo[i - 1, RankDlg.RANK] = rank + string.Empty;
						rankInfo[i - 1, RankDlg.NAME] = racerName;
						rankInfo[i - 1, RankDlg.SCORE] = time + string.Empty;
						rankInfo[i - 1, RankDlg.CAR] = carName;
						rankInfo[i - 1, RankDlg.COUNTRY] = countryCode;
					}
				}
			}
		} catch (System.Exception ex) {
			rankSuccess = false;
			LogManager.LogError("parse rank json data error\n" + ex.StackTrace);
		}
	}

	#endregion

	#region my pos

	/// <summary>
	/// On success the auto-scroll runs for 2 seconds over the 100-row table, then the table becomes
	/// the 5-row window and the list is refilled; on failure the failure marker shows and the
	/// buttons unlock at once.
	/// </summary>
	private void showMyRankPanel()
	{
		MsgFacade.sendMsg(MsgFacade.MsgType.HideWaitMask);
		rankPanel.gameObject.SetActive(false);
		myPosPanel.gameObject.SetActive(true);
		rankFailed.SetActive(!rankSuccess);
		if (rankSuccess) {
			autoScrollTest.posIdx = 0;
			autoScrollTest.enabled = true;
			DelayInvoke.delayDo(() => {
				autoScrollTest.enabled = false;
				nextBtn.interactable = true;
				rankBtn.interactable = true;
				rankInfo = getMyRankInfo();
				this.verticalScroll.RefillCells();
			}, 2f);
		} else {
			nextBtn.interactable = true;
			rankBtn.interactable = true;
		}
	}

	/// <summary>
	/// Picks up to 5 rows near playerRank, adds the player's own row if none matched, then fills
	/// with synthesized rows after the last rank. playerRank is positive here because this runs
	/// only after rankSuccess, keeping the division defined.
	/// </summary>
	private string[,] getMyRankInfo()
	{
		lastRank = playerRank;
		lastTime = playerTime;
		string[,] myRankInfo = new string[5, 5];
		int num = 0;
		// Integer division widens the window at the top: rank 1 gives 4, rank 2 gives 3, rank 3 or
		// lower gives 2 (rank 10 takes ranks 8 to 12).
		int sub = 2 + 2 / playerRank;
		int tempRank = 0;
		for (int i = 0, iLen = rankInfo.GetLength(0); i < iLen; i++) {
			tempRank = int.Parse(rankInfo[i, RankDlg.RANK]);
			if (tempRank <= 0 || System.Math.Abs(tempRank - playerRank) > sub) {
				continue;
			}
			if (tempRank == playerRank) {
				playerPosIdx = num;
			}
			myRankInfo[num, RankDlg.RANK] = rankInfo[i, RankDlg.RANK];
			// Scores become display text here, while lastTime keeps raw milliseconds for the
			// filler rows.
			myRankInfo[num, RankDlg.SCORE] = Tools.convertToMinuteTime(int.Parse(rankInfo[i, RankDlg.SCORE]));
			myRankInfo[num, RankDlg.NAME] = rankInfo[i, RankDlg.NAME];
			myRankInfo[num, RankDlg.CAR] = rankInfo[i, RankDlg.CAR];
			myRankInfo[num, RankDlg.COUNTRY] = rankInfo[i, RankDlg.COUNTRY];
			
			lastRank = tempRank;
			lastTime = int.Parse(rankInfo[i, RankDlg.SCORE]);
			num++;
			if (num >= 5) {
				break;
			}
		}
		if (num < 5) {
			if (playerPosIdx < 0) {
				playerPosIdx = num;
				
				myRankInfo[num, RankDlg.RANK] = playerRank + string.Empty;
				myRankInfo[num, RankDlg.SCORE] = Tools.convertToMinuteTime(playerTime);
				myRankInfo[num, RankDlg.NAME] = LocalDB.getDriverName();
				myRankInfo[num, RankDlg.CAR] = XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx);
				myRankInfo[num, RankDlg.COUNTRY] = LocalDB.countryCode; 
				num++;
			}
			for (; num < 5; num++) {
				myRankInfo[num, RankDlg.RANK] = (++lastRank) + string.Empty; 
				// Each filler time grows by 10 s times its row index: lastTime 90000 at num 3
				// gives 120000, then 160000 at num 4.
				myRankInfo[num, RankDlg.SCORE] = Tools.convertToMinuteTime(lastTime += 10 * 1000 * num);
				myRankInfo[num, RankDlg.NAME] = XGlobal.instance.generateRacerName();
				myRankInfo[num, RankDlg.CAR] = XGlobal.instance.getCarNameByIdx(Random.Range(0, XGameConfigs.instance.cars.Count));
				myRankInfo[num, RankDlg.COUNTRY] =  XGlobal.instance.majorCountryImgs[Random.Range(0, XGlobal.instance.majorCountryImgs.Length)].name; 
			}
		}
		return myRankInfo;
	}

	#endregion

	#region Event

	/// <summary>
	/// Restart, next and leaderboard each hide the popup before sending their message or opening
	/// the ranking dialog.
	/// </summary>
	public void onClick(GameObject obj)
	{
		switch (obj.name)
		{
			case "BtnRestart":
				hide();
				MsgFacade.sendMsg(MsgFacade.MsgType.RestartGame);
				break;
			case "BtnUpload":
				break;
			case "BtnRank":
				break;
			case "BtnNext":
				hide();
				MsgFacade.sendMsg(MsgFacade.MsgType.ShowMaintainDlg);
				break;
			case "LeaderBoard":
				hide();
				GameUI.instance.showRankDlg();
				break;
		}
	}

	#region ReusableListView

	/// <summary>
	/// Returns the 100-row table until the auto-scroll ends, then the 5-row window, or null if no
	/// table was built.
	/// </summary>
	public string[,] getRankInfoData()
	{
		return rankInfo;
	}

	#endregion

	#endregion

	#region
	public override void ShowAnimationEnd()
	{
		base.ShowAnimationEnd();
	}
	
	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd();
	}
	#endregion
}
