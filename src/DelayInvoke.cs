/*
 * Runs an action after a delay in seconds, using coroutines on one lazily created object that
 * survives scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayInvoke : MonoBehaviour
{
    private static bool hasInit = false;
    private static DelayInvoke instance;

    private void Awake()
    {
        this.enabled = false;
        instance = this;
    }

    public static void delayDo(Action action, float delayTime)
    {
        if (!hasInit)
        {
            hasInit = true;

            var go = new GameObject("DelayInvoke");
            go.AddComponent<DelayInvoke>();
            DontDestroyOnLoad(go);
        }

        // AddComponent runs Awake at once, so instance is already set here. WaitForSeconds uses
        // scaled time, so a time scale of zero holds the action back.
        instance.StartCoroutine(start(action, delayTime));
    }
    public static IEnumerator start(Action action, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        if (action != null)
        {
            action();
        }
    }
}
