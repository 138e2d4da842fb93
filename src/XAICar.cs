using UnityEngine;

namespace XGame
{
	// Stand-in for the AI driver: drives its car at full speed and fires nitro when the bar is full.
	// The player's car has one too, off until activeAI takes over after the finish.
	public class XAICar : MonoBehaviour
	{
		XCarController controller;

		public void activeAI()
		{
			enabled = true;
		}

		void Update()
		{
			if (controller == null) {
				controller = GetComponent<XCarController>();
			}
			if (controller.nitroNum >= 100f) {
				controller.setNitroState(XCarController.NosState.Nos1, false);
			}
			controller.drive(0f, false);
		}
	}
}
