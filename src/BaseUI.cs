/*
 * Shows and hides a screen by setting isShow and switching the object on or off, then finishing
 * through a one-frame coroutine. playAnim stops any pending coroutine and, if the object is
 * active, starts animEnd. After one yield, animEnd calls ShowAnimationEnd or HideAnimationEnd,
 * which run the callback stored by the matching show or hide exactly once. Hiding an already
 * inactive object finishes at once, because a coroutine cannot be started on it.
 */
using UnityEngine;
using System.Collections;

// Base of the game's screens. The open/close animation is a one-frame wait that also runs at Time.timeScale 0.
public class BaseUI : MonoBehaviour
{
	[HideInInspector]
	public bool isShow = false;
	[HideInInspector]
	public bool isDelay = false;

	System.Action showCompleteEvent;
	System.Action hideCompleteEvent;
	Coroutine anim;

	public Transform trans {
		get { return transform; }
	}

	public virtual void show(System.Action showCompleteEvent = null, object data = null)
	{
		this.showCompleteEvent = showCompleteEvent;
		isShow = true;
		gameObject.SetActive(true);
		playAnim(true);
	}

	public virtual void hide(System.Action hideCompleteEvent = null)
	{
		this.hideCompleteEvent = hideCompleteEvent;
		isShow = false;
		// An inactive object cannot run the coroutine, so the hide is completed synchronously
		// here.
		if (!gameObject.activeInHierarchy) {
			HideAnimationEnd();
			return;
		}
		playAnim(false);
	}

	public virtual void ShowAnimationEnd()
	{
		System.Action action = showCompleteEvent;
		// The callback field is cleared before the call, so a callback that calls show again keeps
		// its new callback rather than losing it.
		showCompleteEvent = null;
		if (action != null) {
			action();
		}
	}

	public virtual void HideAnimationEnd()
	{
		gameObject.SetActive(false);
		System.Action action = hideCompleteEvent;
		hideCompleteEvent = null;
		if (action != null) {
			action();
		}
	}

	public void testShowAnim()
	{
		show();
	}

	public virtual void onBack()
	{
	}

	void playAnim(bool showing)
	{
		// Stopping the pending coroutine means that a show followed quickly by a hide ends with
		// only the hide's completion.
		if (anim != null) {
			StopCoroutine(anim);
			anim = null;
		}
		if (gameObject.activeInHierarchy) {
			anim = StartCoroutine(animEnd(showing));
		}
	}

	IEnumerator animEnd(bool showing)
	{
		yield return null;
		anim = null;
		if (showing) {
			ShowAnimationEnd();
		} else {
			HideAnimationEnd();
		}
	}
}
