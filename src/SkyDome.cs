using UnityEngine;

public class SkyDome : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// Cancels any rotation inherited from the parent each frame, keeping the dome
		// world-aligned.
		transform.rotation = Quaternion.identity;
	}
}
