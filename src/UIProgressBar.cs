/*
 * Shows a value by resizing the fill image's width. Awake records the full width as maxSize and a
 * speed at which a full sweep takes maxDuration seconds. The Value setter clamps the value,
 * converts it to a target width and starts a coroutine that moves toward it each fixed step.
 * setValueNoTween jumps straight to the width and recolors the fill. For example, with maxSize 300
 * and maxDuration 0.7 the speed is about 428.6 units per second, and Value 0.5 with MaxValue 1
 * targets 150.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIProgressBar : MonoBehaviour
{
    public Image imgFill;
    private RectTransform valueTransform;
    private Coroutine co;

    private float maxSize = 0.0f;

	public float maxDuration = 0.7f;
    private float changeSpeed = 0.0f;

    private float maxValue_ = 1.0f;    // 最大值，默认为1

    public float MaxValue {
		get { return maxValue_; }
		set { maxValue_ = value; }
	}

	void Awake()
	{
		valueTransform = imgFill.rectTransform;
		maxSize = imgFill.rectTransform.sizeDelta.x;

		// A constant speed means small changes finish sooner than maxDuration.
		changeSpeed = maxSize / maxDuration;

		// 开场动画去掉，每次自动滑动
		valueTransform.sizeDelta = new Vector2(progSize, valueTransform.sizeDelta.y);
	}

    private float progValue = 0.0f;     // 当前进度条值
    /// <summary>
    /// 设置进度条当前值，内部会自动计算进度条大小
    /// </summary>
    public float Value
    {
        get { return progValue; }
        set {
            float oldValue = progSize;
            progValue = Mathf.Clamp(value, 0.0f, maxValue_);
            progSize = valueToSize(progValue);

            // The animation restarts only when the target width actually changes.
            if (!XUtils.Tools.FloatEqual(progSize, oldValue, 0.0001f)) {
                if (co != null) { StopCoroutine(co); }
                // The animation is skipped while the object is inactive, and the displayed width
                // stays where it was.
                if (gameObject.activeInHierarchy) {
                    co = StartCoroutine(CoChangeValue());
                }
            }
        }
    }

    private float progSize = 0.0f;
    /// <summary>
    /// 逐渐更改进度条显示值从当前到目标值，需外部自行等待
    /// </summary>
    IEnumerator CoChangeValue()
    {
        Vector2 moveTemp = valueTransform.sizeDelta;
        float cur = moveTemp.x;

        while (!XUtils.Tools.FloatEqual(cur, progSize, 0.0001f))
        {
            cur = Mathf.MoveTowards(cur, progSize, changeSpeed * Time.fixedDeltaTime);
            valueTransform.sizeDelta = new Vector2(cur, valueTransform.sizeDelta.y);

            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// 将进度值转换为进度条具体大小
    /// </summary>
    private float valueToSize(float value)
    {
        // Maps 0 to MaxValue onto 0 to maxSize; for example, value 3 with MaxValue 4 and maxSize
        // 200 gives 150.
        return maxSize * value / maxValue_;
    }

    /// <summary>
    /// 插入指定进度值，无插值
    /// </summary>
    public void setValueNoTween(float value, bool updateColor = false)
    {
        if (co != null) { StopCoroutine(co); }
        progValue = Mathf.Clamp(value, 0.0f, maxValue_);
        progSize = valueToSize(progValue);
        valueTransform.sizeDelta = new Vector2(progSize, valueTransform.sizeDelta.y);
        // Color thresholds are strict: a ratio of 0.6 is green, 0.4 is orange, and 0.3 or lower is
        // red.
        float ratio = progValue / maxValue_;
        if (ratio > 0.5f)
        {
            imgFill.color = Color.green;
        }
        else if (ratio > 0.3f)
        {
            imgFill.color = new Color(1, 0.5f, 0f, 1);
        }
        else
        {
            imgFill.color = Color.red;
        }
    }
}
