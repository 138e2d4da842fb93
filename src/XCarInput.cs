/*
 * Holds a current input value, its ceiling, a pressed flag kept out of serialization, and down/up
 * events that fire only when subscribers exist.
 */
using UnityEngine;

public class XCarInput : MonoBehaviour {

	public float inputValue;
	public float maxValue = 1.0f;

	[System.NonSerialized]
	public bool pressed;
	
	public delegate void PressDelegate(XCarInput sender);
	public event PressDelegate OnPressDown;
	public event PressDelegate OnPressUp;

	public void FirePressDown() {
		if (OnPressDown != null)
			OnPressDown(this);
	}

	public void FirePressUp() {
		if (OnPressUp != null)
			OnPressUp(this);
	}

}
