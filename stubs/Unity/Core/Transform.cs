// Stand-in for the Unity engine (UnityEngine.Transform): the hierarchy (parent, children, Find by path)
// and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get { return m_parent; } set { SetParent(value); } }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if ((object)m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p;
			if ((object)p != null) p.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = (object)p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			Engine.SyncTree(m_gameObject);
		}

		// Puts another transform (a RectTransform) in this one's place in the hierarchy.
		internal void ReplaceWith(Transform t)
		{
			t.m_localPosition = m_localPosition;
			t.m_localRotation = m_localRotation;
			t.m_localScale = m_localScale;
			t.m_parent = m_parent;
			if ((object)m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = t;
			t.m_children = m_children;
			foreach (Transform c in m_children) c.m_parent = t;
			GameObject go = m_gameObject;
			go.m_components.Remove(this);
			go.AttachTransform(t);
			m_destroyed = true;
		}

		public Transform root { get { return (object)m_parent == null ? this : m_parent.root; } }

		public int childCount { get { return m_children.Count; } }

		/// <summary>
		/// Out of range, the List here throws ArgumentOutOfRangeException, while Unity throws a
		/// UnityException that says the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.m_children.Find(c => c.name == part);
				if ((object)t == null) return null;
			}
			return t;
		}

		/// <summary>
		/// This walks a copy of the children, so reparenting inside a foreach skips none of them,
		/// while Unity's enumerator reads the live child list by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }

		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale { get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 s = m_localScale;
				Matrix4x4 local = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f / s.x, 1f / s.y, 1f / s.z))
					* Matrix4x4.Rotate(Quaternion.Inverse(m_localRotation)) * Matrix4x4.TRS(-m_localPosition, Quaternion.identity, Vector3.one);
				return (object)m_parent == null ? local : local * m_parent.worldToLocalMatrix;
			}
		}

		/// <summary>
		/// The point is built from the world rotation and lossyScale, not from localToWorldMatrix
		/// as Unity does, so under rotated parents with non-uniform scale the result can differ
		/// from Unity's.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }
	}
}
