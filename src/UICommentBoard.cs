/*
 * Draws a line from a canvas element to a world-space object. Each frame the object's screen
 * position is converted into the canvas, lineEnd is placed there, and the LineRenderer then joins
 * lineStart and lineEnd.
 */
using UnityEngine;

public class UICommentBoard : MonoBehaviour {

    public Transform lineStart;
    public Transform lineEnd;
    public Transform worldEndpoint;

    private Camera mainCamera;
    private Canvas canvas;
    private LineRenderer lineRenderer;

    void Start () {
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        canvas = transform.root.GetComponent<Canvas>();
        lineRenderer = GetComponent<LineRenderer>();
    }

    void Update () {
        // keep line end at the screen position of the world endpoint.
        Vector2 pinpoint = RectTransformUtility.WorldToScreenPoint(mainCamera, worldEndpoint.position);
        Vector2 localPoint;

        RectTransform canvasRect = canvas.transform as RectTransform;
        // Converting through the root canvas rect with the same camera puts lineEnd under the
        // world point on screen.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, pinpoint, mainCamera, out localPoint);
        RectTransform rt = lineEnd.transform as RectTransform;
        rt.localPosition = localPoint;

        lineRenderer.SetPosition(0, lineStart.position);
        lineRenderer.SetPosition(1, lineEnd.position);
    }
}
