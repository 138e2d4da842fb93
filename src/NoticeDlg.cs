/*
 * Popup that shows a notice text; showing it clears XGlobal.hasNotice, and its Close button hides
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeDlg : BasePopupUI {
	public Text noticeTxt;

	public override void show (System.Action showCompleteEvent = null, object data = null)
	{
		base.show (showCompleteEvent, data);
		XGlobal.hasNotice = false;
	}

	public void setNoticeData(string data){
		// A null notice is shown as the placeholder text instead.
		if (data == null) {
			data = "No Message";
		}
		noticeTxt.text = data;
	}

	public void commonClick(GameObject btn){
		switch (btn.name) {
			case "Close":
				hide();
				break;
		}
	}

	public override void hide (System.Action hideCompleteEvent = null)
	{
		base.hide (hideCompleteEvent);
	}

}
