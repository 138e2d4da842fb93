// Stand-in for the Unity engine (UnityEngine.Coroutine and yield instructions): a coroutine runs a stack of
// IEnumerators; what it yields decides when the Engine resumes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		public bool isDone { get { return m_isDone; } }
		/// <summary>
		/// In this stub progress is only 0 or 1. In Unity it moves through values in between while
		/// the load runs.
		/// </summary>
		public float progress { get { return m_isDone ? 1f : 0f; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitOn;
		int waitFrame;
		float waitUntil;
		internal int waitFixedStep = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool waitsForFixedUpdate { get { return waitOn is WaitForFixedUpdate; } }

		// Whether the coroutine may be stepped in the frame's coroutine pass.
		internal bool Ready()
		{
			if (waitOn is WaitForFixedUpdate || Time.frameCount <= waitFrame) return false;
			if (waitOn is WaitForSeconds) return Time.time + 1e-4f >= waitUntil;
			if (waitOn is Coroutine) return ((Coroutine)waitOn).done;
			if (waitOn != null) return IsDone(waitOn);
			return true;
		}

		static bool IsDone(object o)
		{
			PropertyInfo p = o.GetType().GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
			return p == null || (bool)p.GetValue(o);
		}

		// Runs until the next yield that waits, or to the end.
		internal void Step()
		{
			while (!done)
			{
				if (stack.Count == 0) { done = true; return; }
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (done) return;
				if (!moved) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				// In this stub, any yielded object with an isDone property is waited on until it
				// turns true. Unity does that only for its own yield instructions and waits one
				// frame for other objects.
				waitOn = y is YieldInstruction || y == null || y.GetType().GetProperty("isDone") != null ? y : null;
				waitFrame = Time.frameCount;
				waitFixedStep = Engine.fixedSteps;
				if (y is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
		}
	}
}
