using UnityEngine;

// Stand-in for the race camera (the physics-driven race is a plain stand-in): follows the player's car
// from behind, camera modes and the finish fx.
public class XCarCamera : MonoBehaviour
{
	public static XCarCamera instance;

	public Transform[] completeFx;
	public int camModeCount = 3;
	public Vector3 followOffset = new Vector3(0f, 3f, -6f);
	[HideInInspector]
	public int camMode = 0;

	void Awake()
	{
		instance = this;
	}

	// behind the player's car before the first frame's Updates use the camera
	void Start()
	{
		LateUpdate();
	}

	void LateUpdate()
	{
		if (RaceScene.instance != null) {
			transform.position = RaceScene.instance.playerCarEngine.transform.position + followOffset;
		}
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
