using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using XGame;

// Stand-in for the physics-driven race: a car (XCarController) per racer of the current match plus
// the player's, on a straight track of laps; each car is a distance that grows with its speed.
// The cars start on a grid (gridGap apart, the player at the match's playerStartIdx), are ranked
// by distance (finished ones by time) and placed at (0, 0, distance), and the race reports laps, rank
// and the front-car tip (the car just ahead and its gap) to GameUI and ends with GameUI.gameOver
// when the player has run the match's laps (Elimination: when the player is out or alone).
// Guide items (in track order) fire when the player passes their position.z. Speeds: the car's
// topSpeed (km/h, 200 when unset), times the racer's performance for the AI. Leaving the finished
// guide race (BackToGarage) clears LocalDB.hasForceGuide.
public class RaceScene : MonoBehaviour, MsgMediator
{
	public static RaceScene instance;

	public float lapLength = 1000f;
	public float gridGap = 5f;
	public GuideItem[] guideItems;
	public GameObject mapCam;

	[HideInInspector]
	public XCarController playerCarEngine;
	[HideInInspector]
	public bool reverseDir = false;
	[HideInInspector]
	public int startCamIdx = -1;

	List<XCarController> racers = new List<XCarController>();
	List<XCarController> eliminated = new List<XCarController>();
	int playerLap = 0;
	int playerRank = 0;
	int nextGuide = 0;
	Collider playerCollider;
	XCarController frontCar;

	void Awake()
	{
		instance = this;
		MsgFacade.registorMediator(this);
		XGameConfigs.Racer[] rs = XGlobal.instance.curCfgMatch.racers;
		int playerSlot = Mathf.Clamp(XGlobal.instance.curCfgMatch.playerStartIdx, 0, rs.Length);
		int r = 0;
		for (int slot = 0; slot <= rs.Length; slot++) {
			if (slot == playerSlot) {
				playerCarEngine = createCar(LocalDB.playerChangedName, XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx), false, carTopSpeed(LocalDB.curCarIdx), slot);
			} else {
				XGameConfigs.Racer racer = rs[r++];
				float performance = racer.performance > 0f ? racer.performance : 1f;
				createCar(racer.name, racer.carName, true, carTopSpeed(racer.carIndex) * performance, slot);
			}
		}
		playerCollider = playerCarEngine.gameObject.AddComponent<BoxCollider>();
		rankRacers();
	}

	XCarController createCar(string racerName, string carName, bool ai, float topSpeed, int slot)
	{
		GameObject obj = new GameObject(ai ? racerName : "PlayerCar");
		XCarController c = obj.AddComponent<XCarController>();
		XAICar aiCar = obj.AddComponent<XAICar>();
		aiCar.enabled = ai;
		c.isAI = ai;
		c.playerName = racerName;
		c.carName = carName;
		c.topSpeedKPH = topSpeed;
		c.distance = -slot * gridGap;
		c.car = ai ? (Behaviour)aiCar : c;
		racers.Add(c);
		return c;
	}

	float carTopSpeed(int carIdx)
	{
		float speed = XGameConfigs.instance.cars[carIdx].topSpeed;
		return speed > 0f ? speed : 200f;
	}

	public void StartRacing()
	{
		GuideItem.forceGuiding = LocalDB.hasForceGuide;
		GameUI.instance.startCountDown(() => {
			for (int i = 0; i < racers.Count; i++) {
				racers[i].SetState(XCarController.CarState.Run);
			}
			if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.OneVsOne) {
				GameUI.instance.updateVsTip(true);
			}
		});
	}

	void Update()
	{
		XGameConfigs.Match match = XGlobal.instance.curCfgMatch;
		float raceLength = match.lap * lapLength;
		if (match.type != XGameConfigs.MatchType.Elimination) {
			for (int i = 0; i < racers.Count; i++) {
				XCarController c = racers[i];
				if (!c.finished && c.distance >= raceLength) {
					c.finished = true;
					// the time at the line, not at the end of the frame
					c.totalRunTime -= (c.distance - raceLength) / (c.currentSpeedKPH / 3.6f);
				}
			}
		}
		if (GameUI.levelComplete) {
			// the player's race is over (line, guide end or elimination): its time and the ranks stay
			playerCarEngine.finished = true;
			return;
		}
		rankRacers();

		if (guideItems != null && nextGuide < guideItems.Length && playerCarEngine.distance >= guideItems[nextGuide].transform.position.z) {
			guideItems[nextGuide++].gameObject.SendMessage("OnTriggerEnter", playerCollider);
		}

		int lap = Mathf.FloorToInt(playerCarEngine.distance / lapLength);
		if (lap > playerLap && lap < match.lap) {
			playerLap = lap;
			GameUI.instance.updateLap(lap);
		}
		if (playerCarEngine.rankIdx != playerRank) {
			playerRank = playerCarEngine.rankIdx;
			GameUI.instance.updateRankIdx(playerRank, true);
		}
		// the car just ahead, or the player's own when leading (the tip hidden)
		XCarController front = playerRank > 1 ? racers[playerRank - 2] : playerCarEngine;
		int gap = (int)(front.distance - playerCarEngine.distance);
		if (front != frontCar) {
			frontCar = front;
			GameUI.instance.resetFrontCar(playerRank > 1, front.carName, front.transform.position, gap);
		} else if (playerRank > 1) {
			GameUI.instance.updateFrontCarTip(front.transform.position, gap);
		}
		if (match.type == XGameConfigs.MatchType.OneVsOne && racers.Count > 1) {
			GameUI.instance.updateVsCarDis((int)Mathf.Abs(racers[0].distance - racers[1].distance));
		}
		if (playerCarEngine.finished) {
			GameUI.instance.gameOver();
		}
	}

	void rankRacers()
	{
		racers.Sort(compareRank);
		for (int i = 0; i < racers.Count; i++) {
			racers[i].rankIdx = i + 1;
			racers[i].transform.position = new Vector3(0f, 0f, racers[i].distance);
		}
	}

	static int compareRank(XCarController a, XCarController b)
	{
		if (a.finished && b.finished && a.totalRunTime != b.totalRunTime) {
			return a.totalRunTime.CompareTo(b.totalRunTime);
		}
		if (a.finished != b.finished) {
			return a.finished ? -1 : 1;
		}
		return b.distance.CompareTo(a.distance);
	}

	public XCarController[] getAllRankedRacers()
	{
		List<XCarController> all = new List<XCarController>(racers);
		all.AddRange(eliminated);
		return all.ToArray();
	}

	public int getRacerCount()
	{
		return racers.Count;
	}

	// Takes the last car out of the race; the race is over when it is the player's or the player is alone.
	public void eliminateCar()
	{
		XCarController last = racers[racers.Count - 1];
		racers.RemoveAt(racers.Count - 1);
		eliminated.Insert(0, last);
		if (last != playerCarEngine) {
			last.gameObject.SetActive(false);
		}
		rankRacers();
		if (last == playerCarEngine || racers.Count == 1) {
			playerCarEngine.finished = true;
			GameUI.instance.gameOver();
		}
	}

	public void setMapCamState(bool show)
	{
		if (mapCam != null) {
			mapCam.SetActive(show);
		}
	}

	public void showStartCam(int idx)
	{
		startCamIdx = idx;
	}

	// After the given seconds, drops to medium quality when the frame rate was under 20.
	public void autoSetGameQuality(float seconds)
	{
		StartCoroutine(checkFrameRate(seconds));
	}

	IEnumerator checkFrameRate(float seconds)
	{
		int frames = 0;
		float time = 0f;
		while (time < seconds) {
			yield return null;
			frames++;
			time += Time.unscaledDeltaTime;
		}
		if (frames / time < 20f && LocalDB.isHighQuality()) {
			LocalDB.updateHighQuality(false);
		}
	}

	void OnDestroy()
	{
		MsgFacade.removeMediator(this);
	}

	public void handleMsg(MsgFacade.MsgType msgId, object body, System.Action action)
	{
		if (msgId == MsgFacade.MsgType.BackToGarage) {
			// the guide race is over and left: the guide is done
			if (GameUI.levelComplete && LocalDB.hasForceGuide) {
				LocalDB.updateForceGuide(false);
				LocalDB.save();
			}
			MsgFacade.removeMediator(this);
		} else if (msgId == MsgFacade.MsgType.RestartGame) {
			MsgFacade.removeMediator(this);
		}
	}
}
