/*
 * Settings popup that loads audio, effect and quality preferences from LocalDB into its sliders
 * and toggles when shown. It writes each change back to LocalDB as it happens and saves when
 * hidden. Volume changes also go to AudioPlayer at once, so they are heard while dragging.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingDlg : BasePopupUI {

    public Slider musicSlider;
    public Slider soundSlider;

    public Toggle blurToggle;
    public Toggle shockToggle;

    public Toggle highQualityToggle;
    public Toggle mediumQualityToggle;

    public RectTransform musicHandle;
    public RectTransform soundHandle;

    public override void show(System.Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);
        
        // Both handles get the same x of -9, and the sound handle also takes the music handle's y,
        // before init sets the slider values.
        Vector2 pos = musicHandle.anchoredPosition;
        pos.x = -9f;
        musicHandle.anchoredPosition = pos;
        soundHandle.anchoredPosition = pos;

        init();
    }

    public override void hide(System.Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);

        // The audio settings are stored first, then LocalDB.save is called to store the whole set.
        LocalDB.saveAudioSet();
        LocalDB.save();
    }

    public void onClick (GameObject obj) {
        switch (obj.name) {
        case "Btn-Close":
            hide();
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// init local state.
    /// </summary>
    private void init () {
        musicSlider.value = LocalDB.musicVolume;
        soundSlider.value = LocalDB.soundVolume;
        blurToggle.isOn = LocalDB.blurState;
        shockToggle.isOn = LocalDB.shockState;

        // One stored flag drives both quality toggles, so exactly one of them starts on.
        highQualityToggle.isOn = LocalDB.isHighQuality();
        mediumQualityToggle.isOn = !LocalDB.isHighQuality();
    }

    public void musicValueChange (float value) {
        LocalDB.updateMusicVol(value);
        AudioPlayer.Instance.setMusicVolume(value);
    }

    public void soundValueChange (float value) {
        LocalDB.updateSoundVol(value);
        AudioPlayer.Instance.setSoundVolume(value);
    }

    public void blurValueChange (bool state) {
        LocalDB.updateBlurState(state);
    }

    public void shockValueChange (bool state) {
        LocalDB.updateShockState(state);
    }

    public void highQualityValueChange (bool state) {
        LocalDB.updateHighQuality(state);
    }

    public void mediumQualityValueChange (bool state) {
        // The medium toggle writes the inverted state: turning it on stores high quality as false.
        LocalDB.updateHighQuality(!state);
    }

    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();
    }
}
