/*
 * Fades the alpha of the attached UI graphic from start to end each time it is enabled, then
 * disables itself until enabled again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using XUtils;

public class UIFadeImage : MonoBehaviour {

    //Graphic is the script in UI,like image and text.
    //MaskableGraphic is a subclass of the Graphic.
    private MaskableGraphic graph;

    //set the value
    public float start;
    public float end = 1.0F;
    private float curValue;
    public float speed = 10f;

    Coroutine co;

    void Awake () {
        graph = GetComponent<MaskableGraphic>();
    }

    void OnEnable () {
        Play();
    }

    //这里分开写是为了方便带参数的调用。修改开始数值和结束数值，在进行协程的调用
    public void Play () {
        // Stopping the running fade first keeps two coroutines from writing alpha at once.
        if (co != null) {
            StopCoroutine(co);
        }
        co = StartCoroutine(CoPlay());
    }

    IEnumerator CoPlay () {
        // Alpha restarts from start on every play, not from its current value.
        curValue = start;
        // Steps toward end once per fixed update until within 0.0001, after which alpha is set to
        // end exactly.
        while (!XUtils.Tools.FloatEqual(curValue, end, .0001f)) {
            curValue = iTween.FloatUpdate(curValue, end, speed);

            Color graphColor = graph.color;
            graphColor.a = curValue;
            graph.color = graphColor;

            yield return new WaitForFixedUpdate();
        }
        curValue = end;
        Color c = graph.color;
        c.a = curValue;
        graph.color = c;

        enabled = false;
        co = null;
    }
}
