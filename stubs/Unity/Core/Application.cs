// Stand-in for the Unity engine (UnityEngine.Application): play state, frame rate, scene loading through the
// scenes the host registers (Host.RegisterScene), Quit sets Host.quitRequested.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Application
	{
		internal static Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
		internal static List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static string s_loadedLevelName = "";

		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName { get { return s_loadedLevelName; } }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		public static void Quit() { Host.quitRequested = true; }

		// At the end of a frame: drops the old scene's roots (but DontDestroyOnLoad ones) and builds the new one.
		internal static void RunPendingLoads()
		{
			while (pendingLoads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				Engine.DestroyRoots(false);
				System.Action build;
				if (scenes.TryGetValue(load.Key, out build)) build();
				else Debug.LogError("Scene '" + load.Key + "' couldn't be loaded: it is not registered with the host.");
				s_loadedLevelName = load.Key;
				load.Value.m_isDone = true;
			}
		}

		internal static void Reset()
		{
			scenes.Clear();
			pendingLoads.Clear();
			s_loadedLevelName = "";
			targetFrameRate = -1;
		}
	}
}
