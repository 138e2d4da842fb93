using UnityEngine;

// The game's log: hands messages on to the Unity console.
public static class LogManager
{
	public static void LogInfo(string msg)
	{
		Debug.Log(msg);
	}

	public static void LogError(string msg)
	{
		Debug.LogError(msg);
	}
}
