/*
 * Drives the Garage scene's menus and dialogs through a loaded scene and hand-built dialog trees,
 * then asserts money, visibility, saved data and sent messages after presses, taps and simulated
 * time. Garage loads the scene. FullGarage then hangs shop, free-coin, login-reward and
 * repair-timer trees off the GarageUI and fills their fields and listeners the way the scene
 * would. MoreCarsAndLevels and Level extend the shared game config so the tests can reach gift
 * cars, locked levels and a repair achievement. Seen, Money and Tap read and drive the resulting
 * transforms.
 */
using System;
using System.Collections.Generic;
using Example;
using static Example.Scenes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The Garage scene's menus and dialogs, played as the player plays them.
	public class GarageJobsTests : GameTest
	{
		// The Garage scene loaded as the first scene, main menu shown; ready: the server time is taken as come.
		internal static GarageUI Garage(bool ready = true)
		{
			// The flag is set before the scene loads. Boot tests pass false so they can watch the
			// wait mask being held until the server time arrives.
			LocalDB.extraDataGetted = ready;
			Scenes.Register();
			Application.LoadLevelAsync("Garage");
			// The lookup runs two frames after the async load is started. FindObjectOfType returns
			// null when no GarageUI exists yet.
			Host.Frames(2);
			return UnityEngine.Object.FindObjectOfType<GarageUI>();
		}

		internal static void Until(Func<bool> done)
		{
			// Polls up to 300 times, sleeping 10 ms and stepping one frame each time, which is
			// about 3 s of real time. If done never turns true it returns without failing, so
			// callers assert the condition afterwards.
			for (int i = 0; i < 300 && !done(); i++) {
				System.Threading.Thread.Sleep(10);
				Host.Frame();
			}
		}

		static void Tap(Transform root, string path)
		{
			// Clicks the Toggle at path as a pointer would. A missing path makes Find return null
			// and the call throws.
			root.Find(path).GetComponent<Toggle>().OnPointerClick(null);
		}

		static bool On(Transform root, string path)
		{
			// Reads activeSelf only, so a node reads as shown even when one of its parents is
			// hidden.
			return root.Find(path).gameObject.activeSelf;
		}

		// Asserts each path shown, or hidden when it starts with '-'.
		static void Seen(Transform root, params string[] paths)
		{
			foreach (string path in paths) {
				// For "-Vip" the path trims to "Vip" and the node must be hidden. For "Vip" it
				// must be shown. The raw path is the failure message.
				Assert.True(On(root, path.TrimStart('-')) != path.StartsWith("-"), path);
			}
		}

		static void Money(int gold, int diamond)
		{
			// Both values are compared as one array so a failure reports gold and diamonds
			// together.
			Assert.Equal(new[] { gold, diamond }, new[] { LocalDB.gold, LocalDB.diamond });
		}

		// Every button under the dialog calls its handler with the button, as the scene wires them.
		static void Wire(Component dlg, Action<GameObject> handler)
		{
			// includeInactive is true, so buttons under dialogs that start hidden are wired too.
			foreach (Button b in dlg.GetComponentsInChildren<Button>(true)) {
				// The per-iteration local gives each listener its own button rather than the last
				// one in the loop.
				GameObject o = b.gameObject;
				b.onClick.AddListener(() => handler(o));
			}
		}

		// The Garage with the dialogs GarageUI routes to: shop, free coin, login reward, repair timer.
		static GarageUI FullGarage()
		{
			GarageUI g = Garage();
			// Node paths that the dialog fields below are looked up from. The loops add eight
			// diamond boxes, seven login days each with Get, Reward1 and Reward2, and five VIP
			// pages and gift-car buttons.
			List<string> paths = new List<string> { "!Shop:ShopDlg", "Shop/Tabs:ToggleGroup", "Shop/Tabs/Diamond:Toggle", "Shop/Tabs/Vip:Toggle",
				"Shop/Tabs/Gift:Toggle", "Shop/Diamond/WatchGold:Button", "Shop/Diamond/WatchDia:Button", "Shop/Vip/Card/VipLv:Text", "Shop/Vip/CurLv:Text",
				"Shop/Vip/BG/Btn/VipBuy:Button", "Shop/Vip/Btn-ArrowL:Button", "Shop/Vip/Btn-ArrowR:Button",
				"!FreeCoin:FreeCoinDlg", "FreeCoin/WatchGold_ADS:Button", "FreeCoin/WatchGold_ADS/Time:Text", "FreeCoin/WatchGold_ADS/Text:Text",
				"FreeCoin/WatchDia:Button", "FreeCoin/WatchDia/Time:Text", "FreeCoin/WatchDia/Text:Text",
				"!Login:LoginRewardDlg", "Login/Btn-Reward:Button", "Login/Btn-Continue:Button", "Login/Btn-Close:Button",
				"!Maintain:MaintainTimerDlg", "Maintain/Bar:UIProgressBar", "Maintain/Bar/Fill:Image", "Maintain/Bar/light 1", "Maintain/Time:Text",
				"Maintain/Dia:Text", "Maintain/Btns/FreeRepair:Button", "Maintain/Btns/Finish:Button", "Maintain/OperateCarList/!Btn-Next" };
			for (int i = 1; i <= 8; i++) {
				paths.Add("Shop/Diamond/Box " + i + ":Button");
			}
			for (int i = 1; i <= 7; i++) {
				paths.AddRange(new string[] { "Login/Day/Day " + i + "/Get", "Login/Day/Day " + i + "/Reward1", "Login/Day/Day " + i + "/Reward2" });
				// VIP titles and gift-car buttons exist only for 1 to 5, while login days run 1 to
				// 7.
				if (i <= 5) {
					paths.Add("Shop/Vip/BG/Vip" + i + "/Title:Text");
					paths.Add("Shop/Gift/MatchList/Content/Car" + i + ":Button");
				}
			}
			GameObject root = Host.Tree(g.gameObject, paths.ToArray());

			// The dialog is stored on GarageUI as well as in a local, so messages such as
			// ShowShopDlg routed by GarageUI reach this instance.
			ShopDlg shop = g.shopDlg = Get<ShopDlg>(root, "Shop");
			Transform s = shop.transform;
			ToggleGroup group = s.Find("Tabs").GetComponent<ToggleGroup>();
			shop.diamondTg = Get<Toggle>(root, "Shop/Tabs/Diamond");
			shop.vipTg = Get<Toggle>(root, "Shop/Tabs/Vip");
			shop.carGiftTg = Get<Toggle>(root, "Shop/Tabs/Gift");
			// All three tabs share one ToggleGroup, so turning one on turns the others off. Later
			// asserts such as diamondTg.isOn after a failed purchase depend on this.
			foreach (Toggle t in new Toggle[] { shop.diamondTg, shop.vipTg, shop.carGiftTg }) {
				t.group = group;
			}
			shop.diamondTg.onValueChanged.AddListener(shop.onDiamondTab);
			shop.vipTg.onValueChanged.AddListener(shop.onVipTab);
			shop.carGiftTg.onValueChanged.AddListener(shop.onCarGiftTab);
			shop.diamondContent = s.Find("Diamond");
			shop.vipContent = s.Find("Vip");
			shop.carGiftContent = s.Find("Gift");
			shop.vipLeftBtn = s.Find("Vip/Btn-ArrowL").gameObject;
			shop.vipRightBtn = s.Find("Vip/Btn-ArrowR").gameObject;
			shop.curVipLvTxt = Get<Text>(root, "Shop/Vip/CurLv");
			// Buttons are wired after the fields are set, so every click reaches a fully filled
			// dialog.
			Wire(shop, shop.commonClick);

			FreeCoinDlg free = g.freeCoinDlg = Get<FreeCoinDlg>(root, "FreeCoin");
			free.diamondContent = free.transform;
			free.freeCoinBtn = Get<Button>(root, "FreeCoin/WatchGold_ADS");
			free.freeDiamondBtn = Get<Button>(root, "FreeCoin/WatchDia");
			Wire(free, free.commonClick);

			LoginRewardDlg login = g.loginRewardDlg = Get<LoginRewardDlg>(root, "Login");
			// Default table: day index i pays 100*(i+1) gold, for example index 0 pays 100 and
			// index 6 pays 700. The next two lines override indexes 1 and 2.
			for (int i = 0; i < 7; i++) {
				login.rewardSet[i] = new LoginRewardDlg.LoginRewardSet { reward1Type = LoginRewardDlg.LoginRewardType.Gold, reward1Num = 100 * (i + 1) };
			}
			login.rewardSet[1] = new LoginRewardDlg.LoginRewardSet { reward1Type = LoginRewardDlg.LoginRewardType.Diamond, reward1Num = 5 };
			// Index 2, the day shown for LoginDay 3, pairs a Falcon car with a second reward of
			// 500 gold. The login test expects the car first and the gold once the car is owned.
			login.rewardSet[2] = new LoginRewardDlg.LoginRewardSet { reward1Type = LoginRewardDlg.LoginRewardType.Car, reward1Num = -1, rewardCarName = "Falcon",
				reward2Type = LoginRewardDlg.LoginRewardType.Gold, reward2Num = 500 };
			Wire(login, login.commonClick);

			MaintainTimerDlg timer = g.maintainTimerDlg = Get<MaintainTimerDlg>(root, "Maintain");
			timer.maintainProgress = Get<UIProgressBar>(root, "Maintain/Bar");
			timer.maintainProgress.imgFill = Get<Image>(root, "Maintain/Bar/Fill");
			timer.maintainProgress.imgFill.rectTransform.sizeDelta = new Vector2(200f, 10f);
			timer.maintainTime = Get<Text>(root, "Maintain/Time");
			timer.diamondNum = Get<Text>(root, "Maintain/Dia");
			// The free-repair button is kept as a GameObject because the timer dialog shows or
			// hides it. The repair test asserts it hidden until XGlobal.canFreeRepair is set.
			timer.freeRepairBtn = root.transform.Find("Maintain/Btns/FreeRepair").gameObject;
			Click(root, "Maintain/Btns/FreeRepair", timer.onVedioRepair);
			Click(root, "Maintain/Btns/Finish", timer.onDiamondRepair);
			return g;
		}

		// Adds the gift cars, a repair achievement and levels after the first.
		static void MoreCarsAndLevels(params XGameConfigs.MatchLevel[] levels)
		{
			// The achievements are copied to a list and back because the array cannot grow. After
			// the two achievements that Garage configures, the new MaintenanceCar entry sits at
			// index 2, which is the index the repair tests read progress from.
			List<XGameConfigs.MissionSet> ach = new List<XGameConfigs.MissionSet>(XGameConfigs.instance.achievements);
			ach.Add(new XGameConfigs.MissionSet { type = XGameConfigs.MissionType.MaintenanceCar, completeNum = 5, missionName = "Repair", describe = "" });
			XGameConfigs.instance.achievements = ach.ToArray();
			// Appends five cars with no upgrade prices, which gives the shop's gift list cars to
			// sell.
			foreach (string car in new string[] { "Phantom", "Raptor", "Stinger", "Vortex", "Tempest" }) {
				XGameConfigs.instance.cars.Add(new XGameConfigs.Car { name = car, upgradePrices = new XGameConfigs.Price[0] });
			}
			// New levels go after the existing ones, so the first one passed becomes big level 1.
			List<XGameConfigs.MatchLevel> all = new List<XGameConfigs.MatchLevel>(XGameConfigs.instance.matchLevels);
			all.AddRange(levels);
			XGameConfigs.instance.matchLevels = all.ToArray();
		}

		internal static XGameConfigs.MatchLevel Level(string name, int matches, int unlockStars, XGameConfigs.PriceType priceType, float price)
		{
			// Builds matches entries, each raced in RaceSceneName and named from the level, for
			// example "DESERT0" to "DESERT2" for three matches. unlockStars and the gold or
			// diamond price decide how the level unlocks.
			XGameConfigs.Match[] ms = new XGameConfigs.Match[matches];
			for (int i = 0; i < matches; i++) {
				ms[i] = new XGameConfigs.Match { scene = RaceSceneName, racers = new XGameConfigs.Racer[0], newShowSceneName = name + i };
			}
			return new XGameConfigs.MatchLevel { name = name, unlockStarNum = unlockStars, matches = ms,
				unlockPrice = new XGameConfigs.CarPrice { priceType = priceType, price = price } };
		}

		[Fact]
		public void Boot_WaitMaskHoldsStartUntilServerTimeArrives()
		{
			CloudServer cloud = CloudServer.Start();
			// The server is stopped in finally so a failing assert does not leave it running for
			// later tests.
			try {
				GarageUI g = Garage(false);
				GameObject mask = g.transform.Find("WaitMask").gameObject;
				Assert.True(mask.activeSelf);
				// Pressing Start while the mask is up must leave the main menu open and the Garage
				// loaded.
				Press(g.transform, "MainMenu/BtnStart");
				Host.Frames(2);
				Assert.True(g.mainMenu.gameObject.activeSelf);
				Assert.Equal("Garage", Application.loadedLevelName);
				// Waits up to about 3 s for the server time to lift the mask.
				Until(() => !mask.activeSelf);
				Assert.False(mask.activeSelf);
				Assert.True(long.Parse(PlayerPrefs.GetString("ServerTime", "0")) > 1000000000L);
				// Once the time has arrived, the same press loads the race scene within three
				// frames.
				Press(g.transform, "MainMenu/BtnStart");
				Host.Frames(3);
				Assert.Equal(RaceSceneName, Application.loadedLevelName);
			} finally {
				cloud.Stop();
			}
		}

		[Fact]
		public void Boot_ServerDownStillLiftsWaitMaskWithoutTime()
		{
			string url = Environment.GetEnvironmentVariable("IVY_BASE_URL");
			// Points the base URL at a local address where the request fails. The previous value
			// is restored in finally even when an assert throws.
			Environment.SetEnvironmentVariable("IVY_BASE_URL", "http://127.0.0.1:9");
			try {
				GarageUI g = Garage(false);
				GameObject mask = g.transform.Find("WaitMask").gameObject;
				Until(() => !mask.activeSelf);
				Assert.False(mask.activeSelf);
				// Without a reply the mask still lifts, but no delay flag is set and no ServerTime
				// is saved.
				Assert.False(g.mainMenu.isDelay);
				Assert.False(PlayerPrefs.HasKey("ServerTime"));
			} finally {
				Environment.SetEnvironmentVariable("IVY_BASE_URL", url);
			}
		}

		[Fact]
		public void Start_FirstPlayLoadsGuideRaceTapStartsIt()
		{
			GarageUI g = Garage();
			Press(g.transform, "MainMenu/BtnStart");
			UILoading loading = UnityEngine.Object.FindObjectOfType<UILoading>();
			// The first tap loads the guide race without starting the forced guide. The texts then
			// show the level, scene and both racers' cars.
			loading.OnTap(true);
			Assert.False(GuideItem.forceGuiding);
			Host.Frames(3);
			Transform t = loading.transform;
			Assert.Equal(RaceSceneName, Application.loadedLevelName);
			Assert.Equal("CITY", TextAt(t, "Level"));
			Assert.Equal("Downtown", TextAt(t, "Scene"));
			Assert.Equal("Falcon", TextAt(t, "Normal/P1/Car"));
			Assert.Equal("You", TextAt(t, "Normal/P2/Name"));
			Assert.Equal("Rookie", TextAt(t, "Normal/P2/Car"));
			// The second tap turns on forced guiding. The loading screen is gone 1.1 s later and
			// the race is ready after 5 more seconds.
			loading.OnTap(true);
			Assert.True(GuideItem.forceGuiding);
			Host.RunFor(1.1f);
			Assert.False(loading.gameObject.activeSelf);
			Host.RunFor(5f);
			Assert.True(GameUI.isReady);
		}

		[Fact]
		public void Start_LaterPlaySendsShowGarage()
		{
			// Clearing the force-guide flag before the load makes this a later play, so Start
			// sends ShowGarage rather than ShowGuideScene and stays in the Garage.
			LocalDB.updateForceGuide(false);
			GarageUI g = Garage();
			// The recorder is created before the press so it captures the messages the press
			// sends.
			Recorder c = new Recorder();
			Press(g.transform, "MainMenu/BtnStart");
			Host.Frames(3);
			Assert.Contains(MsgFacade.MsgType.ShowGarage, c.got);
			Assert.DoesNotContain(MsgFacade.MsgType.ShowGuideScene, c.got);
			Assert.False(g.mainMenu.gameObject.activeSelf);
			Assert.Equal("Garage", Application.loadedLevelName);
		}

		[Fact]
		public void Settings_ShowStoredChangeAudioAndSaveOnCloseBackQuits()
		{
			// Prefs are seeded before the load so the dialog shows them: music at 0.5, blur off,
			// and high quality off, which leaves the medium toggle on.
			PlayerPrefs.SetFloat("MusicVolume", 0.5f);
			LocalDB.updateBlurState(false);
			LocalDB.updateHighQuality(false);
			GarageUI g = Garage();
			Press(g.transform, "MainMenu/BtnSetting");
			Host.Frames(2);
			SettingDlg dlg = g.settingDlg;
			Assert.Equal(0.5f, dlg.musicSlider.value);
			Assert.False(dlg.blurToggle.isOn);
			Assert.True(dlg.mediumQualityToggle.isOn);
			dlg.musicSlider.value = 0.2f;
			dlg.soundSlider.value = 0.7f;
			// Slider changes reach the AudioSources at once, music under Music and effects under
			// Sound, compared to 3 decimals.
			Transform audio = AudioPlayer.Instance.transform;
			Assert.Equal(0.2f, audio.Find("Music/bgm_garage").GetComponent<AudioSource>().volume, 3);
			Assert.Equal(0.7f, audio.Find("Sound/sfx_finish_win").GetComponent<AudioSource>().volume, 3);
			// Each tap flips a stored setting: shock from on to off, blur to on, quality to high.
			Tap(dlg.transform, "Shock");
			Tap(dlg.transform, "Blur");
			Tap(dlg.transform, "Quality/High");
			Assert.False(LocalDB.shockState);
			Assert.True(LocalDB.blurState);
			Assert.True(LocalDB.isHighQuality());
			// The save count is taken before the action so the close, and then Back, each must
			// trigger at least one save. Back also requests quit.
			int saves = Host.prefsSaveCount;
			Press(dlg.transform, "Btn-Close");
			Host.Frames(2);
			Assert.False(dlg.gameObject.activeSelf);
			Assert.Equal(0.2f, PlayerPrefs.GetFloat("MusicVolume", 1f), 3);
			Assert.True(Host.prefsSaveCount > saves);
			saves = Host.prefsSaveCount;
			Press(g.transform, "MainMenu/BtnBack");
			Assert.True(Host.quitRequested);
			Assert.True(Host.prefsSaveCount > saves);
		}

		[Fact]
		public void Shop_BoxesBillingVipAndCarGifts()
		{
			GarageUI g = FullGarage();
			MoreCarsAndLevels();
			ShopDlg shop = g.shopDlg;
			Transform s = shop.transform;
			// Starts with 60 diamonds. After Box 1 and Box 5 the test expects 27500 gold and 5
			// diamonds. Box 5 again, Box 2 and WatchGold change nothing while billing and the
			// reward ad are not ready, although Box 2 still records a Pay(1) billing event.
			LocalDB.updateDiamond(60f);
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg, ShopDlg.ShopTabState.Diamond);
			Host.Frame();
			Seen(s, "Diamond", "-Vip");
			Press(s, "Diamond/Box 1");
			Press(s, "Diamond/Box 5");
			Money(27500, 5);
			Press(s, "Diamond/Box 5");
			Money(27500, 5);
			Press(s, "Diamond/Box 2");
			Press(s, "Diamond/WatchGold");
			Money(27500, 5);
			Assert.Contains("Pay(1)", RiseSdk.Instance.events);
			// With billing paid and an ad ready, Box 4 and WatchGold raise the totals to 27600
			// gold and 225 diamonds and set the free-ad flag.
			RiseSdk.Instance.billingPaid = true;
			RiseSdk.Instance.rewardAdReady = true;
			Press(s, "Diamond/Box 4");
			Press(s, "Diamond/WatchGold");
			Money(27600, 225);
			Assert.True(LocalDB.hasFreeAd);

			Tap(s, "Tabs/Vip");
			// The VIP tab opens on page 1 with the left arrow hidden. The right arrow moves to
			// page 2 and shows the left arrow.
			Seen(s, "Vip", "-Diamond", "Vip/BG/Vip1", "-Vip/Btn-ArrowL");
			Press(s, "Vip/Btn-ArrowR");
			Seen(s, "Vip/BG/Vip2", "Vip/Btn-ArrowL");
			// With 5 diamonds, VipBuy leaves the VIP level at 0 and the diamonds unchanged, and
			// CurLv reads "1". A second press also fails and ends with the diamond tab on.
			Press(s, "Vip/BG/Btn/VipBuy");
			Assert.Equal(0, LocalDB.vipLv);
			Assert.Equal(5, LocalDB.diamond);
			Assert.Equal("1", TextAt(s, "Vip/CurLv"));
			Press(s, "Vip/BG/Btn/VipBuy");
			Assert.Equal(0, LocalDB.vipLv);
			Assert.True(shop.diamondTg.isOn);

			// With 1000 diamonds, buying Car1 and Car3 leaves 6 diamonds and unlocks Falcon and
			// Tempest. Their buttons are gone after one frame. Car4 then costs nothing and
			// switches to the diamond tab.
			LocalDB.updateDiamond(1000f);
			Tap(s, "Tabs/Gift");
			Transform gifts = s.Find("Gift/MatchList/Content");
			Press(gifts, "Car1");
			Press(gifts, "Car3");
			Host.Frame();
			Assert.Equal(6, LocalDB.diamond);
			Assert.True(LocalDB.isCarUnlocked(-1, "Falcon"));
			Assert.True(LocalDB.isCarUnlocked(-1, "Tempest"));
			Assert.Null(gifts.Find("Car1"));
			Assert.Null(gifts.Find("Car3"));
			Press(gifts, "Car4");
			Assert.Equal(6, LocalDB.diamond);
			Assert.True(shop.diamondTg.isOn);
		}

		[Fact]
		public void FreeCoin_GoldCountsDownTwoMinutesDiamondWaitsForVideo()
		{
			GarageUI g = FullGarage();
			FreeCoinDlg dlg = g.freeCoinDlg;
			Transform c = dlg.transform;
			// Before any ad is ready, the gold button is usable with its timer hidden, while the
			// diamond button is disabled and reads "LOADING...".
			dlg.show();
			Host.Frame();
			Assert.True(dlg.freeCoinBtn.interactable);
			Seen(c, "-WatchGold_ADS/Time");
			Assert.False(dlg.freeDiamondBtn.interactable);
			Assert.Equal("LOADING...", TextAt(c, "WatchDia/Text"));
			// One watch pays 100 gold, disables the button and shows its timer. The extra gold and
			// diamond presses that follow pay nothing.
			Press(c, "WatchGold_ADS");
			Assert.Equal(100, LocalDB.gold);
			Assert.False(dlg.freeCoinBtn.interactable);
			Seen(c, "WatchGold_ADS/Time");
			Press(c, "WatchGold_ADS");
			Press(c, "WatchDia");
			// After 61 s of a two-minute countdown, 59 s remain, so the text starts "00:00:5".
			// Another 60 s, 121 s in total, re-enables the button and hides the timer.
			Host.RunFor(61f, 0.1f);
			Assert.StartsWith("00:00:5", TextAt(c, "WatchGold_ADS/Time"));
			Money(100, 0);
			Host.RunFor(60f, 0.1f);
			Assert.True(dlg.freeCoinBtn.interactable);
			Seen(c, "WatchGold_ADS/Text", "-WatchGold_ADS/Time");
			// Once an ad is ready, reopening the dialog shows "GET". The diamond watch pays 2 and
			// starts its own timer.
			RiseSdk.Instance.rewardAdReady = true;
			dlg.show();
			Host.Frame();
			Assert.Equal("GET", TextAt(c, "WatchDia/Text"));
			Press(c, "WatchDia");
			Assert.Equal(2, LocalDB.diamond);
			Seen(c, "WatchDia/Time");
			Assert.False(dlg.freeDiamondBtn.interactable);
		}

		[Fact]
		public void Mission_ListsProgressPaysFinishedOnceScrollsToReward()
		{
			Garage(); // 3 daily tasks, all shown today, and 2 achievements
			// VIP level 0's achievement reward setting is 0.5 when the dialog reads reward
			// amounts.
			XGlobal.instance.vipSet[0].achievementReward = 0.5f;
			LocalDB.updateVipLevel(0);
			// Progress is recorded before show, so TotalMatch reads 3/3 with its done hook and
			// Rank1st reads 5/5.
			XGlobal.instance.updateTask(XGameConfigs.MissionType.TotalMatch, 3);
			XGlobal.instance.updateAchieve(XGameConfigs.MissionType.Rank1st, 5);
			GameObject root = Host.Tree("!Mission:RectTransform,MissionDlg", "Scroll:ScrollRect", "Tabs:ToggleGroup", "Tabs/Task:Toggle", "Tabs/Achieve:Toggle",
				"Task", "Achieve", "Item:MissionItem", "Item/Gold/Text:Text", "Item/Dia/Text:Text", "Item/Name:Text", "Item/Desc:Text", "Item/Progress:Text",
				"Item/Got", "Item/Done/Hook", "Item/Get:Button");
			Transform t = root.transform;
			MissionDlg dlg = root.GetComponent<MissionDlg>();
			dlg.scroll = Get<ScrollRect>(root, "Scroll");
			dlg.taskPanel = Get<RectTransform>(root, "Task");
			dlg.achievePanel = Get<RectTransform>(root, "Achieve");
			// The achieve panel gets a 300-high size, and the scroll test below expects it at y
			// 150 after switching tabs.
			dlg.achievePanel.sizeDelta = new Vector2(100f, 300f);
			dlg.taskBtn = Get<Toggle>(root, "Tabs/Task");
			dlg.achieveBtn = Get<Toggle>(root, "Tabs/Achieve");
			dlg.taskBtn.group = dlg.achieveBtn.group = t.Find("Tabs").GetComponent<ToggleGroup>();
			dlg.taskBtn.onValueChanged.AddListener(dlg.onTaskTab);
			dlg.achieveBtn.onValueChanged.AddListener(dlg.onAchieveTab);
			// MissionItem fields are set on the template item. The Get listeners are added after
			// show so that every item in the tree, the template included, gets one.
			MissionItem o = dlg.originItem = Get<MissionItem>(root, "Item");
			o.gold = t.Find("Item/Gold");
			o.diamond = t.Find("Item/Dia");
			o.nameTxt = Get<Text>(root, "Item/Name");
			o.describTxt = Get<Text>(root, "Item/Desc");
			o.progressTxt = Get<Text>(root, "Item/Progress");
			o.gettedObj = t.Find("Item/Got").gameObject;
			o.completeObj = t.Find("Item/Done").gameObject;
			o.getRewardBtn = t.Find("Item/Get").gameObject;
			dlg.show();
			foreach (MissionItem it in root.GetComponentsInChildren<MissionItem>(true)) {
				it.getRewardBtn.GetComponent<Button>().onClick.AddListener(it.onGetReward);
			}
			Host.Frame();
			// Finds the item in a panel whose name text matches. No match leaves Array.Find
			// returning null, and .transform then throws.
			Func<Transform, string, Transform> item = (panel, n) => Array.Find(panel.GetComponentsInChildren<MissionItem>(true), i => i.nameTxt.text == n).transform;
			Transform total = item(dlg.taskPanel, "TotalMatch"), classic = item(dlg.taskPanel, "Classic");
			Seen(t, "Task", "-Achieve");
			Assert.Equal("3/3", TextAt(total, "Progress"));
			Seen(total, "Done/Hook");
			Assert.Equal("500", TextAt(total, "Gold/Text"));
			Assert.Equal("0/2", TextAt(classic, "Progress"));
			// Classic at 0/2 pays nothing. TotalMatch pays 500 on the first press only and then
			// shows Got instead of Get.
			Press(classic, "Get");
			Press(total, "Get");
			Press(total, "Get");
			Assert.Equal(500, LocalDB.gold);
			Seen(total, "Got", "-Get");
			Tap(t, "Tabs/Achieve");
			Seen(t, "Achieve");
			// Switching tabs points the scroll at the achieve panel. After 0.2 s it reaches y 150,
			// and Rank1st pays the 15 diamonds it shows.
			Assert.Same(dlg.achievePanel, dlg.scroll.content);
			Host.RunFor(0.2f);
			Assert.Equal(150f, dlg.achievePanel.anchoredPosition.y);
			Transform rank = item(dlg.achievePanel, "Rank1st");
			Assert.Equal("5/5", TextAt(rank, "Progress"));
			Assert.Equal("15", TextAt(rank, "Dia/Text"));
			Press(rank, "Get");
			Assert.Equal(15, LocalDB.diamond);
		}

		[Fact]
		public void LoginReward_TodaysRewardOnceCarOrSecondReward()
		{
			LoginRewardDlg dlg = FullGarage().loginRewardDlg;
			Transform t = dlg.transform;
			// LoginDay 3 selects day index 2 with the car reward. Day 2 shows as got, while day 3
			// shows its first reward and the claim button.
			PlayerPrefs.SetInt("LoginDay", 3);
			dlg.show();
			Host.Frame();
			Seen(t, "Btn-Reward", "-Btn-Continue", "Day/Day 2/Get", "-Day/Day 3/Get", "Day/Day 3/Reward1");
			// Claiming closes the dialog, unlocks Falcon (car index 1) and marks day index 2 as a
			// car reward.
			Press(t, "Btn-Reward");
			Host.Frame();
			Assert.False(dlg.gameObject.activeSelf);
			Assert.True(LocalDB.isCarUnlocked(1, "Falcon"));
			Assert.True(LocalDB.loginRewardCar(2));
			// The reward is already claimed, so the claim button is hidden and Continue closes the
			// dialog.
			dlg.show();
			Host.Frame();
			Seen(t, "-Btn-Reward");
			Press(t, "Btn-Continue");
			Host.Frame();
			Assert.False(dlg.gameObject.activeSelf);
			// Granting a new reward while Falcon is owned shows Reward2 instead, which pays 500
			// gold and clears the car mark.
			LocalDB.updateLoginReward(true);
			dlg.show();
			Host.Frame();
			Seen(t, "Day/Day 3/Reward2");
			Press(t, "Btn-Reward");
			Assert.Equal(500, LocalDB.gold);
			Assert.False(LocalDB.loginRewardCar(2));
			dlg.show();
			Press(t, "Btn-Close");
			Host.Frame();
			Assert.False(dlg.gameObject.activeSelf);
		}

		[Fact]
		public void Notice_ShowsTextOrNoMessageClearsFlagCloses()
		{
			GameObject root = Host.Tree("!Notice:NoticeDlg", "Text:Text", "Close:Button");
			NoticeDlg dlg = root.GetComponent<NoticeDlg>();
			dlg.noticeTxt = Get<Text>(root, "Text");
			Wire(dlg, dlg.commonClick);
			// Setting notice data and showing the dialog displays the text and clears
			// XGlobal.hasNotice. With null data the text reads "No Message".
			XGlobal.hasNotice = true;
			dlg.setNoticeData("Double gold this weekend");
			dlg.show();
			Host.Frame();
			Assert.Equal("Double gold this weekend", TextAt(root.transform, "Text"));
			Assert.False(XGlobal.hasNotice);
			Press(root.transform, "Close");
			Host.Frame();
			Assert.False(root.activeSelf);
			dlg.setNoticeData(null);
			dlg.show();
			Assert.Equal("No Message", TextAt(root.transform, "Text"));
		}

		[Fact]
		public void SelectLevel_StarsLockUnlockByGoldElseShopThenMatchSelect()
		{
			GarageUI g = FullGarage();
			// DESERT needs 6 stars or 3000 gold, and SNOW needs 20 stars or 50 diamonds.
			MoreCarsAndLevels(Level("DESERT", 3, 6, XGameConfigs.PriceType.Gold, 3000f), Level("SNOW", 3, 20, XGameConfigs.PriceType.Diamond, 50f));
			Recorder c = new Recorder();
			List<string> paths = new List<string> { "Unlock/Stars:Text", "Unlock/Price:Text", "Unlock/Btn:Button" };
			for (int i = 0; i < 3; i++) {
				paths.AddRange(new string[] { "L" + i + ":Button", "L" + i + "/AllStar/Text:Text", "L" + i + "/UnlockStar/Text:Text", "L" + i + "/New" });
			}
			GameObject root = Host.Tree("!Select:UISelectLevel", paths.ToArray());
			Transform t = root.transform;
			UISelectLevel sel = root.GetComponent<UISelectLevel>();
			sel.levelItems = new List<Transform> { t.Find("L0"), t.Find("L1"), t.Find("L2") };
			sel.unlockedBigLevel = t.Find("Unlock").gameObject;
			sel.NumStartNeed = Get<Text>(root, "Unlock/Stars");
			sel.LockNeedDiamond = Get<Text>(root, "Unlock/Price");
			for (int i = 0; i < 3; i++) {
				// lv is copied because every lambda would otherwise share the single loop variable
				// i and see 3 after the loop.
				int lv = i;
				Click(root, "L" + i, () => sel.onClickLevelBtn(lv));
			}
			Click(root, "Unlock/Btn", sel.onUnlock);
			// Level 0 has 3 + 2 = 5 stars, shown out of 9. Level 0 is marked new. Level 1 is
			// locked and shows its need of 6.
			LocalDB.updateSubLevelStar(0, 0, 3);
			LocalDB.updateSubLevelStar(0, 1, 2);
			sel.show();
			Host.Frame();
			Assert.Equal("5/9", TextAt(t, "L0/AllStar/Text"));
			Seen(t, "-L0/UnlockStar", "L0/New", "L1/UnlockStar");
			Assert.Equal("6", TextAt(t, "L1/UnlockStar/Text"));
			Seen(t, "-L1/New");
			Press(t, "L1");
			Seen(t, "Unlock");
			Assert.Equal("3000", TextAt(t, "Unlock/Price"));
			Assert.Equal("6", TextAt(t, "Unlock/Stars"));
			// With too little gold the unlock button opens the shop and leaves level 1 locked.
			// With 3500 gold it charges 3000, leaving 500, unlocks level 1 and hides the panel and
			// the star lock.
			Press(t, "Unlock/Btn");
			Assert.True(g.shopDlg.isShow);
			Assert.False(LocalDB.isBigLevelUnlocked(1));
			LocalDB.updateGold(3500f);
			Press(t, "Unlock/Btn");
			Assert.Equal(500, LocalDB.gold);
			Assert.True(LocalDB.isBigLevelUnlocked(1));
			Seen(t, "-Unlock", "-L1/UnlockStar");
			// An unlocked level becomes the current big level, hides the dialog and sends
			// ShowSelectMatch.
			Press(t, "L1");
			Host.Frame();
			Assert.Equal(1, XGlobal.curBigLv);
			Assert.False(root.activeSelf);
			Assert.Contains(MsgFacade.MsgType.ShowSelectMatch, c.got);
		}

		[Fact]
		public void MatchListItem_LockStarsAndNames()
		{
			GameObject root = Host.Tree("Match:UIMatchListItem,Toggle", "Type:Text", "Field:Text", "Lock:Image", "Lock/Text:Text", "S0", "S1", "S2", "G0:Image");
			UIMatchListItem item = root.GetComponent<UIMatchListItem>();
			item.toggle = root.GetComponent<Toggle>();
			item.matchType = Get<Text>(root, "Type");
			item.fieldName = Get<Text>(root, "Field");
			item.lockImage = Get<Image>(root, "Lock");
			item.stars = Array.ConvertAll(new[] { "S0", "S1", "S2" }, n => root.transform.Find(n).gameObject);
			item.grayStars = new Image[] { Get<Image>(root, "G0") };
			item.index = 1;
			// Sub-level 1 of level 0 gets 2 stars, which the item reads through its index.
			LocalDB.updateSubLevelStar(0, 1, 2);
			// Locked: the lock shows the 7 needed, and the field name and gray star are hidden.
			item.updateUnlockedState(false, 7);
			Transform t = root.transform;
			Seen(t, "Lock");
			Assert.Equal("7", TextAt(t, "Lock/Text"));
			Seen(t, "-Field", "-G0");
			// Unlocked: the lock is hidden, the type and gray star are shown, the field text is
			// black, and only the first two stars show for the 2 earned.
			item.updateUnlockedState(true, 0);
			Seen(t, "-Lock", "Type", "G0");
			Assert.Equal(Color.black, item.fieldName.color);
			Seen(t, "S1", "-S2");
		}

		static TipManager Tips()
		{
			GameObject root = Host.Tree("!Tips:TipManager", "MaskBtn", "!Normal/Text:Text", "!GetCar/carkey/levels:Image", "GetCar/Image/Text:Text",
				"!PayPush", "!RatePush", "!Suggestion");
			TipManager tips = root.GetComponent<TipManager>();
			Transform t = root.transform;
			tips.normalTip = t.Find("Normal");
			tips.getCarTip = t.Find("GetCar");
			tips.payPushTip = t.Find("PayPush");
			tips.ratePushTip = t.Find("RatePush");
			tips.suggestion = t.Find("Suggestion");
			// The root is activated only after all tip panels are assigned.
			root.SetActive(true);
			return tips;
		}

		[Fact]
		public void Tips_NormalHidesAfterThreeSecondsGetCarPayAndRatePushes()
		{
			GarageUI g = FullGarage();
			Transform t = Tips().transform;
			// Five 1x1 sprites stand in for the car range images, and car 2 is set to range S. The
			// GetCar tip for -1 "Cobra" is then expected to use the fifth sprite.
			Sprite[] ranges = Array.ConvertAll(new int[5], i => Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero));
			XGlobal.instance.carRangeImg = ranges;
			XGameConfigs.instance.cars[2].carRangeId = XGameConfigs.CarRange.S;
			TipManager.showTip(TipManager.TipMode.Normal, "Saved!");
			Assert.Equal("Saved!", TextAt(t, "Normal/Text"));
			// A normal tip is still up at 2.8 s and gone by 3.2 s.
			Host.RunFor(2.8f);
			Seen(t, "Normal");
			Host.RunFor(0.4f);
			Seen(t, "-Normal");
			TipManager.showTip(TipManager.TipMode.GetCar, -1, "Cobra");
			Seen(t, "MaskBtn");
			Assert.Equal("Cobra", TextAt(t, "GetCar/Image/Text"));
			Assert.Same(ranges[4], Get<Image>(t.gameObject, "GetCar/carkey/levels").sprite);
			// onBack returns true while it closes an open tip and its mask, and false when nothing
			// is open.
			Assert.True(TipManager.instance.onBack());
			Seen(t, "-GetCar", "-MaskBtn");
			Assert.False(TipManager.instance.onBack());
			// The VIP action hides the pay tip and opens the shop on the VIP tab.
			TipManager.showTip(TipManager.TipMode.PayPush, "VIP");
			TipManager.instance.goToGetVip();
			Seen(t, "-PayPush");
			Assert.True(g.shopDlg.isShow);
			Assert.True(g.shopDlg.vipTg.isOn);
			TipManager.showTip(TipManager.TipMode.RatePush, null);
			// Declining to rate opens the suggestion panel and stores PlayerRated as 1. Back then
			// closes the suggestion.
			TipManager.instance.notGoRate();
			Seen(t, "Suggestion");
			Assert.Equal(1, PlayerPrefs.GetInt("PlayerRated", 0));
			Assert.True(TipManager.instance.onBack());
			Seen(t, "-Suggestion");
			TipManager.showTip(TipManager.TipMode.RatePush, null);
			// Choosing to rate hides the tip and records a Rate() SDK event.
			TipManager.instance.goToRate();
			Seen(t, "-RatePush");
			Assert.Contains("Rate()", RiseSdk.Instance.events);
		}

		[Fact]
		public void MaintainTimer_WearTimeRunsDownDiamondAndVideoFinish()
		{
			GarageUI g = FullGarage();
			Transform tips = Tips().transform;
			MoreCarsAndLevels();
			MaintainTimerDlg dlg = g.maintainTimerDlg;
			Transform t = dlg.transform;
			Recorder c = new Recorder();
			// Wear 40 is set and repair started. After 60 s the bar is near 80 and the time reads
			// under ten minutes. Free repair is hidden while canFreeRepair is off.
			LocalDB.updateCarReducedMaintainNum(0, 40);
			LocalDB.startMaintainCar(0);
			dlg.show();
			Host.RunFor(60f, 0.1f);
			Assert.InRange(dlg.maintainProgress.Value, 79f, 81f);
			Assert.StartsWith("00:0", TextAt(t, "Time"));
			Seen(t, "-Btns/FreeRepair");
			// Finish without diamonds opens the shop.
			Press(t, "Btns/Finish");
			Assert.True(g.shopDlg.isShow);
			// After 61 s more, the repair completes: wear is 0, a completion tip names Rookie,
			// achievement index 2 counts 1, the dialog closes and UpdateCurCar is sent.
			Host.RunFor(61f, 0.1f);
			Assert.Equal(0, LocalDB.getCarReducedMaintainNum(0));
			Assert.Equal("Rookie Maintenance Complete!", TextAt(tips, "Normal/Text"));
			Assert.Equal(1, LocalDB.getMissionProgress(XGameConfigs.MissionType.MaintenanceCar, MissionDlg.ContentType.Achieve, 2));
			Assert.False(dlg.gameObject.activeSelf);
			Assert.Contains(MsgFacade.MsgType.UpdateCurCar, c.got);

			// With 2 diamonds, Finish spends them both, clears the wear and shows the next-car
			// button.
			LocalDB.updateCarReducedMaintainNum(0, 30);
			LocalDB.startMaintainCar(0);
			LocalDB.updateDiamond(2f);
			dlg.show();
			Host.Frame();
			Press(t, "Btns/Finish");
			Assert.Equal(0, LocalDB.diamond);
			Assert.Equal(0, LocalDB.getCarReducedMaintainNum(0));
			Seen(t, "OperateCarList/Btn-Next");
			Host.RunFor(0.2f);

			LocalDB.updateCarReducedMaintainNum(0, 30);
			LocalDB.startMaintainCar(0);
			// Free repair does nothing until an ad is ready. It then clears the wear and the
			// free-repair flag, and the achievement count reaches 3, one per finished repair.
			XGlobal.canFreeRepair = true;
			dlg.show();
			Host.Frame();
			Press(t, "Btns/FreeRepair");
			Assert.Equal(30, LocalDB.getCarReducedMaintainNum(0));
			RiseSdk.Instance.rewardAdReady = true;
			Press(t, "Btns/FreeRepair");
			Assert.Equal(0, LocalDB.getCarReducedMaintainNum(0));
			Assert.False(XGlobal.canFreeRepair);
			Assert.Equal(3, LocalDB.getMissionProgress(XGameConfigs.MissionType.MaintenanceCar, MissionDlg.ContentType.Achieve, 2));
		}

		[Fact]
		public void LowVersion_CheckNextLvWalksMatchesLevelsAndWraps()
		{
			Garage();
			MoreCarsAndLevels(Level("DESERT", 2, 6, XGameConfigs.PriceType.Gold, 3000f));
			int big, sub;
			// From a fresh start the next match is 0,0.
			LowVersionManager.checkNextLv(out big, out sub);
			Assert.Equal(new[] { 0, 0 }, new[] { big, sub, });
			// From sub-level 2 of level 0 the next is level 1, match 0. This also unlocks level 1
			// and zeroes its star need.
			LowVersionManager.updateCurBigLv(0);
			LowVersionManager.updateCurSubLv(2);
			LowVersionManager.checkNextLv(out big, out sub);
			Assert.Equal(new[] { 1, 0, 1, 0 }, new[] { big, sub, XGlobal.curBigLv, XGlobal.curSubLv });
			Assert.True(LocalDB.isBigLevelUnlocked(1));
			Assert.Equal(0, XGameConfigs.instance.matchLevels[1].unlockStarNum);
			// From the last DESERT match there is no next level, so the current big level reads
			// -1. Some existing level and match in range is picked and mirrored in XGlobal.
			LowVersionManager.updateCurBigLv(1);
			LowVersionManager.updateCurSubLv(1);
			LowVersionManager.checkNextLv(out big, out sub);
			Assert.Equal(-1, LowVersionManager.getCurBigLv());
			Assert.InRange(big, 0, 1);
			Assert.InRange(sub, 0, XGameConfigs.instance.matchLevels[big].matches.Length - 1);
			Assert.Equal(new[] { big, sub }, new[] { XGlobal.curBigLv, XGlobal.curSubLv });
		}
	}
}
