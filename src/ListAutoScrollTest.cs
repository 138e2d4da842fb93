using UnityEngine;
using UnityEngine.UI;

// While enabled, scrolls the ScrollRect on this object toward cell posIdx.
public class ListAutoScrollTest : MonoBehaviour
{
	public int posIdx = 0;
	public float cellHeight = 100f;
	public float speed = 5f;

	void Update()
	{
		RectTransform content = GetComponent<ScrollRect>().content;
		Vector2 pos = content.anchoredPosition;
		pos.y = Mathf.Lerp(pos.y, posIdx * cellHeight, Mathf.Min(1f, speed * Time.deltaTime));
		content.anchoredPosition = pos;
	}
}
