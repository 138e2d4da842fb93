// Stand-in for the Unity engine (UnityEngine.UI.ScrollRect): holds the scrolled content.
namespace UnityEngine.UI
{
	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content { get; set; }
	}
}
