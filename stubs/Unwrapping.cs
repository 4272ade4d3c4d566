// Stands in for the Unity editor's lightmap unwrapper: the secondary UV set is taken from the mesh's own UVs,
// one entry a vertex.
using UnityEngine;

namespace UnityEditor
{
	public static class Unwrapping
	{
		public static void GenerateSecondaryUVSet(Mesh src)
		{
			var uv2 = new Vector2[src.vertices.Length];
			System.Array.Copy(src.uv, uv2, System.Math.Min(src.uv.Length, uv2.Length));
			src.uv2 = uv2;
		}
	}
}
