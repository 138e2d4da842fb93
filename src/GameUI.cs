/*
 * Drives the in-race HUD and its dialogs. Awake builds references and a UI camera once, Start
 * resets race labels and counters, and Update refreshes speed, time and the elimination countdown
 * while the static gamePause flag is clear. Other game code pushes state in through the public
 * update and tip methods, and dialogs and scene changes arrive as MsgFacade messages in handleMsg.
 * The static flags gate input: startCountDown sets isReady at the last flash, gameOver sets
 * levelComplete once, and pauseGame and resumeGame pair Time.timeScale with gamePause. Guide steps
 * pause the race and restrict which control buttons are interactable until hideGuide restores
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using XUtils;
using XGame;

public class GameUI : MonoBehaviour, MsgMediator
{

	public enum TipType
	{
		FlyTime,
		DriftDis,
		CityBreak,
		SafeDrive,
		BrushPast,
		PerfectNitro
	}

	/// <summary>
	/// Number of frames skipped between HUD text refreshes; with the &gt; test in Update, the
	/// refresh runs on every third unpaused frame.
	/// </summary>
	const int INTERVAL_TIME = 2;
	const int ENCRYPT_NUM = -928746;
	bool uploading = false;
	bool rankGetting = false;

	/// <summary>
	/// Set in Awake so other code can reach the current race UI without holding a reference; the
	/// newest instance replaces the old one.
	/// </summary>
	public static GameUI instance;

	/// <summary>
	/// Static, so the pause state outlives the scene. Update, onClick and the OnBack message all
	/// check it, and here only pauseGame and resumeGame change it.
	/// </summary>
	public static bool gamePause = false;

	/// <summary>
	/// Both flags are reset in Awake because statics keep their values across scene reloads such as
	/// RestartGame.
	/// </summary>
	public static bool isReady = false;
	public static bool levelComplete = false;

	public EventRatingDlg eventRatingDlg;
	public RatingDlg ratingDlg;
	public PauseDlg pauseDlg;
	public RaceOverDlg raceOverDlg;
	public MaintainDlg maintainDlg;
	public UpgradeCarDlg upgradeCarDlg;
	public InnerShop innerShop;
	public RankDlg rankDlg;
	public ChangeNameDlg changeNameDlg;

	public Transform baseUI;
	public Text lap;
	public Text rank;
	public Text speed;
	public Text totalTime;
	public Slider nitroBar;
	public Text bestTime;
	public Transform reverseDirTip;
	public Text rankIdx;
	public Text rankTip;
	public RectTransform frontCarTip;
	public Text frontCarDis;
	public Transform vsCarTip;
	public Text vsCarDis;
	public Transform moneyPanel;
	public GameObject waitMask;
	public RectTransform driftTip;
	public RectTransform flyTimeTip;

	/// <summary>
	/// Race statistics exposed to other scripts but hidden from the Inspector; init resets the
	/// counters at race start.
	/// </summary>
	[HideInInspector]
	public float totalFlyTime = 0f;
	[HideInInspector]
	public float totalDriftDis = 0f;
	[HideInInspector]
	public int cityBreakCount = 0;
	[HideInInspector]
	public int safeDriveCount = 0;
	[HideInInspector]
	public int brushPastCount = 0;
	[HideInInspector]
	public int perfectNitroCount = 0;
	[HideInInspector]
	public int perfectDrift = 0;
	[HideInInspector]
	public float reduceMaintainNum = 10f;

	/// <summary>
	/// Seconds left in the current elimination round; it restarts at 20 after each elimination.
	/// </summary>
	float eliminationTime = 20f;
	/// <summary>
	/// Grace period in seconds before the first elimination round. It is set to -1 once spent, so
	/// updateEliminationTime switches to its else branch for good.
	/// </summary>
	float readyEliminateTime = 20f;

	Transform trans;
	Image bgMask;
	/// <summary>
	/// Tips currently visible, in the order they appeared; a tip's index decides its vertical slot.
	/// </summary>
	List<RectTransform> tipsList = new List<RectTransform> ();
	Text driftTipNum;
	Text flyTimeNum;
	/// <summary>
	/// Y position of the first tip slot, read from flyTimeTip in Awake.
	/// </summary>
	float firstTipY = 0f;
	RectTransform cityBreakTip;
	RectTransform safeDriveTip;
	RectTransform brushPastTip;
	RectTransform perfectNitroTip;

	Transform ctrlTilt;
	Transform ctrlTouch;

	RectTransform guideHandL;
	RectTransform guideHandR;
	Transform guideTips;

	GameObject eliminationObj;
	Text eliminationTimeTip;
	GameObject eliminationTipObj;
	RectTransform canvasTrans;

	Transform countDown;

	Transform uiCamTrans;

	/// <summary>
	/// Once true, the timer label is never recoloured again. Elimination races start with it true,
	/// so their label never turns red.
	/// </summary>
	bool totalTimeColorChanged = false;
	/// <summary>
	/// Best time for this level or event, in seconds; 0 means no record, which makes the best-time
	/// label follow the live timer.
	/// </summary>
	float curLvBestTime = 0f;

	/// <summary>
	/// The bgMask null test makes the lookups run only once. Every child is found by name, so
	/// renaming a node in the prefab makes Find return null here.
	/// </summary>
	void Awake ()
	{
		instance = this;
		trans = transform;
		isReady = false;
		levelComplete = false;
		MsgFacade.registorMediator (this);
		if (bgMask == null) {
			bgMask = trans.Find ("BgMask").GetComponent<Image> ();
			bgMask.gameObject.SetActive (false);

			driftTipNum = driftTip.Find ("Lab").GetComponent<Text> ();
			flyTimeNum = flyTimeTip.Find ("Lab").GetComponent<Text> ();

			perfectNitroTip = baseUI.Find ("PerfectNitroTip").GetComponent<RectTransform> ();
			cityBreakTip = baseUI.Find ("CityBreakTip").GetComponent<RectTransform> ();
			safeDriveTip = baseUI.Find ("SafeDriveTip").GetComponent<RectTransform> ();
			brushPastTip = baseUI.Find ("BrushPastTip").GetComponent<RectTransform> ();

			// Read before any tip is moved, so it is the layout position that the stacking in
			// updateTips starts from.
			firstTipY = flyTimeTip.anchoredPosition.y;

			ctrlTilt = baseUI.Find ("Control-Tilt");
			ctrlTouch = baseUI.Find ("Control-Touch");

			guideHandL = baseUI.Find ("GuideHandL").GetComponent<RectTransform> ();
			guideHandR = baseUI.Find ("GuideHandR").GetComponent<RectTransform> ();
			guideHandL.gameObject.SetActive (false);
			guideHandR.gameObject.SetActive (false);
			guideTips = baseUI.Find ("GuideTips");
			guideTips.gameObject.SetActive (false);

			// Hides every guide tip and each of its sub-tips, so showGuide can later turn on
			// exactly one.
			Transform tip = null;
			for (int i=guideTips.childCount-1; i>=0; i--) {
				guideTips.GetChild (i).gameObject.SetActive (false);
				tip = guideTips.GetChild (i);
				for (int j=tip.childCount-1; j>=0; j--) {
					tip.GetChild (j).gameObject.SetActive (false);
				}
			}

			eliminationObj = baseUI.Find ("EliminationTimer").gameObject;
			eliminationObj.SetActive (false);
			eliminationTimeTip = eliminationObj.transform.Find ("Time").GetComponent<Text> ();
			eliminationTipObj = baseUI.Find ("EliminationTip").gameObject;
			eliminationTipObj.SetActive (false);
				
			canvasTrans = trans.GetComponent<RectTransform> ();

			// The canvas renders through a fresh GameCamera instance; any camera already assigned
			// is switched off first so two cameras do not both draw the UI.
			uiCamTrans = Instantiate (Resources.Load<Transform> ("GameCamera"));
			Canvas c = canvasTrans.GetComponent<Canvas> ();
			if (c.worldCamera != null) {
				c.worldCamera.gameObject.SetActive (false);
			}
			c.worldCamera = uiCamTrans.GetComponent<Camera>();

			// The countdown digits live under the UI camera rather than the canvas, and all stay
			// hidden until startCountDown.
			countDown = uiCamTrans.Find ("Countdown");
			countDown.gameObject.SetActive (false);
			for (int i = countDown.childCount - 1; i >= 0; i--) {
				countDown.GetChild (i).gameObject.SetActive (false);
			}
		}
	}

	void Start ()
	{
		init ();
	}

	int intervalTimer = 0;

	void Update ()
	{
		if (gamePause) {
			return;
		}
		// This counts frames, not time: with INTERVAL_TIME 2 the counter goes 1, 2, 3, refreshes
		// on the third frame, then resets.
		intervalTimer++;
		if (intervalTimer > INTERVAL_TIME) {
			intervalTimer = 0;
			updateRaceTime ();
		}

		// Elimination ticks only after the countdown and only while at least two racers remain, so
		// the last car is never eliminated.
		if (isReady) {
			if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination) {
				if (RaceScene.instance.getRacerCount () > 1) {
					updateEliminationTime ();
				}
			}
		}
	}

	/// <summary>
	/// Button handler keyed by GameObject name. Pause, camera and control toggles are blocked
	/// during a forced guide, while Tilt and Touch answer the SelectControl guide step and close
	/// it.
	/// </summary>
	public void onClick (GameObject obj)
	{
		string name = obj.name;
		if (name == "BtnPause") {
			if (!GuideItem.forceGuiding && !gamePause && !levelComplete && isReady) {
				MsgFacade.sendMsg (MsgFacade.MsgType.ShowPauseDlg);
			}
		} else if (name == "BtnCamera") {
			if (!GuideItem.forceGuiding) {
				XCarCamera.instance.changeCamMode ();
			}
		} else if (name == "BtnControl") {
			if (!GuideItem.forceGuiding) {
				// Flips between the two schemes, saves the choice, and rebinds the car's inputs to
				// the buttons of the newly shown scheme.
				LocalDB.updateControlMode (LocalDB.controlMode == LocalDB.ControlMode.Touch ? LocalDB.ControlMode.Tilt : LocalDB.ControlMode.Touch);
				updateCarCtrl ();
			}
		} else if (name == "Tilt") {
			// Picking a scheme closes the option panel, and hideGuide then resumes the paused
			// race.
			baseUI.Find ("Control-Option").gameObject.SetActive (false);
			LocalDB.updateControlMode (LocalDB.ControlMode.Tilt);
			updateCarCtrl ();
			hideGuide ();
		} else if (name == "Touch") {
			baseUI.Find ("Control-Option").gameObject.SetActive (false);
			LocalDB.updateControlMode (LocalDB.ControlMode.Touch);
			updateCarCtrl ();
			hideGuide ();
		}
	}

	/// <summary>
	/// Called from Start. Resets labels, counters and timers for a new race, binds the controls,
	/// and keeps the HUD hidden until the countdown finishes.
	/// </summary>
	void init ()
	{
		baseUI.gameObject.SetActive (false);
		if (reverseDirTip != null) {
			reverseDirTip.gameObject.SetActive (false);
		}
		lap.text = "1/" + XGlobal.instance.curCfgMatch.lap;
		// The player counts alongside the AI racers, so a match with 5 racers starts at 6/6.
		rank.text = (XGlobal.instance.curCfgMatch.racers.Length + 1) + "/" + (XGlobal.instance.curCfgMatch.racers.Length + 1);
		speed.text = ((int)RaceScene.instance.playerCarEngine.currentSpeedKPH).ToString ();
		totalTime.text = "00:00:00";
		totalTime.color = Color.white;
		nitroBar.value = 0f;

		flyTimeTip.gameObject.SetActive (false);
		tipsList.Clear ();

		totalFlyTime = 0f;
		totalDriftDis = 0f;
		cityBreakCount = 0;
		safeDriveCount = 0;
		brushPastCount = 0;
		perfectNitroCount = 0;

		readyEliminateTime = 20f;
		eliminationTime = 20f;

		baseUI.Find ("DynamicUI/TitleCenter/Lap").gameObject.SetActive (XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination);

		reduceMaintainNum = 10f;

		if (XGlobal.eventRacing) {
			// The stored event value has ENCRYPT_NUM subtracted and is then scaled from
			// milliseconds to seconds; 83500 after the subtraction gives 83.5.
			curLvBestTime = (LocalDB.getEventBestMillisecond (XGlobal.instance.curCfgMatch.newRankTag) - ENCRYPT_NUM) * 0.001f;
		} else {
			curLvBestTime = LocalDB.getLevelBestTime (XGlobal.curBigLv, XGlobal.curSubLv);
		}
		if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination) {
			totalTimeColorChanged = true;
		} else {
			totalTimeColorChanged = false;
		}
		// A negative result is clamped to 0, which updateRaceTime treats as no best time.
		if (curLvBestTime < 0f) {
			curLvBestTime = 0f;
		}
		bestTime.text = Tools.convertToMinuteTime ((int)(curLvBestTime * 1000f));

		Transform shortestCircuitTip = baseUI.Find ("TimeTrial");
		// Time trials list the three star times, tightest first: timeStar[2] is the 1st-place
		// target and timeStar[0] the 3rd.
		if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.TimeTrail) {
			shortestCircuitTip.gameObject.SetActive (true);
			shortestCircuitTip.Find ("Lab-1st").GetComponent<Text> ().text = Tools.convertToMinuteTime ((int)(XGlobal.instance.curCfgMatch.timeStar [2] * 1000f));
			shortestCircuitTip.Find ("Lab-2nd").GetComponent<Text> ().text = Tools.convertToMinuteTime ((int)(XGlobal.instance.curCfgMatch.timeStar [1] * 1000f));
			shortestCircuitTip.Find ("Lab-3rd").GetComponent<Text> ().text = Tools.convertToMinuteTime ((int)(XGlobal.instance.curCfgMatch.timeStar [0] * 1000f));
		} else {
			shortestCircuitTip.gameObject.SetActive (false);
		}

		updateCarCtrl ();
		updateVsTip (false);

		// Players with ad-free status get the banner closed at race start.
		if (LocalDB.hasFreeAd) {
			RiseSdk.Instance.CloseBanner ();
		}
	}

	/// <summary>
	/// Runs the 3-2-1-GO sequence as nested white flashes. Each flash waits 1 s, fades in over 0.3
	/// s, swaps the start camera and hides the digit at full white, then fades out over 0.3 s and
	/// shows the next digit. At the peak of the "1" flash isReady becomes true and camera tweens
	/// stop. After a 0.4 s hold and fade, GO appears and countDownComplete runs; the HUD appears
	/// 0.9 s later and GO hides 1 s after that.
	/// </summary>
	public void startCountDown (System.Action countDownComplete)
	{
		RaceScene.instance.showStartCam (0);
		countDown.gameObject.SetActive (true);
		setCountDown ("3", true);
		showWhiteBgMask (1f, 0.3f, () => {
			RaceScene.instance.showStartCam (1);
			setCountDown ("3", false);
		}, 0f, 0.3f, () => {
			setCountDown ("2", true);
			showWhiteBgMask (1f, 0.3f, () => {
				RaceScene.instance.showStartCam (2);
				setCountDown ("2", false);
			}, 0f, 0.3f, () => {
				setCountDown ("1", true);
				showWhiteBgMask (1f, 0.3f, () => {
					isReady = true;
					setCountDown ("1", false);
					Go.killAllTweensWithTarget (XCarCamera.instance.transform);
					RaceScene.instance.autoSetGameQuality (15f);
				}, 0.4f, 0.3f, () => {
					setCountDown ("GO", true);
					if (countDownComplete != null) {
						countDownComplete ();
					}
					StartCoroutine (DelayInvoke.start (() => {
						baseUI.gameObject.SetActive (true);
						baseUI.Find ("Control-Option").gameObject.SetActive (false);
						// A forced guide hides both control sets and waits, paused in showGuide,
						// until the player picks Tilt or Touch in onClick.
						if (GuideItem.forceGuiding) {
							ctrlTilt.gameObject.SetActive (false);
							ctrlTouch.gameObject.SetActive (false);
							GuideItem.curGuideType = GuideItem.GuideType.SelectControl;
							showGuide (GuideItem.GuideType.SelectControl);
						}
						StartCoroutine (DelayInvoke.start (() => {
							setCountDown ("GO", false);
							countDown.gameObject.SetActive (false);
						}, 1f));
					}, 0.9f));
				});
			});
		});
	}

	/// <summary>
	/// num must match a child name under Countdown: "3", "2", "1" or "GO".
	/// </summary>
	public void setCountDown (string num, bool show)
	{
		countDown.Find (num).gameObject.SetActive (show);
	}

	/// <summary>
	/// Fades a full-screen mask from transparent to white and back. After delayShowTime it tweens
	/// alpha 0 to 1 over showTime and calls showComplete; after delayHideTime it tweens back to
	/// alpha 0 over hideTime, calls hideComplete and deactivates the mask. Tweens already running
	/// on the mask are killed first so the new flash takes over its color.
	/// </summary>
	public void showWhiteBgMask (float delayShowTime, float showTime, System.Action showComplete, float delayHideTime, float hideTime, System.Action hideComplete)
	{
		if (bgMask != null) {
			Go.killAllTweensWithTarget (bgMask);
			StartCoroutine (DelayInvoke.start (() => {
				Color bgColor = Color.white;
				// This transparent color is kept and reused as the fade-out target.
				bgColor.a = 0f;
				bgMask.color = bgColor;
				bgMask.gameObject.SetActive (true);
				Go.to (bgMask, showTime, new GoTweenConfig ().colorProp ("color", Color.white, false)).setOnCompleteHandler (c => {
					if (showComplete != null) {
						showComplete ();
					}
					StartCoroutine (DelayInvoke.start (() => {
						Go.to (bgMask, hideTime, new GoTweenConfig ().colorProp ("color", bgColor, false)).setOnCompleteHandler (d => {
							if (hideComplete != null) {
								hideComplete ();
							}
							bgMask.gameObject.SetActive (false);
						});
					}, delayHideTime));
				});
			}, delayShowTime));
		}
	}

	/// <summary>
	/// Same sequence as showWhiteBgMask, with black instead of white.
	/// </summary>
	public void showBlackBgMask (float delayShowTime, float showTime, System.Action showComplete, float delayHideTime, float hideTime, System.Action hideComplete)
	{
		if (bgMask != null) {
			Go.killAllTweensWithTarget (bgMask);
			StartCoroutine (DelayInvoke.start (() => {
				Color bgColor = Color.black;
				bgColor.a = 0f;
				bgMask.color = bgColor;
				bgMask.gameObject.SetActive (true);
				Go.to (bgMask, showTime, new GoTweenConfig ().colorProp ("color", Color.black, false)).setOnCompleteHandler (c => {
					if (showComplete != null) {
						showComplete ();
					}
					StartCoroutine (DelayInvoke.start (() => {
						Go.to (bgMask, hideTime, new GoTweenConfig ().colorProp ("color", bgColor, false)).setOnCompleteHandler (d => {
							if (hideComplete != null) {
								hideComplete ();
							}
							bgMask.gameObject.SetActive (false);
						});
					}, delayHideTime));
				});
			}, delayShowTime));
		}
	}

	public void pauseGame ()
	{
		// A timeScale of 0 freezes physics and scaled time, and Update also returns early while
		// gamePause is set.
		Time.timeScale = 0f;
		gamePause = true;
	}

	public void resumeGame ()
	{
		// Tweens on this transform are killed before time resumes.
		Go.killAllTweensWithTarget (trans);
		Time.timeScale = 1f;
		gamePause = false;
	}

	/// <summary>
	/// Refreshes speed and timer from the player car. With a best time, the timer turns red once,
	/// when the run time passes it; without one, the best-time label copies the live timer.
	/// </summary>
	void updateRaceTime ()
	{
		speed.text = ((int)RaceScene.instance.playerCarEngine.currentSpeedKPH).ToString ();
		totalTime.text = Tools.convertToMinuteTime ((int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000f));
		if (curLvBestTime > 0f) {
			if (!totalTimeColorChanged && XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination
				&& RaceScene.instance.playerCarEngine.totalRunTime > curLvBestTime) {
				totalTimeColorChanged = true;
				totalTime.color = Color.red;
			}
		} else {
			bestTime.text = totalTime.text;
		}
	}

	/// <summary>
	/// First counts down the 20 s grace period, then reveals the timer. Each 20 s round ends by
	/// showing the tip with the racer count before removal, eliminating a car, and refreshing the
	/// player's rank over the smaller field. With 5 racers left, the tip reads "5th  Eliminated".
	/// </summary>
	void updateEliminationTime ()
	{
		if (readyEliminateTime > 0f) {
			readyEliminateTime -= Time.deltaTime;
			// The 0.01 margin catches frame steps that stop just above zero.
			if (readyEliminateTime <= 0.01f) {
				readyEliminateTime = -1f;
				eliminationObj.SetActive (true);
			}
		} else {
			eliminationTime -= Time.deltaTime;
			eliminationTimeTip.text = ((int)eliminationTime).ToString ();
			if (eliminationTime < 0.01f) {
				eliminationTime = 20f;
				showEliminationTip (RaceScene.instance.getRacerCount ());
				RaceScene.instance.eliminateCar ();
				updateRankIdx (RaceScene.instance.playerCarEngine.rankIdx, false);
			}
		}
	}

	GoTween nitroTween;

	/// <summary>
	/// nitroNum is a percentage scaled to the slider's 0..1 range, so 45 becomes 0.45. A running
	/// tween is killed first so it cannot overwrite the newer value.
	/// </summary>
	public void updateNitroBar (float nitroNum, bool tween)
	{
		if (nitroTween != null) {
			nitroTween = null;
			Go.killAllTweensWithTarget (nitroBar);
		}
		if (tween) {
			nitroTween = Go.to (nitroBar, 0.3f, new GoTweenConfig ().floatProp ("value", nitroNum * 0.01f, false));
		} else {
			nitroBar.value = nitroNum * 0.01f;
		}
	}

	public void updateReverseState (bool show)
	{
		reverseDirTip.gameObject.SetActive (show);
	}

	public void updateLap (int curLap)
	{
		lap.text = (curLap + 1) + "/" + XGlobal.instance.curCfgMatch.lap;
	}

	public void updateRankIdx (int idx, bool showTip)
	{
		// The denominator is the live racer count, which shrinks during elimination races.
		rankIdx.text = idx + "/" + RaceScene.instance.getRacerCount ();
		if (showTip) {
			showRankTip (idx);
		}
	}

	void showRankTip (int rank)
	{
		rankTip.text = rank.ToString ();
		// Deactivating before activating makes each call re-enable the object, even when it is
		// already shown.
		rankTip.gameObject.SetActive (false);
		rankTip.gameObject.SetActive (true);
	}

	public void resetFrontCar (bool show, string carName, Vector3 pos, int dis)
	{
		frontCarTip.gameObject.SetActive (show);
		if (show) {
			frontCarTip.Find ("Name").GetComponent<Text> ().text = carName;
			updateFrontCarTip (pos, dis);
		}
	}

	/// <summary>
	/// Places the tip 1.5 units above the car. The viewport point (0..1) is scaled by the canvas
	/// size and shifted by half of it, giving coordinates from the canvas center; x 0.75 on a
	/// 1280-wide canvas gives 0.75*1280 - 640 = 320.
	/// </summary>
	public void updateFrontCarTip (Vector3 pos, int dis)
	{
		frontCarDis.text = dis.ToString ();
		pos.y += 1.5f;
		Vector2 screenPos = Camera.main.WorldToViewportPoint (pos);
		Vector2 vec = new Vector2 (screenPos.x * canvasTrans.sizeDelta.x - canvasTrans.sizeDelta.x * 0.5f, screenPos.y * canvasTrans.sizeDelta.y - canvasTrans.sizeDelta.y * 0.5f);
		frontCarTip.anchoredPosition = vec;
	}

	public void updateVsTip (bool show)
	{
		vsCarTip.gameObject.SetActive (show);
	}

	public void updateVsCarDis (int dis)
	{
		vsCarDis.text = dis.ToString ();
	}


	/// <summary>
	/// Dispatch target for MsgFacade, which delivers every message to every mediator; message types
	/// not listed here are ignored.
	/// </summary>
	public void handleMsg (MsgFacade.MsgType msgId, object body, System.Action action)
	{
		switch (msgId) {
		case MsgFacade.MsgType.ShowPauseDlg: {
				pauseDlg.show (action);
				break;
			}
		case MsgFacade.MsgType.HidePauseDlg: {
				pauseDlg.hide (action);
				break;
			}
		case MsgFacade.MsgType.ShowRatingDlg: {
				ratingDlg.show (action) ;
				break;
			}
		case MsgFacade.MsgType.ShowEventRatingDlg:
			{
				eventRatingDlg.show (action);
				break;
			}
		case MsgFacade.MsgType.ShowRaceOverDlg:
			{
				raceOverDlg.show (action);
				break;
			}
		case MsgFacade.MsgType.RestartGame: {
				// Scene-leaving messages resume time and unregister first, so no message reaches
				// this object once its scene unloads.
				resumeGame ();
				MsgFacade.removeMediator (this);
				this.gameObject.SetActive (false);
				UILoading.LoadGameLevel (Application.loadedLevelName);
				break;
			}
		case MsgFacade.MsgType.BackToGarage: {
				resumeGame ();
				MsgFacade.removeMediator (this);
				UILoading.LoadGarageLevel ("Garage");
				break;
			}
		case MsgFacade.MsgType.ShowMaintainDlg: {
				maintainDlg.show (action);
				moneyPanel.gameObject.SetActive (true);
				updateNums ();
				break;
			}
		case MsgFacade.MsgType.PaySuccess:
			// The body carries the billing id as a boxed int.
			paySuccess((int) body);
			break;
		case MsgFacade.MsgType.PayFailed:
			payFailed((int) body);
			break;
		case MsgFacade.MsgType.ShowUpgradeCar: {
				upgradeCarDlg.show (action);
				moneyPanel.gameObject.SetActive (true);
				updateNums ();
				break;
			}
		case MsgFacade.MsgType.ShowShopDlg: {
			resumeGame ();
			MsgFacade.removeMediator (this);
			UILoading.LoadGarageLevel ("Garage");
			break;
		}
		case MsgFacade.MsgType.UpdateNums:
			{
				updateNums ();
				break;
			}
		case MsgFacade.MsgType.ShowInnerShop:
			{
				innerShop.show (action);
				break;
			}
		case MsgFacade.MsgType.ShowBuyCarTip:
			resumeGame ();
			MsgFacade.removeMediator (this);
			// The same message, body and callback are re-sent 0.2 s after the garage loads. This
			// object has already unregistered, so it does not receive the message again.
			UILoading.LoadGarageLevel ("Garage", () => {
				DelayInvoke.delayDo (() => {
					MsgFacade.sendMsg(MsgFacade.MsgType.ShowBuyCarTip, body, action);
				}, 0.2f);
			});
			break;
		case MsgFacade.MsgType.GetFreeRepairSuccess:
			maintainDlg.repairComplete ((int) body);
			break;
		case MsgFacade.MsgType.ShowCarSaleDlg:
			resumeGame ();
			MsgFacade.removeMediator (this);
			UILoading.LoadGarageLevel ("Garage", () => {
				DelayInvoke.delayDo (() => {
					MsgFacade.sendMsg (MsgFacade.MsgType.ShowCarSaleDlg, body, action);
				}, 0.2f);
			});
			break;
		case MsgFacade.MsgType.OnBack:
			// The back key opens the pause dialog under the same conditions as BtnPause.
			if (!GuideItem.forceGuiding && !gamePause && !levelComplete && isReady) {
				pauseDlg.show (action);
			}
			break;
		case MsgFacade.MsgType.ShowWaitMask:
			waitMask.SetActive (true);
			break;
		case MsgFacade.MsgType.HideWaitMask:
			waitMask.SetActive (false);
			break;
		}
	}

	[System.Obsolete("deprecated")]
	void uploadScore() {
		if (uploading) {
			return;
		}
		uploading = true;
		if (waitMask != null) {
			waitMask.SetActive (true);
		}
		IvyCloudNew.Instance.RequestServerSecTime((dataStr) =>
			{
				if(!string.IsNullOrEmpty(dataStr))
				{
					LocalDB.updateServerTime(System.Int64.Parse(dataStr));
				}
			});
		int oldTime = LocalDB.getEventBestMillisecond (XGlobal.instance.curCfgMatch.newRankTag) - ENCRYPT_NUM;
		if ((int) (RaceScene.instance.playerCarEngine.totalRunTime * 1000) < oldTime
			|| oldTime < 0) {
			string extraInfo = "{\"cid\":\"" + LocalDB.countryCode + "\", \"car\":\"" + XGlobal.instance.getCarNameByIdx (LocalDB.curCarIdx) + "\"}";
			IvyCloudNew.Instance.SubmitScore (XGlobal.instance.curCfgMatch.newRankTag, 
				(int) (RaceScene.instance.playerCarEngine.totalRunTime * 1000)
				, extraInfo
				, (dataStr) =>
				{
					if (!string.IsNullOrEmpty (dataStr) 
						&& gameObject != null 
						&& instance != null
						&& uploading) {
						uploading = false;
						JSONObject json = new JSONObject (dataStr);
						if (json.HasField ("status") && (int) json ["status"].n == 1) {
							LocalDB.updateEventBestMillisecond ( (int) (RaceScene.instance.playerCarEngine.totalRunTime * 1000)
								, XGlobal.instance.curCfgMatch.newRankTag);
						}
						showRankDlg ();
					}
				});
			DelayInvoke.delayDo (()=>{
				if (gameObject != null 
					&& instance != null
					&& uploading) {
					uploading = false;
					showRankDlg ();
				}
			}, 5f);
		} else {
			uploading = false;
			showRankDlg ();
		}
	}

	/// <summary>
	/// Requests the leaderboard and shows it once. rankGetting lets only the first of the server
	/// reply or the 5 s timeout act: the reply caches fresh data, and the timeout falls back to the
	/// cached copy. Calls made while a request is pending return at once.
	/// </summary>
	public void showRankDlg() {
		if (rankGetting) {
			return;
		}
		if (waitMask != null) {
			waitMask.SetActive (true);
		}
		rankGetting = true;
		IvyCloudNew.Instance.RequestLeaderBoardsData (XGlobal.instance.curCfgMatch.newRankTag, 0, 99, (dataStr) => {
			if (this != null && gameObject != null 
				&& rankGetting) {
				rankGetting = false;
				if (waitMask != null) {
					waitMask.SetActive (false);
				}
				LocalDB.updateCurRankData (XGlobal.RankType.Global, XGlobal.curEventIdx, XGlobal.instance.curCfgMatch.newRankTag, dataStr, false);
				rankDlg.setRankInfo (dataStr);
				rankDlg.show();
			}
		});
		DelayInvoke.delayDo (() => {
			if (this != null && gameObject != null 
				&& rankGetting) {
				rankGetting = false;
				if (waitMask != null) {
					waitMask.SetActive (false);
				}
				rankDlg.setRankInfo (LocalDB.getCurRankData (XGlobal.RankType.Global, XGlobal.instance.curCfgMatch.newRankTag));
				rankDlg.show();
			}
		}, 5f);
	}

	/// <summary>
	/// Swaps the plain HUD background for a nitro one and back; both nitro methods toggle the same
	/// BG object.
	/// </summary>
	public void showNitro1Bg (bool show)
	{
		baseUI.Find ("Nos1_BG").gameObject.SetActive (show);
		baseUI.Find ("BG").gameObject.SetActive (! show);
	}

	public void showNitro2Bg (bool show)
	{
		baseUI.Find ("Nos2_BG").gameObject.SetActive (show);
		baseUI.Find ("BG").gameObject.SetActive (! show);
	}

	/// <summary>
	/// Shows or hides one tip and restacks the visible ones, each 50 units below the previous, so
	/// the third tip (index 2) sits at firstTipY - 100. Adding a tip that is already listed keeps
	/// its slot; removing one moves the later tips up.
	/// </summary>
	void updateTips (RectTransform rTrans, bool show)
	{
		rTrans.gameObject.SetActive (show);
		if (show) {
			if (! tipsList.Contains (rTrans)) {
				tipsList.Add (rTrans);
			}
		} else {
			tipsList.Remove (rTrans);
		}
		Vector2 vec ;
		for (int i = tipsList.Count - 1; i >= 0; i--) {
			vec = tipsList [i].anchoredPosition;
			vec.y = firstTipY - i * 50;
			tipsList [i].anchoredPosition = vec;
		}
	}

	/// <summary>
	/// FlyTime and DriftDis stay up while the action lasts and hide 1 s after show turns false; the
	/// other tips flash for 1 s. An empty tween serves only as a timer, and killing the tip's
	/// tweens first cancels a pending hide, so a tip re-shown within that second stays visible.
	/// </summary>
	public void resetTip (TipType type, bool show)
	{
		switch (type) {
		case TipType.FlyTime:
			Go.killAllTweensWithTarget (flyTimeTip);
			if (show) {
				updateTips (flyTimeTip, show);
			} else {
				Go.to (flyTimeTip, 1f, new GoTweenConfig ()).setOnCompleteHandler (c => {
					updateTips (flyTimeTip, show);
				});
			}
			break;
		case TipType.DriftDis:
			Go.killAllTweensWithTarget (driftTip);
			if (show) {
				updateTips (driftTip, show);
			} else {
				Go.to (driftTip, 1f, new GoTweenConfig ()).setOnCompleteHandler (c => {
					updateTips (driftTip, show);
				});
			}
			break;
		case TipType.PerfectNitro:
			Go.killAllTweensWithTarget (perfectNitroTip);
			updateTips (perfectNitroTip, show);
			if (show) {
				Go.to (perfectNitroTip, 1f, new GoTweenConfig ()).setOnCompleteHandler (c => {
					updateTips (perfectNitroTip, false);
				});
			}
			break;
		case TipType.SafeDrive:
			Go.killAllTweensWithTarget (safeDriveTip);
			updateTips (safeDriveTip, show);
			if (show) {
				Go.to (safeDriveTip, 1f, new GoTweenConfig ()).setOnCompleteHandler (c => {
					updateTips (safeDriveTip, false);
				});
			}
			break;
		case TipType.BrushPast:
			Go.killAllTweensWithTarget (brushPastTip);
			updateTips (brushPastTip, show);
			if (show) {
				Go.to (brushPastTip, 1f, new GoTweenConfig ()).setOnCompleteHandler (c => {
					updateTips (brushPastTip, false);
				});
			}
			break;
		case TipType.CityBreak:
			Go.killAllTweensWithTarget (cityBreakTip);
			updateTips (cityBreakTip, show);
			if (show) {
				Go.to (cityBreakTip, 1f, new GoTweenConfig ()).setOnCompleteHandler (c => {
					updateTips (cityBreakTip, false);
				});
			}
			break;
		}
	}

	public void updateFlyTime (float time)
	{
		// Rounded to one decimal, so 2.46 shows as 2.5s.
		flyTimeNum.text = System.Math.Round (time, 1) + "s";
	}

	public void updateDriftDis (float dis)
	{
		driftTipNum.text = ((int)dis).ToString ();
	}

	/// <summary>
	/// Pauses the race and sets up one guide step. In touch mode every control is disabled, then
	/// only this step's buttons are enabled and the hand markers are parented onto them at their
	/// center; tilt mode does the same with one hand. The tip child index follows the step: 0
	/// Direction, 1 Nitro1, 2 Nitro2, 3 Brake, 4 Drift. GuideEnd clears the forced guide,
	/// re-enables every button and ends the race through gameOver.
	/// </summary>
	public void showGuide (GuideItem.GuideType guideType)
	{
		pauseGame ();
		if (guideType == GuideItem.GuideType.SelectControl) {
			baseUI.Find ("Control-Option").gameObject.SetActive (true);
			guideHandL.gameObject.SetActive (false);
			guideHandR.gameObject.SetActive (false);
			return;
		}
		Transform ctrlParent;
		if (LocalDB.controlMode == LocalDB.ControlMode.Touch) {
			resetGuideBtn (false);
			guideHandL.gameObject.SetActive (true);
			guideHandR.gameObject.SetActive (true);
			guideTips.Find ("Tilt").gameObject.SetActive (false);
			guideTips.Find ("Touch").gameObject.SetActive (true);
			ctrlParent = null;
			switch (guideType) {
			case GuideItem.GuideType.Direction:
				ctrlParent = ctrlTouch.Find ("BtnL");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandL.SetParent (ctrlParent);
				guideHandL.anchoredPosition = Vector2.zero;

				ctrlParent = ctrlTouch.Find ("BtnR");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandR.SetParent (ctrlParent);
				guideHandR.anchoredPosition = Vector2.zero;

				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Touch").GetChild (0).gameObject.SetActive (true);
				break;
			case GuideItem.GuideType.Nitro1:
			case GuideItem.GuideType.Nitro2:
				ctrlParent = ctrlTouch.Find ("BtnNitroL");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandL.SetParent (ctrlParent);
				guideHandL.anchoredPosition = Vector2.zero;

				ctrlParent = ctrlTouch.Find ("BtnNitroR");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandR.SetParent (ctrlParent);
				guideHandR.anchoredPosition = Vector2.zero;

				guideTips.gameObject.SetActive (true);
				if (guideType == GuideItem.GuideType.Nitro1) {
					guideTips.Find ("Touch").GetChild (1).gameObject.SetActive (true);
				} else {
					guideTips.Find ("Touch").GetChild (2).gameObject.SetActive (true);
				}
				break;
			case GuideItem.GuideType.Brake:
				ctrlParent = ctrlTouch.Find ("BtnBrakeL");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandL.SetParent (ctrlParent);
				guideHandL.anchoredPosition = Vector2.zero;

				ctrlParent = ctrlTouch.Find ("BtnBrakeR");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandR.SetParent (ctrlParent);
				guideHandR.anchoredPosition = Vector2.zero;

				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Touch").GetChild (3).gameObject.SetActive (true);
				break;
			case GuideItem.GuideType.Drift:
				ctrlParent = ctrlTouch.Find ("BtnL");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandL.SetParent (ctrlParent);
				guideHandL.anchoredPosition = Vector2.zero;

				ctrlParent = ctrlTouch.Find ("BtnBrakeR");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandR.SetParent (ctrlParent);
				guideHandR.anchoredPosition = Vector2.zero;

				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Touch").GetChild (4).gameObject.SetActive (true);
				break;
			case GuideItem.GuideType.GuideEnd:
				GuideItem.forceGuiding = false;
				resumeGame ();
				resetGuideBtn (true);
				gameOver ();
				break;
			}
		} else {
			resetGuideBtn (false);
			guideHandL.gameObject.SetActive (false);
			guideHandR.gameObject.SetActive (false);
			guideTips.Find ("Tilt").gameObject.SetActive (true);
			guideTips.Find ("Touch").gameObject.SetActive (false);
			ctrlParent = null;
			switch (guideType) {
			case GuideItem.GuideType.Direction:
				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Tilt").GetChild (0).gameObject.SetActive (true);
				break;
			case GuideItem.GuideType.Nitro1:
				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Tilt").GetChild (1).gameObject.SetActive (true);

				ctrlParent = ctrlTilt.Find ("BtnNitroL");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandL.gameObject.SetActive (true);
				guideHandL.SetParent (ctrlParent);
				guideHandL.anchoredPosition = Vector2.zero;
				break;
			case GuideItem.GuideType.Nitro2:
				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Tilt").GetChild (2).gameObject.SetActive (true);

				ctrlParent = ctrlTilt.Find ("BtnNitroL");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandL.gameObject.SetActive (true);
				guideHandL.SetParent (ctrlParent);
				guideHandL.anchoredPosition = Vector2.zero;
				break;
			case GuideItem.GuideType.Brake:
				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Tilt").GetChild (3).gameObject.SetActive (true);

				ctrlParent = ctrlTilt.Find ("BtnBrakeR");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandR.gameObject.SetActive (true);
				guideHandR.SetParent (ctrlParent);
				guideHandR.anchoredPosition = Vector2.zero;
				break;
			case GuideItem.GuideType.Drift:
				guideTips.gameObject.SetActive (true);
				guideTips.Find ("Tilt").GetChild (4).gameObject.SetActive (true);

				ctrlParent = ctrlTilt.Find ("BtnBrakeR");
				ctrlParent.GetComponent<Button> ().interactable = true;
				guideHandR.gameObject.SetActive (true);
				guideHandR.SetParent (ctrlParent);
				guideHandR.anchoredPosition = Vector2.zero;
				break;
			case GuideItem.GuideType.GuideEnd:
				GuideItem.forceGuiding = false;
				resumeGame ();
				resetGuideBtn (true);
				gameOver ();
				break;
			}
		}

	}

	/// <summary>
	/// Resumes the race, hides all guide tips, then sets which buttons stay usable after the step
	/// in GuideItem.curGuideType and clears that step to Null. SelectControl returns before this
	/// and leaves curGuideType unchanged.
	/// </summary>
	public void hideGuide ()
	{
		resumeGame ();
		guideHandL.gameObject.SetActive (false);
		guideHandR.gameObject.SetActive (false);
		guideTips.gameObject.SetActive (false);
		Transform tip = null;
		for (int i=guideTips.childCount-1; i>=0; i--) {
			guideTips.GetChild (i).gameObject.SetActive (false);
			tip = guideTips.GetChild (i);
			for (int j=tip.childCount-1; j>=0; j--) {
				tip.GetChild (j).gameObject.SetActive (false);
			}
		}
		if (GuideItem.curGuideType == GuideItem.GuideType.SelectControl) {
			return;
		}
		if (LocalDB.controlMode == LocalDB.ControlMode.Touch) {
			switch (GuideItem.curGuideType) {
			case GuideItem.GuideType.Drift:
				resetGuideBtn (true);
				break;
			case GuideItem.GuideType.Direction:
				resetGuideBtn (false);
				ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
				break;
			case GuideItem.GuideType.Nitro1:
				resetGuideBtn (false);
				ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
				break;
			case GuideItem.GuideType.Nitro2:
				resetGuideBtn (false);
				ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnNitroR").GetComponent<Button> ().interactable = true;
				break;
			case GuideItem.GuideType.Brake:
				resetGuideBtn (false);
				ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnNitroR").GetComponent<Button> ().interactable = true;
				ctrlTouch.Find ("BtnBrakeL").GetComponent<Button> ().interactable = false;
				ctrlTouch.Find ("BtnBrakeR").GetComponent<Button> ().interactable = false;
				break;
			}
		} else {
			switch (GuideItem.curGuideType) {
			case GuideItem.GuideType.Nitro1:
				resetGuideBtn (false);
				break;
			case GuideItem.GuideType.Nitro2:
				resetGuideBtn (false);
				ctrlTilt.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
				break;
			case GuideItem.GuideType.Brake:
				resetGuideBtn (false);
				ctrlTilt.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
				break;
			case GuideItem.GuideType.Drift:
				resetGuideBtn (true);
				break;
			}
		}
		GuideItem.curGuideType = GuideItem.GuideType.Null;
	}

	/// <summary>
	/// Sets interactable on every Button child of the active control scheme only; children without
	/// a Button are skipped.
	/// </summary>
	public void resetGuideBtn (bool show)
	{
		Button c = null;
		if (LocalDB.controlMode == LocalDB.ControlMode.Touch) {
			for (int i=ctrlTouch.childCount-1; i>=0; i--) {
				c = ctrlTouch.GetChild (i).GetComponent<Button> ();
				if (c != null) {
					c.interactable = show;
				}
			}
		} else {
			for (int i=ctrlTilt.childCount-1; i>=0; i--) {
				c = ctrlTilt.GetChild (i).GetComponent<Button> ();
				if (c != null) {
					c.interactable = show;
				}
			}
		}
	}

	/// <summary>
	/// Ends the race once: levelComplete blocks repeat calls and further pausing. Rank is 1 to 3
	/// for a podium and 4 otherwise. In time trials it comes from the star times: with timeStar
	/// {90, 80, 70}, a 75 s run fails 70 at index 2 and passes 80 at index 1, giving rank 3 - 1 =
	/// 2. Losing a one-on-one race counts as 4.
	/// </summary>
	public void gameOver ()
	{
		if (levelComplete) {
			return;
		}
		levelComplete = true;
		baseUI.gameObject.SetActive (false);
		RaceScene.instance.setMapCamState (false);
		XCarCamera.instance.showCompleteFx ();
		pauseDlg.hide ();

		int rank = 4;
		float[] timeStar = XGlobal.instance.curCfgMatch.timeStar;
		if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.TimeTrail) {
			float time = RaceScene.instance.playerCarEngine.totalRunTime;
			for (int i=timeStar.Length-1; i>=0; i--) {
				if (time <= timeStar [i]) {
					rank = timeStar.Length - i;
					break;
				}
			}
		} else {
			rank = RaceScene.instance.playerCarEngine.rankIdx;
			if (rank > 1 && XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.OneVsOne) rank = 4;
		}
		if (rank <= 3) {
			AudioPlayer.Instance.playSound (XGlobal.GameSound.sfx_finish_win.ToString ());
		} else {
			AudioPlayer.Instance.playSound (XGlobal.GameSound.sfx_finish_lose.ToString ());
		}
		// Clears nitro and returns the car to its run state before the hand-off.
		RaceScene.instance.playerCarEngine.SetState (XCarController.CarState.Run);
		RaceScene.instance.playerCarEngine.setNitroState (XCarController.NosState.None, false);

		showWhiteBgMask (0.5f, 0.3f, null, 0f, 0.3f, () => {
			if (RaceScene.instance.reverseDir) {
				updateReverseState (false);
				RaceScene.instance.playerCarEngine.resetCar ();
			}
			if (XGlobal.eventRacing) {
				MsgFacade.sendMsg (MsgFacade.MsgType.ShowEventRatingDlg);
			} else {
				MsgFacade.sendMsg (MsgFacade.MsgType.ShowRatingDlg);
			}
			// The player's controller is disabled and replaced by the XAICar on the same object,
			// whose AI is then activated.
			RaceScene.instance.playerCarEngine.car.enabled = false;
			XAICar aiCar = RaceScene.instance.playerCarEngine.trans.GetComponent<XAICar> ();
			RaceScene.instance.playerCarEngine.car = aiCar;
			aiCar.activeAI ();
		});
	}

	/// <summary>
	/// updateEliminationTime calls this only while more than one racer remains, so rankIdx is at
	/// least 2. Values above 3 use the th suffix, so 4 gives "4th  Eliminated". The tip hides after
	/// 1 s.
	/// </summary>
	public void showEliminationTip (int rankIdx)
	{
		string rank = "Eliminated";
		if (rankIdx == 2) {
			rank = "2nd  " + rank;
		} else if (rankIdx == 3) {
			rank = "3rd  " + rank;
		} else {
			rank = rankIdx + "th  " + rank;
		}
		eliminationTipObj.transform.Find ("Tip/Lab").GetComponent<Text> ().text = rank;
		eliminationTipObj.SetActive (true);
		StartCoroutine (DelayInvoke.start (() => {
			eliminationTipObj.SetActive (false);
		}, 1f));
	}

	/// <summary>
	/// Refreshes the gold and diamond labels from LocalDB; it runs when a dialog that opens the
	/// money panel appears and on UpdateNums messages.
	/// </summary>
	void updateNums() {
		moneyPanel.Find ("BG-diamond/Lab-Money").GetComponent<Text> ().text = 
			LocalDB.gold.ToString();
		moneyPanel.Find ("BG-diamond/Lab-Diamond").GetComponent<Text> ().text = 
			LocalDB.diamond.ToString();
	}

	void paySuccess(int billingId) {
		XGlobal.paySuccess (billingId);
		updateNums ();
	}

	/// <summary>
	/// Reports the failure after 0.2 s. If diamonds rose above the count saved before billing, it
	/// logs the difference as an abnormal case; otherwise it logs a plain failure.
	/// </summary>
	void payFailed(int billingId) {
		DelayInvoke.delayDo (()=>{
			if (LocalDB.diamond > XGlobal.beforeBillingDiamond) {
				RiseSdk.Instance.TrackEvent ("FailedBilling", "BillingId_" + billingId + "_DiamondAbnormal", 
					(LocalDB.diamond - XGlobal.beforeBillingDiamond).ToString (), 0);
				RiseSdk.Instance.UM_onEvent ("DoBilling_" + billingId, "Abnormal");
			} else {
				RiseSdk.Instance.TrackEvent ("FailedBilling", "BillingId", billingId.ToString (), 0);
				RiseSdk.Instance.UM_onEvent ("DoBilling_" + billingId, "Failed");
			}
		}, 0.2f);
	}

	/// <summary>
	/// Spawns one randomly chosen effect prefab at each child of FxPos, and returns without
	/// spawning when the camera has no FxPos.
	/// </summary>
	public void showCompleteFx (Transform[] completeFx)
	{
		Transform fxPos = uiCamTrans.transform.Find ("FxPos");
		if (fxPos == null) {
			return;
		}
		fxPos.gameObject.SetActive (true);
		GameObject fx = null;
		for (int i=fxPos.childCount-1; i>=0; i--) {
			fx = Tools.Instantiate (completeFx [Random.Range (0, completeFx.Length)].gameObject, fxPos.GetChild (i), Vector3.zero);
			fx.SetActive (true);
		}
	}

	/// <summary>
	/// Shows the controls for the saved scheme and points the player car's steering, brake and
	/// nitro inputs at its buttons, then resets the nitro input. Touch mode uses the left brake
	/// button and tilt mode the right one.
	/// </summary>
	public void updateCarCtrl() {
		if (LocalDB.controlMode == LocalDB.ControlMode.Touch) {
			ctrlTouch.gameObject.SetActive (true);
			ctrlTilt.gameObject.SetActive (false);
			if (RaceScene.instance.playerCarEngine != null) {
				RaceScene.instance.playerCarEngine.inputSteerL = ctrlTouch.Find ("BtnL").GetComponent<XCarButtonInput> ();
				RaceScene.instance.playerCarEngine.inputSteerR = ctrlTouch.Find ("BtnR").GetComponent<XCarButtonInput> ();
				RaceScene.instance.playerCarEngine.inputBrake = ctrlTouch.Find ("BtnBrakeL").GetComponent<XCarButtonInput> ();
				RaceScene.instance.playerCarEngine.inputNitro = ctrlTouch.Find ("BtnNitroL").GetComponent<XCarButtonInput> ();
			}
		} else {
			ctrlTouch.gameObject.SetActive (false);
			ctrlTilt.gameObject.SetActive (true);
			RaceScene.instance.playerCarEngine.inputSteerL = ctrlTilt.Find ("BtnL").GetComponent<XCarInput> ();
			RaceScene.instance.playerCarEngine.inputSteerR = ctrlTilt.Find ("BtnR").GetComponent<XCarInput> ();
			RaceScene.instance.playerCarEngine.inputBrake = ctrlTilt.Find ("BtnBrakeR").GetComponent<XCarButtonInput> ();
			RaceScene.instance.playerCarEngine.inputNitro = ctrlTilt.Find ("BtnNitroL").GetComponent<XCarButtonInput> ();
		}
		RaceScene.instance.playerCarEngine.resetInputNitro ();

	}
}
