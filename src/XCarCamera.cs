using UnityEngine;

// Stand-in for the race camera (the physics-driven race is a plain stand-in): camera modes and the finish fx.
public class XCarCamera : MonoBehaviour
{
	public static XCarCamera instance;

	public Transform[] completeFx;
	public int camModeCount = 3;
	[HideInInspector]
	public int camMode = 0;

	void Awake()
	{
		instance = this;
	}

	public void changeCamMode()
	{
		camMode = (camMode + 1) % camModeCount;
	}

	public void showCompleteFx()
	{
		if (completeFx != null && completeFx.Length > 0) {
			GameUI.instance.showCompleteFx(completeFx);
		}
	}
}
