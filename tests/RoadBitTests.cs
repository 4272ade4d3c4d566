using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Editor;

public class RoadBitTests
{
	static void SameTurn(Quaternion expected, Quaternion actual)
	{
		Near(expected * Vector3.forward, actual * Vector3.forward);
		Near(expected * Vector3.up, actual * Vector3.up);
	}

	static Vector3 BezierAt(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
	}

	static Vector2 CellCorner(RoadUVs.roadTypes skin, bool far)
	{
		float f = far ? 0.3332f : 0f;
		return new Vector2((int)skin % 3 * 0.3332f + f, (int)skin / 3 * 0.3332f + f);
	}

	[Fact]
	public void StraightSectionBuildsStripMeshWithSkins()
	{
		RoadBit road = NewRoad();
		road.updateAll();

		Assert.Equal(9, road.spineSegs.Count);
		Near(Vector3.zero, road.spineSegs[0]);
		Near(road.endPos, road.spineSegs[8]);
		for (int i = 1; i < 9; i++)
			Assert.True(road.spineSegs[i].x == 0f && road.spineSegs[i].y == 0f && road.spineSegs[i].z > road.spineSegs[i - 1].z);
		Mesh mesh = road.lastMesh;
		Assert.Equal(16 * 8 * 4, mesh.vertices.Length);
		Assert.Equal(16 * 8 * 6, mesh.triangles.Length);
		Assert.Same(mesh, road.GetComponent<MeshFilter>().mesh);
		Assert.Same(mesh, road.GetComponent<MeshCollider>().sharedMesh);
		Assert.StartsWith("road_", mesh.name);

		// the road is symmetric about its spine
		foreach (List<Vector3> strip in road.strips)
			for (int k = 0; k < 17; k++)
				Near(new Vector3(-strip[16 - k].x, strip[16 - k].y, strip[16 - k].z), strip[k]);

		// one quad per cell with its skin's atlas cell: ground, after-border, border, lines, carriage, then mirrored
		var skins = new[] { road.skin_ground, road.skin_ground, road.skin_ground, road.skin_ground, road.skin_afterborder,
			road.skin_border, road.skin_normal, road.skin_carrige };
		for (int b = 0; b < 8; b++)
		{
			Assert.Equal(CellCorner(skins[b], false), mesh.uv[4 * b]);
			Assert.Equal(CellCorner(skins[b], b == 7), mesh.uv[4 * (15 - b)]);
		}

		string name = mesh.name;
		road.updateAll();
		Assert.True(mesh == null);
		Assert.Equal(name, road.lastMesh.name);

		// a bent section follows its Bezier, handles taken from its start
		road.transform.position = new Vector3(1f, 2f, 3f);
		road.endPos = new Vector3(4f, 0f, 10f);
		road.handle1Pos = new Vector3(3f, 0f, 2f);
		road.handle2Pos = new Vector3(1f, 0f, 8f);
		road.updateAll();

		for (int i = 0; i < 9; i++)
			Near(BezierAt(Vector3.zero, road.handle1Pos, road.handle2Pos, road.endPos, i / 8f), road.spineSegs[i]);
	}

	[Fact]
	public void UpdateZeroesAnglesKeepsYawAndBanks()
	{
		RoadBit road = NewRoad();
		road.transform.localEulerAngles = new Vector3(10f, 20f, 30f);
		road.endRotation = Quaternion.Euler(new Vector3(30f, 90f, 20f));
		road.startRotation = Quaternion.Euler(new Vector3(10f, 45f, 5f));
		road.updateAll();
		SameTurn(Quaternion.identity, road.transform.rotation);
		SameTurn(Quaternion.Euler(new Vector3(0f, 90f, 0f)), road.endRotation);
		SameTurn(Quaternion.Euler(new Vector3(0f, 45f, 0f)), road.startRotation);

		RoadBit kept = NewRoad();
		kept.allow_invalid_angles = true;
		kept.force_end_angle = true;
		kept.transform.localEulerAngles = new Vector3(10f, 20f, 30f);
		kept.endRotation = Quaternion.Euler(new Vector3(30f, 90f, 20f));
		kept.updateAll();
		SameTurn(Quaternion.Euler(new Vector3(10f, 20f, 30f)), kept.transform.rotation);
		SameTurn(Quaternion.Euler(new Vector3(30f, 90f, 0f)), kept.endRotation);

		RoadBit banked = NewRoad();
		banked.bankStart = 30f;
		banked.bankEnd = 30f;
		banked.updateAll();
		Near(new Vector3(0.1732f, 0.1f, 0f), banked.rightCarriageSegs[0][0]);
		Near(banked.spineSegs[4] + new Vector3(0.1732f, 0.1f, 0f), banked.rightCarriageSegs[0][4]);
		Near(new Vector3(-0.1732f, -0.1f, 10f), banked.leftCarriageSegs[0][8]);
	}

	[Theory]
	[InlineData(68, "barrierLeft")]
	[InlineData(68, "barrierRight")]
	[InlineData(108, "leftBarrierPosts")]
	[InlineData(108, "rightBarrierPosts")]
	[InlineData(48, "hasMiddleSupports")]
	[InlineData(144, "hasTunnel")]
	[InlineData(16, "addBottom")]
	[InlineData(2, "addCaps")]
	[InlineData(2, "addEndCaps")]
	[InlineData(564, "barrierLeft", "barrierRight", "leftBarrierPosts", "rightBarrierPosts", "hasMiddleSupports", "hasTunnel", "addBottom", "addCaps", "addEndCaps")]
	public void ExtrasAddTheirFacesAndEveryTriangleIsFilled(int addedTriangles, params string[] flags)
	{
		RoadBit road = NewRoad();
		foreach (string flag in flags)
			typeof(RoadBit).GetField(flag).SetValue(road, true);
		road.updateAll();

		int[] tris = road.lastMesh.triangles;
		Assert.Equal(256 + addedTriangles, tris.Length / 3);
		for (int t = 0; t < tris.Length; t += 3)
			Assert.Equal(3, new HashSet<int> { tris[t], tris[t + 1], tris[t + 2] }.Count);
		Assert.All(tris, index => Assert.InRange(index, 0, road.lastMesh.vertices.Length - 1));
		Assert.Equal(tris.Max() + 1, tris.Distinct().Count());
	}

	[Fact]
	public void PostsAndSupportsStandAtTheirSpacing()
	{
		RoadBit road = NewRoad();
		road.leftBarrierPosts = true;
		road.updateAll();
		Assert.Equal(9 * 8, road.leftPostBottoms.Count);
		for (int i = 0; i < 9; i++)
			Near(new Vector3(-2.1f, 0f, road.spineSegs[i].z), Centre(road.leftPostBottoms.Skip(8 * i).Take(4)));

		road.leftBarrierPosts = false;
		road.hasMiddleSupports = true;
		road.updateAll();
		Assert.Equal(4 * 8, road.leftPostBottoms.Count);
		for (int k = 0; k < 4; k++)
			Near(new Vector3(0f, -1f, road.spineSegs[2 * k + 1].z), Centre(road.leftPostBottoms.Skip(8 * k).Take(4)));

		// an offset equal to the spacing is brought back within it
		road.middleSupportOffset = 2;
		road.updateAll();
		Assert.Equal(4 * 8, road.leftPostBottoms.Count);
	}

	static Vector3 Centre(IEnumerable<Vector3> corners) => corners.Aggregate(Vector3.zero, (s, c) => s + c) * 0.25f;

	[Fact]
	public void LightsStandAtTheEdgesAndAreKeptOrRemade()
	{
		RoadBit road = NewRoad();
		var lamp = new GameObject("lamp");
		lamp.SetActive(false);
		road.prototypeLight = lamp;
		road.hasLightsLeft = true;
		road.hasLightsRight = true;
		road.updateAll();

		Assert.Equal(8, road.myLights.Count);
		for (int k = 0; k < 4; k++)
		{
			GameObject left = road.myLights[2 * k], right = road.myLights[2 * k + 1];
			float z = road.spineSegs[2 * k + 1].z;
			Near(new Vector3(-2.4f, 0f, z), left.transform.position);
			Near(new Vector3(2.4f, 0f, z), right.transform.position);
			Near(Vector3.right, left.transform.forward);
			Near(new Vector3(-1f, 0f, 0f), right.transform.forward);
		}
		Assert.All(road.myLights, light =>
		{
			Assert.Equal("roadLight_lamp", light.name);
			Assert.True(light.activeSelf);
			Assert.Same(road.transform, light.transform.parent);
		});

		List<GameObject> first = road.myLights;
		road.updateAll();
		Assert.Equal(first, road.myLights);

		Object.DestroyImmediate(first[0]);
		road.updateAll();
		Assert.Equal(8, road.myLights.Count);
		Assert.All(road.myLights, light => Assert.True(light));
		Assert.True(first[1] == null);

		road.prototypeLight = null;
		road.hasLightsRight = false;
		road.updateAll();
		Assert.Equal(4, road.myLights.Count);
		Assert.All(road.myLights, light => Assert.Equal("roadLight_blank", light.name));

		// spacing one with the default offset one puts a light at every spine point
		road.lightsSpacing = 1;
		road.updateAll();
		Assert.Equal(9, road.myLights.Count);
	}

	[Fact]
	public void SideTriggerIsMadeAndRemoved()
	{
		RoadBit road = NewRoad();
		road.useSideCollider = true;
		road.updateAll();

		GameObject trigger = road.triggerObject;
		Assert.Equal("road_trigger", trigger.name);
		Assert.Equal("OOBTrigger", trigger.tag);
		Assert.Same(road.transform, trigger.transform.parent);
		MeshCollider collider = trigger.GetComponent<MeshCollider>();
		Assert.True(collider.isTrigger);
		Assert.Same(trigger.GetComponent<MeshFilter>().mesh, collider.sharedMesh);
		Assert.Equal(8 * 8 * 4 + 16, collider.sharedMesh.vertices.Length);
		Assert.StartsWith("trig_ ", collider.sharedMesh.name);
		Assert.False(trigger.renderer.enabled);
		Assert.Same(road.renderer.sharedMaterial, trigger.renderer.sharedMaterial);

		road.renderSideCollider = true;
		road.updateAll();
		Assert.Same(trigger, road.triggerObject);
		Assert.True(trigger.renderer.enabled);

		road.useSideCollider = false;
		road.updateAll();
		Assert.True(road.triggerObject == null);
		Assert.Empty(road.transform.Cast<Transform>());
	}

	[Fact]
	public void LightmapUVsComeFromRoadCreator()
	{
		RoadBit road = NewRoad();
		road.updateAll();
		Assert.NotNull(road.gameObject.GetComponent("RoadCreator"));
		Assert.Equal(road.lastMesh.vertices.Length, road.lastMesh.uv2.Length);

		RoadBit later = NewRoad();
		later.doLightmap = false;
		later.updateAll();
		Assert.Null(later.gameObject.GetComponent("RoadCreator"));
		Assert.Empty(later.lastMesh.uv2);
		later.updateLightmap();
		Assert.Equal(later.lastMesh.vertices.Length, later.lastMesh.uv2.Length);
	}

	static RoadBit[] Chain(int count)
	{
		RoadBit[] roads = Enumerable.Range(0, count).Select(i => NewRoad("section" + i)).ToArray();
		for (int i = 1; i < count; i++)
		{
			roads[i - 1].nextRoad = roads[i];
			roads[i].lastRoad = roads[i - 1];
		}
		return roads;
	}

	[Fact]
	public void SectionsChainAndNumber()
	{
		RoadBit[] roads = Chain(3);
		RoadBit a = roads[0], b = roads[1], c = roads[2];
		a.endPos = new Vector3(3f, 0f, 12f);
		a.segmentWidthEnd = 2f;
		a.borderHeightEnd = 0.5f;
		a.endRotation = Quaternion.Euler(new Vector3(0f, 30f, 0f));
		b.transform.position = new Vector3(3f, 0f, 12f);
		a.updateAll();

		Near(new Vector3(3f, 0f, 12f), b.startPos);
		Assert.Equal(2f, b.segmentWidthStart);
		Assert.Equal(0.5f, b.borderHeightStart);
		SameTurn(a.endRotation, b.startRotation);
		Assert.NotNull(b.lastMesh);

		// a middle section keeps its own end when its start moves
		a.endPos = new Vector3(3f, 0f, 15f);
		a.updateAll();
		Near(new Vector3(3f, 0f, 15f), b.startPos);
		Near(new Vector3(3f, 0f, 22f), b.worldEndPos);

		// the previous section's end follows this one's start
		b.transform.position = new Vector3(1f, 0f, 16f);
		b.updateAll();
		Near(new Vector3(1f, 0f, 16f), a.worldEndPosInverse);
		Assert.Equal(b.segmentWidthStart, a.segmentWidthEnd);

		c.updateIDs();
		Assert.Equal(new[] { 0, 1, 2 }, roads.Select(r => r.myID));
		Assert.Equal(new[] { "section0", "rd_RoadSection_1", "rd_RoadSection_2" }, roads.Select(r => r.name));

		// from the middle of the chain, the sections after it are numbered too
		c.myID = 0;
		c.name = "section2";
		b.updateIDs();
		Assert.Equal(new[] { 0, 1, 2 }, roads.Select(r => r.myID));
		Assert.Equal("rd_RoadSection_2", c.name);
	}

	[Fact]
	public void WaypointStandsAtTheBankedEnd()
	{
		RoadBit road = NewRoad();
		road.transform.position = new Vector3(1f, 0f, 2f);
		road.endRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
		road.bankEnd = 15f;
		road.myID = 4;
		var holder = new GameObject("holder");
		road.myWaypoint = holder.AddComponent<WaypointTrigger>();
		var child = new GameObject("point");
		child.transform.parent = holder.transform;
		Waypoint point = child.AddComponent<Waypoint>();
		road.updateAll();

		Near(new Vector3(1f, 0f, 12f), holder.transform.position);
		SameTurn(Quaternion.Euler(new Vector3(0f, 90f, 15f)), holder.transform.rotation);
		Assert.Equal(4, road.myWaypoint.m_Index);
		Assert.Equal(4, point.m_Index);
		Assert.Equal("waypointholder_4", holder.name);
	}

	[Fact]
	public void ResetSetsHandlesOnceAndDisabledUpdatesDoNothing()
	{
		var go = new GameObject("new");
		RoadBit road = go.AddComponent<RoadBit>();
		road.endPos = new Vector3(3f, 0f, 9f);
		go.SendMessage("Reset");
		Near(new Vector3(0.99f, 0f, 2.97f), road.handle1Pos);
		Near(new Vector3(1.98f, 0f, 5.94f), road.handle2Pos);
		Assert.Equal(9, road.spineSegs.Count);
		Assert.Equal(9, road.rightGroundSegs[3].Count);
		road.endPos = new Vector3(0f, 0f, 30f);
		go.SendMessage("Reset");
		Near(new Vector3(0.99f, 0f, 2.97f), road.handle1Pos);

		var off = new GameObject("off");
		RoadBit disabled = off.AddComponent<RoadBit>();
		disabled.DISABLE_UPDATES = true;
		off.SendMessage("Reset");
		disabled.updateAll();
		disabled.updateStart();
		disabled.updateEnd();
		disabled.updateLightmap();
		Near(new Vector3(0f, 0f, 0.4f), disabled.handle1Pos);
		Assert.Empty(disabled.spineSegs);
		Assert.Null(disabled.lastMesh);
		Assert.Null(disabled.GetComponent<MeshFilter>());
	}
}
