/*
 * Race-scene tests, built on the RaceTest base class, which boots the Garage and loads the race
 * scene the way the player reaches it. RaceTest registers the race scene so that, after
 * Scenes.Race builds it, Dialogs adds and wires the result, rating, leaderboard, maintenance and
 * shop dialogs. The helpers add matches to level 0 or the event list, wait on conditions frame by
 * frame, read texts, and press car buttons. Rivals posts leaderboard rows to a local CloudServer.
 * Tests change static game state directly (LocalDB, XGlobal, XGameConfigs.instance) before
 * loading, and each then drives the race through Until and Host.RunFor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Example;
using UnityEngine;
using UnityEngine.UI;
using XGame;
using Xunit;

namespace Tests
{
	// The race scene reached from the Garage as the player reaches it, with the dialogs example/Scenes.cs lacks.
	public abstract class RaceTest : GameTest
	{
		/// <summary>
		/// Every match built by NewMatch uses this rank tag. It keys the event best time, the
		/// rivals' cloud rows and their per-event car field.
		/// </summary>
		protected const string Tag = "event_Pier";
		/// <summary>
		/// Only tests that start a server set this field, and Dispose stops that server before the
		/// base class cleans up.
		/// </summary>
		protected CloudServer cloud;

		public override void Dispose()
		{
			if (cloud != null) cloud.Stop();
			base.Dispose();
		}

		// Boots the Garage and waits for its server answer (the guide race when guide; it gets a Direction guide at 150 m).
		protected static void Boot(bool guide = false)
		{
			// The stored force-guide flag is cleared unless the guide race is wanted.
			if (!guide) LocalDB.updateForceGuide(false);
			PlayerPrefs.SetString("CountryCode", "US");
			Scenes.Register();
			// On each load of the race scene, Scenes.Race builds the scene and Dialogs then adds
			// the dialogs to the new GameUI.
			Host.RegisterScene(Scenes.RaceSceneName, () => { Scenes.Race(); Dialogs(GameUI.instance); });
			Application.LoadLevelAsync("Garage");
			// Waits up to 5 s, sleeping on every frame, until the server's extra data has arrived,
			// and fails the test if it never does.
			Until(() => LocalDB.extraDataGetted, 5f, true);
			// Each flag sprite is named after its country, so tests can tell which flag a row
			// shows by reading sprite.name.
			XGlobal.instance.globalCountry = Flag("GLOBAL");
			XGlobal.instance.countryImgs = new Sprite[] { Flag("US"), Flag("DE") };
			XGlobal.instance.majorCountryImgs = new Sprite[] { Flag("FR") };
		}

		static Sprite Flag(string name)
		{
			// The sprite has no texture and an empty rect; only its name is ever read.
			Sprite s = Sprite.Create(null, new Rect(), Vector2.zero);
			s.name = name;
			return s;
		}

		// Loads match sub of level 0 (or the event) through UILoading and runs on to the HUD after GO.
		protected static GameUI Race(int sub)
		{
			// curSubLv picks the match within level 0. The wait ends when GameUI is ready and its
			// HUD root is active, which the countdown test shows comes after GO.
			XGlobal.curSubLv = sub;
			UILoading.LoadGameLevel(Scenes.RaceSceneName);
			Until(() => GameUI.isReady && GameUI.instance.baseUI.gameObject.activeSelf, 15f);
			return GameUI.instance;
		}

		// A one-lap match of level 0 against Rookies of these performances.
		protected static int AddMatch(XGameConfigs.MatchType type, params float[] performances)
		{
			// The level's matches array is replaced with a longer copy. The returned index is the
			// new match's, ready to pass to Race.
			XGameConfigs.MatchLevel lv = XGameConfigs.instance.matchLevels[0];
			List<XGameConfigs.Match> list = new List<XGameConfigs.Match>(lv.matches);
			list.Add(NewMatch(type, performances));
			lv.matches = list.ToArray();
			return list.Count - 1;
		}

		protected static XGameConfigs.Match NewMatch(XGameConfigs.MatchType type, params float[] performances)
		{
			XGameConfigs.Racer[] rs = new XGameConfigs.Racer[performances.Length];
			// One racer per performance value, all of them Rookies: three values give three rivals
			// plus the player.
			for (int i = 0; i < rs.Length; i++) rs[i] = new XGameConfigs.Racer { carName = "Rookie", performance = performances[i] };
			// The three timeStar entries are the star time limits, in seconds.
			return new XGameConfigs.Match { type = type, scene = Scenes.RaceSceneName, racers = rs, newShowSceneName = "Pier", newRankTag = Tag, timeStar = new float[] { 60f, 45f, 30f } };
		}

		// An event race against one slower car; first place pays 100 gold + 5 diamonds, finishing 50 + 1.
		protected static GameUI EventRace(bool rewards = true, XGameConfigs.MatchType type = XGameConfigs.MatchType.Classic)
		{
			// A single rival with performance 0.9. When rewards is false, newReward stays unset,
			// so the race pays nothing.
			XGameConfigs.Match m = NewMatch(type, 0.9f);
			if (rewards) m.newReward = new XGameConfigs.EventReward { firstPosReward = new XGameConfigs.Reward { gold = 100, diamond = 5 }, finishReward = new XGameConfigs.Reward { gold = 50, diamond = 1 } };
			XGlobal.eventsMatchList.Add(m);
			// With eventRacing set, Race(0) loads the event match just added rather than a match
			// of level 0.
			XGlobal.eventRacing = true;
			return Race(0);
		}

		// Runs to the EventRatingDlg and on until its rank is shown (or failed) and its buttons work.
		protected static void Rated(GameUI ui)
		{
			Until(() => ui.eventRatingDlg.isShow, 30f);
			// After the dialog shows, the wait sleeps on each frame so the dialog's server calls
			// can finish before the Next button is enabled.
			Until(() => ui.eventRatingDlg.nextBtn.interactable, 10f, true);
		}

		/// <summary>
		/// The time budget is counted in 0.02 s per frame, so 5 s allows 250 frames. With network
		/// set, each frame also sleeps 10 ms of real time to give server replies time to arrive.
		/// The condition is checked once more at the end, so a failure names the budget in seconds.
		/// </summary>
		protected static void Until(Func<bool> done, float seconds, bool network = false)
		{
			for (float t = 0f; t < seconds && !done(); t += 0.02f) {
				if (network) Thread.Sleep(10);
				Host.Frame();
			}
			Assert.True(done(), "not reached in " + seconds + " s");
		}

		// The texts at these paths, joined by spaces.
		protected static string Texts(Transform t, params string[] paths)
		{
			// For example, with the paths Level and Scene this returns "CITY Bridge".
			string[] texts = new string[paths.Length];
			for (int i = 0; i < paths.Length; i++) texts[i] = TextAt(t, paths[i]);
			return string.Join(" ", texts);
		}

		protected static T C<T>(Transform t, string path) where T : Component { return t.Find(path).GetComponent<T>(); }

		/// <summary>
		/// Presses and releases go through the car button's pointer handlers, with no event data.
		/// </summary>
		protected static void Down(Transform b, string path) { C<XCarButtonInput>(b, path).OnPointerDown(null); }

		protected static void Up(Transform b, string path) { C<XCarButtonInput>(b, path).OnPointerUp(null); }

		/// <summary>
		/// Uses activeInHierarchy, so an object under an inactive parent counts as inactive.
		/// </summary>
		protected static bool Active(Transform t, string path) { return t.Find(path).gameObject.activeInHierarchy; }

		protected static int Stars(RatingDlg dlg)
		{
			int n = 0;
			// Counts the star objects that are active themselves; the stars' parents are not
			// checked.
			foreach (Transform s in dlg.stars) n += s.gameObject.activeSelf ? 1 : 0;
			return n;
		}

		// Two faster rivals on the cloud board: one with a non-ASCII nick, a country and this event's car, one with neither.
		protected void Rivals()
		{
			// The first rival, at 9000 ms, has a non-ASCII nick, a country id and a per-event car
			// under Tag + "_car". The second, at 12000 ms, has no country and no event car. The
			// leaderboard test expects the event car, Cobra, to be shown rather than the general
			// one, and the GLOBAL flag for the row without a country.
			Commit("rival1", 9000, "{\"nick\":\"Zo\\u00eb\",\"cid\":\"DE\",\"car\":\"Rookie\",\"" + Tag + "_car\":\"Cobra\"}");
			Commit("rival2", 12000, "{\"nick\":\"Kai\",\"car\":\"Falcon\"}");
		}

		void Commit(string uid, int ms, string info)
		{
			// Posts a form to the server's /index/commit and blocks on .Result. The test fails
			// unless the server answers with a success status.
			Dictionary<string, string> f = new Dictionary<string, string> { { "uid", uid }, { "tag", Tag }, { "score", ms.ToString() }, { "info", info } };
			using (HttpClient http = new HttpClient()) {
				Assert.True(http.PostAsync(cloud.BaseUrl + "/index/commit", new FormUrlEncodedContent(f)).Result.IsSuccessStatusCode);
			}
		}

		/// <summary>
		/// Builds, under the race canvas, the dialog trees that the race scene built by Scenes.Race
		/// lacks. It then wires each dialog's fields and binds each button to its handler with
		/// Scenes.Click.
		/// </summary>
		static void Dialogs(GameUI ui)
		{
			List<string> p = new List<string> { "!RaceOverDlg:RaceOverDlg,Animator", "RaceOverDlg/BtnNext:Button", "!EventRatingDlg:EventRatingDlg",
				"EventRatingDlg/MyPos/List:LoopVerticalScrollRect,ListAutoScrollTest", "EventRatingDlg/!Cell:RatePosItem", "EventRatingDlg/Cell/Up/Num:Text",
				"EventRatingDlg/Rank:Text", "EventRatingDlg/RankPanel", "EventRatingDlg/RankFailed", "EventRatingDlg/BtnNext:Button",
				"EventRatingDlg/LeaderBoard:Button", "EventRatingDlg/BtnRestart:Button", "!MaintainDlg:MaintainDlg", "MaintainDlg/BtnRepair:Button",
				"MaintainDlg/BtnFinish:Button", "MaintainDlg/BtnFree:Button", "MaintainDlg/BtnNext:Button", "MaintainDlg/Progress:UIProgressBar",
				"MaintainDlg/Progress/Fill:Image", "MaintainDlg/Progress/light", "MaintainDlg/Time:Text", "MaintainDlg/Gold/Num:Text",
				"MaintainDlg/Diamond/Num:Text", "!InnerShop:InnerShop", "InnerShop/Button:Button", "!UpgradeCarDlg:UpgradeCarDlg" };
			// Four result rows, each with player, time, car and rank labels, which RaceOverDlg
			// reads through rankList.
			for (int i = 0; i < 4; i++) {
				foreach (string lab in new string[] { "Player", "Time", "Car", "Rank" }) p.Add("RaceOverDlg/Row" + i + "/Lab-" + lab + ":Text");
			}
			for (int i = 1; i <= 8; i++) p.Add("InnerShop/Box " + i + ":Button");
			// Cell appends the list's Content and the cell template's parts before the whole tree
			// is built in one call.
			Transform t = Host.Tree(ui.gameObject, Cell(p, "EventRatingDlg", "MyPos/List")).transform;

			Transform o = t.Find("RaceOverDlg");
			ui.raceOverDlg = o.GetComponent<RaceOverDlg>();
			ui.raceOverDlg.rankList = new List<Transform> { o.Find("Row0"), o.Find("Row1"), o.Find("Row2"), o.Find("Row3") };
			Scenes.Click(o.gameObject, "BtnNext", ui.raceOverDlg.onClick);

			Transform e = t.Find("EventRatingDlg");
			EventRatingDlg ev = ui.eventRatingDlg = e.GetComponent<EventRatingDlg>();
			ev.rankIdx = C<Text>(e, "Rank");
			ev.rankPanel = e.Find("RankPanel");
			ev.myPosPanel = e.Find("MyPos");
			ev.rankFailed = e.Find("RankFailed").gameObject;
			ev.nextBtn = C<Button>(e, "BtnNext");
			ev.rankBtn = C<Button>(e, "LeaderBoard");
			// The event-rating list shows 5 rows, built from the dialog's Cell template.
			ev.verticalScroll = List(e, "MyPos/List", 5);
			ev.autoScrollTest = C<ListAutoScrollTest>(e, "MyPos/List");
			RatePosItem pos = C<RatePosItem>(e, "Cell");
			pos.eventRatingDlg = ev;
			pos.upwardObj = e.Find("Cell/Up").gameObject;
			pos.upwardNum = C<Text>(e, "Cell/Up/Num");
			// The three buttons share the single onClick handler.
			foreach (string b in new string[] { "BtnNext", "LeaderBoard", "BtnRestart" }) Scenes.Click(e.gameObject, b, ev.onClick);

			ui.rankDlg = Rank(ui.gameObject);

			Transform m = t.Find("MaintainDlg");
			MaintainDlg maintain = ui.maintainDlg = m.GetComponent<MaintainDlg>();
			maintain.repairBtn = m.Find("BtnRepair");
			maintain.finishBtn = m.Find("BtnFinish");
			maintain.freeRepairBtn = m.Find("BtnFree").gameObject;
			maintain.maintainProgress = C<UIProgressBar>(m, "Progress");
			maintain.maintainProgress.imgFill = C<Image>(m, "Progress/Fill");
			maintain.maintainTime = C<Text>(m, "Time");
			maintain.gold = m.Find("Gold");
			maintain.diamond = m.Find("Diamond");
			Scenes.Click(m.gameObject, "BtnRepair", maintain.onGoldRepair);
			Scenes.Click(m.gameObject, "BtnFinish", maintain.onDiamondRepair);
			Scenes.Click(m.gameObject, "BtnFree", maintain.onVedioRepair);
			Scenes.Click(m.gameObject, "BtnNext", maintain.onNext);

			ui.innerShop = C<InnerShop>(t, "InnerShop");
			Scenes.Click(ui.innerShop.gameObject, "Button", ui.innerShop.commonClick);
			for (int i = 1; i <= 8; i++) Scenes.Click(ui.innerShop.gameObject, "Box " + i, ui.innerShop.commonClick);
			ui.upgradeCarDlg = C<UpgradeCarDlg>(t, "UpgradeCarDlg");

			// In the guide race, a Direction guide item is placed at z 150 and put first in
			// guideItems, ahead of the scene's own first item.
			if (LocalDB.hasForceGuide) {
				GameObject dir = Host.Tree("!GuideDirection:GuideItem");
				dir.transform.position = new Vector3(0f, 0f, 150f);
				dir.GetComponent<GuideItem>().guideType = GuideItem.GuideType.Direction;
				dir.SetActive(true);
				RaceScene.instance.guideItems = new GuideItem[] { dir.GetComponent<GuideItem>(), RaceScene.instance.guideItems[0] };
			}
		}

		// The leaderboard dialog, in the race canvas or (outside the race) in the Garage's.
		protected static RankDlg Rank(GameObject canvas)
		{
			List<string> p = new List<string> { "!RankDlg:RankDlg", "RankDlg/Lists/Panel:LoopVerticalScrollRect", "RankDlg/!Cell:RankItemScrollCallBack",
				"RankDlg/RankTab/Btn-Global:Toggle", "RankDlg/BG/Player/RankNum:Text", "RankDlg/BG/Player/Name:Text", "RankDlg/BG/Player/Time:Text",
				"RankDlg/Lists/RankFailed", "RankDlg/Close:Button", "RankDlg/Change:Button" };
			// The same builder serves the race canvas and the Garage's. The row count starts at 0
			// because the rows come from leaderboard data.
			Transform r = Host.Tree(canvas, Cell(p, "RankDlg", "Lists/Panel")).transform.Find("RankDlg");
			RankDlg rank = r.GetComponent<RankDlg>();
			rank.panel = r.Find("Lists/Panel");
			rank.verticalScrollRect = List(r, "Lists/Panel", 0);
			C<RankItemScrollCallBack>(r, "Cell").rankDlg = rank;
			Scenes.Click(r.gameObject, "Close", rank.commonClick);
			Scenes.Click(r.gameObject, "Change", rank.commonClick);
			return rank;
		}

		/// <summary>
		/// Changes the list passed in, adding the list's Content path and five cell parts, then
		/// returns every path as an array for Host.Tree.
		/// </summary>
		static string[] Cell(List<string> p, string dlg, string list)
		{
			p.Add(dlg + "/" + list + "/Content");
			foreach (string part in new string[] { "RankNum/Text:Text", "Name:Text", "Time:Text", "Car:Text", "Country:Image" }) p.Add(dlg + "/Cell/" + part);
			return p.ToArray();
		}

		// The list copies the dialog's inactive cell template; the fields both cell kinds share are set by name, as the prefab holds them.
		static LoopVerticalScrollRect List(Transform dlg, string path, int count)
		{
			LoopVerticalScrollRect list = C<LoopVerticalScrollRect>(dlg, path);
			list.content = (RectTransform) list.transform.Find("Content");
			list.cellPrefab = dlg.Find("Cell").gameObject;
			list.totalCount = count;
			ScrollCellCallBack cell = list.cellPrefab.GetComponent<ScrollCellCallBack>();
			Transform c = cell.transform;
			object[] values = { c.Find("RankNum").gameObject, C<Text>(c, "RankNum/Text"), C<Text>(c, "Name"), C<Text>(c, "Time"), C<Text>(c, "Car"), C<Image>(c, "Country") };
			string[] fields = { "rankNumObj", "rankNumTxt", "playerNameTxt", "playerTimeTxt", "carNameTxt", "countryImg" };
			// The fields are looked up by name on the cell's runtime type, so one call serves both
			// RatePosItem and RankItemScrollCallBack. GetField finds public fields only; a missing
			// field returns null, and SetValue then throws.
			for (int i = 0; i < fields.Length; i++) cell.GetType().GetField(fields[i]).SetValue(cell, values[i]);
			return list;
		}
	}

	// The race scene's jobs, one test each, plus the cloud-down and outside-the-race paths and the guide's tilt.
	public class RaceJobsTests : RaceTest
	{
		[Fact]
		public void Loading_ShowsRacers_TapStartsCountdown_SlowDeviceMediumQuality()
		{
			// Sub-level 2 is a two-racer match: the player's row is P1 and P2 is hidden. The Event
			// panel stays off outside event races.
			Boot();
			XGlobal.curSubLv = 2;
			UILoading.LoadGameLevel(Scenes.RaceSceneName);
			UILoading loading = UnityEngine.Object.FindObjectOfType<UILoading>();
			Transform l = loading.transform;
			Assert.False(Active(l, "Event"));
			Assert.Equal("CITY Bridge", Texts(l, "Level", "Scene"));
			Assert.Contains(TextAt(l, "Normal/P0/Name"), XGlobal.instance.racerNames);
			Assert.Equal("Rookie You", Texts(l, "Normal/P0/Car", "Normal/P1/Name"));
			Assert.False(Active(l, "Normal/P2"));
			// A tap loads the race scene within two frames. The countdown camera's "3" shows by
			// 0.6 s, and the loading screen is gone a second later.
			loading.OnTap(true);
			Host.Frames(2);
			Assert.Equal(Scenes.RaceSceneName, Application.loadedLevelName);
			Assert.False(Active(l, "LoadCircle"));
			Transform countdown = GameUI.instance.GetComponent<Canvas>().worldCamera.transform.Find("Countdown");
			Assert.False(countdown.gameObject.activeSelf);
			Host.RunFor(0.6f);
			Assert.True(Active(countdown, "3"));
			Host.RunFor(1f);
			Assert.False(loading.gameObject.activeSelf);
			// 22 s run with the coarser step given as the second argument leave high quality off;
			// the test's name calls this the slow-device case.
			Host.RunFor(22f, 0.1f);
			Assert.False(LocalDB.isHighQuality());
		}

		[Fact]
		public void Countdown_ThenHud_TrialTimes_BestTimeRed()
		{
			Boot();
			// A stored best of 5 s for level 0, sub 1. The trial match gets one Cobra rival, and
			// the player starts at index 1.
			LocalDB.updateLevelBestTime(0, 1, 5f);
			XGameConfigs.Match trial = XGameConfigs.instance.matchLevels[0].matches[1];
			trial.racers = new XGameConfigs.Racer[] { new XGameConfigs.Racer { carIndex = 2, carName = "Cobra", performance = 0.6f } };
			trial.playerStartIdx = 1;
			XGlobal.curSubLv = 1;
			UILoading.LoadGameLevel(Scenes.RaceSceneName);
			Host.Frames(2);
			GameUI ui = GameUI.instance;
			Transform cd = ui.GetComponent<Canvas>().worldCamera.transform.Find("Countdown"), b = ui.baseUI;
			List<string> seen = new List<string>();
			// Records each countdown label on the first frame it is active, for at most 600
			// frames, until the HUD shows. The labels must appear in order 3, 2, 1, GO.
			for (int i = 0; i < 600 && !b.gameObject.activeSelf; i++) {
				Host.Frame();
				foreach (string n in new string[] { "3", "2", "1", "GO" }) {
					if (Active(cd, n) && !seen.Contains(n)) seen.Add(n);
				}
			}
			Assert.Equal(new string[] { "3", "2", "1", "GO" }, seen);
			Assert.Equal("00:30:00 00:45:00 01:00:00", Texts(b, "TimeTrial/Lab-1st", "TimeTrial/Lab-2nd", "TimeTrial/Lab-3rd"));
			Assert.Equal("00:05:00", ui.bestTime.text);
			Assert.False(ui.vsCarTip.gameObject.activeSelf);
			// The time label stays white while under the 5 s best and turns red once the run
			// passes it, as the 00:06 check shows.
			Assert.Equal(Color.white, ui.totalTime.color);
			Assert.True(ui.frontCarTip.gameObject.activeSelf);
			// The tip for the car in front shows its name and a distance, which drops from 5 to 3
			// after 3.5 s. The tip is gone 2.5 s later.
			Assert.Equal("Cobra 5", Texts(ui.frontCarTip, "Name", "Dis"));
			Host.RunFor(3.5f);
			Assert.Equal("Cobra 3", Texts(ui.frontCarTip, "Name", "Dis"));
			Assert.Equal(0f, ui.frontCarTip.anchoredPosition.x);
			Host.RunFor(2.5f);
			Assert.False(ui.frontCarTip.gameObject.activeSelf);
			Assert.Equal("180", ui.speed.text);
			Assert.StartsWith("00:06:", ui.totalTime.text);
			Assert.Equal(Color.red, ui.totalTime.color);
			Assert.InRange(ui.nitroBar.value, 0.33f, 0.36f);
			Assert.False(cd.gameObject.activeSelf);
			// The mask is visible 0.1 s after this call and hidden again by 0.4 s.
			ui.showBlackBgMask(0f, 0.1f, null, 0f, 0.1f, null);
			Host.RunFor(0.1f);
			Assert.True(Active(ui.transform, "BgMask"));
			Host.RunFor(0.3f);
			Assert.False(Active(ui.transform, "BgMask"));
		}

		[Fact]
		public void Elimination_LastCarOutEvery20s_WithTip()
		{
			Boot();
			// Three rivals plus the player make four cars; an elimination race shows no lap label.
			GameUI ui = Race(AddMatch(XGameConfigs.MatchType.Elimination, 1.1f, 0.85f, 0.8f));
			Transform b = ui.baseUI;
			Assert.False(Active(b, "DynamicUI/TitleCenter/Lap"));
			// The elimination timer stays hidden for the first 17 s and appears within the next 3
			// s. The car ranked last at that moment is the one to go.
			Host.RunFor(17f);
			Assert.False(Active(b, "EliminationTimer"));
			Until(() => Active(b, "EliminationTimer"), 3f);
			XCarController last = RaceScene.instance.getAllRankedRacers()[3];
			Host.RunFor(5f);
			// Five seconds after the timer appears, it reads 14, while the player is 2nd of 4.
			Assert.Equal("14", TextAt(b, "EliminationTimer/Time"));
			Assert.Equal("2/4", ui.rankIdx.text);
			Until(() => Active(b, "EliminationTip"), 16f);
			// When the tip shows, the last car is deactivated and the count drops to 2/3. The tip
			// hides again within 1.1 s.
			Assert.Equal("4th  Eliminated", TextAt(b, "EliminationTip/Tip/Lab"));
			Assert.False(last.gameObject.activeSelf);
			Assert.Equal("2/3", ui.rankIdx.text);
			Host.RunFor(1.1f);
			Assert.False(Active(b, "EliminationTip"));
		}

		[Fact]
		public void Controls_Touch_SwitchToTilt_Clamp_DeadZone_Camera()
		{
			Boot();
			GameUI ui = Race(1);
			Transform b = ui.baseUI;
			XCarController car = RaceScene.instance.playerCarEngine;
			Assert.False(Active(b, "Control-Tilt"));
			Host.RunFor(5f);
			// Holding left from 5 s to 7 s leaves the speed label at 144, and releasing clears the
			// left input.
			Down(b, "Control-Touch/BtnL");
			Host.RunFor(2f);
			Assert.Equal("144", ui.speed.text);
			Up(b, "Control-Touch/BtnL");
			Assert.Equal(0f, car.inputSteerL.inputValue);
			Press(b, "BtnCamera");
			Assert.Equal(1, XCarCamera.instance.camMode);
			Press(b, "BtnControl");
			Assert.Equal(LocalDB.ControlMode.Tilt, LocalDB.controlMode);
			Assert.True(Active(b, "Control-Tilt"));
			Assert.False(Active(b, "Control-Touch"));
			// In tilt mode, the steering input is twice the x acceleration: 0.3 gives 0.6 right.
			// -0.9 would give 1.8 and is clamped to 1 left, with right at 0. A tilt of 0.04 falls
			// in the dead zone and steers neither way.
			Input.acceleration = new Vector3(0.3f, 0f, 0f);
			Host.Frame();
			Assert.Equal(0.6f, car.inputSteerR.inputValue, 3);
			Input.acceleration = new Vector3(-0.9f, 0f, 0f);
			Host.RunFor(2f);
			Assert.Equal(1f, car.inputSteerL.inputValue);
			Assert.Equal(0f, car.inputSteerR.inputValue);
			Assert.Equal("144", ui.speed.text);
			Input.acceleration = new Vector3(0.04f, 0f, 0f);
			Host.Frame();
			Assert.Equal(0f, car.inputSteerL.inputValue + car.inputSteerR.inputValue);
		}

		[Fact]
		public void TiltInGuide_OnlyFromDirectionOn()
		{
			Boot(true);
			GameUI ui = Race(0);
			// Tilt is chosen in the guide's control option. Before the Direction guide item is
			// reached, a tilt of 0.5 steers nothing.
			Press(ui.baseUI, "Control-Option/Tilt");
			Assert.Equal(LocalDB.ControlMode.Tilt, LocalDB.controlMode);
			XCarController car = RaceScene.instance.playerCarEngine;
			Input.acceleration = new Vector3(0.5f, 0f, 0f);
			Host.Frame();
			Assert.Equal(0f, car.inputSteerR.inputValue);
			Input.acceleration = Vector3.zero;
			Until(() => GameUI.gamePause, 10f);
			Assert.True(Active(ui.baseUI, "GuideTips/Tilt/0"));
			// While paused at the Direction guide, a tilt of 0.5 resumes the race, steers fully
			// right (0.5 doubled) and hides the guide tips.
			Input.acceleration = new Vector3(0.5f, 0f, 0f);
			Host.Frame();
			Assert.False(GameUI.gamePause);
			Assert.Equal(1f, car.inputSteerR.inputValue);
			Assert.False(Active(ui.baseUI, "GuideTips"));
		}

		[Fact]
		public void Guide_Choice_DirectionHands_GuideEndRates()
		{
			Boot(true);
			GameUI ui = Race(0);
			Transform b = ui.baseUI;
			// The guide race opens on the control option with time stopped. The control button
			// cannot switch to tilt there, and choosing Touch restores time scale 1.
			Assert.True(Active(b, "Control-Option"));
			Assert.Equal(0f, Time.timeScale);
			Press(b, "BtnControl");
			Assert.False(Active(b, "Control-Tilt"));
			Press(b, "Control-Option/Touch");
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Active(b, "Control-Option"));
			Assert.True(Active(b, "Control-Touch"));
			Until(() => GameUI.gamePause, 10f);
			Assert.True(Active(b, "Control-Touch/BtnL/GuideHandL"));
			Assert.True(Active(b, "Control-Touch/BtnR/GuideHandR"));
			Assert.True(Active(b, "GuideTips/Touch/0"));
			// At the direction guide, a nitro press keeps the game paused; only the shown
			// direction button, right, resumes it and hides its hand and the tips.
			Down(b, "Control-Touch/BtnNitroL");
			Host.Frames(3);
			Assert.True(GameUI.gamePause);
			Down(b, "Control-Touch/BtnR");
			Assert.False(GameUI.gamePause);
			Assert.False(Active(b, "Control-Touch/BtnR/GuideHandR"));
			Assert.False(Active(b, "GuideTips"));
			Up(b, "Control-Touch/BtnR");
			Until(() => ui.ratingDlg.isShow, 20f);
			Assert.False(GuideItem.forceGuiding);
			// When the guide race ends, restart is disabled. Two Next presses return to the
			// Garage, and the stored guide flag is cleared.
			Assert.False(C<Button>(ui.ratingDlg.transform, "BtnRestart").interactable);
			Press(ui.ratingDlg.transform, "BtnNext");
			Press(ui.ratingDlg.transform, "BtnNext");
			Until(() => Application.loadedLevelName == "Garage", 5f);
			Assert.False(LocalDB.hasForceGuide);
		}

		[Fact]
		public void Pause_StopsRace_Settings_ContinueResumes()
		{
			Boot();
			XGlobal.curSubLv = 1;
			UILoading.LoadGameLevel(Scenes.RaceSceneName);
			Host.RunFor(2f);
			// A back message sent during loading, before the HUD is up, does not open the pause
			// dialog.
			MsgFacade.sendMsg(MsgFacade.MsgType.OnBack);
			GameUI ui = GameUI.instance;
			PauseDlg pause = ui.pauseDlg;
			Assert.False(pause.isShow);
			Until(() => ui.baseUI.gameObject.activeSelf, 10f);
			Press(ui.baseUI, "BtnPause");
			Assert.True(pause.isShow);
			// Pausing sets time scale to 0, so the race time label stays the same for a whole
			// second.
			Assert.Equal(0f, Time.timeScale);
			string time = ui.totalTime.text;
			Host.RunFor(1f);
			Assert.Equal(time, ui.totalTime.text);
			Assert.Equal(1f, pause.musicSlider.value);
			Assert.True(pause.highQualityToggle.isOn);
			// The slider and toggle write straight to LocalDB. After Continue, medium quality
			// shows as antiAliasing 4 and the music volume is saved under the MusicVolume
			// preference.
			pause.musicSlider.value = 0.3f;
			pause.mediumQualityToggle.isOn = true;
			Assert.Equal(0.3f, LocalDB.musicVolume);
			Assert.False(LocalDB.isHighQuality());
			Press(pause.transform, "BtnContinue");
			Host.Frame();
			Assert.False(pause.gameObject.activeSelf);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(4, QualitySettings.antiAliasing);
			Assert.Equal(0.3f, PlayerPrefs.GetFloat("MusicVolume"));
			Host.RunFor(1f);
			Assert.NotEqual(time, ui.totalTime.text);
		}

		[Fact]
		public void PauseRestartReloads_ExitToGarage()
		{
			Boot();
			GameUI ui = Race(1);
			Host.RunFor(3f);
			Press(ui.baseUI, "BtnPause");
			// Restart reloads the scene: the old GameUI is destroyed, a new instance is taken, and
			// the player's run time, 0.5 to 1.5 s after the HUD shows, shows a fresh race.
			Press(ui.pauseDlg.transform, "BtnRestart");
			Host.Frames(2);
			Assert.True(ui == null);
			ui = GameUI.instance;
			Until(() => ui.baseUI.gameObject.activeSelf, 10f);
			Assert.InRange(RaceScene.instance.playerCarEngine.totalRunTime, 0.5f, 1.5f);
			Press(ui.baseUI, "BtnPause");
			// Exit returns to the Garage with time scale back at 1.
			Press(ui.pauseDlg.transform, "BtnExit");
			Host.Frames(3);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<GarageUI>());
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void Rating_DuelWon_StarsScoreVipGold_Saved()
		{
			Boot();
			LocalDB.updateVipLevel(0);
			GameUI ui = Race(2);
			Transform b = ui.baseUI;
			// With no stored best time for this match, the best-time label shows the same text as
			// the race time.
			Assert.Equal(ui.totalTime.text, ui.bestTime.text);
			Host.RunFor(20f);
			Assert.True(ui.vsCarTip.gameObject.activeSelf);
			Assert.NotEqual("0", ui.vsCarDis.text);
			Assert.Equal("2/2", ui.lap.text);
			// A nitro press at this point counts as a perfect nitro, and the HUD swaps BG for
			// Nos1_BG until the button is released.
			Down(b, "Control-Touch/BtnNitroL");
			Assert.True(Active(b, "PerfectNitroTip"));
			Assert.True(Active(b, "Nos1_BG") && !Active(b, "BG"));
			Host.RunFor(2f);
			Up(b, "Control-Touch/BtnNitroL");
			Assert.True(!Active(b, "Nos1_BG") && Active(b, "BG"));
			Until(() => ui.ratingDlg.isShow, 30f);
			RatingDlg r = ui.ratingDlg;
			Assert.Equal("1", r.rankIdx.text);
			Assert.Equal(3, Stars(r));
			Assert.Equal(ui.totalTime.text, r.totalTime.text);
			Host.RunFor(0.5f);
			Transform item = r.itemPanel.GetChild(1);
			Assert.Equal("Perfect Nitro x 1 10", Texts(item, "Lab-ShowItems", "Lab-ShowItemsValue", "Lab-ShowAddScore"));
			// The score counts up; after 0.5 s it is between 1 and 329. The first Next press jumps
			// it to the final 330, with 363 coins, which are then in LocalDB. The second Next
			// press leaves for the Garage.
			Assert.InRange(int.Parse(r.totalScore.text), 1, 329);
			Press(r.transform, "BtnNext");
			Assert.Equal("330 363", r.totalScore.text + " " + r.totalCoin.text);
			Assert.Equal(363, LocalDB.gold);
			// The result is saved: 3 stars, the run as the best time, wear of 9 on car 0, and one
			// step each on the first-place task and the total-match achievement.
			Assert.Equal(3, LocalDB.getSubLevelStar(0, 2));
			Assert.Equal(RaceScene.instance.playerCarEngine.totalRunTime, LocalDB.getLevelBestTime(0, 2));
			Assert.Equal(9, LocalDB.getCarReducedMaintainNum(0));
			Assert.Equal(1, LocalDB.getMissionProgress(XGameConfigs.MissionType.Rank1st, MissionDlg.ContentType.Task, 2));
			Assert.Equal(1, LocalDB.getMissionProgress(XGameConfigs.MissionType.TotalMatch, MissionDlg.ContentType.Achieve, 0));
			Press(r.transform, "BtnNext");
			Until(() => Application.loadedLevelName == "Garage", 5f);
		}

		[Fact]
		public void RaceOver_Ranked_NextToRatingAfterOut()
		{
			Boot();
			GameUI ui = Race(0);
			// Sub-level 0 has two rivals, so rows 0 to 2 show and row 3 is hidden. The player in
			// row 1 has a green time equal to the run time; the unfinished rival in row 2 shows a
			// time that keeps changing.
			Until(() => GameUI.levelComplete, 30f);
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowRaceOverDlg);
			Transform o = ui.raceOverDlg.transform;
			Assert.Equal("Falcon", TextAt(o, "Row0/Lab-Car"));
			Assert.Equal("You", TextAt(o, "Row1/Lab-Player"));
			Assert.Equal(Color.green, C<Text>(o, "Row1/Lab-Time").color);
			Assert.Equal(XUtils.Tools.convertToMinuteTime((int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000)), TextAt(o, "Row1/Lab-Time"));
			Assert.False(Active(o, "Row3"));
			string running = TextAt(o, "Row2/Lab-Time");
			Host.Frames(5);
			Assert.NotEqual(running, TextAt(o, "Row2/Lab-Time"));
			// After Next, the result dialog stays for 0.4 s and is gone by 0.6 s, when the rating
			// dialog shows 2nd place.
			Press(o, "BtnNext");
			Host.RunFor(0.4f);
			Assert.True(o.gameObject.activeSelf);
			Assert.False(ui.ratingDlg.isShow);
			Host.RunFor(0.2f);
			Assert.False(o.gameObject.activeSelf);
			Assert.True(ui.ratingDlg.isShow);
			Assert.Equal("2", ui.ratingDlg.rankIdx.text);
		}

		[Fact]
		public void EventRating_Rewards_UploadsBetterTime_FiveRowsRoundRank()
		{
			cloud = CloudServer.Start();
			Boot();
			Rivals();
			// A stored best of 20000 ms shows as 00:20:00 on the HUD.
			LocalDB.updateEventBestMillisecond(20000, Tag);
			GameUI ui = EventRace();
			Assert.Equal("00:20:00", ui.bestTime.text);
			Until(() => ui.eventRatingDlg.isShow, 30f);
			EventRatingDlg ev = ui.eventRatingDlg;
			Transform e = ev.transform;
			// Both rewards are paid for a first place: 100 + 50 gold and 5 + 1 diamonds. The wait
			// mask covers the dialog, and Next stays disabled until the upload answers.
			Assert.Equal("1st", ev.rankIdx.text);
			Assert.Equal(150, LocalDB.gold);
			Assert.Equal(6, LocalDB.diamond);
			Assert.True(ui.waitMask.activeSelf);
			Assert.False(ev.nextBtn.interactable);
			Until(() => Active(e, "MyPos"), 4f, true);
			Assert.False(ui.waitMask.activeSelf);
			Assert.False(Active(e, "RankFailed"));
			int ms = (int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000);
			Assert.Equal(ms, LocalDB.getEventBestMillisecond(Tag) + 928746);
			Host.RunFor(2.1f);
			Assert.True(ev.nextBtn.interactable);
			// The list holds five rows. The player is in the third, ranked 3 behind the two faster
			// rivals, with a US flag and the upward marker, which the row above lacks.
			Transform content = e.Find("MyPos/List/Content"), me = content.GetChild(2);
			Assert.Equal(5, content.childCount);
			Assert.Equal("1", TextAt(content.GetChild(0), "RankNum/Text"));
			Assert.Equal("3 " + LocalDB.playerChangedName, Texts(me, "RankNum/Text", "Name"));
			Assert.Equal(XUtils.Tools.convertToMinuteTime(ms) + " Rookie", Texts(me, "Time", "Car"));
			Assert.Equal("US", C<Image>(me, "Country").sprite.name);
			Assert.True(Active(me, "Up"));
			Assert.False(Active(content.GetChild(1), "Up"));
			// Next closes the rating and opens the maintenance dialog, whose money label shows the
			// 150 gold.
			Press(e, "BtnNext");
			Host.Frames(2);
			Assert.False(ev.gameObject.activeSelf);
			Assert.True(ui.maintainDlg.isShow);
			Assert.Equal("150", TextAt(ui.moneyPanel, "BG-diamond/Lab-Money"));
		}

		[Fact]
		public void CloudDown_RankFailed_NoBestTimeSaved()
		{
			// The server is stopped at once, so the rating's network calls fail. The dialog shows
			// RankFailed, keeps the leaderboard button enabled, and leaves its list empty.
			CloudServer.Start().Stop();
			Boot();
			GameUI ui = EventRace();
			Rated(ui);
			Transform e = ui.eventRatingDlg.transform;
			Assert.True(Active(e, "RankFailed"));
			Assert.True(ui.eventRatingDlg.rankBtn.interactable);
			Assert.Equal(-1, LocalDB.getEventBestMillisecond(Tag) + 928746);
			Host.RunFor(2.1f);
			Assert.Equal(0, e.Find("MyPos/List/Content").childCount);
		}

		[Fact]
		public void RankDlg_CloudRows_PlayerRow_CloseToMaintain()
		{
			cloud = CloudServer.Start();
			Boot();
			Rivals();
			GameUI ui = EventRace();
			Rated(ui);
			// The leaderboard button shows the wait mask until the rank dialog appears.
			Press(ui.eventRatingDlg.transform, "LeaderBoard");
			Assert.True(ui.waitMask.activeSelf);
			Until(() => ui.rankDlg.isShow, 4f, true);
			Assert.False(ui.waitMask.activeSelf);
			Transform r = ui.rankDlg.transform;
			int ms = (int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000);
			Assert.Equal("3 " + LocalDB.playerChangedName + " " + XUtils.Tools.convertToMinuteTime(ms), Texts(r, "BG/Player/RankNum", "BG/Player/Name", "BG/Player/Time"));
			Transform content = r.Find("Lists/Panel/Content"), zoe = content.GetChild(0), kai = content.GetChild(1);
			// The three rows are the two rivals and the player. The first rival's 9000 ms shows as
			// 00:09:00, and the fetched board is cached in LocalDB under the rank type and tag.
			Assert.Equal(3, content.childCount);
			Assert.Equal("1 Zo\u00eb 00:09:00 Cobra", Texts(zoe, "RankNum/Text", "Name", "Time", "Car"));
			Assert.Equal("DE", C<Image>(zoe, "Country").sprite.name);
			Assert.Equal("Kai Falcon", Texts(kai, "Name", "Car"));
			Assert.Equal("GLOBAL", C<Image>(kai, "Country").sprite.name);
			Assert.Contains("rival1", LocalDB.getCurRankData(XGlobal.RankType.Global, Tag));
			// Records the messages sent after it is made. Change sends none in the race, and Close
			// sends only ShowMaintainDlg.
			Recorder rec = new Recorder();
			Press(r, "Change");
			Press(r, "Close");
			Host.Frames(2);
			Assert.False(r.gameObject.activeSelf);
			Assert.True(ui.maintainDlg.isShow);
			Assert.Equal(new MsgFacade.MsgType[] { MsgFacade.MsgType.ShowMaintainDlg }, rec.got);
		}

		[Fact]
		public void RankDlgOutsideRace_Failed_Change_Close()
		{
			Boot();
			LocalDB.updateVipLevel(0);
			XGlobal.eventsMatchList.Add(NewMatch(XGameConfigs.MatchType.Classic));
			RankDlg dlg = Rank(UnityEngine.Object.FindObjectOfType<GarageUI>().gameObject);
			Recorder rec = new Recorder();
			// A reply with status 0 counts as a failure: RankFailed shows and the player's rank
			// reads -1. Outside the race, Change and Close send the change-name and event-detail
			// messages.
			dlg.setRankInfo("{\"status\":0}");
			dlg.show();
			Host.Frame();
			Assert.True(Active(dlg.transform, "Lists/RankFailed"));
			Assert.Equal("-1", TextAt(dlg.transform, "BG/Player/RankNum"));
			Press(dlg.transform, "Change");
			Press(dlg.transform, "Close");
			Host.Frame();
			Assert.False(dlg.gameObject.activeSelf);
			Assert.Equal(new MsgFacade.MsgType[] { MsgFacade.MsgType.ShowChangeNameDlg, MsgFacade.MsgType.ShowEventDetailDlg }, rec.got);
		}

		// An event race with car 1 (worn 10 by the race: repair 30 gold or 2 diamonds, 60 s), then Next to the MaintainDlg.
		static MaintainDlg Maintain(int gold, bool freeRepair)
		{
			Boot();
			LocalDB.updateCarUnlocked(1, "Falcon", true);
			LocalDB.curCarIdx = 1;
			LocalDB.updateGold(gold);
			LocalDB.updateDiamond(2);
			// The ad stub's readiness matches freeRepair, and the event race pays no reward, so
			// gold stays as given.
			RiseSdk.Instance.rewardAdReady = freeRepair;
			GameUI ui = EventRace(false);
			Rated(ui);
			XGlobal.canFreeRepair = freeRepair;
			Press(ui.eventRatingDlg.transform, "BtnNext");
			Host.Frames(2);
			return ui.maintainDlg;
		}

		[Fact]
		public void Maintain_GoldRepairTimer_DiamondFinish_Next()
		{
			MaintainDlg m = Maintain(100, false);
			Transform t = m.transform, money = GameUI.instance.moneyPanel;
			// Wear of 10 puts the progress at 90, with a repair at 30 gold and 60 s, i.e. 3 gold
			// and 6 s per point. The Finish button hides until a repair starts.
			Assert.Equal("30", TextAt(t, "Gold/Num"));
			Assert.Equal("00:01:00", m.maintainTime.text);
			Assert.Equal(90f, m.maintainProgress.Value);
			Assert.False(Active(t, "BtnFinish"));
			Assert.Equal("100", TextAt(money, "BG-diamond/Lab-Money"));
			// Closed without repairing, then more wear: the repair runs from the new wear, not the closed bar.
			m.hide();
			Host.Frames(2);
			LocalDB.updateCarReducedMaintainNum(1, 10);
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowMaintainDlg);
			// After 10 more points of wear, 20 in all, the repair takes 2 minutes and costs 60
			// gold, leaving 40 of 100.
			Assert.Equal("00:02:00", m.maintainTime.text);
			Press(t, "BtnRepair");
			Assert.Equal(40, LocalDB.gold);
			Assert.Equal("40", TextAt(money, "BG-diamond/Lab-Money"));
			Assert.True(LocalDB.getCarStartMaintainTime(1) > 0);
			Assert.False(Active(t, "BtnRepair"));
			Host.Frame();
			Assert.InRange(m.maintainProgress.Value, 79.5f, 80.5f);
			// 90 s of the 120 s repair restores 15 of the 20 points, moving the progress from 80
			// to 95. Finishing with the 2 diamonds then clears the wear and disables the gold
			// repair.
			Host.RunFor(90f);
			Assert.InRange(m.maintainProgress.Value, 94.5f, 95.5f);
			Assert.StartsWith("00:00:", m.maintainTime.text);
			Press(t, "BtnFinish");
			Assert.Equal(0, LocalDB.diamond);
			Assert.Equal(0, LocalDB.getCarReducedMaintainNum(1));
			Assert.Equal(100f, m.maintainProgress.Value);
			Assert.False(C<Button>(t, "BtnRepair").interactable);
			// Next closes maintenance and opens the upgrade dialog.
			Press(t, "BtnNext");
			Host.Frames(2);
			Assert.False(m.gameObject.activeSelf);
			Assert.True(GameUI.instance.upgradeCarDlg.isShow);
		}

		[Fact]
		public void Maintain_NotEnoughGold_VideoRepairs()
		{
			MaintainDlg m = Maintain(20, true);
			Transform t = m.transform;
			// 20 gold is short of the 30 needed: nothing is charged, the button stays, and no
			// repair start time is stored.
			Press(t, "BtnRepair");
			Assert.Equal(20, LocalDB.gold);
			Assert.True(Active(t, "BtnRepair"));
			Assert.Equal(0, LocalDB.getCarStartMaintainTime(1));
			// The free repair uses up canFreeRepair, clears the wear at once and hides its button.
			Press(t, "BtnFree");
			Assert.False(XGlobal.canFreeRepair);
			Assert.Equal(0, LocalDB.getCarReducedMaintainNum(1));
			Assert.Equal(100f, m.maintainProgress.Value);
			Assert.False(Active(t, "BtnFree"));
		}

		[Fact]
		public void InnerShop_Boxes_NotEnough_Closes()
		{
			Boot();
			LocalDB.updateDiamond(60);
			GameUI ui = Race(1);
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowInnerShop);
			Transform s = ui.innerShop.transform;
			Assert.True(ui.innerShop.isShow);
			// Box 1 turns 5 of the 60 diamonds into 2500 gold. The two Box 5 presses together take
			// 50 more diamonds and add 25000 gold.
			Press(s, "Box 1");
			Assert.Equal("2500 55", Texts(ui.moneyPanel, "BG-diamond/Lab-Money", "BG-diamond/Lab-Diamond"));
			Press(s, "Box 5");
			Press(s, "Box 5");
			Assert.Equal(5, LocalDB.diamond);
			Assert.Equal(27500, LocalDB.gold);
			Press(s, "Button");
			Host.Frame();
			Assert.False(s.gameObject.activeSelf);
		}

		[Fact]
		public void Pay_SuccessGrants_FailureRecorded_Abnormal()
		{
			Boot();
			GameUI ui = Race(1);
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowInnerShop);
			Transform s = ui.innerShop.transform;
			// Unpaid billing records a FailedBilling event and grants nothing, leaving the free-ad
			// flag off.
			Press(s, "Box 2");
			Host.RunFor(0.3f);
			Assert.Contains("TrackEvent(FailedBilling, BillingId, 1, 0)", RiseSdk.Instance.events);
			Assert.Equal(0, LocalDB.diamond);
			Assert.False(LocalDB.hasFreeAd);
			RiseSdk.Instance.billingPaid = true;
			// A paid Box 3 grants 100 diamonds, sets the free-ad flag and updates the diamond
			// label.
			Press(s, "Box 3");
			Assert.Equal(100, LocalDB.diamond);
			Assert.True(LocalDB.hasFreeAd);
			Assert.Equal("100", TextAt(ui.moneyPanel, "BG-diamond/Lab-Diamond"));
			RiseSdk.Instance.billingPaid = false;
			// After an unpaid Box 8, a paid Box 2 brings the diamonds to 140 (100 + 40), and a
			// FailedBilling event with the abnormal id is recorded as well.
			Press(s, "Box 8");
			RiseSdk.Instance.billingPaid = true;
			Press(s, "Box 2");
			Host.RunFor(0.3f);
			Assert.Equal(140, LocalDB.diamond);
			Assert.Contains("TrackEvent(FailedBilling, BillingId_6_DiamondAbnormal, 40, 0)", RiseSdk.Instance.events);
		}
	}
}
