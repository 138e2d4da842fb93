// Stand-in for the Unity engine (UnityEngine.Screen, QualitySettings, SystemInfo, Input): the device, settable by the host.
namespace UnityEngine
{
	public class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}

	public class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
	}

	public class Input
	{
		public static Vector3 acceleration { get; set; }
	}
}
