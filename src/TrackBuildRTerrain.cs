/*
 * Reshapes a Unity terrain heightmap around a spline-based track, moves track points onto the
 * terrain surface, or flattens the heightmap, through static methods that share no state. Both
 * MergeTerrain overloads make three passes. The first passes a sampled track's road strip into a
 * scratch height grid. The second blends an outer band on each side between the original terrain
 * and the road edge height. The last pass fills unset cells from the original terrain or from
 * neighbour averages, then writes the result back. ConformTrack goes the other way and reads
 * terrain heights into point and control-point elevations before asking the track to recalculate
 * its curves.
 */
using UnityEngine;

public class TrackBuildRTerrain
{

	/// <summary>
	/// Carves every curve of the track into the terrain. Sampled curve data is walked segment by
	/// segment, and each sample becomes a cross-section line of heightmap cells.
	/// </summary>
	public static void MergeTerrain(TrackBuildRTrack track, Terrain terrain)
	{
		TerrainData terrainData = terrain.terrainData;
		int heightmapWidth = terrainData.heightmapWidth;
		int heightmapHeight = terrainData.heightmapHeight;
		float heightScale = terrain.terrainData.heightmapScale.y;
		// Terrain y position expressed in normalised heightmap units, so world heights can be
		// converted by scaling and subtracting this.
		float terrainHeightOffset = terrain.transform.position.y / heightScale;
		Vector3 heightmapScale = terrainData.heightmapScale;
		float terrainAccuracy = track.terrainAccuracy;
		float terrainMergeMargin = track.terrainMergeMargin;
		// The original heights stay untouched and act as the blend source and fallback;
		// trackHeights collects carved values, with 0 meaning the cell is unset.
		float[,] heights = terrainData.GetHeights(0, 0, heightmapWidth, heightmapHeight);
		float[,] trackHeights = new float[heightmapWidth, heightmapHeight];
		float[,] newHeights = new float[heightmapWidth, heightmapHeight];
		// Marks cells covered by the road strip itself (1), as opposed to the merge band (0), so
		// band blending never overwrites road cells.
		int[,] trackMask = new int[heightmapWidth, heightmapHeight];
		// Bounds are grown from every renderer under each curve holder that exists; curves without
		// a holder add nothing.
		Bounds trackBounds = new Bounds();
		int numberOfCurves = track.numberOfCurves;
		for (int i = 0; i < numberOfCurves; i++)
		{
			TrackBuildRPoint point = track[i];
			if (point.holder == null)
			{
				continue;
			}
			Renderer[] renderers = point.holder.GetComponentsInChildren<Renderer>();
			for (int j = 0; j < renderers.Length; j++)
			{
				trackBounds.Encapsulate(renderers[j].bounds);
			}
		}
		Vector3 trackOffset = track.transform.position - terrain.transform.position;
		// The x and z factors cancel the later division by trackBounds.size. For example, (x +
		// offset) / bounds.x * (bounds.x / 500) * 513 is simply (x + offset) / 500 * 513, so a
		// local x of 100 maps to cell 102.6, which rounds to 103. The y factor turns world height
		// into the 0..1 heightmap range.
		Vector3 terrainScale = new Vector3(trackBounds.size.x / terrainData.size.x, 1f / terrain.terrainData.size.y, trackBounds.size.z / terrainData.size.z);
		float terrainMergeWidth = track.terrainMergeWidth;
		AnimationCurve mergeCurve = track.mergeCurve;
		float minScale = Mathf.Min(heightmapScale.x, heightmapScale.z);
		for (int k = 0; k < numberOfCurves; k++)
		{
			TrackBuildRPoint curve = track[k];
			int storedPointSize = curve.storedPointSize;
			for (int l = 0; l < storedPointSize - 1; l++)
			{
				Vector3 pointA = curve.sampledPoints[l];
				Vector3 pointB = curve.sampledPoints[l + 1];
				Vector3 crossA = curve.sampledTrackCrosses[l];
				Vector3 crossB = curve.sampledTrackCrosses[l + 1];
				// Road half-width is the sampled width scaled by the margin multiplier; the merge
				// width is added on top only for the outer edge points below.
				float widthA = (curve.sampledWidths[l] * terrainMergeMargin);
				float widthB = (curve.sampledWidths[l + 1] * terrainMergeMargin);
				Vector3 leftA = pointA - crossA * (widthA + terrainMergeWidth);
				Vector3 rightA = pointA + crossA * (widthA + terrainMergeWidth);
				Vector3 leftB = pointB - crossB * (widthB + terrainMergeWidth);
				Vector3 rightB = pointB + crossB * (widthB + terrainMergeWidth);
				// Crown height less the accuracy offset; it becomes the arched bump added across
				// the road.
				float crownA = curve.sampledCrowns[l] - terrainAccuracy;
				float crownB = curve.sampledCrowns[l + 1] - terrainAccuracy;
				// The sample step shrinks as the segment's longer outer edge grows. For instance,
				// minScale 1 and an edge length of 4 give maxDistance 7.2 and step about 0.0174,
				// so about 58 samples per segment.
				float leftDistance = Vector3.Distance(leftA, leftB) * 1.8f;
				float rightDistance = Vector3.Distance(rightA, rightB) * 1.8f;
				float maxDistance = Mathf.Max(leftDistance, rightDistance);
				float step = minScale / maxDistance * 0.125f;
				// Edge heights come from the outer edge points (road plus merge width), lowered by
				// the accuracy offset and converted into normalised heightmap units relative to
				// the terrain's own y.
				float leftHeightA = (leftA.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
				float rightHeightA = (rightA.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
				float leftHeightB = (leftB.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
				float rightHeightB = (rightB.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
				// t stays below 1, so the sample at pointB is left to the next segment's t = 0.
				for (float t = 0f; t < 1f; t += step)
				{
					Vector3 point = Vector3.Lerp(pointA, pointB, t);
					Vector3 cross = Vector3.Lerp(crossA, crossB, t);
					float width = Mathf.Lerp(widthA, widthB, t);
					float crown = Mathf.Lerp(crownA, crownB, t);
					float leftHeight = Mathf.Lerp(leftHeightA, leftHeightB, t);
					float rightHeight = Mathf.Lerp(rightHeightA, rightHeightB, t);
					Vector3 left = point - cross * width;
					Vector3 right = point + cross * width;
					// Each world point becomes a heightmap column and row with the simplified
					// mapping traced above.
					int leftX = Mathf.RoundToInt((left.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
					int leftZ = Mathf.RoundToInt((left.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
					int rightX = Mathf.RoundToInt((right.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
					int rightZ = Mathf.RoundToInt((right.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
					int diffX = leftX - rightX;
					int diffZ = leftZ - rightZ;
					// The sample count is the product of the cell spans, with at least 1 on each
					// axis. For example, spans of 3 and 2 give 6 samples. lerp then runs 0, 1/6 …
					// 5/6, so the exact right end is only reached through rounding.
					int steps = Mathf.Max(Mathf.Abs(diffX), 1) * Mathf.Max(Mathf.Abs(diffZ), 1);
					for (int n = 0; n < steps; n++)
					{
						float lerp = (float)n / steps;
						int x = Mathf.RoundToInt(Mathf.Lerp(leftX, rightX, lerp));
						int z = Mathf.RoundToInt(Mathf.Lerp(leftZ, rightZ, lerp));
						// Cells that fall outside the heightmap are skipped rather than clamped.
						if (x >= 0 && z >= 0 && x < heightmapWidth && z < heightmapHeight)
						{
							// The arch follows sin(πlerp): zero at the road edges and full crown
							// at the middle. For example, a crown of 0.5 with a heightScale of 100
							// adds 0.005 at the centre.
							float crownHeight = Mathf.Sin(lerp * Mathf.PI) * crown / heightScale;
							float height = Mathf.Lerp(leftHeight, rightHeight, lerp) + crownHeight;
							int mask = trackMask[z, x];
							// When several samples hit one road cell, the lowest height wins; the
							// first hit always writes because the mask is still 0.
							if (mask == 0 || trackHeights[z, x] > height)
							{
								trackHeights[z, x] = height;
							}
							trackMask[z, x] = 1;
						}
					}
					// Left merge band runs from the outer edge (lerp 0) to the road's left edge
					// (lerp near 1).
					Vector3 leftEdge = left - cross * terrainMergeWidth;
					int leftEdgeX = Mathf.RoundToInt((leftEdge.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
					int leftEdgeZ = Mathf.RoundToInt((leftEdge.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
					int leftInnerX = Mathf.RoundToInt((left.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
					int leftInnerZ = Mathf.RoundToInt((left.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
					int leftDiffX = leftEdgeX - leftInnerX;
					int leftDiffZ = leftEdgeZ - leftInnerZ;
					int leftSteps = Mathf.Max(Mathf.Abs(leftDiffX), 1) * Mathf.Max(Mathf.Abs(leftDiffZ), 1);
					for (int o = 0; o < leftSteps; o++)
					{
						float lerp = (float)o / leftSteps;
						int x = Mathf.RoundToInt(Mathf.Lerp(leftEdgeX, leftInnerX, lerp));
						int z = Mathf.RoundToInt(Mathf.Lerp(leftEdgeZ, leftInnerZ, lerp));
						if (x >= 0 && z >= 0 && x < heightmapWidth && z < heightmapHeight)
						{
							// The merge curve sets how far the original terrain is pulled toward
							// the road edge height at this point of the band.
							float blend = mergeCurve.Evaluate(lerp);
							float targetHeight = leftHeight;
							float blendedHeight = Mathf.Lerp(heights[z, x], targetHeight, blend);
							int mask = trackMask[z, x];
							float currentHeight = trackHeights[z, x];
							float currentDiff = Mathf.Abs(currentHeight - targetHeight);
							float blendedDiff = Mathf.Abs(blendedHeight - targetHeight);
							// Band cells are written only off the road and only when the blend is
							// nearer the edge height than the current value. An unset cell holds
							// 0, so with a target of 0.3 a blend of 0.25 (difference 0.05 < 0.3)
							// is written.
							if (blendedDiff < currentDiff && mask == 0)
							{
								trackHeights[z, x] = blendedHeight;
							}
						}
					}
					// Right merge band mirrors the left one, from the outer right edge inward to
					// the road's right edge, blending toward rightHeight.
					Vector3 rightEdge = right + cross * terrainMergeWidth;
					int rightEdgeX = Mathf.RoundToInt((rightEdge.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
					int rightEdgeZ = Mathf.RoundToInt((rightEdge.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
					int rightInnerX = Mathf.RoundToInt((right.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
					int rightInnerZ = Mathf.RoundToInt((right.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
					int rightDiffX = rightEdgeX - rightInnerX;
					int rightDiffZ = rightEdgeZ - rightInnerZ;
					int rightSteps = Mathf.Max(Mathf.Abs(rightDiffX), 1) * Mathf.Max(Mathf.Abs(rightDiffZ), 1);
					for (int p = 0; p < rightSteps; p++)
					{
						float lerp = (float)p / rightSteps;
						int x = Mathf.RoundToInt(Mathf.Lerp(rightEdgeX, rightInnerX, lerp));
						int z = Mathf.RoundToInt(Mathf.Lerp(rightEdgeZ, rightInnerZ, lerp));
						if (x >= 0 && z >= 0 && x < heightmapWidth && z < heightmapHeight)
						{
							float blend = mergeCurve.Evaluate(lerp);
							float targetHeight = rightHeight;
							float blendedHeight = Mathf.Lerp(heights[z, x], targetHeight, blend);
							int mask = trackMask[z, x];
							float currentHeight = trackHeights[z, x];
							float currentDiff = Mathf.Abs(currentHeight - targetHeight);
							float blendedDiff = Mathf.Abs(blendedHeight - targetHeight);
							if (blendedDiff < currentDiff && mask == 0)
							{
								trackHeights[z, x] = blendedHeight;
							}
						}
					}
				}
			}
		}
		// The final pass builds the heights that will be written. Cells carved or blended above
		// keep their value. Unset cells either keep the original terrain or take a neighbour
		// average.
		for (int q = 0; q < heightmapWidth; q++)
		{
			for (int r = 0; r < heightmapHeight; r++)
			{
				bool isInterior = q > 0 && q < heightmapWidth - 1 && r > 0 && r < heightmapHeight - 1;
				// Zero is the unset marker, so a cell carved to exactly 0 is treated as unset
				// here.
				if (trackHeights[q, r] == 0f)
				{
					int neighbourCount = 0;
					if (isInterior)
					{
						neighbourCount += (trackHeights[q + 1, r] == 0f ? 0 : 1);
						neighbourCount += (trackHeights[q - 1, r] == 0f ? 0 : 1);
						neighbourCount += (trackHeights[q, r + 1] == 0f ? 0 : 1);
						neighbourCount += (trackHeights[q, r - 1] == 0f ? 0 : 1);
					}
					// Border cells never count neighbours, so they always fall back to the
					// original height when unset, as does any cell with at most one set neighbour.
					if (neighbourCount <= 1)
					{
						newHeights[q, r] = heights[q, r];
					}
					else
					{
						// All four neighbours are summed but unset ones add 0, so the sum is
						// divided by the set count only. For example, set neighbours 0.2, 0.4 and
						// 0.3 average to 0.3.
						float neighbourSum = 0f;
						neighbourSum += trackHeights[q + 1, r];
						neighbourSum += trackHeights[q - 1, r];
						neighbourSum += trackHeights[q, r + 1];
						neighbourSum += trackHeights[q, r - 1];
						newHeights[q, r] = neighbourSum / neighbourCount;
					}
				}
				else
				{
					newHeights[q, r] = trackHeights[q, r];
				}
			}
		}
		// The whole heightmap is replaced from the origin, and the data object is then reassigned
		// to the terrain.
		terrainData.SetHeights(0, 0, newHeights);
		terrain.terrainData = terrainData;
	}

	/// <summary>
	/// Same carving as the whole-track overload, but limited to a single curve. The bounds come
	/// from that curve's holder alone, and all other cells still come from the original heightmap.
	/// </summary>
	public static void MergeTerrain(TrackBuildRTrack track, Terrain terrain, TrackBuildRPoint curve)
	{
		TerrainData terrainData = terrain.terrainData;
		int heightmapWidth = terrainData.heightmapWidth;
		int heightmapHeight = terrainData.heightmapHeight;
		float heightScale = terrain.terrainData.heightmapScale.y;
		float terrainHeightOffset = terrain.transform.position.y / heightScale;
		Vector3 heightmapScale = terrainData.heightmapScale;
		float terrainAccuracy = track.terrainAccuracy;
		float terrainMergeMargin = track.terrainMergeMargin;
		float[,] heights = terrainData.GetHeights(0, 0, heightmapWidth, heightmapHeight);
		float[,] trackHeights = new float[heightmapWidth, heightmapHeight];
		float[,] newHeights = new float[heightmapWidth, heightmapHeight];
		int[,] trackMask = new int[heightmapWidth, heightmapHeight];
		// An empty bounds is kept when the curve has no holder.
		Bounds trackBounds = new Bounds();
		if (curve.holder != null)
		{
			Renderer[] renderers = curve.holder.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				trackBounds.Encapsulate(renderers[i].bounds);
			}
		}
		Vector3 trackOffset = track.transform.position - terrain.transform.position;
		Vector3 terrainScale = new Vector3(trackBounds.size.x / terrainData.size.x, 1f / terrain.terrainData.size.y, trackBounds.size.z / terrainData.size.z);
		float terrainMergeWidth = track.terrainMergeWidth;
		AnimationCurve mergeCurve = track.mergeCurve;
		float minScale = Mathf.Min(heightmapScale.x, heightmapScale.z);
		int storedPointSize = curve.storedPointSize;
		for (int j = 0; j < storedPointSize - 1; j++)
		{
			Vector3 pointA = curve.sampledPoints[j];
			Vector3 pointB = curve.sampledPoints[j + 1];
			Vector3 crossA = curve.sampledTrackCrosses[j];
			Vector3 crossB = curve.sampledTrackCrosses[j + 1];
			float widthA = (curve.sampledWidths[j] * terrainMergeMargin);
			float widthB = (curve.sampledWidths[j + 1] * terrainMergeMargin);
			Vector3 leftA = pointA - crossA * (widthA + terrainMergeWidth);
			Vector3 rightA = pointA + crossA * (widthA + terrainMergeWidth);
			Vector3 leftB = pointB - crossB * (widthB + terrainMergeWidth);
			Vector3 rightB = pointB + crossB * (widthB + terrainMergeWidth);
			float crownA = curve.sampledCrowns[j] - terrainAccuracy;
			float crownB = curve.sampledCrowns[j + 1] - terrainAccuracy;
			float leftDistance = Vector3.Distance(leftA, leftB) * 1.8f;
			float rightDistance = Vector3.Distance(rightA, rightB) * 1.8f;
			float maxDistance = Mathf.Max(leftDistance, rightDistance);
			float step = minScale / maxDistance * 0.125f;
			float leftHeightA = (leftA.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
			float rightHeightA = (rightA.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
			float leftHeightB = (leftB.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
			float rightHeightB = (rightB.y - terrainAccuracy) * terrainScale.y - terrainHeightOffset;
			// Each pass inside this loop matches the whole-track version: the road strip keeps its
			// lowest sample, then the left and right merge bands blend only off-road cells.
			for (float t = 0f; t < 1f; t += step)
			{
				Vector3 point = Vector3.Lerp(pointA, pointB, t);
				Vector3 cross = Vector3.Lerp(crossA, crossB, t);
				float width = Mathf.Lerp(widthA, widthB, t);
				float crown = Mathf.Lerp(crownA, crownB, t);
				float leftHeight = Mathf.Lerp(leftHeightA, leftHeightB, t);
				float rightHeight = Mathf.Lerp(rightHeightA, rightHeightB, t);
				Vector3 left = point - cross * width;
				Vector3 right = point + cross * width;
				int leftX = Mathf.RoundToInt((left.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
				int leftZ = Mathf.RoundToInt((left.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
				int rightX = Mathf.RoundToInt((right.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
				int rightZ = Mathf.RoundToInt((right.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
				int diffX = leftX - rightX;
				int diffZ = leftZ - rightZ;
				int steps = Mathf.Max(Mathf.Abs(diffX), 1) * Mathf.Max(Mathf.Abs(diffZ), 1);
				for (int l = 0; l < steps; l++)
				{
					float lerp = (float)l / steps;
					int x = Mathf.RoundToInt(Mathf.Lerp(leftX, rightX, lerp));
					int z = Mathf.RoundToInt(Mathf.Lerp(leftZ, rightZ, lerp));
					if (x >= 0 && z >= 0 && x < heightmapWidth && z < heightmapHeight)
					{
						float crownHeight = Mathf.Sin(lerp * Mathf.PI) * crown / heightScale;
						float height = Mathf.Lerp(leftHeight, rightHeight, lerp) + crownHeight;
						int mask = trackMask[z, x];
						if (mask == 0 || trackHeights[z, x] > height)
						{
							trackHeights[z, x] = height;
						}
						trackMask[z, x] = 1;
					}
				}
				Vector3 leftEdge = left - cross * terrainMergeWidth;
				int leftEdgeX = Mathf.RoundToInt((leftEdge.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
				int leftEdgeZ = Mathf.RoundToInt((leftEdge.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
				int leftInnerX = Mathf.RoundToInt((left.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
				int leftInnerZ = Mathf.RoundToInt((left.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
				int leftDiffX = leftEdgeX - leftInnerX;
				int leftDiffZ = leftEdgeZ - leftInnerZ;
				int leftSteps = Mathf.Max(Mathf.Abs(leftDiffX), 1) * Mathf.Max(Mathf.Abs(leftDiffZ), 1);
				for (int m = 0; m < leftSteps; m++)
				{
					float lerp = (float)m / leftSteps;
					int x = Mathf.RoundToInt(Mathf.Lerp(leftEdgeX, leftInnerX, lerp));
					int z = Mathf.RoundToInt(Mathf.Lerp(leftEdgeZ, leftInnerZ, lerp));
					if (x >= 0 && z >= 0 && x < heightmapWidth && z < heightmapHeight)
					{
						float blend = mergeCurve.Evaluate(lerp);
						float targetHeight = leftHeight;
						float blendedHeight = Mathf.Lerp(heights[z, x], targetHeight, blend);
						int mask = trackMask[z, x];
						float currentHeight = trackHeights[z, x];
						float currentDiff = Mathf.Abs(currentHeight - targetHeight);
						float blendedDiff = Mathf.Abs(blendedHeight - targetHeight);
						if (blendedDiff < currentDiff && mask == 0)
						{
							trackHeights[z, x] = blendedHeight;
						}
					}
				}
				Vector3 rightEdge = right + cross * terrainMergeWidth;
				int rightEdgeX = Mathf.RoundToInt((rightEdge.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
				int rightEdgeZ = Mathf.RoundToInt((rightEdge.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
				int rightInnerX = Mathf.RoundToInt((right.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
				int rightInnerZ = Mathf.RoundToInt((right.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
				int rightDiffX = rightEdgeX - rightInnerX;
				int rightDiffZ = rightEdgeZ - rightInnerZ;
				int rightSteps = Mathf.Max(Mathf.Abs(rightDiffX), 1) * Mathf.Max(Mathf.Abs(rightDiffZ), 1);
				for (int n = 0; n < rightSteps; n++)
				{
					float lerp = (float)n / rightSteps;
					int x = Mathf.RoundToInt(Mathf.Lerp(rightEdgeX, rightInnerX, lerp));
					int z = Mathf.RoundToInt(Mathf.Lerp(rightEdgeZ, rightInnerZ, lerp));
					if (x >= 0 && z >= 0 && x < heightmapWidth && z < heightmapHeight)
					{
						float blend = mergeCurve.Evaluate(lerp);
						float targetHeight = rightHeight;
						float blendedHeight = Mathf.Lerp(heights[z, x], targetHeight, blend);
						int mask = trackMask[z, x];
						float currentHeight = trackHeights[z, x];
						float currentDiff = Mathf.Abs(currentHeight - targetHeight);
						float blendedDiff = Mathf.Abs(blendedHeight - targetHeight);
						if (blendedDiff < currentDiff && mask == 0)
						{
							trackHeights[z, x] = blendedHeight;
						}
					}
				}
			}
		}
		// The fill and average rules here are the same as in the whole-track overload.
		for (int o = 0; o < heightmapWidth; o++)
		{
			for (int p = 0; p < heightmapHeight; p++)
			{
				bool isInterior = o > 0 && o < heightmapWidth - 1 && p > 0 && p < heightmapHeight - 1;
				if (trackHeights[o, p] == 0f)
				{
					int neighbourCount = 0;
					if (isInterior)
					{
						neighbourCount += (trackHeights[o + 1, p] == 0f ? 0 : 1);
						neighbourCount += (trackHeights[o - 1, p] == 0f ? 0 : 1);
						neighbourCount += (trackHeights[o, p + 1] == 0f ? 0 : 1);
						neighbourCount += (trackHeights[o, p - 1] == 0f ? 0 : 1);
					}
					if (neighbourCount <= 1)
					{
						newHeights[o, p] = heights[o, p];
					}
					else
					{
						float neighbourSum = 0f;
						neighbourSum += trackHeights[o + 1, p];
						neighbourSum += trackHeights[o - 1, p];
						neighbourSum += trackHeights[o, p + 1];
						neighbourSum += trackHeights[o, p - 1];
						newHeights[o, p] = neighbourSum / neighbourCount;
					}
				}
				else
				{
					newHeights[o, p] = trackHeights[o, p];
				}
			}
		}
		terrainData.SetHeights(0, 0, newHeights);
		terrain.terrainData = terrainData;
	}

	/// <summary>
	/// Drops every real track point, and its forward control point, onto the terrain surface. The y
	/// value read from the heightmap is lifted by conformAccuracy, then the track recalculates its
	/// curves once all points have moved.
	/// </summary>
	public static void ConformTrack(TrackBuildRTrack track, Terrain terrain)
	{
		TerrainData terrainData = terrain.terrainData;
		int heightmapWidth = terrainData.heightmapWidth;
		int heightmapHeight = terrainData.heightmapHeight;
		float heightScale = terrain.terrainData.heightmapScale.y;
		float terrainHeightOffset = terrain.transform.position.y / heightScale;
		float conformAccuracy = track.conformAccuracy;
		float[,] heights = terrainData.GetHeights(0, 0, heightmapWidth, heightmapHeight);
		// Bounds are only needed for the column and row mapping, where their size cancels out as
		// in MergeTerrain.
		Bounds trackBounds = new Bounds();
		int numberOfCurves = track.numberOfCurves;
		for (int i = 0; i < numberOfCurves; i++)
		{
			TrackBuildRPoint point = track[i];
			if (point.holder == null)
			{
				continue;
			}
			Renderer[] renderers = point.holder.GetComponentsInChildren<Renderer>();
			for (int j = 0; j < renderers.Length; j++)
			{
				trackBounds.Encapsulate(renderers[j].bounds);
			}
		}
		Vector3 trackOffset = track.transform.position - terrain.transform.position;
		Vector3 terrainScale = new Vector3(trackBounds.size.x / terrainData.size.x, 1f / terrain.terrainData.size.y, trackBounds.size.z / terrainData.size.z);
		int realNumberOfPoints = track.realNumberOfPoints;
		for (int k = 0; k < realNumberOfPoints; k++)
		{
			TrackBuildRPoint trackPoint = track[k];
			Vector3 position = trackPoint.position;
			// Point positions use the same world-to-cell mapping as the merge passes.
			int x = Mathf.RoundToInt((position.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
			int z = Mathf.RoundToInt((position.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
			// Unlike the merge passes, indices are clamped, so points beyond the terrain read the
			// nearest border cell.
			x = Mathf.Clamp(x, 0, heightmapWidth - 1);
			z = Mathf.Clamp(z, 0, heightmapHeight - 1);
			// Normalised height times the terrain height gives world height. terrainHeightOffset
			// times heightScale restores the terrain's y position. For example, 0.25 × 600 + 10 +
			// 0.1 gives 160.1.
			position.y = heights[z, x] * terrain.terrainData.size.y + terrainHeightOffset * heightScale + conformAccuracy;
			trackPoint.position = position;
			Vector3 controlPoint = trackPoint.forwardControlPoint;
			x = Mathf.RoundToInt((controlPoint.x + trackOffset.x) / trackBounds.size.x * terrainScale.x * terrainData.heightmapWidth);
			z = Mathf.RoundToInt((controlPoint.z + trackOffset.z) / trackBounds.size.z * terrainScale.z * terrainData.heightmapHeight);
			x = Mathf.Clamp(x, 0, heightmapWidth - 1);
			z = Mathf.Clamp(z, 0, heightmapHeight - 1);
			controlPoint.y = heights[z, x] * terrain.terrainData.size.y + terrainHeightOffset * heightScale + conformAccuracy;
			trackPoint.forwardControlPoint = controlPoint;
			// Flags the point as changed before the recalculation below.
			trackPoint.isDirty = true;
		}
		// Called once after the loop, so every point is already moved when curves are rebuilt.
		track.RecalculateCurves();
	}

	/// <summary>
	/// Sets every heightmap sample to 1, the top of Unity's normalised 0..1 range, which raises the
	/// whole terrain to its full height. The track argument is not read.
	/// </summary>
	public static void ResetTerrain(TrackBuildRTrack track, Terrain terrain)
	{
		TerrainData terrainData = terrain.terrainData;
		int heightmapWidth = terrainData.heightmapWidth;
		int heightmapHeight = terrainData.heightmapHeight;
		// The existing heights are fetched only to get an array of the right size; every value is
		// overwritten.
		float[,] heights = terrainData.GetHeights(0, 0, heightmapWidth, heightmapHeight);
		for (int i = 0; i < heightmapWidth; i++)
		{
			for (int j = 0; j < heightmapHeight; j++)
			{
				heights[i, j] = 1f;
			}
		}
		// Writes the uniform grid from the origin and reassigns the data object to the terrain.
		terrainData.SetHeights(0, 0, heights);
		terrain.terrainData = terrainData;
	}
}
