/*
 * Checks the saved-data rules that LocalDB applies over PlayerPrefs: login day roll-over and
 * reward, the daily-task reset with kept achievements, and big-level unlock by total stars or by
 * purchase. It also checks salted event best times and car ownership with the gift states derived
 * from it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The saved-data rules the Garage jobs rest on: day roll-over, level unlock, event times, cars and gifts.
	public class GarageRulesTests : GameTest
	{
		/// <summary>
		/// Computed once when the class is first used, in the yyyyMMdd form that the tests write
		/// into LastLoginDate and mission day keys.
		/// </summary>
		static readonly string Yesterday = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");

		[Fact]
		public void LoginDay_NewCalendarDayAdvancesAndGivesRewardSameDayNot()
		{
			Assert.Equal(1, LocalDB.loginDay);
			Assert.True(LocalDB.hasLoginReward);
			// A reload on the same day keeps day 1 and the cleared reward. A last login of
			// yesterday moves to day 2 with a new reward.
			LocalDB.updateLoginReward(false);
			LocalDB.load();
			Assert.Equal(1, LocalDB.loginDay);
			Assert.False(LocalDB.hasLoginReward);
			PlayerPrefs.SetString("LastLoginDate", Yesterday);
			LocalDB.load();
			Assert.Equal(2, LocalDB.loginDay);
			Assert.True(LocalDB.hasLoginReward);
			// Day 7 followed by a new day wraps back to day 1.
			PlayerPrefs.SetInt("LoginDay", 7);
			PlayerPrefs.SetString("LastLoginDate", Yesterday);
			LocalDB.load();
			Assert.Equal(1, LocalDB.loginDay);
		}

		[Fact]
		public void DailyTask_ProgressAndPaidFlagResetOnNewDayAchievementsKept()
		{
			GarageJobsTests.Garage();
			XGameConfigs.MissionType total = XGameConfigs.MissionType.TotalMatch;
			XGlobal.instance.updateTask(total, 3);
			XGlobal.instance.updateAchieve(total, 3);
			LocalDB.updateMissionRewardGetted(total, MissionDlg.ContentType.Task, 0, true);
			Assert.Equal(3, LocalDB.getMissionProgress(total, MissionDlg.ContentType.Task, 0));
			// Dating both keys yesterday resets the task's progress and paid flag but keeps the
			// achievement's 3. The next updateTask then counts from 0 to 1.
			PlayerPrefs.SetString("MissionTask_0_TotalMatch_Day", Yesterday);
			PlayerPrefs.SetString("MissionAchieve_0_TotalMatch_Day", Yesterday);
			Assert.Equal(0, LocalDB.getMissionProgress(total, MissionDlg.ContentType.Task, 0));
			Assert.False(LocalDB.isMissionRewardGetted(total, MissionDlg.ContentType.Task, 0));
			Assert.Equal(3, LocalDB.getMissionProgress(total, MissionDlg.ContentType.Achieve, 0));
			XGlobal.instance.updateTask(total);
			Assert.Equal(1, LocalDB.getMissionProgress(total, MissionDlg.ContentType.Task, 0));
			Assert.False(LocalDB.isMissionRewardGetted(total, MissionDlg.ContentType.Task, 0));
		}

		[Fact]
		public void BigLevel_UnlocksWhenAllStarsReachItsNumOrWhenBought()
		{
			GarageJobsTests.Garage();
			XGameConfigs.instance.matchLevels = new XGameConfigs.MatchLevel[] { XGameConfigs.instance.matchLevels[0],
				GarageJobsTests.Level("DESERT", 2, 5, XGameConfigs.PriceType.Gold, 100f), GarageJobsTests.Level("SNOW", 2, 9, XGameConfigs.PriceType.Gold, 100f) };
			// Re-saving sub-level 0 with 2 keeps its 3, so level 0 totals 3 + 1 = 4, short of
			// DESERT's 5.
			LocalDB.updateSubLevelStar(0, 0, 3);
			LocalDB.updateSubLevelStar(0, 1, 1);
			LocalDB.updateSubLevelStar(0, 0, 2);
			Assert.Equal(4, LocalDB.getBigLevelStar(0));
			Assert.True(LocalDB.isBigLevelUnlocked(0));
			Assert.False(LocalDB.isBigLevelUnlocked(1));
			Assert.Equal(0, LocalDB.getCurMaxBigLv());
			// One star in level 1 brings the total to 5 and unlocks it. SNOW's 9 stays out of
			// reach until it is bought.
			LocalDB.updateSubLevelStar(1, 0, 1);
			Assert.True(LocalDB.isBigLevelUnlocked(1));
			Assert.False(LocalDB.isBigLevelUnlocked(2));
			Assert.Equal(1, LocalDB.getCurMaxBigLv());
			LocalDB.updateBigLevelUnlocked(2, true);
			Assert.Equal(2, LocalDB.getCurMaxBigLv());
		}

		[Fact]
		public void EventBestTime_StoredSaltedNoneReadsMinusOne()
		{
			const int salt = -928746;
			// The test subtracts the salt from what the getter returns. That gives -1 for an event
			// with no stored time, while a stored time is kept in prefs as time plus salt.
			Assert.Equal(-1, LocalDB.getEventBestMillisecond("event_Harbor") - salt);
			LocalDB.updateEventBestMillisecond(61234, "event_Harbor");
			Assert.Equal(61234 + salt, PlayerPrefs.GetInt("EventBestevent_Harbor", 0));
			Assert.Equal(61234, LocalDB.getEventBestMillisecond("event_Harbor") - salt);
			Assert.Equal(-1, LocalDB.getEventBestMillisecond("event_Bridge") - salt);
		}

		[Fact]
		public void Cars_OwnedByIndexOrNameGiftStateFollowsTheirCars()
		{
			GarageJobsTests.Garage();
			Assert.True(LocalDB.isCarUnlocked(0, "Rookie"));
			Assert.False(LocalDB.isCarUnlocked(-1, "Falcon"));
			Assert.True(LocalDB.getCarGiftState(0));
			// Unlocking Falcon by name is seen by its index 1 and ends gift 0. An unknown name
			// stays unowned.
			LocalDB.updateCarUnlocked(-1, "Falcon", true);
			Assert.True(LocalDB.isCarUnlocked(1, null));
			Assert.False(LocalDB.getCarGiftState(0));
			LocalDB.updateCarUnlocked(-1, "Nobody", true);
			Assert.False(LocalDB.isCarUnlocked(-1, "Nobody"));
			// Once the gift cars exist, gift 1 is open. paySuccess(8) closes it while gift 4 stays
			// open. Relocking Raptor reopens gift 1.
			foreach (string car in XGlobal.XReadOnly.CarGift2Name) {
				XGameConfigs.instance.cars.Add(new XGameConfigs.Car { name = car });
			}
			Assert.True(LocalDB.getCarGiftState(1));
			XGlobal.paySuccess(8);
			Assert.False(LocalDB.getCarGiftState(1));
			Assert.True(LocalDB.getCarGiftState(4));
			LocalDB.updateCarUnlocked(-1, "Raptor", false);
			Assert.True(LocalDB.getCarGiftState(1));
		}
	}
}
