using UnityEngine;

// A cell of a LoopVerticalScrollRect: told which row it shows.
public class ScrollCellCallBack : MonoBehaviour
{
	public virtual void ScrollCellIndex(int idx)
	{
	}
}
