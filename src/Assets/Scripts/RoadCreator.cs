using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

// Added by RoadBit to the road's GameObject; gives the road mesh its lightmap UVs.
public class RoadCreator : MonoBehaviour
{
	void UnwrapMesh(Mesh inMesh)
	{
#if UNITY_EDITOR
		Unwrapping.GenerateSecondaryUVSet(inMesh);
#endif
	}
}
