/*
 * Registers each waypoint with WaypointManager on Start. It then adds a random number to the
 * object's name.
 */
using System;
using UnityEngine;

public class Waypoint : MonoBehaviour {

	/// <summary>
	/// WaypointManager keeps the largest of these as its highest level.
	/// </summary>
	public int m_Index=0;
	public WaypointLocation m_Location=WaypointLocation.loc_center;
	public bool m_isClaimed =false;
	
	public enum WaypointLocation{
		loc_left=0,
		loc_center,
		loc_right,
		loc_either
	};
	// Use this for initialization
	void Start () {
		WaypointManager.RegisterWaypoint(this);
		name+=UnityEngine.Random.value.ToString();
	}
}
