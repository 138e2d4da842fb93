/*
 * Groups four public progress bar references, one for each car statistic.
 */
using UnityEngine;

public class UICarArgumentPanel : MonoBehaviour {

    public UIProgressBar topSpd;
    public UIProgressBar acc;
    public UIProgressBar nosSpd;
    public UIProgressBar handle;
}
