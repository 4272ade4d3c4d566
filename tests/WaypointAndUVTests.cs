using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Editor;

public class WaypointAndUVTests
{
	static object ManagerField(string name)
		=> typeof(WaypointManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

	[Fact]
	public void WaypointRegistersOnceOnStart()
	{
		var go = new GameObject("wp");
		Waypoint point = go.AddComponent<Waypoint>();
		point.m_Index = 1000;
		string log = Console(() => go.SendMessage("Start"));
		Assert.DoesNotContain("Error", log);
		Assert.StartsWith("wp", point.name);
		Assert.True(point.name.Length > 2);
		Assert.Equal(1000, ManagerField("_highestLevelIndex"));

		log = Console(() => WaypointManager.RegisterWaypoint(point));
		Assert.Contains("Attempt to register duplicate waypoint", log);
		log = Console(() => WaypointManager.RegisterWaypoint(null));
		Assert.Contains("Recieved null Waypoint", log);
		Assert.Single(((List<Waypoint>)ManagerField("_waypointList")).FindAll(w => w == point));
	}

	[Fact]
	public void SetUVWritesTheSkinCellInItsOrder()
	{
		var uvs = new Vector2[8];
		float u0 = 0.6664f, v0 = 0.3332f, u1 = u0 + 0.3332f, v1 = v0 + 0.3332f;
		var cases = new Dictionary<(bool reverse, bool rotate), float[]>
		{
			[(false, false)] = new[] { u0, v0, u1, v0, u1, v1, u0, v1 },
			[(true, false)] = new[] { u1, v1, u0, v1, u0, v0, u1, v0 },
			[(false, true)] = new[] { u1, v0, u1, v1, u0, v1, u0, v0 },
			[(true, true)] = new[] { u0, v1, u0, v0, u1, v0, u1, v1 },
		};
		foreach (var c in cases)
		{
			Assert.Equal(8, RoadUVs.setUV(4, uvs, RoadUVs.roadTypes.border, c.Key.reverse, c.Key.rotate));
			for (int k = 0; k < 4; k++)
				Assert.Equal(new Vector2(c.Value[2 * k], c.Value[2 * k + 1]), uvs[4 + k]);
		}
	}

	[Fact]
	public void SetTriWritesTwoTrianglesOfAQuad()
	{
		var tris = new int[12];
		Assert.Equal(12, RoadUVs.setTri(8, 6, tris));
		Assert.Equal(new[] { 8, 10, 9, 8, 10, 11 }, tris[6..]);
		Assert.Equal(12, RoadUVs.setTri(8, 6, tris, true));
		Assert.Equal(new[] { 8, 9, 10, 8, 11, 10 }, tris[6..]);
	}

	[Fact]
	public void RoadUVsComponentWarnsOnStart()
	{
		var go = new GameObject("uvs");
		go.AddComponent<RoadUVs>();
		Assert.Contains("You don't need to add RoadUVs to an object", Console(() => go.SendMessage("Start")));
	}
}
