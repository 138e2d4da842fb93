using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XGame
{
	// Part of the race stand-in: a race control button; held down it is pressed with inputValue at maxValue.
	// During a guide pause, pressing an enabled button (two at once for Drift) ends the guide.
	public class XCarButtonInput : XCarInput, IPointerDownHandler, IPointerUpHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			Selectable btn = GetComponent<Selectable>();
			if (pressed || (btn != null && !btn.interactable)) {
				return;
			}
			pressed = true;
			inputValue = maxValue;
			FirePressDown();
			GuideItem.GuideType guide = GuideItem.curGuideType;
			if (GuideItem.forceGuiding && GameUI.gamePause && guide > GuideItem.GuideType.SelectControl && guide < GuideItem.GuideType.Null
				&& (guide != GuideItem.GuideType.Drift || pressedCount() > 1)) {
				GameUI.instance.hideGuide();
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (!pressed) {
				return;
			}
			pressed = false;
			inputValue = 0f;
			FirePressUp();
		}

		// buttons held down in this control panel
		int pressedCount()
		{
			int count = 0;
			XCarButtonInput[] btns = transform.parent.GetComponentsInChildren<XCarButtonInput>();
			for (int i = 0; i < btns.Length; i++) {
				if (btns[i].pressed) {
					count++;
				}
			}
			return count;
		}

		void OnDisable()
		{
			OnPointerUp(null);
		}
	}
}
