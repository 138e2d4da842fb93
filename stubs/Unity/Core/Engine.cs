// Stand-in for the Unity engine's player loop internals (no Unity API): the registry of GameObjects, message
// calls by name, running coroutines, deferred destroys and pending scene loads. Host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int fixedSteps;
		static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		// Finds a message method by name on the most derived type that declares one, whatever its visibility.
		static MethodInfo Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethod) { m = mi; break; }
			methods[key] = m;
			return m;
		}

		// Calls the message method; an IEnumerator it returns runs as a coroutine. Exceptions are logged, as Unity does.
		internal static bool Call(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
			try
			{
				IEnumerator routine = m.Invoke(mb, args) as IEnumerator;
				if (routine != null) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static void Broadcast(string name, Func<MonoBehaviour, bool> when)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb && mb.enabled && go.activeInHierarchy && when(mb)) Call(mb, name);
				}
			}
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(root.m_transform, list);
			return list;
		}

		static void AddSubtree(Transform t, List<GameObject> list)
		{
			list.Add(t.m_gameObject);
			foreach (Transform c in t.m_children) AddSubtree(c, list);
		}

		// After an activation or parent change: Awake/OnEnable/OnDisable down the tree as each object now stands.
		internal static void SyncTree(GameObject root)
		{
			foreach (GameObject go in Subtree(root))
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null) mb.SyncState();
				}
		}

		internal static void RunCoroutines(bool fixedStep)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (fixedStep ? co.waitsForFixedUpdate && co.waitFixedStep < fixedSteps : co.Ready()) co.Step();
			}
			coroutines.RemoveAll(co => co.done);
		}

		internal static void QueueDestroy(Object obj, float at)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));
		}

		internal static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> e in destroyQueue.ToArray())
				if (Time.time + 1e-4f >= e.Value)
				{
					destroyQueue.Remove(e);
					if (e.Key) DestroyNow(e.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if ((object)go != null) { DestroyObject(go); return; }
			Component c = obj as Component;
			if ((object)c == null) { obj.m_destroyed = true; return; }
			// Destroying a Transform here removes its whole GameObject, while Unity refuses and
			// logs an error asking for Destroy on the GameObject instead.
			if (c is Transform) { DestroyObject(c.m_gameObject); return; }
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null) Teardown(mb);
			c.m_gameObject.m_components.Remove(c);
			c.m_destroyed = true;
		}

		static void Teardown(MonoBehaviour mb)
		{
			if (mb.m_enableSent) { mb.m_enableSent = false; Call(mb, "OnDisable"); }
			if (mb.m_awoken) Call(mb, "OnDestroy");
			mb.StopAllCoroutines();
		}

		static void DestroyObject(GameObject root)
		{
			if (root.m_destroyed) return;
			List<GameObject> tree = Subtree(root);
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray())
					if (c is MonoBehaviour) Teardown((MonoBehaviour)c);
			Transform parent = root.m_transform.m_parent;
			if ((object)parent != null) parent.m_children.Remove(root.m_transform);
			foreach (GameObject go in tree)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components) c.m_destroyed = true;
				objects.Remove(go);
			}
		}

		// Destroys every root object (but those kept across loads, unless all) at once.
		internal static void DestroyRoots(bool all)
		{
			foreach (GameObject go in objects.ToArray())
				if (go && (object)go.m_transform.m_parent == null && (all || !go.m_dontDestroy)) DestroyObject(go);
		}

		internal static void Reset()
		{
			DestroyRoots(true);
			objects.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			fixedSteps = 0;
		}
	}
}
