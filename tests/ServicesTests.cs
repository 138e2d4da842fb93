/*
 * Tests the message bus, the AudioPlayer and Audio components, two cloud clients talking to a
 * local CloudServer, the image download cache and the salting of config prices. Network and
 * download answers arrive on later frames, so Answer pumps frames until its callback fires. The
 * cloud field holds the running server so that Dispose can stop it even when a test fails before
 * calling Stop itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The message bus, sound, the cloud calls, image download and the configs' salt.
	public class ServicesTests : GameTest
	{
		/// <summary>
		/// Records each message as "type:body" and runs the callback it receives. When leaveOnBack
		/// is set it removes itself on BackToGarage, in the middle of the send.
		/// </summary>
		class Probe : MsgMediator
		{
			public readonly List<string> got = new List<string>();
			public bool leaveOnBack;
			public string name { get; set; }

			public void handleMsg(MsgFacade.MsgType msgId, object body, Action action)
			{
				got.Add(msgId + ":" + body);
				if (action != null) action();
				if (leaveOnBack && msgId == MsgFacade.MsgType.BackToGarage) MsgFacade.removeMediator(this);
			}
		}

		CloudServer cloud;

		/// <summary>
		/// Stops the server first, then lets the base class clean up.
		/// </summary>
		public override void Dispose()
		{
			if (cloud != null) cloud.Stop();
			base.Dispose();
		}

		// Pumps frames until the listener has answered (network answers come on later frames).
		static string Answer(Action<Action<string>> call)
		{
			// The done flag tells a null answer apart from no answer. The wait is capped at 400
			// rounds of a 5 ms sleep plus one frame, after which the test fails with "no answer".
			bool done = false;
			string answer = null;
			call(s => { answer = s; done = true; });
			for (int i = 0; i < 400 && !done; i++) {
				Thread.Sleep(5);
				Host.Frame();
			}
			Assert.True(done, "no answer");
			return answer;
		}

		[Fact]
		public void Bus_ReachesMediatorsByOneTwoThreeArgumentsAndName_EvenWhenTheyLeaveWhileSent()
		{
			Probe garage = new Probe { name = "Garage", leaveOnBack = true }, race = new Probe { name = "Race", leaveOnBack = true };
			MsgFacade.registorMediator(garage);
			// Garage is registered twice, yet its list below shows each message only once.
			MsgFacade.registorMediator(garage);
			MsgFacade.registorMediator(race);
			int done = 0;
			MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg, 2);
			MsgFacade.sendMsg(MsgFacade.MsgType.PaySuccess, 5, () => done++);
			// The name-targeted sends reach only the Race probe, and "Nobody" reaches no one. The
			// callback count is 2 from PaySuccess (two receivers) plus 1 from the Race-only send,
			// giving 3.
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowSettingDlg, 7, () => done++, "Race");
			MsgFacade.sendMsg(MsgFacade.MsgType.ShowSettingDlg, 8, () => done++, "Nobody");
			Assert.Equal(new[] { "UpdateNums:", "ShowShopDlg:2", "PaySuccess:5" }, garage.got);
			Assert.Equal(new[] { "UpdateNums:", "ShowShopDlg:2", "PaySuccess:5", "ShowSettingDlg:7" }, race.got);
			Assert.Equal(3, done);

			// Both probes remove themselves while this message is being sent, and both still
			// receive it.
			MsgFacade.sendMsg(MsgFacade.MsgType.BackToGarage);
			Assert.Equal("BackToGarage:", garage.got[3]);
			Assert.Equal("BackToGarage:", race.got[4]);
			// Re-registering and then removing race leaves no mediators, so the final UpdateNums
			// raises neither count.
			MsgFacade.registorMediator(race);
			MsgFacade.removeMediator(race);
			MsgFacade.sendMsg(MsgFacade.MsgType.UpdateNums);
			Assert.Equal(4, garage.got.Count);
			Assert.Equal(5, race.got.Count);
		}

		/// <summary>
		/// Slot 0 of each list is an empty set, so ids 1 and 2 map to click/engine and bgm_a/bgm_b.
		/// Both lists are filled before the object is activated.
		/// </summary>
		static AudioPlayer BuildAudio()
		{
			GameObject go = Host.Tree("!Audio:AudioPlayer");
			AudioPlayer player = go.GetComponent<AudioPlayer>();
			player.sounds = new List<AudioPlayer.AudioSet> {
				new AudioPlayer.AudioSet(),
				new AudioPlayer.AudioSet { clip = new AudioClip { name = "click" } },
				new AudioPlayer.AudioSet { clip = new AudioClip { name = "engine" }, loop = true, volume = 0.5f }
			};
			player.musics = new List<AudioPlayer.AudioSet> {
				new AudioPlayer.AudioSet(),
				new AudioPlayer.AudioSet { clip = new AudioClip { name = "bgm_a" }, loop = true, volume = 0.8f },
				new AudioPlayer.AudioSet { clip = new AudioClip { name = "bgm_b" }, loop = true }
			};
			go.SetActive(true);
			return player;
		}

		/// <summary>
		/// Returns null when the child is gone; the destroy checks rely on this.
		/// </summary>
		static AudioSource Src(AudioPlayer player, string path)
		{
			Transform t = player.transform.Find(path);
			return t == null ? null : t.GetComponent<AudioSource>();
		}

		[Fact]
		public void AudioPlayer_PlaysStopsAndDestroysByIdAndName_AndHonoursOnOff()
		{
			AudioPlayer player = BuildAudio();
			Assert.Same(player, AudioPlayer.Instance);
			AudioSource click = Src(player, "Sound/click"), engine = Src(player, "Sound/engine");
			AudioSource bgmA = Src(player, "Music/bgm_a"), bgmB = Src(player, "Music/bgm_b");
			Assert.True(engine.loop && !engine.playOnAwake);
			Assert.Equal(0.5f, engine.volume);
			// Set volumes multiply with the global ones: engine 0.5 × 0.5 = 0.25, and bgm_a 0.8 ×
			// 0.5 = 0.4.
			player.setSoundVolume(0.5f);
			player.setMusicVolume(0.5f);
			Assert.Equal(0.25f, engine.volume);
			Assert.Equal(0.4f, bgmA.volume);

			player.playSound("click");
			// Id 2 plays engine. An unknown name must be ignored without throwing.
			player.playSound(2);
			player.playSound("missing");
			Assert.True(click.isPlaying && engine.isPlaying);
			player.stopSound(1);
			Assert.False(click.isPlaying);

			player.playMusic("bgm_a");
			Assert.True(bgmA.isPlaying);
			// Starting music 2 stops bgm_a, so only one music track plays at a time.
			player.playMusic(2);
			Assert.False(bgmA.isPlaying);
			Assert.True(bgmB.isPlaying);
			player.pauseMusic();
			Assert.False(bgmB.isPlaying);
			player.resumeMusic();
			Assert.True(bgmB.isPlaying);

			for (int i = 0; i < 5; i++) {
				player.playSound("click");
			}
			// Turning audio off stops every source, and later play calls stay silent. Turning it
			// back on starts bgm_a, the last music requested.
			player.updateAudioState(false);
			Assert.False(engine.isPlaying || bgmB.isPlaying);
			player.playSound("click");
			player.playMusic("bgm_a");
			Assert.False(click.isPlaying || bgmA.isPlaying);
			player.updateAudioState(true);
			Assert.True(bgmA.isPlaying);

			// Destroyed children are gone only after a frame. Resuming after bgm_a is destroyed
			// must not restart bgm_b, and playing the destroyed click must not throw.
			player.destroyMusic("bgm_a");
			player.destroySound(1);
			player.resumeMusic();
			Host.Frame();
			Assert.Null(Src(player, "Music/bgm_a"));
			Assert.Null(Src(player, "Sound/click"));
			Assert.False(bgmB.isPlaying);
			player.playSound("click");
		}

		[Fact]
		public void AudioPlayer_VolumesFromTheSettingsSlidersReachSetsAndCreatedSources()
		{
			GarageUI garage = Example.Scenes.Garage();
			AudioPlayer player = AudioPlayer.Instance;
			Transform parent = new GameObject("Car").transform;
			parent.position = new Vector3(1f, 2f, 3f);
			AudioClip horn = new AudioClip { name = "horn" };
			// The created source is parented to the car and placed at its position. It plays
			// looped, fully 3D (spatialBlend 1), at volume 0.5.
			AudioSource created = player.createSoundSource(parent, 10f, 0.5f, horn, true, true);
			Assert.Same(parent, created.transform.parent);
			Assert.Equal(parent.position, created.transform.position);
			Assert.True(created.isPlaying && created.loop);
			Assert.Equal(1f, created.spatialBlend);
			Assert.Equal(0.5f, created.volume);

			garage.settingDlg.show();
			Host.Frames(2);
			// Moving the sliders sets the music to 0.4 and the sound sources to 0.25. The created
			// source also drops from 0.5 to 0.25, the bare slider value.
			garage.settingDlg.musicSlider.value = 0.4f;
			garage.settingDlg.soundSlider.value = 0.25f;
			Assert.Equal(0.4f, Src(player, "Music/bgm_garage").volume, 3);
			Assert.Equal(0.25f, Src(player, "Sound/sfx_finish_win").volume, 3);
			Assert.Equal(0.25f, created.volume, 3);

			AudioSource other = new GameObject("Other").AddComponent<AudioSource>();
			// The given volume is scaled by the saved sound volume.
			player.playSound(other, 0.8f);
			Assert.Equal(0.8f * LocalDB.soundVolume, other.volume, 3);
			Assert.True(other.isPlaying);
		}

		[Fact]
		public void Audio_LoopsEachOfItsClipsFromStart()
		{
			// The sources are built only on the first frame: one looping, playing child per clip,
			// in the same order as the clips.
			GameObject go = Host.Tree("!Ambience:Audio");
			go.GetComponent<Audio>().clips = new[] { new AudioClip { name = "wind" }, new AudioClip { name = "sea" } };
			go.SetActive(true);
			Assert.Equal(0, go.transform.childCount);
			Host.Frame();
			Assert.Equal(2, go.transform.childCount);
			foreach (Transform t in go.transform) {
				AudioSource s = t.GetComponent<AudioSource>();
				Assert.True(s.loop && s.isPlaying);
			}
			Assert.Equal("sea", go.transform.GetChild(1).GetComponent<AudioSource>().clip.name);
		}

		[Fact]
		public void IvyCloudNew_CallsReachTheServer_LeaderboardPutsThePlayerFirst_NullWhenDown()
		{
			cloud = CloudServer.Start();
			IvyCloudNew net = IvyCloudNew.Instance;
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			// Server time must fall within five seconds of now. Registering stores the device id
			// as cloudUid.
			Assert.InRange(long.Parse(Answer(l => net.RequestServerSecTime(l))), now - 5, now + 5);
			Assert.Equal("{\"status\":1}", Answer(l => net.RegisterUser("Zed", l)));
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, LocalDB.cloudUid);
			Assert.Equal("{\"nick\":\"Zed\"}", Answer(l => net.RequestCloudName(l)));
			Assert.Equal("{\"status\":1}", Answer(l => net.SubmitName("Neo", l)));
			Assert.Equal("{\"nick\":\"Neo\"}", Answer(l => net.RequestCloudName(l)));
			// UpdateUserInfo answers null even while the server is up.
			Assert.Null(Answer(l => net.UpdateUserInfo("{\"car\":1}", l)));

			Assert.Equal("{\"status\":1}", Answer(l => net.SubmitScore("t1", 5000, "{\"car\":2}", l)));
			// A second submission from the same user to board t1 answers status 0.
			Assert.Equal("{\"status\":0}", Answer(l => net.SubmitScore("t1", 6000, null, l)));
			// Switching cloudUid makes the next submissions come from a second user; the device id
			// is restored afterwards.
			LocalDB.updateCloudUid("rival");
			Answer(l => net.SubmitScore("t1", 3000, "{\"nick\":\"Ann\"}", l));
			Answer(l => net.SubmitScore("t2", 4000, null, l));
			LocalDB.updateCloudUid(SystemInfo.deviceUniqueIdentifier);

			// Board t1 has three rows. The player's row comes first, with r 2 and the 5000 score.
			JSONObject board = new JSONObject(Answer(l => net.RequestLeaderBoardsData("t1", 0, 9, l)), -2, false, false);
			Assert.Equal(3, board.list.Count);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, board.list[0]["u"].str);
			Assert.Equal(2f, board.list[0]["r"].n);
			Assert.Equal(5000f, board.list[0]["s"].n);
			Assert.Equal("rival", board.list[1]["u"].str);
			board = new JSONObject(Answer(l => net.RequestLeaderBoardsData("t2", 0, 9, l)), -2, false, false);
			Assert.Equal(2, board.list.Count);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, board.list[0]["u"].str);
			// The player has no score on t2, so the player row carries -1, and its info string
			// includes the driver name.
			Assert.Equal(-1f, board.list[0]["s"].n);
			Assert.Contains(LocalDB.getDriverName(), board.list[0]["i"].str);

			// Once the server is down, calls still answer, but with null.
			cloud.Stop();
			Assert.Null(Answer(l => net.RequestServerSecTime(l)));
			Assert.Null(Answer(l => net.RequestLeaderBoardsData("t1", 0, 9, l)));
		}

		[Fact]
		public void IvyCloud_SignsInThenPostsEachActionWithItsFields()
		{
			cloud = CloudServer.Start();
			IvyCloud net = IvyCloud.Instance;
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			// Millisecond time is checked to within five seconds. Sign-in finishes on later
			// frames, so the loop waits up to 100 frames for cloudUid to leave "demo.user".
			Assert.InRange(long.Parse(Answer(l => net.RequestMSecTime(false, l))), now - 5000, now + 5000);
			for (int i = 0; i < 100 && LocalDB.cloudUid == "demo.user"; i++) {
				Thread.Sleep(5);
				Host.Frame();
			}
			Assert.Equal("cloud1", LocalDB.cloudUid);

			Assert.Equal("{\"status\":1}", Answer(l => net.SubmitScore("t", 900, "{\"nick\":\"Ann\"}", false, l)));
			Assert.Equal("{\"nick\":\"Ann\"}", Answer(l => net.RequestCloudName(false, l)));
			Assert.Equal("{\"status\":1}", Answer(l => net.SubmitName("Bob", false, l)));
			Assert.Equal("{\"nick\":\"Bob\"}", Answer(l => net.RequestCloudName(false, l)));
			JSONObject board = new JSONObject(Answer(l => net.RequestLeaderBoardsData("t", 0, 9, l, true, false)), -2, false, false);
			Assert.Equal("cloud1", board.list[0]["u"].str);
			Assert.Equal(900f, board.list[0]["s"].n);
			LocalDB.updateCloudUid("rival");
			Answer(l => net.SubmitScore("t", 1200, null, false, l));
			LocalDB.updateCloudUid("cloud1");
			board = new JSONObject(Answer(l => net.RequestLeaderBoardsData("t", 0, 9, l, false, false)), -2, false, false);
			// With the last flag false the rows are cloud1, rival, cloud1 with ranks 2, 1, 2. The
			// player's own row is listed ahead of the ranked ones.
			Assert.Equal(new[] { "cloud1", "rival", "cloud1" }, board.list.ConvertAll(r => r["u"].str));
			Assert.Equal(new[] { 2f, 1f, 2f }, board.list.ConvertAll(r => r["r"].n));
			Assert.Equal("{\"status\":1}", Answer(l => net.SetUserData("{\"gold\":5}", false, l)));
			Assert.Equal("{\"gold\":5}", Answer(l => net.GetUserData(l, false)));
			// A bad code answers status 0. The notice starts empty and then reflects the server's
			// Notice property.
			Assert.Equal("{\"status\":0}", Answer(l => net.VerifyCode("BAD", false, l)));
			Assert.Equal("{\"notice\":\"\"}", Answer(l => net.GetNotice(false, l)));
			cloud.Notice = "Double gold this weekend";
			Assert.Equal("{\"notice\":\"Double gold this weekend\"}", Answer(l => net.GetNotice(false, l)));
			cloud.Stop();
			Assert.Null(Answer(l => net.GetNotice(false, l)));
		}

		[Fact]
		public void AsyncImageDownload_DownloadsOnceThenLoadsTheMd5NamedCopy()
		{
			// The unique temporary folder is deleted in the finally block even when an assertion
			// fails.
			string dir = Path.Combine(Path.GetTempPath(), "imgtest" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(dir + "cache");
			try {
				AsyncImageDownload loader = Host.Tree("Img:AsyncImageDownload").GetComponent<AsyncImageDownload>();
				// Reflection sets the private static instance and cache path so that this loader
				// and the temporary cache are used.
				typeof(AsyncImageDownload).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, loader);
				typeof(AsyncImageDownload).GetField("defImgPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir + "cache/");
				// The test expects the loader to read this 160-byte file as an image 40 wide and
				// 30 high.
				byte[] png = new byte[160];
				new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 40, 0, 0, 0, 30 }.CopyTo(png, 0);
				File.WriteAllBytes(dir + "logo.png", png);
				string url = "file:///" + dir.TrimStart('/') + "logo.png";
				// The cache file name is the uppercase hex MD5 of the URL's UTF-8 bytes.
				string name = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(url)));
				Assert.False(AsyncImageDownload.Instance.imageDownloaded(url));

				string path = null;
				Texture tex = null;
				path = Answer(l => AsyncImageDownload.Instance.downloadImage(url, (p, t) => { tex = t; l(p); }));
				Assert.Equal(dir + "cache/" + name, path);
				Assert.Equal(40, tex.width);
				Assert.True(AsyncImageDownload.Instance.imageDownloaded(url));

				File.Delete(dir + "logo.png");
				path = Answer(l => AsyncImageDownload.Instance.downloadImage(url, (p, t) => { tex = t; l(p); }));
				Assert.Equal("file:///" + dir + "cache/" + name, path);
				Assert.Equal(30, tex.height);

				// An 8-byte file and a missing local file yield a null texture. An empty URL hands
				// back "" as the path, with a null texture.
				File.WriteAllBytes(dir + "tiny.png", new byte[8]);
				Assert.Null(Answer(l => AsyncImageDownload.Instance.downloadImage("file:///" + dir.TrimStart('/') + "tiny.png", (p, t) => l(t == null ? null : p))));
				Assert.Equal("", Answer(l => AsyncImageDownload.Instance.downloadImage("", (p, t) => l(t == null ? p : null))));
				Assert.Null(Answer(l => AsyncImageDownload.Instance.loadLocalImage(dir + "none.png", (p, t) => l(t == null ? null : p))));
			} finally {
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void XGameConfigs_SaltsPricesOnceAtPlay_AndNamesMatchTypes()
		{
			// Activating the configs lowers every car price field by the same 928746 once.
			GameObject go = Host.Tree("!Configs:XGameConfigs");
			XGameConfigs cfg = go.GetComponent<XGameConfigs>();
			XGameConfigs.Car car = new XGameConfigs.Car { name = "Rookie",
				unlockPrice = new XGameConfigs.CarPrice { price = 5000f }, fullUpgradePrice = new XGameConfigs.CarPrice { price = 800f },
				upgradePrices = new[] { new XGameConfigs.Price { acc = 10f, handle = 20f, nosSpeed = 30f, topSpeed = 40f } } };
			cfg.cars = new List<XGameConfigs.Car> { car };
			go.SetActive(true);
			Assert.Same(cfg, XGameConfigs.instance);
			Assert.Equal(5000f - 928746f, car.unlockPrice.price);
			Assert.Equal(800f - 928746f, car.fullUpgradePrice.price);
			Assert.Equal(10f - 928746f, car.upgradePrices[0].acc);
			Assert.Equal(40f - 928746f, car.upgradePrices[0].topSpeed);

			// A second instance leaves the singleton in place and does not lower the shared car's
			// prices again.
			GameObject again = Host.Tree("!Configs2:XGameConfigs");
			again.GetComponent<XGameConfigs>().cars = cfg.cars;
			again.SetActive(true);
			Assert.Same(cfg, XGameConfigs.instance);
			Assert.Equal(5000f - 928746f, car.unlockPrice.price);

			Assert.Equal("CLASSIC", XGameConfigs.GetMatchTypeName(XGameConfigs.MatchType.Classic));
			Assert.Equal("1 VS 1", XGameConfigs.GetMatchTypeName(XGameConfigs.MatchType.OneVsOne));
			Assert.Equal("TIME TRAIL", XGameConfigs.GetMatchTypeName(XGameConfigs.MatchType.TimeTrail));
			// An undefined match type is named "".
			Assert.Equal("", XGameConfigs.GetMatchTypeName((XGameConfigs.MatchType)9));
		}
	}
}
