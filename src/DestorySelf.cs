/*
 * Destroys its own GameObject destorySelfTime seconds after Start begins.
 */
using UnityEngine;
using System.Collections;

public class DestorySelf : MonoBehaviour
{
	public float destorySelfTime = 1.0f;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(destorySelfTime);
		Destroy(this.gameObject);
	}
}
