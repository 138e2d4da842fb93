using UnityEngine;

public class RenderTextureShadow : MonoBehaviour {
	public RenderTexture t;
	
	private Renderer r;
	
	// Use this for initialization
	void Start () {
		r = GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update () {
		// Renderer.material gives this renderer its own material instance.
		r.material.mainTexture = t;
	}
	
	void OnGUI()
	{
		GUI.DrawTexture(new Rect(0f, 0f, 100f, 100f), t);
	}
}
