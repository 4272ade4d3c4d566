using System;
using System.IO;
using UnityEngine;
using Xunit;

// Tests capture the console that Debug writes to, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Does the editor's part for a test, as the example does: a road GameObject with a MeshRenderer and a Material,
// a RoadBit added to it and sent Reset.
static class Editor
{
	public static RoadBit NewRoad(string name = "road")
	{
		var go = new GameObject(name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		var road = go.AddComponent<RoadBit>();
		go.SendMessage("Reset");
		return road;
	}

	public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
	{
		float d = Math.Abs(expected.x - actual.x) + Math.Abs(expected.y - actual.y) + Math.Abs(expected.z - actual.z);
		Assert.True(d < tolerance, "expected " + expected + " but was " + actual);
	}

	public static string Console(Action action)
	{
		TextWriter was = System.Console.Out;
		var captured = new StringWriter();
		System.Console.SetOut(captured);
		try { action(); }
		finally { System.Console.SetOut(was); }
		return captured.ToString();
	}
}
