/*
 * Helpers with no state: a tolerance compare, two clock texts from milliseconds, and copies of a
 * prefab placed under a parent.
 */
using UnityEngine;

namespace XUtils
{
	// Small helpers: float compare, time texts, placing copies of UI items.
	public static class Tools
	{
		public static bool FloatEqual(float a, float b, float precision)
		{
			// The test is strict, so a difference equal to precision counts as unequal.
			return Mathf.Abs(a - b) < precision;
		}

		// ms -> "mm:ss:cc" (cc: hundredths of a second)
		public static string convertToMinuteTime(int ms)
		{
			// Example: 125678 ms gives 2, 125 % 60 = 5 and 12567 % 100 = 67, so "02:05:67".
			// Minutes never wrap at an hour.
			return string.Format("{0:00}:{1:00}:{2:00}", ms / 60000, ms / 1000 % 60, ms / 10 % 100);
		}

		// ms -> "hh:mm:ss"
		public static string convertToHourTime(int ms)
		{
			int sec = ms / 1000;
			// Example: 3725000 ms is 3725 s, so "01:02:05". Hours never wrap at a day.
			return string.Format("{0:00}:{1:00}:{2:00}", sec / 3600, sec / 60 % 60, sec % 60);
		}

		public static RectTransform InstantiateRectTransform(RectTransform original, Transform parent, Vector2 anchoredPos, Vector3 localScale)
		{
			RectTransform rt = Object.Instantiate(original, parent);
			rt.anchoredPosition = anchoredPos;
			rt.localScale = localScale;
			return rt;
		}

		public static GameObject Instantiate(GameObject original, Transform parent, Vector3 localPos)
		{
			GameObject obj = Object.Instantiate(original, parent);
			obj.transform.localPosition = localPos;
			return obj;
		}
	}
}
