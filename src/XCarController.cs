using UnityEngine;

// Stand-in for the physics-driven car: a car here is a distance along the track and a speed.
// It runs at its top speed, steering costs a little speed, brake slows it, nitro adds speed.
// `car` is the driving behaviour: the controller itself for the player (its inputs), else the XAICar.
public class XCarController : MonoBehaviour
{
	public enum CarState
	{
		Idle,
		Run,
	}

	public enum NosState
	{
		None,
		Nos1,
	}

	public bool isAI;
	public string playerName;
	public string carName;
	public float topSpeedKPH = 200f;
	public float accKPH = 40f;
	public float nosSpeedKPH = 40f;
	public float nitroFillPerSecond = 5f;
	public float nitroUsePerSecond = 25f;

	public XCarInput inputSteerL;
	public XCarInput inputSteerR;
	public XCarInput inputBrake;
	public XCarInput inputNitro;

	[HideInInspector]
	public Behaviour car;
	[HideInInspector]
	public float totalRunTime = 0f;
	[HideInInspector]
	public float currentSpeedKPH = 0f;
	[HideInInspector]
	public float distance = 0f;
	[HideInInspector]
	public float nitroNum = 0f;
	[HideInInspector]
	public int rankIdx = 1;
	[HideInInspector]
	public bool finished = false;

	CarState state = CarState.Idle;
	NosState nosState = NosState.None;
	XCarInput boundNitro;

	public Transform trans {
		get { return transform; }
	}

	void Update()
	{
		if (car != this) {
			return;
		}
		float steer = 0f;
		if (inputSteerL != null) {
			steer += inputSteerL.inputValue;
		}
		if (inputSteerR != null) {
			steer += inputSteerR.inputValue;
		}
		drive(Mathf.Clamp01(steer), inputBrake != null && inputBrake.pressed);
	}

	// One frame of driving; called by whoever drives the car.
	public void drive(float steer, bool brake)
	{
		float dt = Time.deltaTime;
		float target = 0f;
		if (state == CarState.Run) {
			target = topSpeedKPH * (1f - 0.2f * steer);
			if (brake) {
				target *= 0.3f;
			}
			if (nosState != NosState.None) {
				target += nosSpeedKPH;
				nitroNum -= nitroUsePerSecond * dt;
				if (nitroNum <= 0f) {
					nitroNum = 0f;
					setNitroState(NosState.None, false);
				}
			} else {
				nitroNum = Mathf.Min(100f, nitroNum + nitroFillPerSecond * dt);
			}
			if (!finished) {
				totalRunTime += dt;
			}
		}
		currentSpeedKPH = Mathf.MoveTowards(currentSpeedKPH, target, accKPH * (brake ? 3f : 1f) * dt);
		distance += currentSpeedKPH / 3.6f * dt;
		if (!isAI && !finished) {
			GameUI.instance.updateNitroBar(nitroNum, false);
		}
	}

	public void SetState(CarState state)
	{
		this.state = state;
	}

	// perfect: nitro fired with a full bar, counted as a tip.
	public void setNitroState(NosState state, bool perfect)
	{
		nosState = state;
		if (!isAI) {
			GameUI.instance.showNitro1Bg(state != NosState.None);
		}
		if (perfect) {
			GameUI.instance.perfectNitroCount++;
			GameUI.instance.resetTip(GameUI.TipType.PerfectNitro, true);
		}
	}

	// Back on the track the right way, standing.
	public void resetCar()
	{
		currentSpeedKPH = 0f;
		setNitroState(NosState.None, false);
		RaceScene.instance.reverseDir = false;
	}

	public void resetInputNitro()
	{
		if (boundNitro != null) {
			boundNitro.OnPressDown -= onNitroDown;
			boundNitro.OnPressUp -= onNitroUp;
		}
		boundNitro = inputNitro;
		if (boundNitro != null) {
			boundNitro.OnPressDown += onNitroDown;
			boundNitro.OnPressUp += onNitroUp;
		}
	}

	void onNitroDown(XCarInput sender)
	{
		if (state == CarState.Run && nitroNum > 0f) {
			setNitroState(NosState.Nos1, nitroNum >= 100f);
		}
	}

	void onNitroUp(XCarInput sender)
	{
		setNitroState(NosState.None, false);
	}
}
