// Stand-in for the Unity engine (UnityEngine.LineRenderer, Animator, Collider, BoxCollider, GUI, GUIContent): plain records.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public Vector3 GetPosition(int index) { return positions[index]; }
	}

	public class Animator : Behaviour
	{
		public void Play(string stateName) { }
	}

	public class Collider : Component { }

	public class BoxCollider : Collider { }

	public class GUIContent
	{
		public string text;

		public GUIContent(string text) { this.text = text; }
	}

	public static class GUI
	{
		// True when the host queued a click on a button with this text.
		public static bool Button(Rect position, string text) { return Host.TakeGuiClick(text); }
		public static bool Button(Rect position, GUIContent content) { return Host.TakeGuiClick(content.text); }
		public static void DrawTexture(Rect position, Texture image) { }
	}
}
