// Stands in for the Unity engine: Mesh, the components that hold one, and Material.
// Normals and bounds are the renderer's business: nothing here reads them, so their recalculation does nothing.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];

		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
	}

	public class Material : Object
	{
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Collider : Component
	{
		public bool isTrigger { get; set; }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
	}

	public class MeshRenderer : Renderer
	{
	}
}
