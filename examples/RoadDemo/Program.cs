// Does the Unity editor's part: makes the GameObjects, adds the components, sends Reset to each new RoadBit,
// makes the public update calls, then sends Start to the Waypoint as play mode does.
using System;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Mimics the editor adding a RoadBit: the renderer and its material are on the GameObject
	/// before the RoadBit component arrives, and Reset is sent only after the component is
	/// attached, so both are already there when Reset runs.
	/// </summary>
	static RoadBit NewRoad(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "road" };
		var road = go.AddComponent<RoadBit>();
		go.SendMessage("Reset");
		return road;
	}

	static void Main()
	{
		RoadBit first = NewRoad("first");
		RoadBit second = NewRoad("second");
		// The two sections are linked in both directions before any update call runs.
		first.nextRoad = second;
		second.lastRoad = first;

		var lamp = new GameObject("lamp");
		lamp.SetActive(false);
		first.prototypeLight = lamp;
		first.barrierLeft = true;
		first.barrierRight = true;
		first.hasLightsLeft = true;
		first.hasLightsRight = true;
		first.useSideCollider = true;
		first.endPos = new Vector3(2f, 0f, 10f);

		var holder = new GameObject("holder");
		first.myWaypoint = holder.AddComponent<WaypointTrigger>();
		var point = new GameObject("waypoint");
		point.transform.parent = holder.transform;
		point.AddComponent<Waypoint>();

		// Only first gets the full rebuild, while second gets just updateIDs; Start reaches the
		// Waypoint after both, as play mode begins after editing.
		first.updateAll();
		second.updateIDs();
		point.SendMessage("Start");

		foreach (RoadBit road in new[] { first, second })
		{
			Mesh mesh = road.lastMesh;
			// triangles holds three vertex indices per triangle, so a 24-entry array prints 8; uv2
			// counts as filled when it has one entry per vertex.
			Console.WriteLine(road.name + " myID=" + road.myID + " vertices=" + mesh.vertices.Length
				+ " triangles=" + mesh.triangles.Length / 3 + " uv2 filled=" + (mesh.uv2.Length == mesh.vertices.Length)
				+ " lights=" + road.myLights.Count + " trigger=" + (road.triggerObject ? road.triggerObject.tag : "none"));
		}
		Console.WriteLine("waypoint " + holder.name + " at " + holder.transform.position + ", " + point.name);
		Console.WriteLine("second section starts at " + second.startPos);
	}
}
