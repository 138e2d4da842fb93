// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): message state (Awake/OnEnable/Start flags)
// and coroutines, which the Engine steps each frame.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_enableSent, m_started;

		// Brings Awake/OnEnable/OnDisable in line with the object's current active and enabled state.
		internal void SyncState()
		{
			if (m_destroyed) return;
			if (m_gameObject.activeInHierarchy && !m_awoken)
			{
				m_awoken = true;
				Engine.Call(this, "Awake");
				if (m_destroyed) return;
			}
			bool active = m_gameObject.activeInHierarchy;
			bool on = active && enabled && m_awoken;
			if (on && !m_enableSent) { m_enableSent = true; Engine.Call(this, "OnEnable"); }
			else if (!on && m_enableSent) { m_enableSent = false; Engine.Call(this, "OnDisable"); }
			if (!m_gameObject.activeInHierarchy) StopAllCoroutines();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_destroyed || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive or destroyed!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			Engine.coroutines.Add(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in Engine.coroutines) if (co.owner == this) co.done = true;
		}
	}
}
