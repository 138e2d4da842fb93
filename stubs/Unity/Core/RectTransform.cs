// Stand-in for the Unity engine (UnityEngine.RectTransform): anchoredPosition is the local x/y (anchors and
// pivot at the centre), sizeDelta is the size, rect is that size around the pivot.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

		public Rect rect { get { return new Rect(-m_sizeDelta.x * 0.5f, -m_sizeDelta.y * 0.5f, m_sizeDelta.x, m_sizeDelta.y); } }
	}
}
