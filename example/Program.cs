/*
 * Drives a whole session through Host, frame by frame, and prints what the screens show at each
 * stage. It starts CloudServer, registers the scenes and loads the Garage, then waits for the wait
 * mask to clear. Next it changes two settings, starts a race and picks Touch control. It runs
 * until the level completes, then reads the rating dialog and presses Next. Each waiting loop has
 * a fixed cap, so a step that never finishes ends the run instead of hanging it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	// The start: plays the host's part as Unity would, and prints what the game shows.
	class Program
	{
		static void Main()
		{
			CloudServer cloud = CloudServer.Start();
			Console.WriteLine("cloud stand-in at " + cloud.BaseUrl);
			Scenes.Register();
			Application.LoadLevelAsync("Garage");
			// WaitMask is looked up only after a frame has run, because the object tree exists
			// only once the registered Garage builder has built it.
			Host.Frame();
			GarageUI garage = UnityEngine.Object.FindObjectOfType<GarageUI>();
			GameObject waitMask = garage.transform.Find("WaitMask").gameObject;
			Host.Frame();
			Console.WriteLine("boot: main menu shown, wait mask " + (waitMask.activeSelf ? "on" : "off"));
			// Polls at most 300 times, 10 ms apart, which is about three seconds of wall time, and
			// stops as soon as the mask goes off.
			for (int i = 0; i < 300 && waitMask.activeSelf; i++) {
				System.Threading.Thread.Sleep(10);
				Host.Frame();
			}
			Console.WriteLine("boot: server answered, wait mask " + (waitMask.activeSelf ? "on" : "off") + ", gold " + LocalDB.gold);

			Press(garage.transform, "MainMenu/BtnSetting");
			Host.Frames(2);
			SettingDlg setting = garage.settingDlg;
			Console.WriteLine("settings: shown " + setting.isShow + ", music " + setting.musicSlider.value + ", high quality " + setting.highQualityToggle.isOn);
			// These assignments fire the onValueChanged listeners added in Scenes.Settings, and
			// the next line reads LocalDB back to show what those listeners did.
			setting.musicSlider.value = 0.4f;
			setting.mediumQualityToggle.isOn = true;
			Console.WriteLine("settings: music set to " + LocalDB.musicVolume + ", high quality " + LocalDB.isHighQuality());
			Press(setting.transform, "Btn-Close");
			Host.Frames(2);
			Console.WriteLine("settings: closed, shown " + setting.gameObject.activeSelf);

			Press(garage.transform, "MainMenu/BtnStart");
			Host.Frames(3);
			Console.WriteLine("start: loaded " + Application.loadedLevelName + " for " + FindText("Level") + " / " + FindText("Scene")
				+ ", racers " + FindText("Normal/P0/Name") + ", " + FindText("Normal/P1/Name") + ", " + FindText("Normal/P2/Name"));
			GameUI ui = GameUI.instance;
			GameObject option = ui.baseUI.Find("Control-Option").gameObject;
			// Up to 500 frames are allowed for the countdown to end and the control choice to
			// become visible.
			for (int i = 0; i < 500 && !option.activeInHierarchy; i++) {
				Host.Frame();
			}
			Console.WriteLine("race: countdown over, ready " + GameUI.isReady + ", control choice shown " + option.activeInHierarchy + ", time scale " + Time.timeScale);
			Press(ui.baseUI, "Control-Option/Touch");
			Console.WriteLine("race: Touch chosen, control " + LocalDB.controlMode);
			// Each pass advances one second of game time, for at most 60 seconds. A status line is
			// printed on every fifth pass (i = 4, 9, 14, and so on).
			for (int i = 0; i < 60 && !GameUI.levelComplete; i++) {
				Host.RunFor(1f);
				if (i % 5 == 4) {
					string front = ui.frontCarTip.gameObject.activeSelf ? ui.frontCarTip.Find("Name").GetComponent<Text>().text + " " + ui.frontCarDis.text + " m ahead" : "none ahead";
					Console.WriteLine("race: time " + ui.totalTime.text + ", speed " + ui.speed.text + ", rank " + ui.rankIdx.text + ", " + front);
				}
			}
			Host.RunFor(2f);
			RatingDlg rating = ui.ratingDlg;
			int stars = 0;
			// A star counts only if its object is active, so the result is 0 to 3 for the three
			// stars wired in Scenes.Race.
			foreach (Transform s in rating.stars) {
				stars += s.gameObject.activeSelf ? 1 : 0;
			}
			Console.WriteLine("rating: shown " + rating.isShow + ", rank " + rating.rankIdx.text + ", time " + rating.totalTime.text + ", stars " + stars + ", score " + rating.totalScore.text + ", gold " + LocalDB.gold);
			Press(rating.transform, "BtnNext");
			Host.RunFor(3f);
			Console.WriteLine("next: back in " + Application.loadedLevelName + ", gold " + LocalDB.gold + ", guide still to do " + LocalDB.hasForceGuide);
			cloud.Stop();
		}

		/// <summary>
		/// Calls the button's pointer-click handler directly with no event data, as a tap would, so
		/// the onClick listeners run at once, within the same frame.
		/// </summary>
		static void Press(Transform root, string path)
		{
			root.Find(path).GetComponent<Button>().OnPointerClick(null);
		}

		static string FindText(string path)
		{
			// Searches under the UILoading object only. If the path is missing, Find returns null
			// and the chained GetComponent call throws.
			return UnityEngine.Object.FindObjectOfType<UILoading>().transform.Find(path).GetComponent<Text>().text;
		}
	}
}
