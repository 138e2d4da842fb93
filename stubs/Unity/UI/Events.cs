// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// Runtime listeners only; Unity also invokes persistent, Inspector-set listeners.
	/// </summary>
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() { listeners.Clear(); }

		// A copy, so that a listener may add or remove listeners while the event runs.
		internal Delegate[] Snapshot() { return listeners.ToArray(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }

		public void Invoke()
		{
			foreach (Delegate d in Snapshot())
				((UnityAction)d)();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Snapshot())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
