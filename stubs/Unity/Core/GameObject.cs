// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation (Awake/OnEnable/OnDisable
// cascading down the tree), tags, lookup and SendMessage. Every GameObject joins the Engine registry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_dontDestroy;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			m_name = name;
			AttachTransform(new Transform());
			Engine.objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool bare) { m_name = name; }

		internal void AttachTransform(Transform t)
		{
			t.m_gameObject = this;
			m_transform = t;
			m_components.Insert(0, t);
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get { return m_activeSelf && ((object)m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
		/// its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed) return;
			m_activeSelf = value;
			Engine.SyncTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(m_transform is RectTransform)) m_transform.ReplaceWith(new RectTransform());
				return m_transform;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null) mb.SyncState();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (c && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return ComponentsOf(typeof(T)).ConvertAll(c => (T)(object)c).ToArray(); }

		internal List<Component> ComponentsOf(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in m_components) if (c && type.IsInstanceOfType(c)) found.Add(c);
			return found;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.Subtree(this))
				if (includeInactive || go.activeInHierarchy)
					foreach (Component c in go.ComponentsOf(typeof(T))) found.Add((T)(object)c);
			return found.ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws.
			foreach (GameObject go in Engine.objects) if (go && go.activeInHierarchy && go.tag == tag) return go;
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb && Engine.Call(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
