// Stand-in for the Unity engine (UnityEngine.Mesh, CombineInstance): vertex and triangle lists; CombineMeshes really joins them.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		// Assigning triangles recalculates the bounds, as in Unity.
		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); RecalculateBounds(); }
		}

		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			bounds = b;
		}

		// Null meshes are skipped; with useMatrices each vertex is moved by its instance's transform.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> verts = new List<Vector3>();
			List<int> tris = new List<int>();
			// mergeSubMeshes and each subMeshIndex are ignored; Unity keeps one submesh per
			// instance when mergeSubMeshes is false.
			for (int i = 0; i < combine.Length; i++)
			{
				Mesh mesh = combine[i].mesh;
				if (mesh == null)
				{
					continue;
				}
				int offset = verts.Count;
				for (int v = 0; v < mesh.m_Vertices.Length; v++)
				{
					verts.Add(useMatrices ? combine[i].transform.MultiplyPoint3x4(mesh.m_Vertices[v]) : mesh.m_Vertices[v]);
				}
				for (int t = 0; t < mesh.m_Triangles.Length; t++)
				{
					tris.Add(mesh.m_Triangles[t] + offset);
				}
			}
			m_Vertices = verts.ToArray();
			m_Triangles = tris.ToArray();
			RecalculateBounds();
		}
	}
}
