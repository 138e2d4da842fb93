/*
 * Drives whole races and checks the game rules through what the player would see: the loading
 * panel, the rating dialogs, the saved gold, diamonds and stars, and which finish sound is
 * playing. Each test calls Boot first, then uses the RaceTest helpers (Race, EventRace, AddMatch,
 * Until, Press, Down) while Host pumps frames.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The rules the race jobs rest on: loading branches, time-trial stars, one-vs-one rank, elimination order, event rewards paid once.
	public class RaceRulesTests : RaceTest
	{
		/// <summary>
		/// Looks up the child "Sound/&lt;name&gt;" under the AudioPlayer singleton; if that child
		/// is absent, Find returns null and the GetComponent call throws.
		/// </summary>
		static bool Playing(string sound)
		{
			return AudioPlayer.Instance.transform.Find("Sound/" + sound).GetComponent<AudioSource>().isPlaying;
		}

		[Fact]
		public void Loading_EventPanel_GarageLoadActionOnce_NoTapThere()
		{
			Boot();
			// Queues an event match and sets eventRacing before loading, so the loading screen
			// shows its Event branch and hides Normal.
			XGlobal.eventsMatchList.Add(NewMatch(XGameConfigs.MatchType.Classic, 0.9f));
			XGlobal.eventRacing = true;
			UILoading.LoadGameLevel(Scenes.RaceSceneName);
			UILoading loading = Object.FindObjectOfType<UILoading>();
			Transform l = loading.transform;
			Assert.False(Active(l, "Normal"));
			Assert.Equal("MATCHING...", TextAt(l, "Event/Text"));
			// After 1.9 seconds the Garage is still the loaded level; the race scene loads only
			// once the text turns to "MATCH COMPLETE", within a further 0.3 seconds.
			Host.RunFor(1.9f);
			Assert.Equal("Garage", Application.loadedLevelName);
			Until(() => TextAt(l, "Event/Text") == "MATCH COMPLETE", 0.3f);
			Assert.Equal(Scenes.RaceSceneName, Application.loadedLevelName);
			int calls = 0;
			// The counter proves the garage load action runs exactly once after the level changes.
			UILoading.LoadGarageLevel("Garage", () => calls++);
			Assert.False(Active(l, "Loading/Title"));
			Host.RunFor(1f);
			Assert.Equal("Garage", Application.loadedLevelName);
			Assert.Equal(1, calls);
			Assert.False(loading.gameObject.activeSelf);
			Assert.DoesNotContain("ShowBanner(DISPLAY_AD_POSITION_BOTTOM)", RiseSdk.Instance.events);
		}

		[Fact]
		public void TimeTrial_TimeOverTwoStarTimeGetsOneStar()
		{
			Boot();
			// Star thresholds are 40, 18 and 15 seconds, and the run is expected to take between
			// 18.1 and 18.4 seconds. It beats 40 but misses 18, so the player earns one star and
			// 70 gold.
			XGameConfigs.instance.matchLevels[0].matches[1].timeStar = new float[] { 40f, 18f, 15f };
			GameUI ui = Race(1);
			Until(() => ui.ratingDlg.isShow, 30f);
			Assert.InRange(RaceScene.instance.playerCarEngine.totalRunTime, 18.1f, 18.4f);
			Assert.Equal("3", ui.ratingDlg.rankIdx.text);
			Assert.Equal(1, Stars(ui.ratingDlg));
			Assert.Equal(1, LocalDB.getSubLevelStar(0, 1));
			Assert.Equal(70, LocalDB.gold);
			Assert.True(Playing("sfx_finish_win"));
		}

		[Fact]
		public void OneVsOne_SecondIsALoss_InRatingAndEventRating()
		{
			Boot();
			GameUI ui = Race(2);
			// With BtnL held for the whole race, the player is expected to finish second, which
			// counts as a loss: no stars, no first-place mission progress and the lose sound.
			Down(ui.baseUI, "Control-Touch/BtnL");
			Until(() => ui.ratingDlg.isShow, 60f);
			Assert.Equal("2", ui.ratingDlg.rankIdx.text);
			Assert.Equal(0, Stars(ui.ratingDlg));
			Assert.Equal(40, LocalDB.gold);
			Assert.Equal(0, LocalDB.getMissionProgress(XGameConfigs.MissionType.Rank1st, MissionDlg.ContentType.Task, 2));
			Assert.True(Playing("sfx_finish_lose"));
			Assert.False(Playing("sfx_finish_win"));
			// BtnNext is pressed twice before the Garage loads.
			Press(ui.ratingDlg.transform, "BtnNext");
			Press(ui.ratingDlg.transform, "BtnNext");
			Until(() => Application.loadedLevelName == "Garage", 5f);

			// In the event version of the same race the player places "4th". Gold stays at 40 and
			// no diamonds are paid, yet the finish reward state is still recorded.
			ui = EventRace(true, XGameConfigs.MatchType.OneVsOne);
			Down(ui.baseUI, "Control-Touch/BtnL");
			Until(() => ui.eventRatingDlg.isShow, 60f);
			Assert.Equal("4th", ui.eventRatingDlg.rankIdx.text);
			Assert.Equal(40, LocalDB.gold);
			Assert.Equal(0, LocalDB.diamond);
			Assert.True(LocalDB.getEventFinishRewardState(Tag));
		}

		[Fact]
		public void Elimination_SlowestGoFirst_LastLeftWins()
		{
			Boot();
			// The expected top speeds below equal 180 scaled by 1, 0.95, 0.9 and 0.8, listed in
			// ranked order.
			GameUI ui = Race(AddMatch(XGameConfigs.MatchType.Elimination, 0.95f, 0.9f, 0.8f));
			GameObject tip = ui.baseUI.Find("EliminationTip").gameObject;
			List<string> tips = new List<string>();
			// Capped at 5000 frames. Each distinct tip text is recorded the first time it shows
			// while the tip is active, so the list keeps the order of elimination.
			for (int i = 0; i < 5000 && !ui.ratingDlg.isShow; i++) {
				Host.Frame();
				string text = TextAt(tip.transform, "Tip/Lab");
				if (tip.activeSelf && !tips.Contains(text)) tips.Add(text);
			}
			Assert.Equal(new string[] { "4th  Eliminated", "3rd  Eliminated", "2nd  Eliminated" }, tips);
			List<float> speeds = new List<float>();
			foreach (XCarController c in RaceScene.instance.getAllRankedRacers()) speeds.Add(c.topSpeedKPH);
			Assert.Equal(new float[] { 180f, 171f, 162f, 144f }, speeds);
			Assert.Equal("1", ui.ratingDlg.rankIdx.text);
			Assert.Equal(3, Stars(ui.ratingDlg));
		}

		[Fact]
		public void EventRewards_PaidOnce_NotAgainOnRestart()
		{
			Boot();
			GameUI ui = EventRace();
			Until(() => ui.eventRatingDlg.isShow, 30f);
			Assert.Equal(150, LocalDB.gold);
			Assert.Equal(6, LocalDB.diamond);
			// After the restart the test reads GameUI.instance again instead of the old ui
			// reference. A second first-place finish must leave the 150 gold and 6 diamonds
			// unchanged.
			Press(ui.eventRatingDlg.transform, "BtnRestart");
			Host.Frames(2);
			Until(() => GameUI.instance.eventRatingDlg.isShow, 40f);
			Assert.Equal("1st", GameUI.instance.eventRatingDlg.rankIdx.text);
			Assert.Equal(150, LocalDB.gold);
			Assert.Equal(6, LocalDB.diamond);
		}
	}
}
