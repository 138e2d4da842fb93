/*
 * Pause popup shown during a race, holding the audio, blur, shock and quality settings. Show
 * pauses the game unless an event race is running, loads the stored settings into the controls and
 * may show an ad. Each control callback writes its change straight to LocalDB. Hide resumes the
 * game, applies the chosen quality, saves and sets the frame rate. The Exit and Restart buttons
 * also deactivate the whole UI root and the map camera before sending their message.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseDlg : BasePopupUI
{
	public Transform settingContent;
	public Transform helpContent;

	public Slider musicSlider;
	public Slider soundSlider;
	public Toggle blurToggle;
	public Toggle shockToggle;
	public RectTransform musicHandle;
	public RectTransform soundHandle;

	public Toggle highQualityToggle;
	public Toggle mediumQualityToggle;

	public override void show (System.Action showCompleteEvent = null, object data = null)
	{
		base.show (showCompleteEvent, data);
		if(!XGlobal.eventRacing){
			GameUI.instance.pauseGame ();
		}
		// Both slider handles get the music handle's y with x = -9 before init assigns the slider
		// values.
		Vector2 handlePos = musicHandle.anchoredPosition;
		handlePos.x = -9;
		musicHandle.anchoredPosition = handlePos;
		soundHandle.anchoredPosition = handlePos;
		init ();

		if (!LocalDB.hasFreeAd) {
			RiseSdk.Instance.ShowAd ("pause");
		}
		// The restart button is hidden during event races.
		trans.Find ("BtnRestart").gameObject.SetActive (!XGlobal.eventRacing);

		XGlobal.instance.setUMPage (XGlobal.UM_PAGE.PauseGame);
	}
	
	public override void hide (System.Action hideCompleteEvent = null)
	{
		base.hide (hideCompleteEvent);
		GameUI.instance.resumeGame ();

		//revert quality settngs
		if (LocalDB.isHighQuality ()) {
			// High quality renders at 90% resolution without antialiasing, otherwise 50% with 4x
			// antialiasing; for example 1920x1080 becomes 1728x972 or 960x540, and the int cast
			// truncates fractions.
			Screen.SetResolution ((int)(XGlobal.screenW * 0.9f), (int)(XGlobal.screenH * 0.9f), true);
			QualitySettings.antiAliasing = 0;
		} else {
			Screen.SetResolution ((int)(XGlobal.screenW * 0.5f), (int)(XGlobal.screenH * 0.5f), true);
			QualitySettings.antiAliasing = 4;
		}
		
		LocalDB.saveAudioSet ();
		LocalDB.save ();
		// Applied on every hide, whatever the rate was before the pause.
		Application.targetFrameRate = 30;
	}
	
	public void onClick(GameObject obj){
		switch (obj.name) {
			case "BtnExit":
				hide();
				// Deactivating the root hides the entire UI tree this dialog belongs to, not just
				// the popup.
				transform.root.gameObject.SetActive(false);
				RaceScene.instance.setMapCamState(false);
				MsgFacade.sendMsg(MsgFacade.MsgType.BackToGarage, null, null);
				break;
				
			case "BtnRestart":
				hide();
				transform.root.gameObject.SetActive(false);
				RaceScene.instance.setMapCamState(false);
				MsgFacade.sendMsg(MsgFacade.MsgType.RestartGame, null, null);
				break;
				
			case "BtnContinue":
				hide ();
				break;
		}
	}

	private void init(){
		musicSlider.value = LocalDB.musicVolume;
		soundSlider.value = LocalDB.soundVolume;
		blurToggle.isOn = LocalDB.blurState;
		shockToggle.isOn = LocalDB.shockState;

		bool hq = LocalDB.isHighQuality ();
		// The two toggles are set as opposites, and each one's callback writes the same flag, so
		// either toggle alone decides the quality.
		highQualityToggle.isOn = hq;
		mediumQualityToggle.isOn = !hq;
	}

	public void musicValueChange(float value){
		LocalDB.updateMusicVol (value);
		AudioPlayer.Instance.setMusicVolume (value);
	}
	
	public void soundValueChange(float value){
		LocalDB.updateSoundVol (value);
		AudioPlayer.Instance.setSoundVolume (value);
	}

	public void blurValueChange(bool state){
		LocalDB.updateBlurState (state);
	}

	public void shockValueChange(bool state){
		LocalDB.updateShockState (state);
	}

	public void highQualityValueChange(bool state){
		LocalDB.updateHighQuality (state);
	}

	public void mediumQualityValueChange(bool state){
		LocalDB.updateHighQuality (!state);
	}

	public override void HideAnimationEnd ()
	{
		base.HideAnimationEnd ();
	}
}
