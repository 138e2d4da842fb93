/*
 * Track trigger that, the first time the player's car touches it, stores its guide type in the
 * shared curGuideType and asks GameUI to show that guide.
 */
using UnityEngine;

public class GuideItem : MonoBehaviour
{
    public static bool forceGuiding = false;
    public static GuideType curGuideType = GuideType.None;
    public enum GuideType
    {
        None = 0,
        GuideEnd = 1,
        SelectControl,
        Direction,
        Nitro1,
        Nitro2,
        Brake,
        Drift,
        Null,
    }
    public GuideType guideType = GuideType.None;
    bool hittedCar = false;

    void Awake()
    {
        hittedCar = false;
        forceGuiding = false;
        curGuideType = GuideType.None;
        enabled = false;
    }

    void OnTriggerEnter(Collider col)
    {
        // Each instance fires at most once; later contacts return here.
        if (hittedCar)
        {
            return;
        }
        // Comparing the root lets a hit on any child collider of the car count.
        Transform root = col.transform.root;
        if (root == RaceScene.instance.playerCarEngine.trans)
        {
            hittedCar = true;
            curGuideType = guideType;
            GameUI.instance.showGuide(guideType);
        }

    }
}
