// Stand-in for iTween: only FloatUpdate, an eased step of a value toward a target.
using UnityEngine;

public class iTween
{
	// moves current toward target by a share of the gap that grows with speed * Time.deltaTime
	public static float FloatUpdate(float current, float target, float speed)
	{
		// Unlike iTween, this step is clamped, so it never overshoots.
		return current + (target - current) * Mathf.Clamp01(speed * Time.deltaTime);
	}
}
