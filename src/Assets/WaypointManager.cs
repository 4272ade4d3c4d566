using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static registry of all waypoints. It refuses null or already-listed waypoints with an error log.
/// It also records the highest m_Index seen.
/// </summary>
public class WaypointManager  {

	static List<Waypoint> _waypointList= new List<Waypoint>();
	/// <summary>
	/// This starts at 0, so negative indices never change it.
	/// </summary>
	static int _highestLevelIndex=0;
	
	public static bool forceTestLevels=false;
	
	public static void RegisterWaypoint(Waypoint inPoint){	
		
		if(inPoint!=null){
				if(_waypointList.IndexOf(inPoint)==-1){
				_waypointList.Add(inPoint);
				//find out the highest level
				if(inPoint.m_Index>_highestLevelIndex){
					_highestLevelIndex=inPoint.m_Index;
				}
			
			}else{
				Debug.LogError("WaypointManager.RegisterWaypoint(): Attempt to register duplicate waypoint");
			}
	}else{
		Debug.LogError("WaypointManager.RegisterWaypoint(): Recieved null Waypoint");
	}	
}
	
	

}
