/*
 * Plays one randomly chosen sound from a list each time the object is enabled, either at once or
 * after delayTime seconds.
 */
using UnityEngine;

public class UIActiveSound : MonoBehaviour {

    public string[] activeSoundNames;

    public float delayTime = -1;

    private int randSoundIdx = -1;

    void OnEnable () {
        if (activeSoundNames.Length > 0) {
            if (delayTime > 0) {
                StartCoroutine(DelayInvoke.start(() => {
                    // Checked when the delay ends, so a component disabled in the meantime plays
                    // nothing.
                    if (enabled) {
                        // Random.Range with ints excludes the maximum: three names give index 0, 1
                        // or 2.
                        randSoundIdx = Random.Range(0, activeSoundNames.Length);
                        AudioPlayer.Instance.playSound(activeSoundNames[randSoundIdx]);
                    }
                }, delayTime));
            } else {
                randSoundIdx = Random.Range(0, activeSoundNames.Length);
                AudioPlayer.Instance.playSound(activeSoundNames[randSoundIdx]);
            }
        }
    }

    void OnDisable () {
        randSoundIdx = -1;
    }
}
