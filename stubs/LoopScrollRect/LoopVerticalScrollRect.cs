// Stand-in for LoopScrollRect (LoopVerticalScrollRect): a ScrollRect that fills its
// content with one copy of a cell template per index and tells each cell its index.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoopVerticalScrollRect : ScrollRect
{
	public GameObject cellPrefab;
	public int totalCount;
	readonly List<GameObject> cells = new List<GameObject>();

	public void RefillCells()
	{
		cells.RemoveAll(c => c == null);
		while (cells.Count > Mathf.Max(totalCount, 0)) {
			Destroy(cells[cells.Count - 1]);
			cells.RemoveAt(cells.Count - 1);
		}
		for (int i = 0; i < totalCount; i++) {
			if (i == cells.Count) {
				cells.Add(Instantiate(cellPrefab, content));
			}
			GameObject cell = cells[i];
			cell.SetActive(true);
			RectTransform rt = cell.transform as RectTransform;
			if (rt != null) {
				rt.anchoredPosition = new Vector2(0f, -i * rt.sizeDelta.y);
			}
			cell.SendMessage("ScrollCellIndex", i);
		}
	}
}
