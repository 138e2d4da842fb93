// Stand-in for TrackBuildR (TrackBuildRTrack): a looping track of Bezier curves, one from
// each point to the next, with the settings the terrain merge and conform read.
using System.Collections.Generic;
using UnityEngine;

public class TrackBuildRTrack : MonoBehaviour
{
	public List<TrackBuildRPoint> points = new List<TrackBuildRPoint>();
	public float terrainAccuracy = 0.15f;
	public float terrainMergeMargin = 1.5f;
	public float terrainMergeWidth = 10f;
	public AnimationCurve mergeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public float conformAccuracy = 0.2f;

	public int numberOfCurves {
		get { return points.Count; }
	}

	public int realNumberOfPoints {
		get { return points.Count; }
	}

	public TrackBuildRPoint this[int index] {
		get { return points[index]; }
	}

	// resamples each curve that starts or ends at a dirty point:
	// position -> forwardControlPoint -> mirrored back control of the next -> next position
	public void RecalculateCurves()
	{
		int count = points.Count;
		for (int i = 0; i < count; i++) {
			TrackBuildRPoint a = points[i];
			TrackBuildRPoint b = points[(i + 1) % count];
			if (!a.isDirty && !b.isDirty) {
				continue;
			}
			Vector3 p0 = a.position;
			Vector3 p1 = a.forwardControlPoint;
			Vector3 p2 = b.position * 2f - b.forwardControlPoint;
			Vector3 p3 = b.position;
			int size = Mathf.Max(a.storedPointSize, 2);
			a.storedPointSize = size;
			a.sampledPoints = new Vector3[size];
			a.sampledTrackCrosses = new Vector3[size];
			a.sampledWidths = new float[size];
			a.sampledCrowns = new float[size];
			for (int j = 0; j < size; j++) {
				float t = j / (size - 1f);
				float u = 1f - t;
				a.sampledPoints[j] = p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
				Vector3 direction = (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * t) + (p3 - p2) * (3f * t * t);
				direction.y = 0f;
				if (direction.sqrMagnitude < 0.000001f) {
					direction = new Vector3(p3.x - p0.x, 0f, p3.z - p0.z);
				}
				a.sampledTrackCrosses[j] = Vector3.Cross(Vector3.up, direction).normalized;
				a.sampledWidths[j] = Mathf.Lerp(a.width, b.width, t);
				a.sampledCrowns[j] = Mathf.Lerp(a.crownAngle, b.crownAngle, t);
			}
		}
		for (int i = 0; i < count; i++) {
			points[i].isDirty = false;
		}
	}
}
