// Stand-in for the Unity engine (UnityEngine.Terrain, TerrainData): a real height grid of normalized heights.
namespace UnityEngine
{
	public sealed class TerrainData : Object
	{
		int m_Resolution = 33;
		float[,] m_Heights = new float[33, 33];

		public TerrainData() { size = new Vector3(1000f, 600f, 1000f); }

		// Setting the resolution starts a flat grid of that many samples a side.
		public int heightmapResolution
		{
			get { return m_Resolution; }
			set { m_Resolution = value; m_Heights = new float[value, value]; }
		}

		public int heightmapWidth { get { return m_Resolution; } }
		public int heightmapHeight { get { return m_Resolution; } }

		public Vector3 size { get; set; }

		public Vector3 heightmapScale
		{
			get { return new Vector3(size.x / (m_Resolution - 1), size.y, size.z / (m_Resolution - 1)); }
		}

		// Returns heights[y, x] for the block from (xBase, yBase), width by height samples.
		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			float[,] result = new float[height, width];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					result[y, x] = m_Heights[yBase + y, xBase + x];
				}
			}
			return result;
		}

		// heights[y, x] is written at (xBase + x, yBase + y), clamped to 0..1.
		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			for (int y = 0; y < heights.GetLength(0); y++)
			{
				for (int x = 0; x < heights.GetLength(1); x++)
				{
					m_Heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
				}
			}
		}
	}

	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}
}
