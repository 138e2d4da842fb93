// Stand-in only (no Unity API): the host that plays the engine's part. Runs frames in Unity's order, keeps
// the registered scenes and resources, queues GUI clicks, clears everything between tests and builds
// GameObject trees from paths such as "BG/Player/Name:Text" or "!WaitMask".
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		public static bool quitRequested;
		public static int prefsSaveCount;
		static double fixedTimeLeft;
		static List<string> guiClicks = new List<string>();
		static Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		public static void Frame(float dt = 0.02f)
		{
			Time.s_frameCount++;
			Time.s_unscaledDeltaTime = dt;
			Time.s_deltaTime = dt * Time.timeScale;
			Time.s_unscaledTime += dt;
			Time.s_time += Time.s_deltaTime;

			Engine.Broadcast("Start", mb => { if (mb.m_started || !mb.m_awoken) return false; mb.m_started = true; return true; });
			// Nothing caps the fixed steps one long frame can run here; Unity limits a frame's
			// time to Time.maximumDeltaTime, a third of a second by default.
			fixedTimeLeft += Time.s_deltaTime;
			while (fixedTimeLeft + 1e-6 >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				fixedTimeLeft -= Time.fixedDeltaTime;
				Time.s_deltaTime = Time.fixedDeltaTime;
				Engine.Broadcast("FixedUpdate", mb => mb.m_started);
				Engine.fixedSteps++;
				Engine.RunCoroutines(true);
			}
			Time.s_deltaTime = dt * Time.timeScale;
			Engine.Broadcast("Update", mb => mb.m_started);
			Engine.RunCoroutines(false);
			Engine.Broadcast("LateUpdate", mb => mb.m_started);
			Engine.Broadcast("OnGUI", mb => mb.m_started);
			Engine.RunDestroys();
			Application.RunPendingLoads();
		}

		public static void Frames(int count, float dt = 0.02f)
		{
			for (int i = 0; i < count; i++) Frame(dt);
		}

		// Runs frames for the given unscaled time.
		public static void RunFor(float seconds, float dt = 0.02f)
		{
			float end = Time.s_unscaledTime + seconds - dt * 0.5f;
			while (Time.s_unscaledTime < end) Frame(dt);
		}

		public static void RegisterScene(string name, Action build) { Application.scenes[name] = build; }

		// A registered GameObject is an asset: it leaves the scene (no messages, not found, kept across loads).
		public static void RegisterResource(string path, Object asset)
		{
			Resources.assets[path] = asset;
			GameObject go = asset as GameObject;
			if ((object)go == null && asset is Component) go = ((Component)asset).gameObject;
			if ((object)go != null) foreach (GameObject o in Engine.Subtree(go)) Engine.objects.Remove(o);
		}

		public static void QueueGuiClick(string text) { guiClicks.Add(text); }

		public static bool TakeGuiClick(string text) { return guiClicks.Remove(text); }

		public static void Clear()
		{
			Engine.Reset();
			Application.Reset();
			Resources.assets.Clear();
			PlayerPrefs.DeleteAll();
			prefsSaveCount = 0;
			Time.Reset();
			fixedTimeLeft = 0;
			Input.acceleration = Vector3.zero;
			Screen.width = 1280;
			Screen.height = 720;
			QualitySettings.antiAliasing = 0;
			quitRequested = false;
			guiClicks.Clear();
		}

		public static GameObject Tree(string rootName, params string[] paths)
		{
			List<GameObject> created = new List<GameObject>(), toActivate = new List<GameObject>();
			return Build(Node(null, rootName, created, toActivate), paths, created, toActivate);
		}

		public static GameObject Tree(GameObject root, params string[] paths)
		{
			return Build(root, paths, new List<GameObject>(), new List<GameObject>());
		}

		// New objects hang under a held-inactive top node until all paths are built, so Awake sees the whole tree.
		static GameObject Build(GameObject root, string[] paths, List<GameObject> created, List<GameObject> toActivate)
		{
			foreach (string path in paths)
			{
				Transform cur = root.transform;
				foreach (string part in path.Split('/')) cur = Node(cur, part, created, toActivate).transform;
			}
			foreach (GameObject go in toActivate) go.SetActive(true);
			return root;
		}

		static GameObject Node(Transform parent, string part, List<GameObject> created, List<GameObject> toActivate)
		{
			string[] split = part.Split(':');
			string name = split[0].TrimStart('!');
			List<Type> types = new List<Type>();
			if (split.Length > 1)
				foreach (string typeName in split[1].Split(','))
				{
					Type t = ComponentType(typeName.Trim());
					if (t == null) throw new ArgumentException("Host.Tree: no component type named " + typeName);
					types.Add(t);
				}
			Transform found = (object)parent != null ? parent.Find(name) : null;
			GameObject go = (object)found != null ? found.gameObject : null;
			if ((object)go == null)
			{
				go = new GameObject(name);
				bool topNew = (object)parent == null || !created.Contains(parent.gameObject);
				created.Add(go);
				if (split[0].StartsWith("!") || topNew) go.SetActive(false);
				if (topNew && !split[0].StartsWith("!")) toActivate.Add(go);
				if (parent is RectTransform || types.Exists(IsUi))
					go.AddComponent<RectTransform>();
				if ((object)parent != null) go.transform.SetParent(parent, false);
			}
			foreach (Type t in types) go.AddComponent(t);
			return go;
		}

		static bool IsUi(Type t)
		{
			for (; t != null; t = t.BaseType) if (t == typeof(Canvas) || t.Namespace == "UnityEngine.UI") return true;
			return false;
		}

		static Type ComponentType(string name)
		{
			Type found;
			if (componentTypes.TryGetValue(name, out found)) return found;
			for (int pass = 0; pass < 2 && found == null; pass++)
			{
				if (pass == 1) try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type t in types)
						if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
					if (found != null) break;
				}
			}
			componentTypes[name] = found;
			return found;
		}
	}
}
