/*
 * Builds a road section's mesh, collider and attached objects from a cubic Bezier spine, laying
 * cross-section points across the road and joining neighbouring points into quads. updateAll runs
 * updateBezier, updateSides, generateStrips and updateMesh in that order, each step reading lists
 * the previous one filled. When recursing, it then asks nextRoad to match its start to its own
 * lastRoad's end, and lastRoad to match its end to its own nextRoad's start, each rebuilding once
 * without recursing further. Widths, heights and bank blend linearly from their Start to their End
 * values along the spine. A scratch transform supplies each point's frame and is destroyed when
 * updateAll finishes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ExecuteInEditMode lets Unity run this component's callbacks outside play mode, so sections can
/// be rebuilt while a level is edited.
/// </summary>
[ExecuteInEditMode]
public class RoadBit : MonoBehaviour
{
	/// <summary>
	/// Receives this section's end pose and myID in updateMesh: it is moved to worldEndPos, turned
	/// to endRotation and rolled by bankEnd, and it and its direct child Waypoint components get
	/// m_Index set to myID.
	/// </summary>
	public WaypointTrigger myWaypoint;
	
	/// <summary>
	/// The two links form a doubly linked chain of sections; updateAll touches only the direct
	/// neighbours, while updateIDs and getIDFromPrevious walk the whole chain and cope with a
	/// closed loop.
	/// </summary>
	public RoadBit nextRoad;
	
	public RoadBit lastRoad;
	
	/// <summary>
	/// Holds the trigger mesh made when useSideCollider is set; it is created on demand, and a
	/// rebuild without useSideCollider destroys it unless it is this section's own GameObject.
	/// </summary>
	public GameObject triggerObject;
	
	/// <summary>
	/// Cloned once per light in updateSides; when null, an empty GameObject named roadLight_blank
	/// is used for each light instead.
	/// </summary>
	public GameObject prototypeLight;
	
	[HideInInspector]
	public Bezier currentBezier;
	
	/// <summary>
	/// Backing field for tempTransform; after the destroy at the end of updateAll, Unity's null
	/// check on it is true, so the getter builds a new object.
	/// </summary>
	Transform _tempTransform;
	
	/// <summary>
	/// The mesh made by the last updateMesh call; the next call copies its name and destroys it, so
	/// rebuilds replace the mesh rather than piling up new ones.
	/// </summary>
	public Mesh lastMesh;
	
	/// <summary>
	/// When true, updateStart, updateEnd, updateAll, updateBezier, doSideStrip, updateSides,
	/// generateStrips, updateMesh, updateLightmap and Reset return at once, leaving the current
	/// geometry untouched.
	/// </summary>
	public bool DISABLE_UPDATES = false;
	
	/// <summary>
	/// When set, interior spine frames take their up vector from a blend of startRotation's and
	/// endRotation's up, weighted by position along the spine, instead of world up.
	/// </summary>
	public bool loop_smoothing=false;
	
	/// <summary>
	/// Read by updateAll: endRotation keeps its pitch (x) when set and is cut to yaw alone
	/// otherwise; its roll is cleared in both cases.
	/// </summary>
	public bool force_end_angle = false;
	
	/// <summary>
	/// When false, updateAll zeroes the section's local Euler angles, so the transform itself
	/// carries no local rotation.
	/// </summary>
	public bool allow_invalid_angles = false;
	
	/// <summary>
	/// Prepended to the name getIDFromPrevious gives each numbered section, for example
	/// rd_RoadSection_3.
	/// </summary>
	public string prefix="rd_";
	
	public bool doLightmap=true;
	
	public bool useConcreteForGrass=false;
	
	public bool useSideCollider = false;
	
	public bool renderSideCollider = false;
	
	/// <summary>
	/// Position in the chain counted from 0; updateIDs also uses -1 as a temporary mark for
	/// sections already visited or still waiting for a number.
	/// </summary>
	public int myID=0;
	
	/// <summary>
	/// addBottom adds one underside quad per spine interval; addCaps and addEndCaps close the first
	/// or last cross-section and lower the border to the lane surface at that end.
	/// </summary>
	public bool addBottom=false;
	
	public bool addCaps=false;
	
	public bool addEndCaps=false;
	
	public bool showWireframe = true;
	
	/// <summary>
	/// Yaw, plus pitch with force_end_angle, of the section's end frame; the last spine frame and
	/// the waypoint use it, and updateEnd copies it from nextRoad.startRotation.
	/// </summary>
	public Quaternion endRotation = Quaternion.identity;
	
	/// <summary>
	/// Yaw of the first spine frame; updateAll strips its pitch and roll, and updateStart copies it
	/// from lastRoad.endRotation.
	/// </summary>
	public Quaternion startRotation = Quaternion.identity;
	
	/// <summary>
	/// Set by updateStart when the section has both neighbours. Moving the transform to the
	/// predecessor's end would also drag the end point, because endPos is stored relative to the
	/// start, so the old world end is saved here and restored once by updateBezier.
	/// </summary>
	bool repositionEnd=false;
	
	Vector3 repositionEndPosition=Vector3.zero;
	
	/// <summary>
	/// End point as an offset from the start position; worldEndPos and worldEndPosInverse both read
	/// and write this field.
	/// </summary>
	public Vector3 endPos = new Vector3(0f,0f,10f);
	
	/// <summary>
	/// Bezier handle offsets from the start position; Reset replaces them with a third and two
	/// thirds of the start-to-end vector.
	/// </summary>
	public Vector3 handle1Pos = new Vector3(0f,0f,.4f);
	
	public Vector3 handle2Pos = new Vector3(0f,0f,0.6f);
		
	/// <summary>
	/// Each skin_ field chooses the RoadUVs type for one group of quads in updateMesh, and the
	/// paired rotate flag is passed to RoadUVs.setUV alongside it.
	/// </summary>
	public RoadUVs.roadTypes skin_ground = RoadUVs.roadTypes.ground;
	public bool rotateGroundSkin = false;
	
	public RoadUVs.roadTypes skin_afterborder = RoadUVs.roadTypes.solid;
	public bool rotateAfterBorderSkin = false;
	
	public RoadUVs.roadTypes skin_border = RoadUVs.roadTypes.border;
	public bool rotateBorderSkin = false;
	
	public RoadUVs.roadTypes skin_normal = RoadUVs.roadTypes.Lines;
	public bool rotateNormalSkin = false;
	
	public RoadUVs.roadTypes skin_carrige = RoadUVs.roadTypes.carriage;
	public bool rotateCarriageSkin = false;
	
	public RoadUVs.roadTypes skin_other = RoadUVs.roadTypes.junction;
	public bool rotateOtherSkin = false;
	
	public RoadUVs.roadTypes skin_bottomCaps = RoadUVs.roadTypes.solid;
	public bool rotateCapsSkin = false;
	
	public RoadUVs.roadTypes skin_cubes = RoadUVs.roadTypes.solid;
	public bool rotateCubesSkin = false;
	
	public RoadUVs.roadTypes skin_barrier = RoadUVs.roadTypes.corner;
	public bool rotateBarrierSkin = false;
	
	public RoadUVs.roadTypes skin_tunnel = RoadUVs.roadTypes.solid;
	public bool rotateTunnelSkin = false;
	
	public RoadUVs.roadTypes skin_trigger = RoadUVs.roadTypes.ground;
	public bool rotateTriggerSkin = false;
	
	/// <summary>
	/// Roll in degrees about the frame's forward axis, blended from bankStart to bankEnd; with
	/// lengthSegs 8, bankStart 0 and bankEnd 20, spine point 2 is rolled by 5.
	/// </summary>
	public float bankStart=0f;
	public float bankEnd=0f;
	
	/// <summary>
	/// Width of one lane strip; every point beyond the carriage strips is pushed out by it once per
	/// lane strip on its side.
	/// </summary>
	public float segmentWidthStart=1.4f;
	public float segmentWidthEnd=1.4f;
	
	/// <summary>
	/// Number of spine intervals: updateBezier samples lengthSegs+1 points, so the default 8 gives
	/// 9 cross-sections and 8 rows of quads.
	/// </summary>
	public int lengthSegs=8;
	
	/// <summary>
	/// Strip line counts on each side, from the spine outward: carriage, lane, border, ground.
	/// Their sum plus one is the number of points in each row built by generateStrips.
	/// </summary>
	public int numLeftCarriageSegs=1;
	public int numRightCarriageSegs=1;
	
	public int numLeftSegs=1;
	public int numRightSegs=1;
	
	public int numLeftBorderSegs=2;
	public int numRightBorderSegs=2;
	
	public int numLeftGroundSegs=4;
	public int numRightGroundSegs=4;
	
	/// <summary>
	/// When true, the ground height at that end is applied along the banked frame's up; when false
	/// it is added afterwards along the section's plain Y, so bank does not tilt it.
	/// </summary>
	public bool groundRelativeStart=true;
	public bool groundRelativeEnd=true;
	
	public float carriageWidthStart=.2f;
	public float carriageWidthEnd = 0.2f;
	
	public float borderHeightStart=0.2f;
	public float borderHeightEnd=0.2f;
	
	public float borderWidthStart=0.4f;
	public float borderWidthEnd=0.4f;
	
	/// <summary>
	/// Extra outward shift applied once after the border widths; it also moves everything built
	/// beyond the border, such as barriers, posts, lights, triggers and the tunnel's base radius.
	/// </summary>
	public float borderOffsetStart=0f;
	public float borderOffsetEnd=0f;

	/// <summary>
	/// Extra outward shift applied once after the ground widths, to ground points only.
	/// </summary>
	public float groundOffsetStart=0f;
	public float groundOffsetEnd=0f;
	
	public float groundHeightStart=0f;
	public float groundHeightEnd=0f;
	
	public float groundWidthStart=.2f;
	public float groundWidthEnd = 0.2f;
	
	/// <summary>
	/// Turns on the barrier faces in updateMesh; updateSides computes the barrier outlines either
	/// way.
	/// </summary>
	public bool barrierLeft=false;
	
	public bool barrierRight=false;
	
	/// <summary>
	/// Barrier cross-section: the Bottom and Top heights set its two levels, the widths set the gap
	/// between its two lines, and barrierOffset moves it outward from one border width beyond the
	/// lanes.
	/// </summary>
	public float barrierHeightBottomStart=.3f;
	public float barrierHeightBottomEnd=.3f;
	
	public float barrierHeightTopStart=.3f;
	public float barrierheightTopEnd=.3f;
	
	public float barrierOffsetStart=0f;
	public float barrieroffsetEnd=0f;

	public float barrierWidthBottomStart=.05f;
	public float barrierWidthBottomEnd=.05f;
	
	public float barrierWidthTopStart=.05f;
	public float barrierWidthTopEnd=.05f;
	
	/// <summary>
	/// Adds one box per spine point on that side, placed from the barrier bottom and top positions
	/// pushed out by postOffset.
	/// </summary>
	public bool leftBarrierPosts=false;
	public bool rightBarrierPosts=false;
	
	public float postOffsetStart=.1f;
	public float postOffsetEnd=.1f;
	
	/// <summary>
	/// Side length of each post's square footprint; corners sit half of it to either side along the
	/// frame's right and forward axes.
	/// </summary>
	public float postWidth=.1f;
	
	public float postHeightBottomStart=.0f;
	public float postHeightBottomEnd=.0f;
	
	public float postHeightTopStart=-.05f;
	public float postHeightTopEnd=-.05f;
	
	/// <summary>
	/// Number of 8-point boxes (posts and middle supports) added to leftPostBottoms by the last
	/// updateSides; updateMesh reserves 24 vertices and 36 indices for each.
	/// </summary>
	int numCubes=0;
	
	/// <summary>
	/// Trigger walls for the side collider: two lines per side spaced triggerWidth apart, starting
	/// triggerOffset beyond one border width past the lanes, spanning triggerBottom to triggerTop
	/// in height.
	/// </summary>
	public float triggerWidthStart=1f;
	public float triggerWidthEnd = 1f;
	
	public float triggerBottomStart=0f;
	public float triggerBottomEnd = 0f;
	
	public float triggerTopStart = 28f;
	public float triggerTopEnd = 28f;
	
	public float triggerOffsetStart=2f;
	public float triggerOffsetEnd = 2f;

	/// <summary>
	/// Tunnel ring: numTunnelSegments points around an ellipse whose radii are tunnelWidth and
	/// tunnelHeight times the tunnel's base distance, with an outer ring scaled by 1 +
	/// tunnelThickness and both shifted by the X and Y offsets.
	/// </summary>
	public bool hasTunnel = false;
	
	public bool tunnelHasFlatTop = true;
	public int numTunnelSegments = 4;
	
	public float tunnelWidthStart = 1.44f;
	public float tunnelWidthEnd = 1.44f;
	
	public float tunnelHeightStart = 1f;
	public float tunnelHeightEnd = 1f;
	
	public float tunnelThicknessStart = 0.4f;
	public float tunnelThicknessEnd = 0.4f;
	
	public float tunnelOffsetStartX = 0f;
	public float tunnelOffsetEndX = 0f;
	
	public float tunnelOffsetStartY = 0.8f;
	public float tunnelOffsetEndY = 0.8f;
	
	/// <summary>
	/// Middle supports are boxes under the spine centre at each spine index i where i %
	/// middleSupportSpacing equals middleSupportOffset; updateSides clamps spacing to at least 1
	/// and offset to below spacing.
	/// </summary>
	public bool hasMiddleSupports = false;
	
	public bool middleSupportsVertical = false;
	
	public int middleSupportSpacing = 2;
	public int middleSupportOffset = 1;
	
	/// <summary>
	/// Distance a support's lower end sits below the ground height; with middleSupportsVertical it
	/// is measured along plain -Y and the lower corners are levelled.
	/// </summary>
	public float middleSupportHeight = 1f;
	
	public float middleSupportWidth = 0.2f;
	
	/// <summary>
	/// Lights go at spine indices chosen by lightsSpacing and lightsOffset the same way as middle
	/// supports, one per enabled side, each facing the road; with lightsVertical their pitch is
	/// cleared, otherwise they keep the banked frame's tilt.
	/// </summary>
	public bool hasLightsLeft=false;
	public bool hasLightsRight=false;
	public bool lightsVertical=true;
	
	public int lightsSpacing=2;
	
	public int lightsOffset=1;
	
	/// <summary>
	/// Extra outward distance of each light beyond the barrier bottom's inner position.
	/// </summary>
	public float lightsWidthStart=.4f;
	public float lightsWidhtEnd=.4f;	
	
	/// <summary>
	/// Each list holds one line per strip and, in each line, one point per spine index relative to
	/// the start; updateSides rebuilds them all.
	/// </summary>
	[HideInInspector]
	public List<List<Vector3>> leftCarriageSegs=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> rightCarriageSegs = new List<List<Vector3>>();
	
	[HideInInspector]
	public List<List<Vector3>> leftSegs=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> rightSegs = new List<List<Vector3>>();
	/// <summary>
	/// Spine points relative to startPos, lengthSegs+1 of them; every other point list is indexed
	/// by the same spine index.
	/// </summary>
	[HideInInspector]
	public List<Vector3> spineSegs=new List<Vector3>();
	[HideInInspector]
	public List<List<Vector3>> leftBorderSegs=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> rightBorderSegs=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> leftGroundSegs=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> rightGroundSegs=new List<List<Vector3>>();
	
	[HideInInspector]
	public List<List<Vector3>> leftBarrierTops=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> leftBarrierBottoms=new List<List<Vector3>>();
	
	[HideInInspector]
	public List<List<Vector3>> rightBarrierTops=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> rightBarrierBottoms=new List<List<Vector3>>();
	
	/// <summary>
	/// Holds corners for left posts, right posts and middle supports alike, eight points per box:
	/// four lower corners followed by four upper ones.
	/// </summary>
	[HideInInspector]
	public List<Vector3> leftPostBottoms = new List<Vector3>();
	
	[HideInInspector]
	public List<List<Vector3>> leftTriggerTops=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> leftTriggerBottoms=new List<List<Vector3>>();
	
	[HideInInspector]
	public List<List<Vector3>> rightTriggerTops=new List<List<Vector3>>();
	[HideInInspector]
	public List<List<Vector3>> rightTriggerBottoms=new List<List<Vector3>>();
	
	/// <summary>
	/// One line per tunnel segment holding inner ring points; tunnelStripsOuter holds the matching
	/// outer ring.
	/// </summary>
	[HideInInspector]
	public List<List<Vector3>> tunnelStrips = new List<List<Vector3>>();
	
	[HideInInspector]
	public List<List<Vector3>> tunnelStripsOuter = new List<List<Vector3>>();
	
	public Vector3 testHandle = Vector3.one;
	
	
	/// <summary>
	/// Light count used when myLights was last built; the initial -1 makes the first updateSides
	/// rebuild the list.
	/// </summary>
	int lastNumLights=-1;
	
	int currentNumLights=-1;
	
	/// <summary>
	/// Index into myLights of the light doSideStrip places next for overPush 24; updateSides resets
	/// it and advances it after each placement.
	/// </summary>
	int currentLight=0;
	
	[HideInInspector]
	public List<GameObject> myLights=new List<GameObject>();
	
	/// <summary>
	/// One cross-section row per spine index, points ordered from the outermost left ground line,
	/// through the spine point, to the outermost right ground line.
	/// </summary>
	public List<List<Vector3>> strips=new List<List<Vector3>>();
	
	public List<List<Vector3>> trigStrips=new List<List<Vector3>>();
	
	/// <summary>
	/// Renumbers the chain from its head. findLowest walks back through lastRoad marking each
	/// section -1, the loop marks the following sections -1, and getIDFromPrevious walks forward
	/// numbering the marked ones. For A-B-C called on B: A and B are marked on the way back and C
	/// in the loop; A becomes 0, then B 1 and C 2, renamed prefix+RoadSection_1 and _2, while the
	/// head keeps its name.
	/// </summary>
	public void updateIDs()
	{
		RoadBit lowestRoad=findLowest(this);
		// Stops at a section already marked -1, so in a closed loop that findLowest has fully
		// marked the walk ends at once.
		for(RoadBit road=nextRoad;road!=null && road.myID!=-1;road=road.nextRoad)
		{
			// Following roads are renumbered too
			road.myID=-1;
		}
		Debug.Log ("First road in chain = "+lowestRoad);
		// In a closed loop findLowest stops back at the section it started from, so that one
		// becomes the head; getIDFromPrevious then gives it lastRoad.myID+1, which is 0 because
		// its predecessor is still -1.
		lowestRoad.myID=0;
		lowestRoad.getIDFromPrevious();
	}
	
	/// <summary>
	/// Sets myID to one more than the predecessor's and renames the section, then recurses into
	/// nextRoad only while it is still marked -1, so numbering stops at the first section already
	/// numbered; a section without lastRoad keeps its ID and name.
	/// </summary>
	public void getIDFromPrevious()
	{
		if(lastRoad!=null)
		{
			myID = lastRoad.myID+1;
			name = prefix+"RoadSection_"+myID;
		}
		if(nextRoad!=null)
		{
			if(nextRoad.myID==-1)
			{
				nextRoad.getIDFromPrevious();
			}
		}
	}
	
	/// <summary>
	/// Finds the first section by following lastRoad, marking each visited section -1; in a closed
	/// loop it returns the section it meets a second time, which is the starting one when no marks
	/// were left beforehand.
	/// </summary>
	public RoadBit findLowest(RoadBit inRoad)
	{
		if(inRoad.myID==-1)
		{
			// Already Checked!
			return inRoad;
		}
		// Marking before following lastRoad is what ends the walk around a closed loop.
		inRoad.myID=-1;
		if(inRoad!=null)
		{
			if(inRoad.lastRoad!=null)
			{
				return inRoad.findLowest(inRoad.lastRoad);
			}
		}
		return inRoad;
	}
	
	/// <summary>
	/// Makes this section begin where lastRoad ends: copies position, rotation, bank and every
	/// Start dimension from lastRoad's End values, then rebuilds without recursing. Without
	/// lastRoad it does nothing.
	/// </summary>
	public void updateStart()
	{
		if(DISABLE_UPDATES)
			return;
		if(lastRoad!=null)
		{
			if(nextRoad!=null)
			{
				repositionEnd=true;
				repositionEndPosition=worldEndPos;
			}
			
			// Uses lastRoad's TransformPoint form, so the predecessor's rotation and scale are
			// taken into account.
			transform.position=lastRoad.worldEndPosInverse;
			startRotation=lastRoad.endRotation;
			bankStart=lastRoad.bankEnd;
			
			segmentWidthStart=lastRoad.segmentWidthEnd;
			
			borderHeightStart=lastRoad.borderHeightEnd;
			
			borderWidthStart=lastRoad.borderWidthEnd;
			
			borderOffsetStart=lastRoad.borderOffsetEnd;
			
			groundHeightStart=lastRoad.groundHeightEnd;
			
			groundWidthStart=lastRoad.groundWidthEnd;
			
			groundOffsetStart=lastRoad.groundOffsetEnd;
			
			triggerBottomStart = lastRoad.triggerBottomEnd;
			
			triggerTopStart = lastRoad.triggerTopEnd;
			
			triggerOffsetStart = lastRoad.triggerOffsetEnd;
			
			triggerWidthStart = lastRoad.triggerWidthEnd;
			
			tunnelWidthStart = lastRoad.tunnelWidthEnd;
			
			tunnelHeightStart = lastRoad.tunnelHeightEnd;
			
			tunnelThicknessStart = lastRoad.tunnelThicknessEnd;
			
			tunnelOffsetStartX = lastRoad.tunnelOffsetEndX;
			
			tunnelOffsetStartY = lastRoad.tunnelOffsetEndY;
			
			barrierHeightBottomStart=lastRoad.barrierHeightBottomEnd;
			
			barrierHeightTopStart=lastRoad.barrierheightTopEnd;
			
			barrierOffsetStart=lastRoad.barrieroffsetEnd;
			
			barrierWidthBottomStart=lastRoad.barrierWidthBottomEnd;
			
			barrierWidthTopStart=lastRoad.barrierWidthTopEnd;
			
			postOffsetStart=lastRoad.postOffsetEnd;
			
			postHeightBottomStart=lastRoad.postHeightBottomEnd;
			
			postHeightTopStart=lastRoad.postHeightTopEnd;
			
			// Side collider visibility is copied too, so it spreads along the chain.
			renderSideCollider=lastRoad.renderSideCollider;
			
			// Passing false stops this rebuild from calling its own neighbours, which would
			// otherwise bounce back and forth between two sections.
			updateAll(false);
		}
			
	}
	
	/// <summary>
	/// Counterpart of updateStart: makes this section end where nextRoad begins, copying nextRoad's
	/// start position, rotation, bank and Start dimensions into the End fields, then rebuilds
	/// without recursing.
	/// </summary>
	public void updateEnd()
	{
		
		
		if(DISABLE_UPDATES)
			return;
		if(nextRoad!=null)
		{
			// Converts nextRoad's world start into this section's local space with
			// InverseTransformPoint and stores it as endPos.
			worldEndPosInverse=nextRoad.startPos;
			endRotation=nextRoad.startRotation;
			bankEnd=nextRoad.bankStart;
			
			segmentWidthEnd=nextRoad.segmentWidthStart;
			
			borderHeightEnd=nextRoad.borderHeightStart;
			
			borderWidthEnd=nextRoad.borderWidthStart;
			
			borderOffsetEnd=nextRoad.borderOffsetStart;
			
			groundHeightEnd=nextRoad.groundHeightStart;
			
			groundWidthEnd=nextRoad.groundWidthStart;
			
			groundOffsetEnd=nextRoad.groundOffsetStart;
			
			triggerBottomEnd = nextRoad.triggerBottomStart;
				
			triggerTopEnd = nextRoad.triggerTopStart;
			
			triggerOffsetEnd = nextRoad.triggerOffsetStart;
			
			triggerWidthEnd = nextRoad.triggerWidthStart;
			
			tunnelWidthEnd = nextRoad.tunnelWidthStart;
			
			tunnelHeightEnd = nextRoad.tunnelHeightStart;
			
			tunnelThicknessEnd = nextRoad.tunnelThicknessStart;
			
			tunnelOffsetEndX = nextRoad.tunnelOffsetStartX;
			
			tunnelOffsetEndY = nextRoad.tunnelOffsetStartY;
			
			barrierHeightBottomEnd=nextRoad.barrierHeightBottomStart;
			
			barrierheightTopEnd=nextRoad.barrierHeightTopStart;
			
			barrieroffsetEnd=nextRoad.barrierOffsetStart;
			
			barrierWidthBottomEnd=nextRoad.barrierWidthBottomStart;
			
			barrierWidthTopEnd=nextRoad.barrierWidthTopStart;
			
			postOffsetEnd=nextRoad.postOffsetStart;
			
			postHeightBottomEnd=nextRoad.postHeightBottomStart;
			
			postHeightTopEnd=nextRoad.postHeightTopStart;
			
			renderSideCollider=nextRoad.renderSideCollider;
			
			updateAll(false);
		}
	}
	/// <summary>
	/// Keeps Reset's handle placement to a single run.
	/// </summary>
	bool initialSet=false;
		
	/// <summary>
	/// World position of the transform; setting it moves the whole section, which also moves
	/// worldEndPos and the world handles because those are stored as offsets.
	/// </summary>
	public Vector3 startPos{
		get{
			return transform.position;
		}
		set{
			transform.position=value;
		}
	}
	/// <summary>
	/// Plain sum of start and endPos, ignoring rotation and scale, while worldEndPosInverse goes
	/// through TransformPoint; the two agree while the transform has no rotation and unit scale.
	/// Start (5,0,0) with endPos (0,0,10) gives (5,0,10).
	/// </summary>
	public Vector3 worldEndPos{
		get{
			return startPos+endPos;
		}
		set{
			endPos=value-startPos;
		}
	}
	public Vector3 worldEndPosInverse{
		get{
			return transform.TransformPoint(endPos);
		}
		set{
			endPos=transform.InverseTransformPoint(value);
		}
	}
	
	/// <summary>
	/// Same offset scheme as worldEndPos; the Inverse variants go through the transform instead.
	/// </summary>
	public Vector3 worldHandle1Pos{
		get{
			return startPos+handle1Pos;
		}
		set{
			handle1Pos=value-startPos;
		}
	}
	public Vector3 worldHandle1PosInverse{
		get{
			return transform.TransformPoint(handle1Pos);
		}
		set{
			handle1Pos=transform.InverseTransformPoint(value);
		}
	}
	
	public Vector3 worldHandle2PosInverse{
		get{
			return transform.TransformPoint(handle2Pos);
		}
		set{
			handle2Pos=transform.InverseTransformPoint(value);
		}
	}
	public Vector3 worldHandle2Pos{
		get{
			return startPos+handle2Pos;
		}
		set{
			handle2Pos=value-startPos;
		}
	}
	public Vector3 handle2RelativeToEnd{
		get{
			return worldHandle2Pos-endPos;
		}
	}
	
	
	
	/// <summary>
	/// Composes endRotation with the transform's world rotation. Reading it creates the scratch
	/// transform if none exists, and in this class only updateAll destroys it.
	/// </summary>
	public Quaternion startRotationInverse
	{
		get{
			tempTransform.rotation = endRotation;
			Quaternion finalQ = tempTransform.rotation * transform.rotation;
			return finalQ;
		}
	}
	
	void Start ()
	{
		
	}
	/// <summary>
	/// Unity calls Reset when the component is added or reset. Places the handles at a third and
	/// two thirds of endPos - startPos, so a section at the origin with the default end gets
	/// (0,0,3.3) and (0,0,6.6), then builds the spine and side lines; no mesh is made here.
	/// </summary>
	void Reset ()
	{
		if(DISABLE_UPDATES)
			return;
		if(!initialSet)
		{
			initialSet=true;
			Vector3 endDiff=(endPos-startPos);
			handle1Pos=endDiff*0.33f;
			handle2Pos=endDiff*0.66f;
			updateBezier();
			updateSides();
		}
	}
	/// <summary>
	/// Full rebuild of this section. The order matters: updateSides reads spineSegs, generateStrips
	/// reads the side lines and updateMesh reads strips, so running a later step alone uses stale
	/// data. With doRecurse true the neighbours then align to this section, and the rebuilds they
	/// trigger pass false.
	/// </summary>
	public void updateAll(bool doRecurse=true)
	{
		if(DISABLE_UPDATES)
			return;
		if(!allow_invalid_angles)
			transform.localEulerAngles=Vector3.zero; // Ref the Start Coordinate System
		
		// Angles are cut to yaw, plus pitch for the end when force_end_angle is set: an
		// endRotation of (10,45,5) becomes (0,45,0), or (10,45,0) with force_end_angle. Roll is
		// carried separately by bankStart and bankEnd.
		Vector3 angles=endRotation.eulerAngles;
		if(force_end_angle)
		{
			angles=new Vector3(angles.x,angles.y,0);
		}else
		{
			angles=new Vector3(0,angles.y,0);
		}
		endRotation=Quaternion.Euler(angles);
		
		angles = startRotation.eulerAngles;
		angles = new Vector3(0,angles.y,0);
		startRotation=Quaternion.Euler(angles);
		
		updateBezier();
		updateSides();
		generateStrips();
		updateMesh(!doRecurse);
		// Neighbours update after this section's geometry is final because updateStart and
		// updateEnd read this section's current start and end values.
		if(doRecurse)
		{
			if(nextRoad)
			{
				nextRoad.updateStart();
			}
			if(lastRoad)
			{
				lastRoad.updateEnd();
			}
		}
		// Both branches destroy the scratch object so it does not stay in the scene; the next
		// tempTransform read makes a fresh one.
		if(doRecurse)
		{
			if(tempTransform!=null)
			{
				DestroyImmediate(tempTransform.gameObject);
			}
		}else
		{
			if(tempTransform!=null)
			{
				DestroyImmediate(tempTransform.gameObject);
			}
		}
		
	}
	/// <summary>
	/// Rebuilds currentBezier and samples it at lengthSegs+1 evenly spaced parameters t = i /
	/// lengthSegs, so lengthSegs 8 gives t = 0, 0.125, ..., 1. Handles go in as offsets: handle 1
	/// from the start, handle 2 from the world end.
	/// </summary>
	public void updateBezier()
	{
		if(DISABLE_UPDATES)
			return;
		// Consumes the end position saved by updateStart, restoring the world end after the start
		// has moved; clearing the flag makes it apply once.
		if(repositionEnd)
		{
			repositionEnd=false;
			
			worldEndPos=repositionEndPosition;
		
		}
		currentBezier=new Bezier(startPos,handle1Pos,worldHandle2Pos-worldEndPos,worldEndPos );
		spineSegs=new List<Vector3>();
		
		for(int i=0;i<(lengthSegs+1);i++)
		{
			float diff=(float)i/lengthSegs;
			// Stored relative to startPos so the points line up with the mesh's local vertices.
			Vector3 nextPoint=currentBezier.GetPointAtTime(diff)-startPos;
			spineSegs.Add(nextPoint);
		}
	}
	
	/// <summary>
	/// Lazily created scratch transform in the scene, used to build orientation frames; it is not
	/// parented to the section.
	/// </summary>
	public Transform tempTransform
	{
		get{
			if(_tempTransform==null)
			{
				
				GameObject nextGO = new GameObject("tempTransform");
				_tempTransform = nextGO.transform;
			}
			return _tempTransform;
		}
	}
	
	public void checkTemp()
	{
	}
	
	/// <summary>
	/// Computes one point, a box's four corners, or a light's pose for strip line 'line' at spine
	/// index i. overPush selects the feature: 0 carriage, 1 lane, 2 border, 3 ground, 6 and 7 inner
	/// and outer tunnel, 8 and 9 trigger bottom and top, 10 and 11 barrier bottom and top, 14 and
	/// 16 post bottom and top, 18 and 20 support lower and upper, 24 light. It blends all
	/// dimensions for i, sums a sideways push and a height, builds the frame at the spine point,
	/// then adds up*height and right*push.
	/// </summary>
	public void doSideStrip(int line, int i, bool left,List<Vector3> whichList,float overPush=0,bool isCarriage=false,bool isNormal=false,bool isBorder=false,bool isGround=false)
	{
		if(DISABLE_UPDATES)
			return;
		// Left lines are pushed along -right, right lines along +right.
		float side = left ? -1 : 1;
		
		float total=lengthSegs;
		
		// fracEnd runs from 0 to 1 along the spine and weights every End value: lengthSegs 8 and i
		// 2 give fracEnd 0.25 and fracStart 0.75, so a width going from 1.4 to 2.2 is 1.6 here.
		float fracEnd = i / total;
		
		if(fracEnd>1f)
		{
			fracEnd = 1f;
		}
	
		float fracStart = 1f - fracEnd;
		
		float bank=((fracEnd*bankEnd)+(fracStart*bankStart));
		
		float segmentWidth = ((fracEnd*segmentWidthEnd)+(fracStart*segmentWidthStart));
		
		float borderOffset=((fracEnd*borderOffsetEnd)+(fracStart*borderOffsetStart));
		
		float borderWidth=((fracEnd*borderWidthEnd)+(fracStart*borderWidthStart));
		
		float groundHeight=((fracEnd*groundHeightEnd)+(fracStart*groundHeightStart));
		
		float groundOffset=((fracEnd*groundOffsetEnd)+(fracStart*groundOffsetStart));
		
		float groundWidth=((fracEnd*groundWidthEnd)+(fracStart*groundWidthStart));
		
		float carriageWidth=((fracEnd*carriageWidthEnd)+(fracStart*carriageWidthStart));
		
		float triggerWidth = ((fracEnd*triggerWidthEnd)+(fracStart*triggerWidthStart));
		
		float triggerOffset=((fracEnd*triggerOffsetEnd)+(fracStart*triggerOffsetStart));
		
		float triggerTop=((fracEnd*triggerTopEnd)+(fracStart*triggerTopStart));
		
		float triggerBottom=((fracEnd*triggerBottomEnd)+(fracStart*triggerBottomStart));
		
		float barrierHeightBottom=((fracEnd*barrierHeightBottomEnd)+(fracStart*barrierHeightBottomStart));
		
		float barrierHeightTop=((fracEnd*barrierheightTopEnd)+(fracStart*barrierHeightTopStart));
		
		float barrierOffset=((fracEnd*barrieroffsetEnd)+(fracStart*barrierOffsetStart));
		
		float barrierWidthBottom=((fracEnd*barrierWidthBottomEnd)+(fracStart*barrierWidthBottomStart));
		
		float barrierWidthTop=((fracEnd*barrierWidthTopEnd)+(fracStart*barrierWidthTopStart));
		
		float postOffset=((fracEnd*postOffsetEnd)+(fracStart*postOffsetStart));
		
		float postHeightBottom=((fracEnd*postHeightBottomEnd)+(fracStart*postHeightBottomStart));
		
		float postHeightTop=((fracEnd*postHeightTopEnd)+(fracStart*postHeightTopStart));
		
		float tunnelHeight = ((fracEnd * tunnelHeightEnd) + (fracStart*tunnelHeightStart));
		
		float tunnelWidth = ((fracEnd * tunnelWidthEnd) + (fracStart*tunnelWidthStart));
		
		float tunnelThickness = ((fracEnd * tunnelThicknessEnd) + (fracStart*tunnelThicknessStart));
		
		float tunnelXOffset = ((fracEnd * tunnelOffsetEndX) + (fracStart*tunnelOffsetStartX));
		
		float tunnelYOffset = ((fracEnd * tunnelOffsetEndY) + (fracStart*tunnelOffsetStartY));
		
		float lightWidth=((fracEnd*lightsWidhtEnd)+(fracStart*lightsWidthStart));
		
		float horzPush=0f;
		
		float vertPush=0f;
		
		// The push builds outward layer by layer. Carriage lines (0) stop after line+1 carriage
		// widths; every feature further out adds all carriage widths on its side.
		int numPushes=line+1;
		
		
		if(overPush>=0)
		{
			if(overPush>0)
			{
				numPushes=left ? numLeftCarriageSegs : numRightCarriageSegs;
			}
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*carriageWidth;
			}
		}
		
		// Lane lines (1) stop after line+1 lane widths; every feature further out adds all lane
		// widths.
		numPushes=line+1;
		if(overPush>=1)
		{
			if(overPush>1)
			{
				numPushes=left ? numLeftSegs : numRightSegs;
			}
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*segmentWidth;
			}
		}
		
		numPushes=line;
		
		if(overPush>=2)
		{
			if(overPush>2)
			{
				numPushes=left ? numLeftBorderSegs : numRightBorderSegs;
			}
			if(overPush>=6)
			{
				numPushes=1;
			}
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*borderWidth;
			}
			
			horzPush+=side*borderOffset;
			
		}
		
		// Ground widths apply only to values 3 to 5; features numbered 6 and up skip them.
		numPushes=line;
		
		if(overPush>=3 && overPush<6)
		{
			if(overPush>3)
			{
				numPushes=left ? numLeftGroundSegs : numRightGroundSegs;
				
			}
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*groundWidth;
			}
			
			horzPush+=side*groundOffset;
			
		}
		
		float borderStartHeight= borderHeightStart;
		
		float borderEndHeight= borderHeightEnd;
		
		// With caps, the border height drops to zero at the capped end (i = 0 for addCaps, the
		// last index for addEndCaps), lowering the border to the lane surface there.
		if(addCaps && fracEnd==0f)
		{
			borderStartHeight=0f;
		}
		if(addEndCaps && fracStart==0f)
		{
			borderEndHeight=0f;
		}
		
		// Only border lines get this height; carriage and lane lines stay at zero.
		if(overPush==2)
		{
			// border bottom
		
			vertPush=fracEnd*borderEndHeight+fracStart*borderStartHeight;
		}
		
		if(overPush==3)
		{
			// ground bottom
			float altFracEnd = fracEnd;
			
			float altFracStart = fracStart;
			
			// This pass keeps only the ends marked relative; the other ends' share is added along
			// plain Y after the frame is applied, further down.
			if(!groundRelativeStart)
			{
				altFracStart=0;
			}
			if(!groundRelativeEnd)
			{
				altFracEnd=0;
			}
			vertPush=0;
			vertPush = altFracStart * groundHeightStart + altFracEnd * groundHeightEnd;
		}
		
		// The push built so far acts as the tunnel's base radius. With 4 segments and a flat top
		// the angles are 45, 135, 225 and 315 degrees, so the top edge between the first two
		// points is level; without it they are 0, 90, 180 and 270, putting a point at the top.
		if(overPush==6 || overPush == 7) // tunnel outer
		{
			
			float part = (float)line/numTunnelSegments;
			float radians = part * Mathf.PI * 2;
			if(tunnelHasFlatTop)
			{
				radians+=(1f/numTunnelSegments)*Mathf.PI*2f*0.5f;
			}
			float xC = Mathf.Cos(radians);
			float yC = Mathf.Sin(radians);
			float xPush = xC*horzPush*tunnelWidth;
			float yPush = yC*horzPush*tunnelHeight;
			// The outer ring is the inner one scaled by 1 + thickness before the offsets:
			// thickness 0.4 puts it 1.4 times as far from the ring centre.
			if(overPush==7f)
			{
				float factor = tunnelThickness+1f;
				xPush*=factor;
				yPush*=factor;
				
			}
			xPush+=tunnelXOffset;
			yPush+=tunnelYOffset;
			
			horzPush=xPush;
			vertPush=yPush;
		}
		
		if(overPush==8) // trigger bottom
		{
			// trigger inner
			
			numPushes=line;
			
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*triggerWidth;
			}
			horzPush+=side*triggerOffset;
			
			vertPush=triggerBottom;
		}
		
		if(overPush==9) // trigger top
		{
			// trigger inner
			
			numPushes=line;
			
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*triggerWidth;
			}
			horzPush+=side*triggerOffset;
			
			vertPush=triggerTop;
			
			
		}
		// Post bottoms (14) and lights (24) start from the barrier bottom's inner position too.
		if(overPush==10 || overPush == 14 || overPush == 24)
		{
			
			// barrier bottom inner
			
			numPushes=line;
			
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*barrierWidthBottom;
			}
			horzPush+=side*barrierOffset;
			
			vertPush=barrierHeightBottom;
		}
		if(overPush==11 || overPush == 16)
		{
			// barrier top inner
			
			numPushes=line;
			
			for(int p=0;p<numPushes;p++)
			{
				horzPush+=side*barrierWidthTop;
			}
			horzPush+=side*barrierOffset;
			
			vertPush=barrierHeightTop;
			
		}
		
		// Supports sit under the spine centre: the sideways push is discarded and only the ground
		// height is used, lowered by middleSupportHeight for a non-vertical lower end.
		if(overPush == 18 || overPush == 20)
		{
			horzPush = 0f;
			vertPush = groundHeight;
			if(overPush == 18 && !middleSupportsVertical)
			{
				vertPush-=middleSupportHeight;
				
			}
		}
		
		// Post bottom replaces the barrier bottom height with postHeightBottom, while post top
		// (16) adds postHeightTop to the barrier top height: 0.3 and -0.05 give 0.25.
		if(overPush==14)
		{
			// post bottom left inner corner
			
			horzPush+=side*postOffset;
			
			vertPush=postHeightBottom;
			
		}
		if(overPush==16)
		{
			// post top left inner corner
			
			horzPush+=side*postOffset;
			
			vertPush+=postHeightTop;
			
			
		}
		// A light sits lightWidth beyond the barrier line at the spine's height.
		if(overPush==24f)
		{
			horzPush+=side*lightWidth;
			vertPush=0f;
		}
				
		Vector3 nextPoint = Vector3.zero;
		// End frames come straight from startRotation and endRotation, so they match the
		// neighbours once updateStart or updateEnd has copied those rotations; interior frames
		// look from the previous spine point to the next one and are then moved to the current
		// point.
		if(i==0)
		{
			tempTransform.position=Vector3.zero;
			tempTransform.rotation=startRotation;
			
			// Bank is applied as a roll about the frame's own forward axis after the base
			// rotation.
			tempTransform.rotation*=Quaternion.Euler(Vector3.forward*bank);
			nextPoint = tempTransform.position;
		}else if(i==spineSegs.Count-1)
		{
			tempTransform.position=endPos;
			tempTransform.rotation=endRotation;
			
			tempTransform.rotation*=Quaternion.Euler(Vector3.forward*bank);
			nextPoint = tempTransform.position;
		}else
		{
			int prevIndex = i-1;
			if(i==0)
			{
				prevIndex=0;
			}
			tempTransform.position=spineSegs[prevIndex];
			Vector3 newUp =Vector3.up;
			if(loop_smoothing)
			{
				tempTransform.rotation = endRotation;
				Vector3 endForward =tempTransform.up;
				tempTransform.rotation = startRotation;
				Vector3 startForward =tempTransform.up;
				tempTransform.rotation=Quaternion.identity;
				
				// Blend of the two end up vectors by position, so halfway along it is their sum
				// halved; LookAt uses it as the up hint.
				Vector3 overAll = startForward*fracStart+endForward*fracEnd;
				newUp=overAll;
			}
			tempTransform.LookAt(spineSegs[i+1],newUp);
		
			tempTransform.rotation*=Quaternion.Euler(Vector3.forward*bank);
			tempTransform.position=spineSegs[i];
			nextPoint = tempTransform.position;
		}
		
		// The raised point is kept as finalPoint; for non-vertical lights the direction from the
		// pushed point back to it, against the outward push, becomes the facing.
		Vector3 finalPoint = nextPoint+tempTransform.up*vertPush;
		
		nextPoint = finalPoint + tempTransform.right*horzPush;
		
		// Non-relative ground height goes along the section's Y axis after the frame, so bank and
		// pitch do not tilt it.
		if(overPush==3)
		{
			float altFracEnd = fracEnd;
			
			float altFracStart = fracStart;
			
			if(groundRelativeStart)
			{
				altFracStart=0;
			}
			if(groundRelativeEnd)
			{
				altFracEnd=0;
			}
			vertPush = altFracEnd * groundHeightEnd + altFracStart * groundHeightStart;
			nextPoint+=new Vector3(0,vertPush,0);
		}
		
		// Lights are posed here instead of added to the list; myLights must hold at least
		// currentLight+1 entries, which updateSides arranges by counting first.
		if(overPush==24f)
		{
			myLights[currentLight].transform.localPosition=nextPoint;
			if(lightsVertical)
			{
				// Both sides face the road: right lights look along -right, left lights along
				// +right, and clearing the local x angle afterwards removes their pitch.
				if(!left)
				{
					myLights[currentLight].transform.forward=tempTransform.right*-1f;
				}
				if(left)
				{
					myLights[currentLight].transform.forward=tempTransform.right;
				}
				
				myLights[currentLight].transform.localEulerAngles=new Vector3(0f,myLights[currentLight].transform.localEulerAngles.y,myLights[currentLight].transform.localEulerAngles.z);
				
			}else
			{
				
				Quaternion newRot = Quaternion.LookRotation(finalPoint-nextPoint, tempTransform.up);
				myLights[currentLight].transform.rotation = newRot;
				
			}
			
		}else if(overPush==18f || overPush==20f)
		{
			
		
			// Supports and posts add the four corners of a square of the given width in the
			// frame's right-forward plane, so a lower call followed by an upper call yields one
			// 8-point box.
			float w = middleSupportWidth*0.5f;
			
			Vector3 a1 = nextPoint;
			Vector3 a2 = nextPoint;
			Vector3 a3 = nextPoint;
			Vector3 a4 = nextPoint;
			
			// A vertical support's lower end drops along plain -Y by middleSupportHeight and all
			// four corners take that height, keeping its base level whatever the bank.
			if(overPush==18f && middleSupportsVertical)
			{
				nextPoint += -1f*Vector3.up*middleSupportHeight;
				float yy = nextPoint.y;
				a1+= tempTransform.right*-w + tempTransform.forward*-w;
				a2+= tempTransform.right*-w + tempTransform.forward*w;
				a3+= tempTransform.right*w + tempTransform.forward*w;
				a4+= tempTransform.right*w + tempTransform.forward*-w;
				a1.y=yy;
				a2.y=yy;
				a3.y=yy;
				a4.y=yy;
				
			}else
			{
				a1+= tempTransform.right*-w + tempTransform.forward*-w;
				a2+= tempTransform.right*-w + tempTransform.forward*w;
				a3+= tempTransform.right*w + tempTransform.forward*w;
				a4+= tempTransform.right*w + tempTransform.forward*-w;
			}
			
			whichList.Add(a1);
			whichList.Add(a2);
			whichList.Add(a3);
			whichList.Add(a4);
		}else if(overPush==14 || overPush==16)
		{
			// post
			float w = postWidth*0.5f;
			Vector3 a1 = nextPoint + tempTransform.right*-w + tempTransform.forward*-w;
			
			Vector3 a2 = nextPoint + tempTransform.right*-w + tempTransform.forward*w;
			
			Vector3 a3 = nextPoint + tempTransform.right*w + tempTransform.forward*w;
			
			Vector3 a4 = nextPoint + tempTransform.right*w + tempTransform.forward*-w;

			whichList.Add(a1);
			whichList.Add (a2);
			whichList.Add(a3);
			whichList.Add (a4);
		}else
		{
			whichList.Add(nextPoint);
		}
	}
	
	/// <summary>
	/// Recomputes every side line from spineSegs, so updateBezier must run first. Each feature gets
	/// fresh lists, one per line, each filled with one entry per spine index in order, which
	/// generateStrips and updateMesh rely on. It also counts boxes and lights and rebuilds or
	/// repositions the light objects.
	/// </summary>
	public void updateSides()
	{
		if(DISABLE_UPDATES)
			return;
		leftCarriageSegs=new List<List<Vector3>>();
		
		rightCarriageSegs=new List<List<Vector3>>();
		
		leftSegs=new List<List<Vector3>>();
		
		rightSegs = new List<List<Vector3>>();
		
		leftBorderSegs=new List<List<Vector3>>();
		
		rightBorderSegs=new List<List<Vector3>>();
		
		leftGroundSegs=new List<List<Vector3>>();
		
		rightGroundSegs=new List<List<Vector3>>();
		
		leftTriggerTops = new List<List<Vector3>>();
		
		leftTriggerBottoms = new List<List<Vector3>>();
		
		rightTriggerTops=new List<List<Vector3>>();
		
		rightTriggerBottoms=new List<List<Vector3>>();
		
		leftBarrierBottoms = new List<List<Vector3>>();
		leftBarrierTops = new List<List<Vector3>>();
		
		rightBarrierBottoms = new List<List<Vector3>>();
		rightBarrierTops = new List<List<Vector3>>();
		
		leftPostBottoms=new List<Vector3>();
		
		tunnelStrips=new List<List<Vector3>>();
		
		tunnelStripsOuter=new List<List<Vector3>>();
		

		for(int line=0;line<numLeftCarriageSegs;line++)
		{
			leftCarriageSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,true,leftCarriageSegs[line],0,true,false,false,false);
			}
		}
		
		for(int line=0;line<numRightCarriageSegs;line++)
		{
			rightCarriageSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,false,rightCarriageSegs[line],0,true,false,false,false);
			}
		}
		
		for(int line=0;line<numLeftSegs;line++)
		{
			leftSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,true,leftSegs[line],1,false,true);
			}
		}
		
		for(int line=0;line<numRightSegs;line++)
		{
			rightSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,false,rightSegs[line],1,false,true);
			}
		}
		
		for(int line=0;line<numLeftBorderSegs;line++)
		{
			leftBorderSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,true,leftBorderSegs[line],2,false,false,true);
			}
		}
		
		for(int line=0;line<numRightBorderSegs;line++)
		{
			rightBorderSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,false,rightBorderSegs[line],2,false,false,true);
			}
		}
		
		for(int line=0;line<numLeftGroundSegs;line++)
		{
			leftGroundSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,true,leftGroundSegs[line],3,false,false,false,true);
			}
		}
		
		for(int line=0;line<numRightGroundSegs;line++)
		{
			rightGroundSegs.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,false,rightGroundSegs[line],3,false,false,false,true);
			}
		}
		
		for(int line=0;line<2;line++)
		{
			rightBarrierBottoms.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,false,rightBarrierBottoms[line],10,false,false,false,false);
			}
		}
		
		for(int line=0;line<2;line++)
		{
			rightBarrierTops.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,false,rightBarrierTops[line],11,false,false,false,false);
			}
		}
		
		for(int line=0;line<2;line++)
		{
			leftBarrierBottoms.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,true,leftBarrierBottoms[line],10,false,false,false,false);
			}
		}
		
		for(int line=0;line<2;line++)
		{
			leftBarrierTops.Add(new List<Vector3>());
			for(int i=0;i<spineSegs.Count;i++)
			{
				
				doSideStrip(line,i,true,leftBarrierTops[line],11,false,false,false,false);
			}
		}
		if(hasTunnel)
		{
			for(int line=0;line<numTunnelSegments;line++)
			{
				tunnelStrips.Add(new List<Vector3>());
				tunnelStripsOuter.Add(new List<Vector3>());
				for(int i=0;i<spineSegs.Count;i++)
				{
					doSideStrip(line,i,false,tunnelStrips[line],6,false,false,false,false);
					doSideStrip(line,i,false,tunnelStripsOuter[line],7,false,false,false,false);
				}
			}
		}
		
		// Boxes share one list in this per-index order (left post, right post, support), each as
		// lower then upper corners, and numCubes counts them so updateMesh can read them back in
		// blocks of eight.
		numCubes=0;
		
		for(int i=0;i<spineSegs.Count;i++)
		{
			
			if(leftBarrierPosts)
			{
				doSideStrip(0,i,true,leftPostBottoms,14,false,false,false,false);
				doSideStrip(0,i,true,leftPostBottoms,16,false,false,false,false);
				numCubes++;
			}
			
			if(rightBarrierPosts)
			{
				doSideStrip(0,i,false,leftPostBottoms,14,false,false,false,false);
				doSideStrip(0,i,false,leftPostBottoms,16,false,false,false,false);
				numCubes++;
			}
			
			if(hasMiddleSupports)
			{
				// Spacing and offset are clamped in place; a support then goes at each i with i %
				// spacing == offset, so 9 spine points with spacing 2 and offset 1 give i = 1, 3,
				// 5 and 7.
				if(middleSupportSpacing<1)
				{
					middleSupportSpacing=1;
				}
				if(middleSupportOffset>=middleSupportSpacing)
				{
					middleSupportOffset=middleSupportSpacing-1;
				}
				
				if((i%middleSupportSpacing) == middleSupportOffset)
				{
					
					doSideStrip(0,i,false,leftPostBottoms,18,false,false,false,false);
					doSideStrip(0,i,false,leftPostBottoms,20,false,false,false,false);
					numCubes++;
				}
			}
			
		}
		
		// A destroyed or missing light forces all lights to be recreated.
		bool foundNullLight=false;
		
		currentLight=0;
		List<Vector3> lightPositions=new List<Vector3>();
		
		for(int i=0;i<myLights.Count;i++)
		{
			if(myLights[i]==null)
			{
				foundNullLight=true;
			}
		}
		currentLight=0;
		currentNumLights=0;
		// This pass only counts the lights the current settings need: 9 spine points, spacing 2,
		// offset 1 and both sides give 8.
		for(int i=0;i<spineSegs.Count;i++)
		{
			if(hasLightsLeft || hasLightsRight)
			{
				if(lightsSpacing<1)
				{
					lightsSpacing=1;
				}
				if(lightsOffset>=lightsSpacing)
				{
					lightsOffset=lightsSpacing-1;
				}
				
				if((i%lightsSpacing) == lightsOffset)
				{
					if(hasLightsLeft)
					{
						currentNumLights++;
					}
					if(hasLightsRight)
					{
						currentNumLights++;
					}
				}
			}
		}
		
		
		// The objects are recreated only when that count changed or one is missing; otherwise the
		// second pass just moves the existing ones.
		if((lastNumLights!=currentNumLights)||(foundNullLight))
		{
			foreach(GameObject nextGo in myLights)
			{
				if(nextGo!=null)
				{
					DestroyImmediate(nextGo);
				}
			}
			myLights=new List<GameObject>();
			{
				for(int i=0;i<currentNumLights;i++)
				{
					GameObject nextPrototype;
					
					// A clone is switched active even when the prototype itself is inactive.
					if(prototypeLight!=null)
					{
						nextPrototype=(GameObject)Instantiate(prototypeLight);
						nextPrototype.name="roadLight_"+prototypeLight.name;
					}else
					{
						nextPrototype=new GameObject();
						nextPrototype.name="roadLight_blank";
					}
					if(!nextPrototype.activeSelf)
					{
						nextPrototype.SetActive(true);
					}
					// Parenting to the section lets doSideStrip set localPosition from
					// section-space points.
					nextPrototype.transform.parent=transform;
					myLights.Add(nextPrototype);
				}
			}
		}
		// This pass must pick the same indices in the same order as the counting pass, left before
		// right, because currentLight walks myLights in that order. lightPositions stays empty
		// since light calls add nothing.
		for(int i=0;i<spineSegs.Count;i++)
		{
			if(hasLightsLeft || hasLightsRight)
			{
				if(lightsSpacing<1)
				{
					lightsSpacing=1;
				}
				if(lightsOffset>=lightsSpacing)
				{
					lightsOffset=lightsSpacing-1;
				}
				
				if((i%lightsSpacing) == lightsOffset)
				{
					if(hasLightsLeft)
					{
						doSideStrip(0,i,true,lightPositions,24,false,false,false,false);
					}
					if(hasLightsLeft)
					{
						currentLight++;
					}
					if(hasLightsRight)
					{
						doSideStrip(0,i,false,lightPositions,24,false,false,false,false);
					}
					if(hasLightsRight)
					{
						currentLight++;
					}
				}
			}
		}
			
		lastNumLights=currentNumLights;
		
		
		// Trigger lines are built for both sides even when useSideCollider is off.
		for(int i=0;i<2;i++)
		{
			rightTriggerBottoms.Add(new List<Vector3>());
			for(int p=0;p<spineSegs.Count;p++)
			{
				
				doSideStrip(i,p,false,rightTriggerBottoms[i],8,false,false,false,false);
			}
		}
		
		for(int i=0;i<2;i++)
		{
			rightTriggerTops.Add(new List<Vector3>());
			for(int p=0;p<spineSegs.Count;p++)
			{
				doSideStrip(i,p,false,rightTriggerTops[i],9,false,false,false,false);
			}
		}
		
		for(int i=0;i<2;i++)
		{
			leftTriggerBottoms.Add(new List<Vector3>());
			for(int p=0;p<spineSegs.Count;p++)
			{
				doSideStrip(i,p,true,leftTriggerBottoms[i],8,false,false,false,false);
			}
		}
		
		for(int i=0;i<2;i++)
		{
			leftTriggerTops.Add(new List<Vector3>());
			for(int p=0;p<spineSegs.Count;p++)
			{
				doSideStrip(i,p,true,leftTriggerTops[i],9,false,false,false,false);
			}
		}
	}
	
	/// <summary>
	/// Assembles one cross-section row per spine index: left lines outermost first, so their lists
	/// are read backwards, then the spine point, then right lines innermost first. Default counts
	/// give 4+2+1+1+1+1+1+2+4 = 17 points per row. updateSides must have run with the same counts.
	/// </summary>
	public void generateStrips()
	{
		if(DISABLE_UPDATES)
			return;
		strips=new List<List<Vector3>>();
		
		trigStrips=new List<List<Vector3>>();
		
		for(int i=0;i<spineSegs.Count;i++)
		{
			strips.Add(new List<Vector3>());
			
			for(int li=numLeftGroundSegs-1;li>=0;li--)
			{
				strips[i].Add(leftGroundSegs[li][i]);
			}
			
			for(int li=numLeftBorderSegs-1;li>=0;li--)
			{
				strips[i].Add(leftBorderSegs[li][i]);
			}
			
			for(int li=numLeftSegs-1;li>=0;li--)
			{
				strips[i].Add(leftSegs[li][i]);
			}
			
			for(int li=numLeftCarriageSegs-1;li>=0;li--)
			{
				strips[i].Add(leftCarriageSegs[li][i]);
			}
			
			strips[i].Add(spineSegs[i]);
			
			for(int li=0;li<numRightCarriageSegs;li++)
			{
				strips[i].Add(rightCarriageSegs[li][i]);
			}
			
			for(int li=0;li<numRightSegs;li++)
			{
				strips[i].Add(rightSegs[li][i]);
			}
			
			for(int li=0;li<numRightBorderSegs;li++)
			{
				strips[i].Add(rightBorderSegs[li][i]);
			}
			
			for(int li=0;li<numRightGroundSegs;li++)
			{
				strips[i].Add(rightGroundSegs[li][i]);
			}
		}
		
	}
	
	/// <summary>
	/// Hands the last mesh to an UnwrapMesh handler through SendMessage, first adding a RoadCreator
	/// component by name if the object has none; SendMessage calls UnwrapMesh on each component of
	/// this GameObject that defines it.
	/// </summary>
	public void updateLightmap()
	{
		if(DISABLE_UPDATES)
			return;
		if(lastMesh!=null && !lastMesh.Equals(null))
		{
			if(!gameObject.GetComponent("RoadCreator"))
			{
				gameObject.AddComponent("RoadCreator");
			}
			gameObject.SendMessage("UnwrapMesh",lastMesh);
		}
	}
	
	/// <summary>
	/// Turns strips and the feature lists into one mesh. Array sizes are reserved first, then quads
	/// are written in a fixed order (surface, tunnel, bottom, caps, boxes, barriers) with tl as
	/// vertex cursor, tii as index cursor returned by RoadUVs.setTri and tis as UV cursor returned
	/// by RoadUVs.setUV. Each quad owns four vertices. The mesh then goes to the MeshFilter and
	/// MeshCollider, followed by the optional lightmap step, side trigger mesh and waypoint
	/// placement.
	/// </summary>
	public void updateMesh(bool doUVs=false)
	{
		if(DISABLE_UPDATES)
			return;
		Mesh m = new Mesh();
		// The timestamp is used only to give new meshes a distinct name.
		System.DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
		double timestamp;
		timestamp=(System.DateTime.UtcNow - epochStart).TotalSeconds;
		// Reusing the old name and destroying the old mesh keeps one mesh per section across
		// rebuilds.
		if(lastMesh!=null)
		{
			
			m.name=lastMesh.name;
			DestroyImmediate(lastMesh);
		}else
		{
			m.name="road_"+timestamp;
		}
		
		// Point count of one row; 17 with default counts.
		int e = numLeftGroundSegs + numLeftBorderSegs + numLeftSegs + numLeftCarriageSegs +1+numRightCarriageSegs + numRightSegs + numRightBorderSegs + numRightGroundSegs;
		
		// One quad per pair of neighbouring row points per spine interval: defaults give 16 * 8 =
		// 128 quads, 512 vertices, 256 triangles and 768 indices.
		int numStrips=(e-1)*(spineSegs.Count-1);
		
		int numVerts = numStrips*4;
		
		int numTris = numStrips*2;
		
		int numIndices = numTris*3;
		
		int i=0;
		int tl=0;int tis=0;int tii=0;
		
		if(addBottom)
		{
			numVerts+=(spineSegs.Count-1)*4;
			numIndices+=(spineSegs.Count-1)*2*3;
		}
		
		if(addCaps)
		{
			numVerts+=4;
			numIndices+=6;
		}
		
		if(addEndCaps)
		{
			numVerts+=4;
			numIndices+=6;
		}
		
		// Per barrier side the index budget covers four faces per spine interval plus two end
		// quads.
		if(barrierLeft)
		{
			numVerts+=(spineSegs.Count-1)*4*8+8;
			numIndices+=(spineSegs.Count-1)*2*3*4+12;
		}
		
		if(barrierRight)
		{
			numVerts+=(spineSegs.Count-1)*4*8+8;
			numIndices+=(spineSegs.Count-1)*2*3*4+12;
		}
		
		// Tunnel: an inner and an outer quad per segment per interval, plus, per segment, one quad
		// at each end joining the rings.
		if(hasTunnel)
		{
			numVerts+=(spineSegs.Count-1)*numTunnelSegments*4*2+numTunnelSegments*4*2;
			numIndices+=(spineSegs.Count-1)*numTunnelSegments*6*2+numTunnelSegments*6*2;
		}
		
		// Each box has six faces of four vertices and two triangles.
		numVerts+=24*numCubes;
		numIndices+=12*numCubes*3;
		
		Vector2[] UVs = new Vector2[numVerts];
		Vector3[] aVertices=new Vector3[numVerts];
		int[] aTriangles = new int[numIndices];
		
		
		// Quad corners in order: row ls point b, row ls+1 point b, row ls+1 point b+1, row ls
		// point b+1. The last row and each row's last point appear only as the far side of quads.
		for(int ls=0;ls<strips.Count;ls++)
		{
			bool strip=ls==strips.Count-1;
			for(int b=0;b<strips[ls].Count;b++)
			{
				bool border=b==strips[ls].Count-1;
				if(!strip && !border)
				{
					int a_=tl;
					int b_=tl+1;
					int c_=tl+2;
					int d_=tl+3;
										
					tii=RoadUVs.setTri(tl,tii,aTriangles);
					aVertices[a_]=strips[ls][b];
					tl++;
					aVertices[b_]=strips[ls+1][b];
					tl++;
					aVertices[c_]=strips[ls+1][b+1];
					tl++;
					aVertices[d_]=strips[ls][b+1];
					tl++;
					
					// last1 is the spine point's index in a row, and quad b spans points b and
					// b+1. With defaults last1 is 8, and since the tests run in the order written,
					// quads 0-3 and 12-15 get skin_ground, 4 and 11 skin_afterborder, 5 and 10
					// skin_border, 6 and 9 skin_normal, 7 skin_carrige, and 8 skin_carrige with
					// the flag set.
					int last1 = numLeftGroundSegs+numLeftBorderSegs+numLeftSegs+numLeftCarriageSegs ;
					
					bool normal = b<(last1-numLeftCarriageSegs);
					
					bool normal2 = b>(last1+numRightCarriageSegs)-1;
					
					bool carriage = b<last1;
					
					bool carriage2 = b>=last1;
					
					bool border1 = b ==(last1-numLeftSegs-numLeftCarriageSegs-1);
					
					bool border2 = b ==(last1+numRightCarriageSegs+numRightSegs);
					
					bool border3 = b<(last1-numLeftCarriageSegs-numLeftSegs-1);
					bool border4 = b>last1+numRightCarriageSegs+numRightSegs;
					
					bool ground1 = b<(last1- numLeftCarriageSegs-numLeftSegs-numLeftBorderSegs);
					
					bool ground2 = b>(last1+numRightSegs+numRightCarriageSegs+numRightBorderSegs)-1;
					
					if(ground1 || ground2)
					{
						

						tis = RoadUVs.setUV(tis,UVs,skin_ground,false,rotateGroundSkin);
						
					}else if(border3 || border4)
					{
						tis = RoadUVs.setUV(tis,UVs,skin_afterborder,false,rotateAfterBorderSkin);
					}else if(border1 || border2)
					{
						
						tis = RoadUVs.setUV(tis,UVs,skin_border,false,rotateBorderSkin);
						
					}else if(normal || normal2)
					{
						
						tis = RoadUVs.setUV(tis,UVs,skin_normal,false,rotateNormalSkin);
						
					}else if(carriage || carriage2)
					{
						if(carriage)
						{
							tis = RoadUVs.setUV(tis,UVs,skin_carrige,false,rotateCarriageSkin);
						}else if(carriage2)
						{
							tis = RoadUVs.setUV(tis,UVs,skin_carrige,true,rotateCarriageSkin);
						}
					}else
					{
						tis = RoadUVs.setUV(tis,UVs,skin_other,false,rotateOtherSkin);
						
					}
				}
				i++;
			}
		}
		
		if(hasTunnel)
		{
			for(int go=0;go<numTunnelSegments;go++)
			{
				// The modulo closes the ring: with 4 segments, segment 3 joins back to 0.
				int next = (go+1)%numTunnelSegments;
				
				int a_=tl;
				int b_=tl+1;
				int c_=tl+2;
				int d_=tl+3;
				
				for(int s=0;s<spineSegs.Count-1;s++)
				{
					a_=tl;
					b_=tl+1;
					c_=tl+2;
					d_=tl+3;
					tii=RoadUVs.setTri(tl,tii,aTriangles,false);
					
					tis = RoadUVs.setUV(tis,UVs,skin_tunnel,false,rotateTunnelSkin);
					
					aVertices[a_]=tunnelStrips[go][s];
					tl++;
					aVertices[b_]=tunnelStrips[next][s];
					tl++;
					aVertices[c_]=tunnelStrips[next][s+1];
					tl++;
					aVertices[d_]=tunnelStrips[go][s+1];
					tl++;
					
					a_=tl;
					b_=tl+1;
					c_=tl+2;
					d_=tl+3;
					tii=RoadUVs.setTri(tl,tii,aTriangles);
					
					tis = RoadUVs.setUV(tis,UVs,skin_tunnel,false,rotateTunnelSkin);
					
					aVertices[a_]=tunnelStripsOuter[go][s];
					tl++;
					aVertices[b_]=tunnelStripsOuter[next][s];
					tl++;
					aVertices[c_]=tunnelStripsOuter[next][s+1];
					tl++;
					aVertices[d_]=tunnelStripsOuter[go][s+1];
					tl++;
					i+=2;
				}
				// Bottom Cap!
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				
				// End quads join each inner ring point to its outer one, here at spine index 0 and
				// below at the last index.
				tii=RoadUVs.setTri(tl,tii,aTriangles,false);
				
				tis = RoadUVs.setUV(tis,UVs,skin_tunnel,false,rotateTunnelSkin);
				
				aVertices[a_]=tunnelStrips[go][0];
				tl++;
				aVertices[b_]=tunnelStripsOuter[go][0];
				tl++;
				aVertices[c_]=tunnelStripsOuter[next][0];
				tl++;
				aVertices[d_]=tunnelStrips[next][0];
				tl++;
				// Top Cap!
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				
				tii=RoadUVs.setTri(tl,tii,aTriangles);
				
				tis = RoadUVs.setUV(tis,UVs,skin_tunnel,false,rotateTunnelSkin);
				
				aVertices[a_]=tunnelStrips[go][spineSegs.Count-1];
				tl++;
				aVertices[b_]=tunnelStripsOuter[go][spineSegs.Count-1];
				tl++;
				aVertices[c_]=tunnelStripsOuter[next][spineSegs.Count-1];
				tl++;
				aVertices[d_]=tunnelStrips[next][spineSegs.Count-1];
				tl++;
				
				
			}
		}
		// One underside quad per interval, joining the outermost left and right points of
		// neighbouring rows.
		if(addBottom)
		{
			for(int ls=0;ls<strips.Count-1;ls++)
			{
				int a1=0;
				
				int a2=strips[ls].Count-1;
				
				int a_=tl;
				int b_=tl+1;
				int c_=tl+2;
				int d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles,false);
				tis = RoadUVs.setUV(tis,UVs,skin_bottomCaps,false,rotateCapsSkin);
				aVertices[a_]=strips[ls][a1];
				tl++;
				aVertices[b_]=strips[ls+1][a1];
				tl++;
				aVertices[c_]=strips[ls+1][a2];
				tl++;
				aVertices[d_]=strips[ls][a2];
				tl++;
				i++;
			}
		}
		
		if(addCaps)
		{
			// start
			
			int start1 = 0;
			
			int end1 = 0;
			
			int stripToCap = 0;
			
			// The start cap uses row 0's points 1, 0, last and last-1, spanning the first
			// cross-section's full width.
			int a1=start1+1;
			
			int a2=end1;
			
			int a3=strips[stripToCap].Count-1;
			
			int a4=strips[stripToCap].Count-1;
			
			int a_=tl;
			int b_=tl+1;
			int c_=tl+2;
			int d_=tl+3;
			
			tii=RoadUVs.setTri(tl,tii,aTriangles,false);
			tis = RoadUVs.setUV(tis,UVs,skin_bottomCaps,false,rotateCapsSkin);
				
			aVertices[a_]=strips[stripToCap][a1];
			tl++;
			aVertices[b_]=strips[stripToCap][a2];
			tl++;
			aVertices[c_]=strips[stripToCap][a3];
			tl++;
			aVertices[d_]=strips[stripToCap][a4-1];
			tl++;
			
			i++;
		}
		
		if(addEndCaps)
		{
			// end
			
			int stripToCap = strips.Count-1;
			
			// The end cap uses the last row's points 0, 1, last-1 and last.
			int a1=0;
			
			int a2=strips[stripToCap].Count-1;
			
			int a_=tl;
			int b_=tl+1;
			int c_=tl+2;
			int d_=tl+3;
			tii=RoadUVs.setTri(tl,tii,aTriangles,false);
			tis = RoadUVs.setUV(tis,UVs,skin_bottomCaps,false,rotateCapsSkin);
			aVertices[a_]=strips[stripToCap][a1];
			tl++;
			aVertices[b_]=strips[stripToCap][a1+1];
			tl++;
			aVertices[c_]=strips[stripToCap][a2-1];
			tl++;
			aVertices[d_]=strips[stripToCap][a2];
			tl++;
			i++;
		}
		if(numCubes>0)
		{
			for(int cube=0;cube<numCubes;cube++)
			{
				
				// Box k reads points 8k to 8k+7: the first four are lower corners, the next four
				// upper ones. After the lower and upper faces, the four sides pair lower corner n
				// with upper corner n+4; box 2 reads points 16 to 23.
				int lp = cube*8;
				
				int a_=tl;
				int b_=tl+1;
				int c_=tl+2;
				int d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles,false);
				
				tis = RoadUVs.setUV(tis,UVs,skin_cubes,false,rotateCubesSkin);
				
				aVertices[a_]=leftPostBottoms[lp];
				tl++;
				aVertices[b_]=leftPostBottoms[lp+1];
				tl++;
				aVertices[c_]=leftPostBottoms[lp+2];
				tl++;
				aVertices[d_]=leftPostBottoms[lp+3];
				
				tl++;
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles);
				tis = RoadUVs.setUV(tis,UVs,skin_cubes,false,rotateCubesSkin);
				
				aVertices[a_]=leftPostBottoms[lp+4+0];
				tl++;
				aVertices[b_]=leftPostBottoms[lp+4+1];
				tl++;
				aVertices[c_]=leftPostBottoms[lp+4+2];
				tl++;
				aVertices[d_]=leftPostBottoms[lp+4+3];
				
				tl++;
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles);
				tis = RoadUVs.setUV(tis,UVs,skin_cubes,false,rotateCubesSkin);
				
				aVertices[a_]=leftPostBottoms[lp];
				tl++;
				aVertices[b_]=leftPostBottoms[lp+4];
				tl++;
				aVertices[c_]=leftPostBottoms[lp+7];
				tl++;
				aVertices[d_]=leftPostBottoms[lp+3];
				
				tl++;
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles);
				tis = RoadUVs.setUV(tis,UVs,skin_cubes,false,rotateCubesSkin);
				
				aVertices[a_]=leftPostBottoms[lp+2];
				tl++;
				aVertices[b_]=leftPostBottoms[lp+6];
				tl++;
				aVertices[c_]=leftPostBottoms[lp+5];
				tl++;
				aVertices[d_]=leftPostBottoms[lp+1];
				
				tl++;
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles);
				tis = RoadUVs.setUV(tis,UVs,skin_cubes,false,rotateCubesSkin);
				
				aVertices[a_]=leftPostBottoms[lp+1];
				tl++;
				aVertices[b_]=leftPostBottoms[lp+5];
				tl++;
				aVertices[c_]=leftPostBottoms[lp+4];
				tl++;
				aVertices[d_]=leftPostBottoms[lp];
				
				tl++;
				
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				tii=RoadUVs.setTri(tl,tii,aTriangles);
				tis = RoadUVs.setUV(tis,UVs,skin_cubes,false,rotateCubesSkin);
				
				aVertices[a_]=leftPostBottoms[lp+3];
				tl++;
				aVertices[b_]=leftPostBottoms[lp+7];
				tl++;
				aVertices[c_]=leftPostBottoms[lp+6];
				tl++;
				aVertices[d_]=leftPostBottoms[lp+2];
				
				tl++;
				i+=4;
				
			}
		}
		if(barrierLeft || barrierRight)
		{
			
			int leftStart = 0;
			
			int leftEnd = 8;
			// Values of h from 0 to 3 build the left barrier and 4 to 7 the right; the range keeps
			// only the enabled sides.
			if(barrierLeft && barrierRight)
			{
				leftStart=0;
				leftEnd=8;
			}else if(barrierLeft && !barrierRight)
			{
				leftStart=0;
				leftEnd=4;
			}else if(!barrierLeft && barrierRight)
			{
				leftStart=4;
				leftEnd=8;
			}
			
			int a_=tl;
			int b_=tl+1;
			int c_=tl+2;
			int d_=tl+3;
			for(int h=leftStart;h<leftEnd;h++)
			{
				bool reverseTriangles=false;
				
				int whichB=0;
				int whichT=1;
				
				List<List<Vector3>> whichBottoms = leftBarrierBottoms;
				List<List<Vector3>> whichTops = leftBarrierBottoms;
				
				if(h==1)
				{
					whichBottoms=leftBarrierTops;
				}
				if(h==1)
				{
					whichTops=leftBarrierTops;
				}
				if(h==1)
				{
					reverseTriangles=true;
				}
				
				if(h==2)
				{
					whichBottoms=leftBarrierBottoms;
				}
				if(h==2)
				{
					whichTops=leftBarrierTops;
				}
				if(h==2)
				{
					reverseTriangles=true;
				}
				if(h==2)
				{
					whichT=0;
				}
				
				if(h==3)
				{
					whichBottoms=leftBarrierBottoms;
				}
				if(h==3)
				{
					whichTops=leftBarrierTops;
				}
				if(h==3)
				{
					reverseTriangles=false;
				}
				if(h==3)
				{
					whichB=1;
				}
				
				if(h==4)
				{
					whichBottoms=rightBarrierBottoms;
				}
				if(h==4)
				{
					whichTops=rightBarrierBottoms;
				}
				if(h==4)
				{
					reverseTriangles=true;
				}
				
				if(h==5)
				{
					whichBottoms=rightBarrierTops;
				}
				if(h==5)
				{
					whichTops=rightBarrierTops;
				}
				if(h==5)
				{
					reverseTriangles=false;
				}
				
				
				
				if(h==6)
				{
					whichBottoms=rightBarrierTops;
				}
				if(h==6)
				{
					whichTops=rightBarrierBottoms;
				}
				if(h==6)
				{
					reverseTriangles=true;
				}
				if(h==6)
				{
					whichT=0;
				}
				
				if(h==7)
				{
					whichBottoms=rightBarrierBottoms;
				}
				if(h==7)
				{
					whichTops=rightBarrierTops;
				}
				if(h==7)
				{
					reverseTriangles=true;
				}
				if(h==7)
				{
					whichB=1;
				}
				
				// One quad per spine interval along the chosen face.
				for(int ls=0;ls<spineSegs.Count-1;ls++)
				{
					a_=tl;
					b_=tl+1;
					c_=tl+2;
					d_=tl+3;
					tii=RoadUVs.setTri(tl,tii,aTriangles,reverseTriangles);
					
					tis = RoadUVs.setUV(tis,UVs,skin_barrier,false,rotateBarrierSkin);
					
					aVertices[a_]=whichBottoms[whichB][ls];
					tl++;
					
					aVertices[b_]=whichTops[whichT][ls];
					tl++;
					aVertices[c_]=whichTops[whichT][ls+1];
					tl++;
					aVertices[d_]=whichBottoms[whichB][ls+1];
					tl++;
				}
			}
			
			// end caps for barrier - need mirroring of left/right
			
			bool reverseExtrut=false;
			
			a_=tl;
			b_=tl+1;
			c_=tl+2;
			d_=tl+3;
			
			if(barrierLeft)
			{
				tis = RoadUVs.setUV(tis,UVs,skin_barrier,false,rotateBarrierSkin);
				
				tii=RoadUVs.setTri(tl,tii,aTriangles,reverseExtrut);
				
				aVertices[a_]=leftBarrierBottoms[0][0];
				
				tl++;
				
				aVertices[b_]=leftBarrierTops[0][0];
				
				tl++;
				aVertices[c_]=leftBarrierTops[1][0];
				
				tl++;
				aVertices[d_]=leftBarrierBottoms[1][0];
				
				tl++;
			}
			
			if(barrierRight)
			{
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				reverseExtrut=true;
				
				tis = RoadUVs.setUV(tis,UVs,skin_barrier,false,rotateBarrierSkin);
				
				tii=RoadUVs.setTri(tl,tii,aTriangles,reverseExtrut);
				
				aVertices[a_]=rightBarrierBottoms[0][0];
				
				tl++;
				
				aVertices[b_]=rightBarrierTops[0][0];
				
				tl++;
				aVertices[c_]=rightBarrierTops[1][0];
				
				tl++;
				aVertices[d_]=rightBarrierBottoms[1][0];
				
				tl++;
			}
			
			int last = spineSegs.Count-1;
			
			if(barrierLeft)
			{
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				reverseExtrut=true;
				tis = RoadUVs.setUV(tis,UVs,skin_barrier,false,rotateBarrierSkin);
				
				tii=RoadUVs.setTri(tl,tii,aTriangles,reverseExtrut);
				
				aVertices[a_]=leftBarrierBottoms[0][last];
				
				tl++;
				
				aVertices[b_]=leftBarrierTops[0][last];
				
				tl++;
				aVertices[c_]=leftBarrierTops[1][last];
				
				tl++;
				aVertices[d_]=leftBarrierBottoms[1][last];
				
				tl++;
			}
			
			if(barrierRight)
			{
				a_=tl;
				b_=tl+1;
				c_=tl+2;
				d_=tl+3;
				reverseExtrut=false;
				tis = RoadUVs.setUV(tis,UVs,skin_barrier,false,rotateBarrierSkin);
				
				tii=RoadUVs.setTri(tl,tii,aTriangles,reverseExtrut);
				
				aVertices[a_]=rightBarrierBottoms[0][last];
				
				tl++;
				
				aVertices[b_]=rightBarrierTops[0][last];
				
				tl++;
				aVertices[c_]=rightBarrierTops[1][last];
				
				tl++;
				aVertices[d_]=rightBarrierBottoms[1][last];
				
				tl++;
			}
		}
		
		// Vertices are set before triangles so Unity can check the indices against them; normals
		// are then derived from the triangles.
		m.vertices=aVertices;
		m.triangles=aTriangles;
		m.uv=UVs;
		m.RecalculateNormals();
		
		if(GetComponent<MeshCollider>()==null)
		{
			gameObject.AddComponent<MeshCollider>();
		}
		// The same mesh object goes to both the collider and the filter.
		GetComponent<MeshCollider>().sharedMesh=m;
		
		if(GetComponent<MeshFilter>()==null)
		{
			gameObject.AddComponent<MeshFilter>();
		}
		GetComponent<MeshFilter>().mesh=m;
		lastMesh=m;
		if(doLightmap)
		{
			updateLightmap();	
		}
		// The side collider mesh reuses the barrier face scheme on the trigger lines, always for
		// both sides, plus four end quads; its budget of 8 faces per interval and 16 end vertices
		// is filled completely.
		if(useSideCollider)
		{
			Mesh sideMesh = new Mesh();
			int numVertsSide = ((spineSegs.Count-1)*4*8)+16;
			int numIndicesSide = ((spineSegs.Count-1)*2*3*8)+24;
			// Cursors restart because the side mesh has its own arrays.
			tii=0;
			tl=0;
			tis=0;
			
			Vector3[] sideVert=new Vector3[numVertsSide];
			Vector2[] sideUVs=new Vector2[numVertsSide];
			int[] sideIndices = new int[numIndicesSide];
			
			int a_=tl;
			int b_=tl+1;
			int c_=tl+2;
			int d_=tl+3;
			for(int h=0;h<8;h++)
			{
				bool reverseTriangles=false;
				
				int whichB=0;
				int whichT=1;
				
				List<List<Vector3>> whichBottoms = leftTriggerBottoms;
				List<List<Vector3>> whichTops = leftTriggerBottoms;
				
				if(h==1)
				{
					whichBottoms=leftTriggerTops;
				}
				if(h==1)
				{
					whichTops=leftTriggerTops;
				}
				if(h==1)
				{
					reverseTriangles=true;
				}
				
				if(h==2)
				{
					whichBottoms=leftTriggerBottoms;
				}
				if(h==2)
				{
					whichTops=leftTriggerTops;
				}
				if(h==2)
				{
					reverseTriangles=true;
				}
				if(h==2)
				{
					whichT=0;
				}
				
				if(h==3)
				{
					whichBottoms=leftTriggerBottoms;
				}
				if(h==3)
				{
					whichTops=leftTriggerTops;
				}
				if(h==3)
				{
					reverseTriangles=false;
				}
				if(h==3)
				{
					whichB=1;
				}
				
				if(h==4)
				{
					whichBottoms=rightTriggerBottoms;
				}
				if(h==4)
				{
					whichTops=rightTriggerBottoms;
				}
				if(h==4)
				{
					reverseTriangles=true;
				}
				
				if(h==5)
				{
					whichBottoms=rightTriggerTops;
				}
				if(h==5)
				{
					whichTops=rightTriggerTops;
				}
				if(h==5)
				{
					reverseTriangles=false;
				}
				
				
				
				if(h==6)
				{
					whichBottoms=rightTriggerTops;
				}
				if(h==6)
				{
					whichTops=rightTriggerBottoms;
				}
				if(h==6)
				{
					reverseTriangles=true;
				}
				if(h==6)
				{
					whichT=0;
				}
				
				if(h==7)
				{
					whichBottoms=rightTriggerBottoms;
				}
				if(h==7)
				{
					whichTops=rightTriggerTops;
				}
				if(h==7)
				{
					reverseTriangles=true;
				}
				if(h==7)
				{
					whichB=1;
				}
				
				for(int ls=0;ls<spineSegs.Count-1;ls++)
				{
					a_=tl;
					b_=tl+1;
					c_=tl+2;
					d_=tl+3;
					tii=RoadUVs.setTri(tl,tii,sideIndices,reverseTriangles);
					
					tis = RoadUVs.setUV(tis,sideUVs,skin_trigger,false,rotateTriggerSkin);
					
					sideVert[a_]=whichBottoms[whichB][ls];
					tl++;
					
					sideVert[b_]=whichTops[whichT][ls];
					tl++;
					sideVert[c_]=whichTops[whichT][ls+1];
					tl++;
					sideVert[d_]=whichBottoms[whichB][ls+1];
					tl++;
				}
			}
			
			// end caps for barrier - need mirroring of left/right
			
			bool reverseExtrut=false;
			
			a_=tl;
			b_=tl+1;
			c_=tl+2;
			d_=tl+3;
			
			tis = RoadUVs.setUV(tis,sideUVs,skin_trigger,false,rotateTriggerSkin);
				
			tii=RoadUVs.setTri(tl,tii,sideIndices,reverseExtrut);
			
			sideVert[a_]=leftTriggerBottoms[0][0];
			
			tl++;
			
			sideVert[b_]=leftTriggerTops[0][0];
			
			tl++;
			sideVert[c_]=leftTriggerTops[1][0];
			
			tl++;
			sideVert[d_]=leftTriggerBottoms[1][0];
			
			tl++;
			
			a_=tl;
			b_=tl+1;
			c_=tl+2;
			d_=tl+3;
			reverseExtrut=true;
			
			tis = RoadUVs.setUV(tis,sideUVs,skin_trigger,false,rotateTriggerSkin);
				
			tii=RoadUVs.setTri(tl,tii,sideIndices,reverseExtrut);
			
			sideVert[a_]=rightTriggerBottoms[0][0];
			
			tl++;
			
			sideVert[b_]=rightTriggerTops[0][0];
			
			tl++;
			sideVert[c_]=rightTriggerTops[1][0];
			
			tl++;
			sideVert[d_]=rightTriggerBottoms[1][0];
			
			tl++;
			
			int last = spineSegs.Count-1;
			
			a_=tl;
			b_=tl+1;
			c_=tl+2;
			d_=tl+3;
			reverseExtrut=true;
			tis = RoadUVs.setUV(tis,sideUVs,skin_trigger,false,rotateTriggerSkin);
			
			tii=RoadUVs.setTri(tl,tii,sideIndices,reverseExtrut);
			
			sideVert[a_]=leftTriggerBottoms[0][last];
			
			tl++;
			
			sideVert[b_]=leftTriggerTops[0][last];
			
			tl++;
			sideVert[c_]=leftTriggerTops[1][last];
			
			tl++;
			sideVert[d_]=leftTriggerBottoms[1][last];
			
			tl++;
			
			a_=tl;
			b_=tl+1;
			c_=tl+2;
			d_=tl+3;
			reverseExtrut=false;
			tis = RoadUVs.setUV(tis,sideUVs,skin_trigger,false,rotateTriggerSkin);
			
			tii=RoadUVs.setTri(tl,tii,sideIndices,reverseExtrut);
			
			sideVert[a_]=rightTriggerBottoms[0][last];
			
			tl++;
			
			sideVert[b_]=rightTriggerTops[0][last];
			
			tl++;
			sideVert[c_]=rightTriggerTops[1][last];
			
			tl++;
			sideVert[d_]=rightTriggerBottoms[1][last];
			
			tl++;
			
			sideMesh.vertices=sideVert;
			sideMesh.triangles=sideIndices;
			sideMesh.name="trig_ "+timestamp;
			sideMesh.uv=sideUVs;
			
			sideMesh.RecalculateBounds();
			
			sideMesh.RecalculateNormals();
			
			// The trigger object is created on demand and given a filter, trigger collider and
			// renderer as needed; parenting it and copying the section's position and rotation
			// makes its section-space vertices line up with the road.
			if(triggerObject==null)
			{
				triggerObject = new GameObject("road_trigger");
			}
			
			MeshFilter mf = triggerObject.GetComponent<MeshFilter>();
			
			if(mf==null)
			{
				mf=triggerObject.AddComponent<MeshFilter>();
			}
			mf.mesh = sideMesh;
			
			MeshCollider mc = triggerObject.GetComponent<MeshCollider>();
			if(mc==null)
			{
				mc = triggerObject.AddComponent<MeshCollider>();
			}
			mc.sharedMesh = sideMesh;
			
			mc.isTrigger = true;
			
			MeshRenderer mr = triggerObject.GetComponent<MeshRenderer>();
			
			if(mr==null)
			{
				mr = triggerObject.AddComponent<MeshRenderer>();
			}
			mr.enabled = renderSideCollider;
			
			triggerObject.transform.parent=transform;
			
			triggerObject.transform.position=transform.position;
			
			triggerObject.transform.rotation=transform.rotation;
			
			// Assigning a tag requires that tag to be defined in the project's tag list, otherwise
			// Unity raises an error.
			triggerObject.tag = "OOBTrigger";
			
			// Uses the road's renderer material, so the trigger matches the road when
			// renderSideCollider shows it.
			triggerObject.renderer.sharedMaterial = renderer.sharedMaterial;
		}else
		{
			// Without useSideCollider the trigger object is destroyed, unless it is this section's
			// own GameObject.
			if(triggerObject!=null && triggerObject!=gameObject)
			{
				DestroyImmediate(triggerObject);
			}
		}
		if(myWaypoint!=null)
		{
			// Placed at worldEndPos (start plus offset), then rolled by bankEnd about the
			// waypoint's own forward axis.
			myWaypoint.transform.position=worldEndPos;
			myWaypoint.transform.rotation=endRotation;
			myWaypoint.m_Index=myID;
			myWaypoint.transform.Rotate(Vector3.forward,bankEnd);
			// Iterating a Transform visits only its direct children, so deeper Waypoint components
			// keep their index.
			foreach(Transform nextWay in myWaypoint.transform)
			{
				Waypoint nextWaypoint = nextWay.GetComponent<Waypoint>();
				if(nextWaypoint!=null)
				{
					nextWaypoint.m_Index=myID;
				}
			}
			myWaypoint.name="waypointholder_"+myID;
		}
		
	}

}
