/*
 * Builds the object trees that Unity scene files would hold, using Host.Tree path lists where each
 * entry may name components after a colon. It then fills each component's fields and hooks its
 * listeners. Garage makes the globals once and then the garage canvas. Register gives Host the
 * builder for each scene and the GameCamera resource. Race builds the camera, a guide marker,
 * RaceScene and the GameUI canvas with its HUD, rating and pause dialogs. The roots marked with !
 * are switched on only after their wiring is done.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XGame;

namespace Example
{
	// The host's part that Unity's scene files play: builds the Garage scene and registers the race scene.
	public static class Scenes
	{
		/// <summary>
		/// Also used as the scene of every Match built below, so any match loads the Race builder.
		/// </summary>
		public const string RaceSceneName = "Race1";

		// The Garage scene; the globals (XGlobal with XGameConfigs, UILoading, AudioPlayer) are made once and kept.
		public static GarageUI Garage()
		{
			// Globals are built only while XGlobal.instance is null. When play returns to the
			// Garage, the existing globals are reused rather than made a second time.
			if (XGlobal.instance == null) {
				Globals();
			}
			GameObject root = Host.Tree("!Garage:RectTransform,Canvas",
				"!MainMenu:UIMainMenu", "MainMenu/BtnStart:Button", "MainMenu/BtnSetting:Button", "MainMenu/BtnBack:Button",
				"WaitMask",
				"!SettingDlg:SettingDlg", "SettingDlg/Music:Slider", "SettingDlg/Music/Handle", "SettingDlg/Sound:Slider", "SettingDlg/Sound/Handle",
				"SettingDlg/Blur:Toggle", "SettingDlg/Shock:Toggle", "SettingDlg/Quality:ToggleGroup", "SettingDlg/Quality/High:Toggle",
				"SettingDlg/Quality/Medium:Toggle", "SettingDlg/Btn-Close:Button");
			GarageUI garage = root.AddComponent<GarageUI>();
			garage.mainMenu = Get<UIMainMenu>(root, "MainMenu");
			Click(root, "MainMenu/BtnStart", garage.mainMenu.onStart);
			Click(root, "MainMenu/BtnSetting", garage.mainMenu.onSetting);
			Click(root, "MainMenu/BtnBack", garage.mainMenu.onBack);
			garage.settingDlg = Get<SettingDlg>(root, "SettingDlg");
			// The dialog is wired before root.SetActive(true) below, so its fields and listeners
			// are in place before the tree becomes active.
			Settings(garage.settingDlg, root.transform.Find("SettingDlg"));
			Click(root, "SettingDlg/Btn-Close", garage.settingDlg.onClick);
			root.SetActive(true);
			return garage;
		}

		static void Globals()
		{
			// XGameConfigs and XGlobal sit on the same object, so a single SetActive call brings
			// both up.
			GameObject global = Host.Tree("!Global:XGameConfigs,XGlobal");
			XGameConfigs cfg = global.GetComponent<XGameConfigs>();
			// Rookie's unlock price is 0, matching car 0 being unlocked by default in
			// LocalDB.isCarUnlocked.
			cfg.cars = new List<XGameConfigs.Car> { Car("Rookie", 180f, 0f), Car("Falcon", 220f, 5000f), Car("Cobra", 260f, 20000f) };
			// The arguments are the match type, the show name, the lap count and the racer count.
			// For example, the Classic match is one lap with two computer racers on "Downtown".
			XGameConfigs.Match guide = Match(XGameConfigs.MatchType.Classic, "Downtown", 1, 2);
			XGameConfigs.Match trial = Match(XGameConfigs.MatchType.TimeTrail, "Harbor", 1, 0);
			XGameConfigs.Match duel = Match(XGameConfigs.MatchType.OneVsOne, "Bridge", 2, 1);
			cfg.matchLevels = new XGameConfigs.MatchLevel[] {
				new XGameConfigs.MatchLevel { name = "CITY", matches = new XGameConfigs.Match[] { guide, trial, duel } }
			};
			// Rewards of 500, 300 and 400 are at least 100, so Mission prices these three in gold.
			// The achievements' 5 and 10 are below 100 and come out as diamonds.
			cfg.dailyTasks = new XGameConfigs.MissionSet[] {
				Mission(XGameConfigs.MissionType.TotalMatch, 3, 500f), Mission(XGameConfigs.MissionType.Classic, 2, 300f),
				Mission(XGameConfigs.MissionType.Rank1st, 1, 400f)
			};
			cfg.achievements = new XGameConfigs.MissionSet[] {
				Mission(XGameConfigs.MissionType.TotalMatch, 10, 5f), Mission(XGameConfigs.MissionType.Rank1st, 5, 10f)
			};
			XGlobal global1 = global.GetComponent<XGlobal>();
			global1.vipSet = new XGlobal.VipSet[] { new XGlobal.VipSet { extraGetDiamond = 20f, levelReward = 0.1f, carDamageOff = -0.1f } };
			global1.tips = new string[] { "Hold nitro on straights." };
			global1.racerNames = new string[] { "Max", "Lena", "Ivan" };
			global.SetActive(true);

			GameObject audio = Host.Tree("!AudioPlayer:AudioPlayer,DontDestroyed");
			AudioPlayer player = audio.GetComponent<AudioPlayer>();
			player.sounds = new List<AudioPlayer.AudioSet>();
			// Enum.GetNames returns the names in ascending value order, so the list holds one
			// 1-second clip per GameSound member in that order.
			foreach (string name in System.Enum.GetNames(typeof(XGlobal.GameSound))) {
				player.sounds.Add(new AudioPlayer.AudioSet { clip = new AudioClip { name = name, length = 1f } });
			}
			// There is only one music entry, and it is looping.
			player.musics = new List<AudioPlayer.AudioSet> { new AudioPlayer.AudioSet { clip = new AudioClip { name = "bgm_garage", length = 60f }, loop = true } };
			audio.SetActive(true);

			GameObject loading = Host.Tree("!UILoading:UILoading", "Loading/Title", "Loading/Player",
				"Normal", "Normal/P0/Car:Text", "Normal/P0/Name:Text", "Normal/P1/Car:Text", "Normal/P1/Name:Text",
				"Normal/P2/Car:Text", "Normal/P2/Name:Text", "Event", "Event/Text:Text",
				"Tips:Text", "LoadOk", "LoadCircle", "Level:Text", "Scene:Text");
			UILoading ui = loading.GetComponent<UILoading>();
			Transform t = loading.transform;
			ui.normalPanel = t.Find("Normal");
			ui.eventPanel = t.Find("Event");
			ui.tipsTxt = Get<Text>(loading, "Tips");
			ui.loadOkTip = t.Find("LoadOk").gameObject;
			ui.loadCircleTip = t.Find("LoadCircle").gameObject;
			ui.loadCompleteClip = new AudioClip { name = "load_complete", length = 1f };
			ui.levelTxt = Get<Text>(loading, "Level");
			ui.sceneTxt = Get<Text>(loading, "Scene");
			ui.playerList = new Transform[] { t.Find("Normal/P0"), t.Find("Normal/P1"), t.Find("Normal/P2") };
			// An empty array, so this tree has no event-mode player slots.
			ui.eventPlayerList = new Transform[0];
			// The object is switched on once and straight off again. Its activation code runs now,
			// while it stays hidden until a load shows it.
			loading.SetActive(true);
			loading.SetActive(false);

		}

		// The build's scene list and resources: the Garage (the first scene) and the race.
		public static void Register()
		{
			// Garage is wrapped in a lambda that discards its GarageUI return value. Race returns
			// void, so it is passed directly.
			Host.RegisterScene("Garage", () => Garage());
			Host.RegisterScene(RaceSceneName, Race);
			// The camera tree is registered as a resource under "GameCamera". Its Countdown
			// children are named 3, 2, 1 and GO.
			GameObject cam = Host.Tree("GameCamera:Camera", "Countdown/3", "Countdown/2", "Countdown/1", "Countdown/GO", "FxPos/Spot");
			Host.RegisterResource("GameCamera", cam.transform);
		}

		// The race scene: the race stand-in, the camera, and the race canvas with its HUD and dialogs.
		public static void Race()
		{
			GameObject camObj = Host.Tree("!CarCamera:XCarCamera,Camera", "Fx");
			// The tag is MainCamera, which is the tag Unity's Camera.main looks for.
			camObj.tag = "MainCamera";
			camObj.GetComponent<XCarCamera>().completeFx = new Transform[] { camObj.transform.Find("Fx") };
			camObj.SetActive(true);

			GameObject guideEnd = Host.Tree("!GuideEnd:GuideItem");
			// The guide end marker sits at z = 700, inside the 800-unit lap.
			guideEnd.transform.position = new Vector3(0f, 0f, 700f);
			guideEnd.GetComponent<GuideItem>().guideType = GuideItem.GuideType.GuideEnd;
			guideEnd.SetActive(true);
			GameObject sceneObj = Host.Tree("!RaceScene:RaceScene");
			RaceScene scene = sceneObj.GetComponent<RaceScene>();
			scene.lapLength = 800f;
			// The guide marker is handed to RaceScene only while the forced guide is still
			// pending. Otherwise the marker exists but RaceScene is never told about it.
			if (LocalDB.hasForceGuide) {
				scene.guideItems = new GuideItem[] { guideEnd.GetComponent<GuideItem>() };
			}
			sceneObj.SetActive(true);

			// Each of these six names becomes a Base/Control-Touch child that carries both
			// XCarButtonInput and Button.
			string[] btns = { "BtnL", "BtnR", "BtnBrakeL", "BtnBrakeR", "BtnNitroL", "BtnNitroR" };
			List<string> paths = new List<string> { "BgMask:Image", "Money/BG-diamond/Lab-Money:Text", "Money/BG-diamond/Lab-Diamond:Text", "WaitMask",
				"Base/PerfectNitroTip", "Base/CityBreakTip", "Base/SafeDriveTip", "Base/BrushPastTip", "Base/GuideHandL", "Base/GuideHandR",
				"Base/EliminationTimer/Time:Text", "Base/EliminationTip/Tip/Lab:Text", "Base/DynamicUI/TitleCenter/Lap:Text",
				"Base/TimeTrial/Lab-1st:Text", "Base/TimeTrial/Lab-2nd:Text", "Base/TimeTrial/Lab-3rd:Text", "Base/Control-Option/Tilt:Button",
				"Base/Control-Option/Touch:Button", "Base/Nos1_BG", "Base/Nos2_BG", "Base/BG", "Base/Rank:Text", "Base/RankIdx:Text", "Base/RankTip:Text",
				"Base/Speed:Text", "Base/Time:Text", "Base/Best:Text", "Base/Nitro:Slider", "Base/Reverse", "Base/FrontCar/Name:Text",
				"Base/FrontCar/Dis:Text", "Base/VsCar/Dis:Text", "Base/DriftTip/Lab:Text", "Base/FlyTimeTip/Lab:Text",
				"Base/Control-Tilt/BtnL:XCarInput", "Base/Control-Tilt/BtnR:XCarInput", "Base/Control-Tilt/Tilt:XCarTiltInput",
				"!RatingDlg:RatingDlg", "RatingDlg/Rank:Text", "RatingDlg/Time:Text", "RatingDlg/Score:Text", "RatingDlg/Coin:Text",
				"RatingDlg/Star0", "RatingDlg/Star1", "RatingDlg/Star2", "RatingDlg/Items/Item/Lab-ShowItems:Text",
				"RatingDlg/Items/Item/Lab-ShowItemsValue:Text", "RatingDlg/Items/Item/Lab-ShowAddScore:Text",
				"RatingDlg/BtnRestart:Button", "RatingDlg/BtnNext:Button",
				"!PauseDlg:PauseDlg", "PauseDlg/Setting", "PauseDlg/Help", "PauseDlg/Music:Slider", "PauseDlg/Music/Handle",
				"PauseDlg/Sound:Slider", "PauseDlg/Sound/Handle", "PauseDlg/Blur:Toggle", "PauseDlg/Shock:Toggle", "PauseDlg/Quality:ToggleGroup",
				"PauseDlg/Quality/High:Toggle", "PauseDlg/Quality/Medium:Toggle", "PauseDlg/BtnRestart:Button", "PauseDlg/BtnContinue:Button",
				"PauseDlg/BtnExit:Button", "Base/BtnPause:Button", "Base/BtnCamera:Button", "Base/BtnControl:Button" };
			foreach (string b in btns) {
				paths.Add("Base/Control-Touch/" + b + ":XCarButtonInput,Button");
			}
			// Tilt mode gets only two on-screen buttons: the right brake and the left nitro.
			paths.Add("Base/Control-Tilt/BtnBrakeR:XCarButtonInput,Button");
			paths.Add("Base/Control-Tilt/BtnNitroL:XCarButtonInput,Button");
			// Five numbered tips for each mode, giving ten nodes in total.
			for (int i = 0; i < 5; i++) {
				paths.Add("Base/GuideTips/Tilt/" + i);
				paths.Add("Base/GuideTips/Touch/" + i);
			}
			// The first entry's components go on the root. Every other path is created under it.
			GameObject root = Host.Tree("!GameUI:RectTransform,Canvas,GameUI", paths.ToArray());
			Transform t = root.transform;
			GameUI ui = root.GetComponent<GameUI>();
			ui.baseUI = t.Find("Base");
			ui.lap = Get<Text>(root, "Base/DynamicUI/TitleCenter/Lap");
			ui.rank = Get<Text>(root, "Base/Rank");
			ui.rankIdx = Get<Text>(root, "Base/RankIdx");
			ui.rankTip = Get<Text>(root, "Base/RankTip");
			ui.speed = Get<Text>(root, "Base/Speed");
			ui.totalTime = Get<Text>(root, "Base/Time");
			ui.bestTime = Get<Text>(root, "Base/Best");
			ui.nitroBar = Get<Slider>(root, "Base/Nitro");
			ui.reverseDirTip = t.Find("Base/Reverse");
			ui.frontCarTip = Get<RectTransform>(root, "Base/FrontCar");
			ui.frontCarDis = Get<Text>(root, "Base/FrontCar/Dis");
			ui.vsCarTip = t.Find("Base/VsCar");
			ui.vsCarDis = Get<Text>(root, "Base/VsCar/Dis");
			ui.moneyPanel = t.Find("Money");
			ui.waitMask = t.Find("WaitMask").gameObject;
			ui.driftTip = Get<RectTransform>(root, "Base/DriftTip");
			ui.flyTimeTip = Get<RectTransform>(root, "Base/FlyTimeTip");
			XCarTiltInput tilt = Get<XCarTiltInput>(root, "Base/Control-Tilt/Tilt");
			tilt.leftInput = Get<XCarInput>(root, "Base/Control-Tilt/BtnL");
			tilt.rightInput = Get<XCarInput>(root, "Base/Control-Tilt/BtnR");
			// All five buttons share ui.onClick. The Click overload picked by the handler's type
			// decides whether the clicked button's object is passed along.
			foreach (string b in new string[] { "BtnPause", "BtnCamera", "BtnControl", "Control-Option/Tilt", "Control-Option/Touch" }) {
				Click(root, "Base/" + b, ui.onClick);
			}

			RatingDlg rating = Get<RatingDlg>(root, "RatingDlg");
			rating.rankIdx = Get<Text>(root, "RatingDlg/Rank");
			rating.totalTime = Get<Text>(root, "RatingDlg/Time");
			rating.totalScore = Get<Text>(root, "RatingDlg/Score");
			rating.totalCoin = Get<Text>(root, "RatingDlg/Coin");
			// The order matters: Program counts the active entries of this array as the star
			// result.
			rating.stars = new Transform[] { t.Find("RatingDlg/Star0"), t.Find("RatingDlg/Star1"), t.Find("RatingDlg/Star2") };
			rating.itemPanel = t.Find("RatingDlg/Items");
			Click(root, "RatingDlg/BtnRestart", rating.onClick);
			Click(root, "RatingDlg/BtnNext", rating.onClick);
			ui.ratingDlg = rating;

			PauseDlg pause = Get<PauseDlg>(root, "PauseDlg");
			pause.settingContent = t.Find("PauseDlg/Setting");
			pause.helpContent = t.Find("PauseDlg/Help");
			pause.musicSlider = Get<Slider>(root, "PauseDlg/Music");
			pause.soundSlider = Get<Slider>(root, "PauseDlg/Sound");
			pause.blurToggle = Get<Toggle>(root, "PauseDlg/Blur");
			pause.shockToggle = Get<Toggle>(root, "PauseDlg/Shock");
			pause.highQualityToggle = Get<Toggle>(root, "PauseDlg/Quality/High");
			pause.mediumQualityToggle = Get<Toggle>(root, "PauseDlg/Quality/Medium");
			pause.musicHandle = Get<RectTransform>(root, "PauseDlg/Music/Handle");
			pause.soundHandle = Get<RectTransform>(root, "PauseDlg/Sound/Handle");
			foreach (string b in new string[] { "BtnRestart", "BtnContinue", "BtnExit" }) {
				Click(root, "PauseDlg/" + b, pause.onClick);
			}
			// Both toggles share one ToggleGroup, so turning one on turns the other off, as in the
			// settings dialog.
			pause.highQualityToggle.group = pause.mediumQualityToggle.group = Get<ToggleGroup>(root, "PauseDlg/Quality");
			pause.musicSlider.onValueChanged.AddListener(pause.musicValueChange);
			pause.soundSlider.onValueChanged.AddListener(pause.soundValueChange);
			pause.blurToggle.onValueChanged.AddListener(pause.blurValueChange);
			pause.shockToggle.onValueChanged.AddListener(pause.shockValueChange);
			pause.highQualityToggle.onValueChanged.AddListener(pause.highQualityValueChange);
			pause.mediumQualityToggle.onValueChanged.AddListener(pause.mediumQualityValueChange);
			ui.pauseDlg = pause;
			root.SetActive(true);
		}

		// The settings dialog's children and the listeners its scene file would hold.
		static void Settings(SettingDlg dlg, Transform t)
		{
			dlg.musicSlider = t.Find("Music").GetComponent<Slider>();
			dlg.soundSlider = t.Find("Sound").GetComponent<Slider>();
			dlg.blurToggle = t.Find("Blur").GetComponent<Toggle>();
			dlg.shockToggle = t.Find("Shock").GetComponent<Toggle>();
			dlg.highQualityToggle = t.Find("Quality/High").GetComponent<Toggle>();
			dlg.mediumQualityToggle = t.Find("Quality/Medium").GetComponent<Toggle>();
			dlg.musicHandle = t.Find("Music/Handle").GetComponent<RectTransform>();
			dlg.soundHandle = t.Find("Sound/Handle").GetComponent<RectTransform>();
			// Both quality toggles go in the same group so that at most one of them is on.
			ToggleGroup group = t.Find("Quality").GetComponent<ToggleGroup>();
			dlg.highQualityToggle.group = group;
			dlg.mediumQualityToggle.group = group;
			// These listeners are what turn the dialog's slider and toggle changes into calls on
			// the dialog, such as the ones Program triggers by assigning values.
			dlg.musicSlider.onValueChanged.AddListener(dlg.musicValueChange);
			dlg.soundSlider.onValueChanged.AddListener(dlg.soundValueChange);
			dlg.blurToggle.onValueChanged.AddListener(dlg.blurValueChange);
			dlg.shockToggle.onValueChanged.AddListener(dlg.shockValueChange);
			dlg.highQualityToggle.onValueChanged.AddListener(dlg.highQualityValueChange);
			dlg.mediumQualityToggle.onValueChanged.AddListener(dlg.mediumQualityValueChange);
		}

		public static T Get<T>(GameObject root, string path) where T : Component
		{
			// The path is relative to root. A wrong path makes Find return null and this line
			// throw.
			return root.transform.Find(path).GetComponent<T>();
		}

		// A button whose onClick calls the handler, as the scene's inspector sets it.
		public static void Click(GameObject root, string path, System.Action handler)
		{
			// The lambda adapts the Action to the Button's UnityAction listener type.
			Get<Button>(root, path).onClick.AddListener(() => handler());
		}

		public static void Click(GameObject root, string path, System.Action<GameObject> handler)
		{
			// The object is captured once at wiring time, so the handler always receives this
			// button's own GameObject.
			GameObject obj = root.transform.Find(path).gameObject;
			Get<Button>(root, path).onClick.AddListener(() => handler(obj));
		}

		static XGameConfigs.Car Car(string name, float topSpeed, float price)
		{
			// The upgrade price list is empty, and unlocking is always paid in gold.
			return new XGameConfigs.Car { name = name, topSpeed = topSpeed, upgradePrices = new XGameConfigs.Price[0],
				unlockPrice = new XGameConfigs.CarPrice { priceType = XGameConfigs.PriceType.Gold, price = price } };
		}

		static XGameConfigs.Match Match(XGameConfigs.MatchType type, string showName, int lap, int racers)
		{
			XGameConfigs.Racer[] rs = new XGameConfigs.Racer[racers];
			for (int i = 0; i < racers; i++) {
				// Slots alternate between car 0 "Rookie" and car 1 "Falcon", and performance drops
				// 0.05 per slot. Two racers get 0.9 and 0.85.
				rs[i] = new XGameConfigs.Racer { carIndex = i % 2, carName = i % 2 == 0 ? "Rookie" : "Falcon", performance = 0.9f - i * 0.05f };
			}
			// timeStar holds 60, 45 and 30 seconds. The rank tag is the show name with a prefix,
			// for example "event_Harbor".
			return new XGameConfigs.Match { type = type, lap = lap, scene = RaceSceneName, racers = rs, newShowSceneName = showName,
				timeStar = new float[] { 60f, 45f, 30f }, newRankTag = "event_" + showName };
		}

		static XGameConfigs.MissionSet Mission(XGameConfigs.MissionType type, int num, float reward)
		{
			// 100 is the cut-off: 100 or more is paid in gold, anything less in diamonds.
			XGameConfigs.PriceType priceType = reward >= 100f ? XGameConfigs.PriceType.Gold : XGameConfigs.PriceType.Diamond;
			return new XGameConfigs.MissionSet { type = type, completeNum = num, missionName = type.ToString(), describe = type + " x" + num,
				reward = new XGameConfigs.CarPrice { priceType = priceType, price = reward } };
		}
	}
}
