// Stand-in for GoKit (Go): starts tweens and runs them each frame on scaled time
// from a hidden runner object that lives across scene loads.
using System.Collections.Generic;
using UnityEngine;

public static class Go
{
	static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	static GoKitRunner runner;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (runner == null) {
			// first use, or the runner was destroyed (e.g. Host.Clear): start afresh
			tweens.Clear();
			GameObject go = new GameObject("GoKitRunner");
			Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<GoKitRunner>();
		}
		GoTween tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	public static void killAllTweensWithTarget(object target)
	{
		tweens.RemoveAll(t => t.target == target);
	}

	internal static void update(float deltaTime)
	{
		foreach (AbstractGoTween tween in tweens.ToArray()) {
			if (!tweens.Contains(tween)) {
				continue;
			}
			Object unityTarget = tween.target as Object;
			if (tween.target is Object && unityTarget == null) {
				tweens.Remove(tween);
				continue;
			}
			if (tween.update(deltaTime)) {
				tweens.Remove(tween);
				tween.complete();
			}
		}
	}
}

class GoKitRunner : MonoBehaviour
{
	void Update()
	{
		Go.update(Time.deltaTime);
	}
}
