/*
 * Static helpers that build textured road quads. setUV writes four UVs for one cell of a 3x3
 * texture atlas, and setTri writes six triangle indices for the same four vertices. Each helper
 * returns the next free index, so a caller can chain calls while filling mesh arrays. Start only
 * logs a warning, because the component does nothing when attached.
 */
using UnityEngine;

public class RoadUVs : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		Debug.LogWarning("You don't need to add RoadUVs to an object");
	}

	/// <summary>
	/// Each value picks an atlas cell: column is value%3 and row is value/3.
	/// </summary>
	public enum roadTypes : int {
		ground=0,
		sideLines=1,
		corner=2,
		carriage=3,
		junction=4,
		border=5,
		noLines=6,
		Lines=7,
		solid=8
	};

	/// <summary>
	/// Writes four UVs from UVIndex onward and returns UVIndex+4, so UVs needs that room. Example:
	/// corner (2) gives column 2, row 0, so u runs 0.6664 to 0.9996 and v runs 0 to 0.3332.
	/// </summary>
	static public int setUV( int UVIndex, Vector2[] UVs,roadTypes inType,bool reverse=false,bool rotate90=false)
	{
		int vertIndex=UVIndex;
		int	subGridIndex=(int)inType;
		
		float umin=(subGridIndex%3)*0.3332f;
		float	vmin=(subGridIndex/3)*0.3332f;
		float	umax=umin+0.3332f;
		float	vmax=vmin+0.3332f;
			
		// rotate90 starts the corner sequence one step later, and reverse starts it two steps
		// later, so both together start it three steps later.
		if(rotate90){
			if(!reverse){
				UVs[vertIndex]=new Vector2(umax,vmin);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umax,vmax);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umin,vmax);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umin,vmin);
				vertIndex++;
			}
			else{
				UVs[vertIndex]=new Vector2(umin,vmax);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umin,vmin);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umax,vmin);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umax,vmax);
				vertIndex++;
			}
		}else{
			if(!reverse){
				UVs[vertIndex]=new Vector2(umin,vmin);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umax,vmin);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umax,vmax);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umin,vmax);
				vertIndex++;
			}
			else{
				UVs[vertIndex]=new Vector2(umax,vmax);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umin,vmax);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umin,vmin);
				vertIndex++;
				UVs[vertIndex]=new Vector2(umax,vmin);
				vertIndex++;
			}
		}
		return vertIndex;
	}

	/// <summary>
	/// Writes two triangles, (A,C,B) and (A,C,D), or (A,B,C) and (A,D,C) when invertOrder flips the
	/// winding. Returns inTri+6 and does not move the vertex index.
	/// </summary>
	static public int setTri(int inVert, int inTri, int[] triPoints,bool invertOrder=false)
	{
		int vertIndex=inVert; //claim number
		int triIndex=inTri; //update
		
		int triA=(vertIndex);
		int triB=(vertIndex+1);
		int triC=(vertIndex+2);
		int triD=(vertIndex+3);
		
		triPoints[triIndex]=triA;
		triIndex++;
		triPoints[triIndex]=(invertOrder)?triB:triC;
		triIndex++;
		triPoints[triIndex]=(invertOrder)?triC:triB;
		triIndex++;
		triPoints[triIndex]=triA;
		triIndex++;
		triPoints[triIndex]=(invertOrder)?triD:triC;
		triIndex++;
		triPoints[triIndex]=(invertOrder)?triC:triD;
		triIndex++;
		
		return triIndex;
	}
}
