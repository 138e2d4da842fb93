/*
 * Keeps one persistent flag overlay that show displays for a number of seconds, after which Update
 * hides it and runs the callback once; a time of 0 or less never hides it automatically.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlagMask : MonoBehaviour
{
	public static FlagMask instance;
	public GameObject flagObj;
	private System.Action hideEvent;
	private float showTime = -1;

	void Awake()
	{
		// A second copy destroys itself, so the first instance survives scene loads.
		if (instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
		showTime = -1;
		hide();
	}

	void Update()
	{
		if (showTime > 0)
		{
			showTime -= Time.deltaTime;
			if (showTime < Time.deltaTime * 0.1f)
			{
				hide();
				if (hideEvent != null)
				{
					hideEvent();
					hideEvent = null;
				}
			}
		}
	}
	
	public void show(float time, System.Action hideEvent)
	{
		gameObject.SetActive(true);
		flagObj.SetActive(true);
		this.showTime = time;
		this.hideEvent = hideEvent;
	}
	
	public void hide()
	{
		gameObject.SetActive(false);
		flagObj.SetActive(false);
	}
}
