/*
 * Exposes UI, effect and AI car prefabs through a static instance that each Awake overwrites, so
 * the last object loaded wins.
 */
using UnityEngine;

public class XGamePrefabs : MonoBehaviour
{
	public static XGamePrefabs instance;

	public Object uiPaintListItem;
	public Object uiMatchListItem;
	public Object uiWheelListItem;
	public Object uiTailListItem;

	public Object projector;
	public Object fxImpact;
	public Object fxDriftSmoke;

	public GameObject[] obstacleAiCar;

	void Awake()
	{
		XGamePrefabs.instance = this;
	}
}
