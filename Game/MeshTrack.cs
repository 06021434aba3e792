/*
 * Imports a racing track from vertex-coloured meshes into an ordered list of left/right TrackPoint
 * pairs and turns them into AI track points. Process reads the track mesh and merges coincident
 * vertices. It splits them into left and right edges by colour, walks each edge through shared
 * triangles from its start-line vertex, and pairs the two walks index by index into
 * MeshTrackPoints. ProcessRunoffs, run at the end of Process, measures kerb, grass, gravel and
 * tarmac widths from a second coloured mesh against those pairs. ConvertToAITrackPoints reads the
 * finished list. Process also copies the inspector thresholds into static fields that the static
 * angle comparer reads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class MeshTrack : MonoBehaviour
{
	
	public MeshFilter TrackMeshFilter;
	public MeshFilter RunOffMeshFilter;

	/// <summary>
	/// Read only by GetClosest: when the nearest candidate is closer than this, it is taken
	/// directly and the angle ordering is skipped.
	/// </summary>
	[Tooltip("Vertices closer together than this value will also be considered consecutive.\n Increase if the track has very tight corners.")]
	public float MinDistanceToUseAngle;
	/// <summary>
	/// Size of the candidate set GetClosest re-sorts by angle; zero makes GetClosest return the
	/// plain nearest point.
	/// </summary>
	[Header ("Importer Tweaks")]
	[Tooltip("Tweak when getting undesired results (lanes aren't constructed correctly)")]
	public int NumClosestPointsToCheck = 1;
	/// <summary>
	/// Copied into the static kAngleThreshold at the start of Process; SortByAngle prefers the
	/// angle ordering only when two angle deltas differ by more than 0.1 and at most this value, so
	/// values at or below 0.1 disable that branch.
	/// </summary>
	[Range(0f, 6.2831855f)]
	[Tooltip("Tweak when getting undesired results (lanes aren't constructed correctly)")]
	public float AngleThreshold = 0.2f;
	/// <summary>
	/// Copied into the static kDistanceThreshold at the start of Process; SortByAngle treats
	/// candidates at or beyond this distance as bad.
	/// </summary>
	[Tooltip("Lower if the track has very tight corners and it looks wrong when importing")]
	[Range(0f, 100f)]
	public float DistanceThreshold = 10f;
	/// <summary>
	/// Used only in ConvertToAITrackPoints: a positive value moves each AI left point outward, away
	/// from the right edge, by this many units before the world transform.
	/// </summary>
	[Tooltip("Adjust the Left spline offset")]
	public float LeftOffset;
	/// <summary>
	/// Used only in ConvertToAITrackPoints: a positive value moves each AI right point outward,
	/// away from the left edge.
	/// </summary>
	[Tooltip("Adjust the Right spline offset")]
	public float RightOffset;
	[Tooltip("-----------")]
	public float DuplicateVerticesThreshold = 0.01f;
	/// <summary>
	/// When set, Process reorders the right path with SortByIndex so its first vertex stays first
	/// and the rest run backwards.
	/// </summary>
	[Tooltip("Potential fix if vertices of both side of the track are advancing in opposite directions")]
	public bool FixSidesDirections;

	/// <summary>
	/// When set, Process reverses the finished point list the same way, keeping the first pair
	/// first. Clear resets this and FixSidesDirections.
	/// </summary>
	[HideInInspector]
	public bool IsTrackFlipped;
	/// <summary>
	/// One entry per left/right pair in path order, replaced as a whole by Process and edited in
	/// place by the runoff passes.
	/// </summary>
	[HideInInspector]
	public List<TrackPoint> MeshTrackPoints = new List<TrackPoint>();

	/// <summary>
	/// A point with no grass runoff gets a filled-in value only if a neighbour lies within this
	/// world distance of it.
	/// </summary>
	[Header("Runoffs")]
	[Tooltip("Vertices closer than this threshold will feed into the \"tight corners correction\" algorithm")]
	public float TightCornerThreshold = 2f;
	/// <summary>
	/// Path-length budget, in world units, for GetClosestRunoff's walk away from a tight-corner
	/// point.
	/// </summary>
	[Tooltip("How far along the track to travel when searching for the next runoff in tight corners")]
	public float RunoffTightCornerMaxDistance = 100f;

	/// <summary>
	/// Track vertex colours. The blue channel tells the left edge, start line and garage apart, and
	/// the red channel does the same for the right edge. Left is matched with exact Color32
	/// equality, including alpha, and every other colour is matched through CompareColours.
	/// </summary>
	public static Color32 kColorLeft = new Color (0, 0, 1);
	public static Color32 kColorLeftStart = new Color (0, 0, 0.5f);
	public static Color32 kColorLeftGarage = new Color (0, 0, 0.25f);
	public static Color32 kColorRight = new Color (1, 0, 0);
	public static Color32 kColorRightStart = new Color (0.5f, 0, 0);
	public static Color32 kColorRightGarage = new Color (0.25f, 0, 0);
	/// <summary>
	/// Runoff mesh colours, tested in this order in ProcessRunoffs; a vertex goes into the first
	/// type it matches.
	/// </summary>
	public static Color32 kColorKerb = new Color (1, 0.5f, 0);
	public static Color32 kColorGrass = new Color (0, 1, 0);
	public static Color32 kColorGravel = new Color (1, 1, 0);
	public static Color32 kColorTarmac = new Color (0.5f, 0.5f, 0.5f);
	/// <summary>
	/// Distance under which GetVectorIndex and NullifyDuplicates treat two positions as the same.
	/// </summary>
	public const float kVerticesComparisonThreshold = 0.05f;
	/// <summary>
	/// Static, so shared by every MeshTrack; each Process call overwrites both with its own
	/// inspector values before the static SortByAngle reads them.
	/// </summary>
	private static float kAngleThreshold = 0.2f;
	private static float kDistanceThreshold = 50f;

	static MeshTrack()
	{
		// Sets the vertical lift for kRunoffGizmosOffset: 0.3 units along world up.
		kRunoffGizmosOffset = Vector3.up * 0.3f;
	}

	/// <summary>
	/// True as soon as any point's left edge carries the garage colour; the right edge is not
	/// checked and an empty list gives false.
	/// </summary>
	public bool IsGarageOnTheLeft
	{
		get
		{
			foreach(TrackPoint point in MeshTrackPoints)
			{
				if(point.TypeLeft == ECustomType.Garage)
				return true;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Builds one AI point per track point, in MeshTrackPoints order. Edge positions are taken with
	/// the side offsets and moved to world space through the track mesh transform. Because
	/// ProcessRunoffs leaves the widest runoff in the grass fields, RunOffWidth receives the
	/// overall runoff width.
	/// </summary>
	public List<QuaroLia.AITrackPoint> ConvertToAITrackPoints ()
	{
		List<QuaroLia.AITrackPoint> aiTrackPoints = new List<QuaroLia.AITrackPoint> (MeshTrackPoints.Count);
		
		// Twelve garage types, handed out in this order to the first twelve garage points met
		// along the track; later garage points stay Normal.
		List<QuaroLia.AITrackPoint.EType> garageTypes = new List<QuaroLia.AITrackPoint.EType>
		{
			QuaroLia.AITrackPoint.EType.GarageStart,
			QuaroLia.AITrackPoint.EType.GarageMid4,
			QuaroLia.AITrackPoint.EType.GarageMid5,
			QuaroLia.AITrackPoint.EType.GarageMid6,
			QuaroLia.AITrackPoint.EType.GarageMid7,
			QuaroLia.AITrackPoint.EType.GarageMid8,
			QuaroLia.AITrackPoint.EType.GarageMid9,
			QuaroLia.AITrackPoint.EType.GarageMid10,
			QuaroLia.AITrackPoint.EType.GarageMid11,
			QuaroLia.AITrackPoint.EType.GarageMid12,
			QuaroLia.AITrackPoint.EType.Garage,
			QuaroLia.AITrackPoint.EType.Garagemid13
		};
		
		foreach (TrackPoint mtp in MeshTrackPoints)
		{
			QuaroLia.AITrackPoint aiTrackPoint = new QuaroLia.AITrackPoint ();
			aiTrackPoint.Type = QuaroLia.AITrackPoint.EType.Normal;
			aiTrackPoint.PositionLeft = TrackMeshFilter.transform.TransformPoint(mtp.GetPoint(ETrackPointType.Left, LeftOffset)).Convert();
			aiTrackPoint.PositionRight = TrackMeshFilter.transform.TransformPoint(mtp.GetPoint(ETrackPointType.Right, RightOffset)).Convert();
			aiTrackPoint.KerbWidthLeft = mtp.KerbLeft;
			aiTrackPoint.KerbWidthRight = mtp.KerbRight;
			aiTrackPoint.GravelWidthLeft = mtp.GravelLeft;
			aiTrackPoint.GravelWidthRight = mtp.GravelRight;
			aiTrackPoint.AsphaltWidthLeft = mtp.TarmacLeft;
			aiTrackPoint.AsphaltWidthRight = mtp.TarmacRight;
			aiTrackPoint.RunOffWidthLeft = mtp.GrassLeft;
			aiTrackPoint.RunOffWidthRight = mtp.GrassRight;
		
			// Replace garage AI points with custom types for specialized AI control
			if (mtp.IsGarage && garageTypes.Count > 0)
			{
				aiTrackPoint.Type = garageTypes[0];
				garageTypes.RemoveAt(0);
			}
			
			aiTrackPoints.Add (aiTrackPoint);
		}
		
		return aiTrackPoints;
	}

	public void Clear()
	{
		MeshTrackPoints.Clear();
		IsTrackFlipped = false;
		FixSidesDirections = false;
	}

	/// <summary>
	/// For each vertex, lists the triangles that use it, each triangle identified by the offset of
	/// its first index in the triangles array. For example, triangles [0,1,2, 2,1,3] give vertex 1
	/// the list [0,3], vertex 3 the list [3]. Two vertices are joined by an edge when their lists
	/// share an entry, which is what GetPath tests.
	/// </summary>
	private List<List<int>> GetVerticesTriangles(Vector3[] vertices, int[] triangles)
	{
		List<List<int>> verticesTriangles = new List<List<int>>(vertices.Length);
		
		for(int i = 0; i < vertices.Length; i++)
		{
			verticesTriangles.Add(new List<int>());
		}
		
		for(int i = 0; i < triangles.Length; i += 3)
		{
			int a = triangles[i];
			int b = triangles[i + 1];
			int c = triangles[i + 2];
			// Indices at or past the vertex count are skipped rather than added.
			if (a < verticesTriangles.Count) verticesTriangles[a].Add(i);
			if (b < verticesTriangles.Count) verticesTriangles[b].Add(i);
			if (c < verticesTriangles.Count) verticesTriangles[c].Add(i);
		}
		
		return verticesTriangles;
	}

	public void Process()
	{
		// Works on sharedMesh data copied into local arrays; the mesh itself is not changed.
		Mesh meshTrack = TrackMeshFilter.sharedMesh;
		Vector3[] verticesTrack = meshTrack.vertices;
		Color32[] colorsTrack = meshTrack.colors32;
		List<List<int>> vertTriangles = GetVerticesTriangles(verticesTrack, meshTrack.triangles);
		// Merges vertices at the same position and folds their triangle lists together. The
		// merged lists are then placed back at the raw vertex index of each kept vertex.
		List<int> uniqueIndexes = GetUniques(verticesTrack, ref vertTriangles);
		// After GetUniques, position u of the list belongs to raw vertex uniqueIndexes[u]. The new
		// list is sized to the raw vertex count, so entries for dropped duplicates stay null, and
		// GetPath only visits kept indexes.
		List<List<int>> uniqueTriangles = vertTriangles;
		vertTriangles = new List<List<int>>(new List<int>[verticesTrack.Length]);
		for (int u = 0; u < uniqueIndexes.Count; u++) vertTriangles[uniqueIndexes[u]] = uniqueTriangles[u];
		List<int> leftIndexes = new List<int>();
		List<int> rightIndexes = new List<int>();
		Dictionary<Vector3, ECustomType> pointTypes = new Dictionary<Vector3, ECustomType>();

		// Must run before GetPath so the static comparer sees this instance's thresholds.
		kAngleThreshold = AngleThreshold;
		kDistanceThreshold = DistanceThreshold;

		// Debug
		if (verticesTrack.Length != uniqueIndexes.Count) Debug.LogFormat("Removed duplicate vertices: {0} => {1}", verticesTrack.Length, uniqueIndexes.Count);
		Debug.LogFormat("Splitting vertices by colour...");

		// Split vertices
		foreach (int index in uniqueIndexes)
		{
			// A left vertex whose colour is off by even one step from kColorLeft fails the exact
			// test. For example, blue 250 also misses the start and garage shades, so the vertex
			// joins neither side and is typed None.
			Color32 color = colorsTrack[index];
			Vector3 vertex = verticesTrack[index];
			bool isLeft = color.Equals(kColorLeft);
			bool isLeftStart = !isLeft && CompareColours(color, kColorLeftStart);
			bool isLeftGarage = !isLeft && !isLeftStart && CompareColours(color, kColorLeftGarage);
			bool isRight = !isLeft && !isLeftStart && !isLeftGarage && CompareColours(color, kColorRight);
			bool isRightStart = !isLeft && !isLeftStart && !isLeftGarage && !isRight && CompareColours(color, kColorRightStart);
			bool isRightGarage = !isLeft && !isLeftStart && !isLeftGarage && !isRight && !isRightStart && CompareColours(color, kColorRightGarage);

			if (isLeftStart || isLeftGarage || isLeft)
			{
				leftIndexes.Add(index);
			}
			else if (isRightStart || isRightGarage || isRight)
			{
				rightIndexes.Add(index);
			}

			// Every kept vertex gets an entry, even one that matched no edge colour. Positions are
			// distinct here because GetUniques merged vertices at zero distance, so Add does not
			// meet an existing key.
			if (isLeftStart)
				pointTypes.Add(vertex, ECustomType.StartLineLeft);
			else if (isRightStart)
				pointTypes.Add(vertex, ECustomType.StartLineRight);
			else if (isLeftGarage || isRightGarage)
				pointTypes.Add(vertex, ECustomType.Garage);
			else pointTypes.Add(vertex, ECustomType.None);
		}

		// Debug
		Debug.LogFormat("Found points: left: {0}, right: {1}", leftIndexes.Count, rightIndexes.Count);
		if (!pointTypes.ContainsValue(ECustomType.StartLineLeft))
		{
			Debug.LogError("Could not find Left Start point, halting!");
			return;
		}
		if (!pointTypes.ContainsValue(ECustomType.StartLineRight))
		{
			Debug.LogError("Could not find Right Start point, halting!");
			return;
		}
		if (leftIndexes.Count == 0)
		{
			Debug.LogError("Could not find any Left track points, halting!");
			return;
		}
		if (rightIndexes.Count == 0)
		{
			Debug.LogError("Could not find any Right track points, halting!");
			return;
		}
		// The later Select pairs left[i] with right[i], so the two sides need equal counts.
		// GetPath can still return paths of different lengths, which is checked once the paths
		// are built.
		if (leftIndexes.Count != rightIndexes.Count)
		{
			Debug.LogErrorFormat("Not the same number of Left and Right points! Left: {0}, Right: {1}", leftIndexes.Count, rightIndexes.Count);
			return;
		}

		// GetPath indexes vertTriangles with raw vertex indices, which is how the list is keyed
		// above.
		List<Vector3> left = GetPath(verticesTrack, leftIndexes, vertTriangles, pointTypes, ECustomType.StartLineLeft);
		// Each path holds at most as many vertices as its side and is shorter when the triangle
		// walk breaks off early.
		List<Vector3> right = GetPath(verticesTrack, rightIndexes, vertTriangles, pointTypes, ECustomType.StartLineRight);
		if (right.Count < left.Count)
		{
			Debug.LogErrorFormat("Right path is shorter than Left path! Left: {0}, Right: {1}", left.Count, right.Count);
			return;
		}
		// Potential fix
		if (FixSidesDirections) SortByIndex(ref right, 0, -1);
		
		Debug.LogFormat("Aggregating everything and converting to Track Points (Left: {0}, Right: {1})...", left.Count, right.Count);

		// Aggregate everything to a common, sorted (path)-list
		List<TrackPoint> points = left.Select((vertex, i) => new TrackPoint
		{
			Left = left[i],
			Right = right[i],
			TypeLeft = pointTypes[left[i]],
			TypeRight = pointTypes[right[i]]
		}).ToList();
        
		// Track was flipped later
		if (IsTrackFlipped) SortByIndex(ref points, 0, -1);

		MeshTrackPoints = points;

		Debug.LogFormat("Extracted {0} track points, calculating run-offs...", MeshTrackPoints.Count);

		ProcessRunoffs();

		Debug.LogFormat("Track import completed!");
	}

	/// <summary>
	/// Fills the runoff widths of MeshTrackPoints in four stages: classify runoff vertices by
	/// colour, deduplicate each class, attach each vertex's distance to the nearest track edge
	/// point, then repair gaps. The grass fields are rewritten last, so the gap repair works on raw
	/// grass distances only.
	/// </summary>
	private void ProcessRunoffs()
	{
		// Track only
		if (RunOffMeshFilter == null) return;

		Mesh meshRunoff = RunOffMeshFilter.sharedMesh;
		Vector3[] verticesRunoff = meshRunoff.vertices;
		Color32[] colorsRunoff = meshRunoff.colors32;
        
		List<int> indexKerb = new List<int>();
		List<int> indexGrass = new List<int>();
		List<int> indexGravel = new List<int>();
		List<int> indexTarmac = new List<int>();

		// Colours and vertices are indexed together, so this loop assumes the runoff mesh has one
		// colour per vertex.
		for(int i = 0; i < colorsRunoff.Length; i++)
		{
			Color32 color = colorsRunoff[i];
			if (CompareColours(color, kColorKerb)) indexKerb.Add(i);
			else if (CompareColours(color, kColorGrass)) indexGrass.Add(i);
			else if (CompareColours(color, kColorGravel)) indexGravel.Add(i);
			else if (CompareColours(color, kColorTarmac)) indexTarmac.Add(i);
		}

		Debug.LogFormat("Found run-off vertices. Kerb: {0}, Grass: {1}, Gravel: {2}, Tarmac: {3}", 
			indexKerb.Count, indexGrass.Count, indexGravel.Count, indexTarmac.Count);

		// Mathf.Epsilon is the smallest positive float, so only vertices at a distance that rounds
		// to zero are merged here.
		indexKerb = GetUniques(verticesRunoff, indexKerb, Mathf.Epsilon);
		indexGrass = GetUniques(verticesRunoff, indexGrass, Mathf.Epsilon);
		indexGravel = GetUniques(verticesRunoff, indexGravel, Mathf.Epsilon);
		indexTarmac = GetUniques(verticesRunoff, indexTarmac, Mathf.Epsilon);

		Debug.LogFormat("Unique run-off vertices. Kerb: {0}, Grass: {1}, Gravel: {2}, Tarmac: {3}", 
			indexKerb.Count, indexGrass.Count, indexGravel.Count, indexTarmac.Count);

		// Set runoffs
		SetRunoff(verticesRunoff, MeshTrackPoints, indexKerb, ETrackRunoffType.Kerb);
		SetRunoff(verticesRunoff, MeshTrackPoints, indexGrass, ETrackRunoffType.Grass);
		SetRunoff(verticesRunoff, MeshTrackPoints, indexGravel, ETrackRunoffType.Gravel);
		SetRunoff(verticesRunoff, MeshTrackPoints, indexTarmac, ETrackRunoffType.Tarmac);

		// Fix runoffs for tight corners (where track points are really close which sometimes breaks distance calc)
		FixTightCornersRunoff(MeshTrackPoints);

		// After this loop GrassLeft and GrassRight hold the widest of the four widths on that
		// side. For example, kerb 1, tarmac 0, gravel 4, grass 3 leaves grass at 4.
		foreach(TrackPoint trackPoint in MeshTrackPoints)
		{
			float widthLeft = Mathf.Max(trackPoint.KerbLeft, trackPoint.TarmacLeft, trackPoint.GravelLeft, trackPoint.GrassLeft);
			float widthRight = Mathf.Max(trackPoint.KerbRight, trackPoint.TarmacRight, trackPoint.GravelRight, trackPoint.GrassRight);
			trackPoint.GrassLeft = widthLeft;
			trackPoint.GrassRight = widthRight;
		}
	}

	/// <summary>
	/// Both passes skip the first and last point, since each looks at both neighbours. The
	/// tight-corner pass runs over the whole list before the orphan pass starts. The orphan pass
	/// moves forward, so a point may see a value just written into its previous neighbour.
	/// </summary>
	private void FixTightCornersRunoff(List<TrackPoint> points)
	{
		for (int i = 1; i < points.Count - 1; i++)
		{
			FixTightCornersRunoffForPoint(points, i, true);
			FixTightCornersRunoffForPoint(points, i, false);
		}

		// Sometimes we have some magical orphan runoffs misaligned with track points - fill the gaps linearly
		for (int i = 1; i < points.Count - 1; i++)
		{
			FixOrphanMissingRunoff(points, i, true);
			FixOrphanMissingRunoff(points, i, false);
		}
	}

	/// <summary>
	/// Fills a zero grass width that sits between two non-zero neighbours with their average. For
	/// example, neighbours 4 and 6 give 5. Two zeros in a row are left alone.
	/// </summary>
	private void FixOrphanMissingRunoff(List<TrackPoint> points, int index, bool isLeft)
	{
		if (index <= 0 || index >= points.Count - 1) return;

		float runoff = points[index].GetRunoff(ETrackRunoffType.Grass, isLeft);
		float runoffOld = points[index - 1].GetRunoff(ETrackRunoffType.Grass, isLeft);
		float runoffNext = points[index + 1].GetRunoff(ETrackRunoffType.Grass, isLeft);

		if (Mathf.Approximately(runoff, 0) && !Mathf.Approximately(runoffOld, 0) && !Mathf.Approximately(runoffNext, 0))
		{
			points[index].SetRunoff(ETrackRunoffType.Grass, isLeft, (runoffOld + runoffNext) * 0.5f);
		}
	}

	/// <summary>
	/// Acts only on a point with zero grass width whose edge point lies within TightCornerThreshold
	/// of a neighbour in world space. It then averages the nearest non-zero grass width found
	/// behind and ahead. For example, 2 and 0.5 give 1.25 and are written, while 0.8 and 1 give 0.9
	/// and are not, being under 1.
	/// </summary>
	private void FixTightCornersRunoffForPoint(List<TrackPoint> points, int index, bool isLeft)
	{
		TrackPoint point = points[index];
		ETrackPointType type = isLeft ? ETrackPointType.Left : ETrackPointType.Right;
		Vector3 position = TrackMeshFilter.transform.TransformPoint(point.GetPoint(type));
		float runoff = point.GetRunoff(ETrackRunoffType.Grass, isLeft);

		if (Mathf.Approximately(runoff, 0f))
		{
			TrackPoint pointOld = points[index - 1];
			TrackPoint pointNext = points[index + 1];
			Vector3 positionOld = TrackMeshFilter.transform.TransformPoint(pointOld.GetPoint(type));
			Vector3 positionNext = TrackMeshFilter.transform.TransformPoint(pointNext.GetPoint(type));

			if (Vector3.Distance(position, positionOld) <= TightCornerThreshold || Vector3.Distance(position, positionNext) <= TightCornerThreshold)
			{
				float runoffClosestBackwards = GetClosestRunoff(points, index, -1, isLeft, ETrackRunoffType.Grass);
				float runoffClosestForwards = GetClosestRunoff(points, index, 1, isLeft, ETrackRunoffType.Grass);
				float avgRunoff = (runoffClosestBackwards + runoffClosestForwards) * 0.5f;
				
				// Only make sense to fill-in if all runoffs are not zero and if the computed average is actually greater than 1m
				if (runoffClosestBackwards > 0f && runoffClosestForwards > 0f && avgRunoff >= 1f)
				{
					point.SetRunoff(ETrackRunoffType.Grass, isLeft, avgRunoff);
				}
			}
		}
	}

	/// <summary>
	/// Walks from the neighbour in the given direction and returns the first grass width that is
	/// not approximately zero, or 0 at either list end or when the budget runs out. The step from
	/// the starting point to its neighbour is not charged. For example, with a budget of 100 and
	/// steps of 60 and 50, the walk checks two points and stops before the third.
	/// </summary>
	private float GetClosestRunoff(List<TrackPoint> points, int index, int direction, bool isLeft, ETrackRunoffType type)
	{
		float distanceToRunoff = RunoffTightCornerMaxDistance;
		
		index += direction;
		while (index >= 0 && index < points.Count && distanceToRunoff > 0f)
		{
			float runoff = points[index].GetRunoff(type, isLeft);
			if (!Mathf.Approximately(runoff, 0f))
			{
				return runoff;
			}

			Vector3 currentPoint = TrackMeshFilter.transform.TransformPoint(points[index].GetPoint(isLeft ? ETrackPointType.Left : ETrackPointType.Right));
			index += direction;
			if (index >= 0 && index < points.Count)
			{
				Vector3 nextPoint = TrackMeshFilter.transform.TransformPoint(points[index].GetPoint(isLeft ? ETrackPointType.Left : ETrackPointType.Right));
				distanceToRunoff -= Vector3.Distance(nextPoint, currentPoint);
			}
		}

		return 0f;
	}

	/// <summary>
	/// Each runoff vertex writes its distance into the nearest edge point on its nearer side. When
	/// several vertices pick the same point and side, the last one processed wins rather than the
	/// largest. The index found in the copy is applied to MeshTrackPoints, which is the list passed
	/// in by every call here.
	/// </summary>
	private void SetRunoff (Vector3[] runoffVertices, List<TrackPoint> points, List<int> runoffIndexes, ETrackRunoffType runoffType)
	{
		List<TrackPoint> trackPointsCopy = new List<TrackPoint> (points);
		
		foreach (int index in runoffIndexes)
		{
			Vector3 runoff = runoffVertices[index];
			bool isLeft;
			float distance = float.MaxValue;
			int closestPoint = GetClosestPointToRunoff (trackPointsCopy, runoff, runoffType, out isLeft, out distance);

			if (closestPoint != -1)
			{
				MeshTrackPoints[closestPoint].SetRunoff(runoffType, isLeft, distance);
			}
		}
	}

	/// <summary>
	/// Compares in world space, moving the runoff vertex through the runoff mesh transform and the
	/// edges through the track mesh transform. Comparisons are strict, so on a tie the earlier
	/// point wins and left beats right at the same point. The result is -1 only when the list is
	/// empty or holds only null entries.
	/// </summary>
	private int GetClosestPointToRunoff (List<TrackPoint> trackPoints, Vector3 runoffVertex, ETrackRunoffType runoffType, out bool isLeft, out float distance)
	{
		Vector3 worldRunoff = RunOffMeshFilter.transform.TransformPoint (runoffVertex);
		int closestTrackPoint = -1;
		distance = float.MaxValue;
		isLeft = false;
		
		for (int i = 0; i < trackPoints.Count; i++)
		{
			if (trackPoints[i] == null)
				continue;
			
			Vector3 worldLeft = TrackMeshFilter.transform.TransformPoint (trackPoints[i].GetPoint(ETrackPointType.Left));
			Vector3 worldRight = TrackMeshFilter.transform.TransformPoint (trackPoints[i].GetPoint(ETrackPointType.Right));
			float distanceLeft = Vector3.Distance (worldRunoff, worldLeft);
			float distanceRight = Vector3.Distance (worldRunoff, worldRight);
			
			if (distanceLeft < distance)
			{
				closestTrackPoint = i;
				distance = distanceLeft;
				isLeft = true;
			}
			if (distanceRight < distance)
			{
				closestTrackPoint = i;
				distance = distanceRight;
				isLeft = false;
			}
		}
		
		return closestTrackPoint;
	}

	/// <summary>
	/// Orders one edge by walking the mesh. The walk starts at a vertex of that side within
	/// kVerticesComparisonThreshold of a dictionary position typed with the given start type, or at
	/// the first vertex if none is that close. It then repeatedly appends any unvisited vertex
	/// sharing a triangle with the last one appended.
	/// </summary>
	private List<Vector3> GetPath(Vector3[] vertices, List<int> indexes, List<List<int>> vertTriangles, Dictionary<Vector3, ECustomType> pointTypes, ECustomType type)
	{
		List<Vector3> points = indexes.ConvertAll(index => vertices[index]);
		KeyValuePair<Vector3, ECustomType> startEntry =
			pointTypes.FirstOrDefault(keyValue => keyValue.Value == type);
		Vector3 indexPoint = startEntry.Key;
		int refIndex = GetVectorIndex(points, indexPoint);
		List<int> path = new List<int>();
		path.Add(indexes[refIndex]);

		// Caps the number of sweeps at n squared, so the loop still ends when the chain breaks
		// before every vertex is reached.
		int i = indexes.Count * indexes.Count;
		while(path.Count < indexes.Count && i-- > 0)
		{
			for(int j = 0; j < indexes.Count; j++)
			{
				int point = indexes[j];
				// Read on every candidate, so several links can be appended in one sweep when
				// candidates happen to come in chain order.
				int pathPoint = path[path.Count - 1];
				if (point == pathPoint) continue;
				if(path.Contains(point)) continue;
				
				List<int> pointTriangles = vertTriangles[point];
				List<int> trianglesPathPoint = vertTriangles[pathPoint];
				for(int k = 0; k < pointTriangles.Count; k++)
				{
					if(trianglesPathPoint.Contains(pointTriangles[k]))
					{
						path.Add(point);
						break;
					}
				}
			}
		}
		
		Debug.LogFormat("Path ({0}) from triangles complete: {1} => {2}", type, indexes.Count, path.Count);
		return path.ConvertAll(index => vertices[index]);
	}

	/// <summary>
	/// Returns 0, not -1, when nothing is close enough, so callers always get a usable index.
	/// </summary>
	private int GetVectorIndex(List<Vector3> vertices, Vector3 vector)
	{
		for(int i = 0; i < vertices.Count; i++)
		{
			if(Vector3.Distance(vertices[i], vector) < kVerticesComparisonThreshold)
			return i;
		}
		
		return 0;
	}

	/// <summary>
	/// Copies the list starting at start and stepping by direction, wrapping at both ends, and
	/// replaces the caller's list. With start 0 and direction -1 it reverses everything after the
	/// first element.
	/// </summary>
	private void SortByIndex<T>(ref List<T> points, int start, int direction = 1)
	{
		List<T> tmp = new List<T>(points.Count);
		int index = start;
		while(tmp.Count < points.Count)
		{
			tmp.Add(points[index]);
			index += direction;
			if(index > points.Count - 1) index = 0;
			else if(index < 0) index = points.Count - 1;
		}
	
		points = tmp;
	}

	/// <summary>
	/// Orders points greedily by nearest neighbour, steering with the heading of the last step. It
	/// consumes the list it is given, emptying it, and returns a new one. The first step is steered
	/// toward angle 0, the +X direction in the XZ plane.
	/// </summary>
	private List<Vector3> SortAsPath(List<Vector3> points, int startIndex)
	{
		if (points == null || points.Count == 0) return points;

		List<Vector3> sortedPath = new List<Vector3>(points.Count);
		float angle = 0;
		Vector3 closest = points[startIndex];
		sortedPath.Add(closest);
		points.RemoveAt(startIndex);
		
		while(points.Count > 0)
		{
			// The new heading is the XZ direction from the previous point to the one just chosen.
			closest = GetClosest(points, closest, angle);
			sortedPath.Add(closest);
			points.Remove(closest);
			angle = rad_angle(closest, sortedPath[sortedPath.Count - 2]);
		}
		
		return sortedPath;
	}

	/// <summary>
	/// Sorts the caller's list in place by distance to refPoint and takes up to
	/// NumClosestPointsToCheck of the nearest. Only when the nearest is farther than
	/// MinDistanceToUseAngle are those candidates reordered by SortByAngle.
	/// </summary>
	private Vector3 GetClosest(List<Vector3> points, Vector3 refPoint, float angle)
	{
		List<Vector3> toSort = new List<Vector3>(NumClosestPointsToCheck);
		
		points.Sort((a, b) => SortByDistanceToPoint(a, b, refPoint));

		// This special case is here because I am using a pseudo tree search for the closest points
		// If there are no candidates you can accidentally get a point from the opposite side
		if (NumClosestPointsToCheck == 0) return points[ 0 ];

		for(int i = 0; i < Mathf.Min(NumClosestPointsToCheck, points.Count); i++)
		{
			toSort.Add(points[i]);
		}

		Vector3 closest = toSort[ 0 ];
		if (Vector3.Distance(refPoint, closest) > MinDistanceToUseAngle)
		{
			toSort.Sort((a, b) => SortByAngle(a, b, refPoint, angle));
			closest = toSort[ 0 ];
		}
		
		return closest;
	}

	private static int SortByDistanceToPoint(Vector3 a, Vector3 b, Vector3 reference)
	{
		return Vector3.Distance(a, reference).CompareTo(Vector3.Distance(b, reference));
	}

	/// <summary>
	/// Comparer for GetClosest's candidates. Candidates at or past kDistanceThreshold sort last.
	/// The rest sort by how close their heading from the reference is to the current heading, but
	/// only when the two deltas differ by more than 0.1 and at most kAngleThreshold; otherwise they
	/// sort by distance. With a threshold of 0.2, deltas 0.05 and 0.2 sort by angle, while 0.05 and
	/// 0.1 sort by distance.
	/// </summary>
	private static int SortByAngle(Vector3 a, Vector3 b, Vector3 reference, float referenceAngle)
	{
		// These angles are in the XZ plane (top-down view) and in radians.
		float aAngle = rad_angle(a, reference);
		float bAngle = rad_angle(b, reference);
		
		// These are deltas to our reference angle
		float aDifAngle = Mathf.Abs(aAngle - referenceAngle);
		// Plain absolute difference with no wrap: headings 3.1 and -3.1 give a delta of 6.2.
		float bDifAngle = Mathf.Abs(bAngle - referenceAngle);

		// This is the sphere normalizing stuff, used to statisfy some edge cases
		float aYSign = a.y > 0 ? 1 : -1;
		float bYSign = b.y > 0 ? 1 : -1;
		float refYSign = reference.y > 0 ? 1 : -1;

		// Cubing keeps the sign and stretches height gaps above one unit while shrinking those
		// below: y = 2 becomes 8, y = -0.5 becomes -0.125. The changed copies are used only for
		// the distances below.
		a.y = Mathf.Abs(a.y * a.y * a.y) * aYSign;
		b.y = Mathf.Abs(b.y * b.y * b.y) * bYSign;
		reference.y = Mathf.Abs(reference.y * reference.y * reference.y) * refYSign;
		
		float dist1 = Vector3.Distance(a, reference);
		float dist2 = Vector3.Distance(b, reference);
		
		// If a and b both have bad distances neither is preferred
		if (dist1 >= kDistanceThreshold && dist2 >= kDistanceThreshold)
		{
			return 0;
		}
		
		// If A has a bad distance, b is closer
		if (dist1 >= kDistanceThreshold)
		{
			return 1;
		}
		
		// If B has a bad distance, a is closer
		if (dist2 >= kDistanceThreshold)
		{
			return -1;
		}

		float diff = Mathf.Abs(aDifAngle - bDifAngle);

		// If the angles are very similar the a or b is closer by angle
		// Basically biased towards the main track direction
		if (diff > 0.1f && diff <= kAngleThreshold)
		{
			return aDifAngle.CompareTo(bDifAngle);
		}
		
		// Else the closer is closer by distance
		return dist1.CompareTo(dist2);
	}

	/// <summary>
	/// Heading from b to a in the XZ plane, in radians from -π to π, with 0 along +X.
	/// </summary>
	private static float rad_angle(Vector3 a, Vector3 b)
	{
		return (float)Math.Atan2(a.z - b.z, a.x - b.x);
	}

	/// <summary>
	/// Keeps the first of each group of vertices at a distance under Mathf.Epsilon and appends
	/// later members' triangle lists onto the kept one's list object. Both returned lists run in
	/// the same order: position u of the new triangle list belongs to raw vertex indexesUnique[u].
	/// </summary>
	public static List<int> GetUniques(IList<Vector3> vertices, ref List<List<int>> verticesTriangles)
	{
		List<int> indexesUnique = new List<int>();
		List<List<int>> verticesTrianglesUnique = new List<List<int>>();
		Dictionary<int, int> indexesUniqueInTrianglesUnique = new Dictionary<int, int>();

		// Triangles referenced by vertices are taken with respect to index
		for(int i = 0; i < vertices.Count; i++)
		{
			bool similarVertexExists = false;
			foreach(int k in indexesUnique)
			{
				if(Vector3.Distance(vertices[i], vertices[k]) < Mathf.Epsilon)
				{
					verticesTrianglesUnique[indexesUniqueInTrianglesUnique[k]].AddRange(verticesTriangles[i]);
					similarVertexExists = true;
					break;
				}
			}
			
			if(!similarVertexExists)
			{
				verticesTrianglesUnique.Add(verticesTriangles[i]);
				indexesUnique.Add(i);
				indexesUniqueInTrianglesUnique.Add(i, verticesTrianglesUnique.Count - 1);
			}
		}
		
		verticesTriangles = verticesTrianglesUnique;
		return indexesUnique;
	}

	/// <summary>
	/// Keeps an index only if it is at least distanceThreshold from every index already kept,
	/// preserving input order. Because each index is compared only against kept ones, a chain of
	/// close points is not merged transitively.
	/// </summary>
	public static List<int> GetUniques(IList<Vector3> vertices, IList<int> indexes, float distanceThreshold)
	{
		List<int> result = new List<int>();
		
		foreach(int i in indexes)
		{
			bool similarVertexExists = false;
			foreach(int k in result)
			{
				if(Vector3.Distance(vertices[i], vertices[k]) < distanceThreshold)
				{
					similarVertexExists = true;
					break;
				}
			}
			
			if(!similarVertexExists)
			{
				result.Add(i);
			}
		}

		return result;
	}

	/// <summary>
	/// Returns a list of the same length and order in which a vertex becomes null if any later
	/// vertex lies within kVerticesComparisonThreshold, so the last of each close group survives.
	/// </summary>
	private static List<Vector3?> NullifyDuplicates(IList<Vector3> vertices)
	{
		int verticesCount = vertices.Count;
		Vector3? nullVector = null;
		List<Vector3?> verticesNullified = new List<Vector3?>(verticesCount);
		
		for(int i = 0; i < verticesCount; i++)
		{
			bool similarVertex = false;
			Vector3 tmp = vertices[i];
			
			for(int j = i + 1; j < verticesCount; j++)
			{
				if (Vector3.Distance(tmp, vertices[j]) < kVerticesComparisonThreshold)
				{
					similarVertex = true;
					break;
				}
			}
			
			verticesNullified.Add(similarVertex ? nullVector : tmp);
		}
		
		return verticesNullified;
	}

	/// <summary>
	/// Rounds each channel to the nearest tenth in 0 to 1 float space, forces full alpha, and
	/// converts back to Color32.
	/// </summary>
	public static Color32 RoundColor(Color32 color32)
	{
		Color color = color32;
		color.r = Mathf.Round(color.r * 10) / 10;
		color.g = Mathf.Round(color.g * 10) / 10;
		color.b = Mathf.Round(color.b * 10) / 10;
		color.a = 1;
		return color;
	}

	/// <summary>
	/// True when red, green and blue each differ by at most 16 out of 255; alpha is ignored. The
	/// bytes are subtracted as ints, so a negative gap is measured correctly. For example, 120
	/// against 128 matches and 100 against 128 does not.
	/// </summary>
	public static bool CompareColours(Color32 a, Color32 b)
	{
		if (Mathf.Abs(a.r - b.r) > 16 || Mathf.Abs(a.g - b.g) > 16 || Mathf.Abs(a.b - b.b) > 16) return false;
		return true;
	}

	public enum ETrackPointType
	{
		Left,
		Mid,
		Right
	}

	public enum ETrackRunoffType
	{
		Kerb,
		Grass,
		Gravel,
		Tarmac
	}

	public enum ECustomType
	{
		None,
		StartLineLeft,
		StartLineRight,
		Garage
	}

	[Serializable]
	public partial class TrackPoint
	{
		public float KerbLeft;
		public float TarmacLeft;
		public float GravelLeft;
		public float GrassLeft;
		public float KerbRight;
		public float TarmacRight;
		public float GravelRight;
		public float GrassRight;
		public ECustomType TypeLeft;
		public ECustomType TypeRight;

		public TrackPoint () {}
		/// <summary>
		/// Copies positions and edge types only; every width starts at zero.
		/// </summary>
		public TrackPoint (Vector3 left, Vector3 right, ECustomType typeLeft, ECustomType typeRight)
		{
			Left = left;
			Right = right;
			TypeLeft = typeLeft;
			TypeRight = typeRight;
		}

		/// <summary>
		/// Copies both positions and all eight widths; TypeLeft and TypeRight keep the default
		/// None.
		/// </summary>
		public TrackPoint (TrackPoint trackPoint) 
		{
			Left = trackPoint.Left;
			Right = trackPoint.Right;
			KerbLeft = trackPoint.KerbLeft;
			TarmacLeft = trackPoint.TarmacLeft;
			GravelLeft = trackPoint.GravelLeft;
			GrassLeft = trackPoint.GrassLeft;
			KerbRight = trackPoint.KerbRight;
			TarmacRight = trackPoint.TarmacRight;
			GravelRight = trackPoint.GravelRight;
			GrassRight = trackPoint.GrassRight;
		}

		public bool IsGarage
		{
			get
			{
				return TypeLeft == ECustomType.Garage || TypeRight == ECustomType.Garage;
			}
		}

		/// <summary>
		/// Requires both sides to carry their start-line types, whereas IsGarage needs just one
		/// side.
		/// </summary>
		public bool IsStartLine
		{
			get
			{
				return TypeLeft == ECustomType.StartLineLeft && TypeRight == ECustomType.StartLineRight;
			}
		}

		/// <summary>
		/// Unit vector across the track from left to right; GetPoint uses it to push edge points
		/// outward.
		/// </summary>
		public Vector3 Direction
		{
			get
			{
				return (Right - Left).normalized;
			}
		}

		/// <summary>
		/// A type outside the four cases changes nothing.
		/// </summary>
		public void SetRunoff(ETrackRunoffType type, bool isLeft, float value)
		{
			switch(type)
			{
				case ETrackRunoffType.Grass:
					if(isLeft) GrassLeft = value;
					else GrassRight = value;
					break;
					
				case ETrackRunoffType.Gravel:
					if(isLeft) GravelLeft = value;
					else GravelRight = value;
					break;
					
				case ETrackRunoffType.Kerb:
					if(isLeft) KerbLeft = value;
					else KerbRight = value;
					break;
					
				case ETrackRunoffType.Tarmac:
					if(isLeft) TarmacLeft = value;
					else TarmacRight = value;
					break;
			}
		}

		public float GetRunoff(ETrackRunoffType type, bool isLeft)
		{
			switch(type)
			{
				case ETrackRunoffType.Grass:
					return isLeft ? GrassLeft : GrassRight;
					
				case ETrackRunoffType.Gravel:
					return isLeft ? GravelLeft : GravelRight;
					
				case ETrackRunoffType.Kerb:
					return isLeft ? KerbLeft : KerbRight;
					
				case ETrackRunoffType.Tarmac:
					return isLeft ? TarmacLeft : TarmacRight;
			}

			return 0f;
		}

		/// <summary>
		/// Edge point pushed outward by that runoff width, in the track mesh's local space.
		/// </summary>
		public Vector3 GetRunoffPosition(ETrackRunoffType type, bool isLeft)
		{
			float runoff = GetRunoff(type, isLeft);
			return GetPoint(isLeft ? ETrackPointType.Left : ETrackPointType.Right, runoff);
		}

		public bool HasAnyRunoff(bool isLeft)
		{
			return GetRunoff(ETrackRunoffType.Grass, isLeft) > 0f
				|| GetRunoff(ETrackRunoffType.Gravel, isLeft) > 0f
				|| GetRunoff(ETrackRunoffType.Kerb, isLeft) > 0f
				|| GetRunoff(ETrackRunoffType.Tarmac, isLeft) > 0f;
		}

		/// <summary>
		/// Offsets push each edge away from the other. For example, with Left (0,0,0), Right
		/// (10,0,0) and offset 2, Left gives (-2,0,0) and Right gives (12,0,0). Mid ignores the
		/// offset, and an unknown type gives zero.
		/// </summary>
		public Vector3 GetPoint(ETrackPointType type, float offset = 0f)
		{
			switch(type)
			{
				case ETrackPointType.Left:
					return Left - (Mathf.Approximately(offset, 0) ? Vector3.zero : Direction * offset);
					
				case ETrackPointType.Mid:
					return Vector3.Lerp(Left, Right, 0.5f);
					
				case ETrackPointType.Right:
					return Right + (Mathf.Approximately(offset, 0) ? Vector3.zero : Direction * offset);
			}
			
			return Vector3.zero;
		}

	}
}
