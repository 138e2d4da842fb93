// Stand-in for the Unity engine (UnityEngine.MeshFilter, Renderer, MeshRenderer, Material): mesh holder and world bounds.
namespace UnityEngine
{
	public class Material : Object
	{
		/// <summary>
		/// Internal only; Unity's Material has public constructors taking a shader or another
		/// material.
		/// </summary>
		internal Material() { }

		public Texture mainTexture { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		// Plain: the same mesh object as sharedMesh (Unity would copy a shared mesh on first access).
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		Material m_Material;

		public bool enabled { get; set; } = true;

		// Plain: one material, made on first access when none was set.
		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new Material();
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		// World bounds: the corners of the mesh's local bounds moved by transform.localToWorldMatrix.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds local = filter.sharedMesh.bounds;
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
				}
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
