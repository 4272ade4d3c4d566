using UnityEngine;

// A cubic Bezier curve: handle1 is relative to start, handle2 relative to end.
public class Bezier
{
	Vector3 p0;
	Vector3 p1;
	Vector3 p2;
	Vector3 p3;
	
	public Bezier(Vector3 start, Vector3 handle1, Vector3 handle2, Vector3 end)
	{
		p0=start;
		p1=start+handle1;
		p2=end+handle2;
		p3=end;
	}
	
	public Vector3 GetPointAtTime(float t)
	{
		float u=1f-t;
		return (u*u*u)*p0+(3f*u*u*t)*p1+(3f*u*t*t)*p2+(t*t*t)*p3;
	}
}
