// Stand-in for TrackBuildR (TrackBuildRPoint): one control point of a track and the
// curve sampled from it to the next point (filled by TrackBuildRTrack.RecalculateCurves).
using UnityEngine;

public class TrackBuildRPoint
{
	public Vector3 position;
	public Vector3 forwardControlPoint;
	public float width = 10f;
	public float crownAngle;
	public GameObject holder;
	public bool isDirty = true;

	public int storedPointSize = 10;
	public Vector3[] sampledPoints;
	public Vector3[] sampledTrackCrosses;
	public float[] sampledWidths;
	public float[] sampledCrowns;
}
