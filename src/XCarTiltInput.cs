/*
 * Turns the device's sideways tilt into left and right steering values each frame, writing into
 * two other XCarInput components rather than into its own value. Tilt beyond a small dead zone
 * drives one side and zeroes the other, clamped to that side's maxValue. While a forced guide is
 * running, steering stays at zero until the guide reaches the Direction step. From then on, a tilt
 * dismisses the guide; at the Drift step it does so only while the player's brake is held.
 */
using UnityEngine;

public class XCarTiltInput : XCarInput {

    public XCarInput leftInput;
    public XCarInput rightInput;
    /// <summary>
    /// Multiplier from tilt to input, not a time rate: acceleration.x of 0.3 gives 0.6, while 0.8
    /// gives 1.6 and is clamped to maxValue, 1.0 by default.
    /// </summary>
    public float deltaPerSecond = 2f;
    public bool simulate = true;

    bool leftDown;
    bool rightDown;

    void Update()
    {
        if (GuideItem.forceGuiding)
        {
            // Relies on the enum's declared order: every guide step declared before Direction
            // keeps both steering values at zero whatever the tilt.
            if (GuideItem.curGuideType < GuideItem.GuideType.Direction)
            {
                this.leftInput.inputValue = 0f;
                this.rightInput.inputValue = 0f;
            }
            else
            {
                // The band from -0.05 to 0.05 is a dead zone, so a resting or slightly uneven
                // device produces no steering.
                if (Input.acceleration.x > 0.05f)
                {
                    this.rightInput.inputValue = Input.acceleration.x * deltaPerSecond;
                    if (this.rightInput.inputValue > this.rightInput.maxValue)
                    {
                        this.rightInput.inputValue = this.rightInput.maxValue;
                    }
                    this.leftInput.inputValue = 0f;
                    if (GuideItem.curGuideType == GuideItem.GuideType.Direction)
                    {
                        GameUI.instance.hideGuide();
                    }
                    else if (GuideItem.curGuideType == GuideItem.GuideType.Drift && RaceScene.instance.playerCarEngine.inputBrake.pressed)
                    {
                        GameUI.instance.hideGuide();
                    }
                }
                else if (Input.acceleration.x < -0.05f)
                {
                    this.leftInput.inputValue = -Input.acceleration.x * deltaPerSecond;
                    if (this.leftInput.inputValue > this.leftInput.maxValue)
                    {
                        this.leftInput.inputValue = this.leftInput.maxValue;
                    }
                    this.rightInput.inputValue = 0f;
                    if (GuideItem.curGuideType == GuideItem.GuideType.Direction)
                    {
                        GameUI.instance.hideGuide();
                    }
                    else if (GuideItem.curGuideType == GuideItem.GuideType.Drift && RaceScene.instance.playerCarEngine.inputBrake.pressed)
                    {
                        GameUI.instance.hideGuide();
                    }
                }
                else
                {
                    this.leftInput.inputValue = 0f;
                    this.rightInput.inputValue = 0f;
                }
            }
        }
        else if (Input.acceleration.x > 0.05f)
        {
            this.rightInput.inputValue = Input.acceleration.x * deltaPerSecond;
            if (this.rightInput.inputValue > this.rightInput.maxValue)
            {
                this.rightInput.inputValue = this.rightInput.maxValue;
            }
            this.leftInput.inputValue = 0f;
        }
        else if (Input.acceleration.x < -0.05f)
        {
            this.leftInput.inputValue = -Input.acceleration.x * deltaPerSecond;
            if (this.leftInput.inputValue > this.leftInput.maxValue)
            {
                this.leftInput.inputValue = this.leftInput.maxValue;
            }
            this.rightInput.inputValue = 0f;
        }
        else
        {
            this.leftInput.inputValue = 0f;
            this.rightInput.inputValue = 0f;
        }
    }
}
