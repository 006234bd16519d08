/*
 * Draws a flat aiming quad whose base sits at a center point and which points toward a target and
 * stretches to it, capped at maxLength. Awake builds the mesh once, and each Set call moves and
 * rotates the transform and rebuilds the vertices and UVs.
 */
using System;
using UnityEngine;

public class SkillshotAimMesh : MonoBehaviour, ISkillShot
{
	private Mesh mMesh = null;
	private Vector3[] mVerts = null;
	private Vector2[] mUVs = null;

	/// <summary>
	/// This is a half-width: the quad spans from -width to +width, so the default quad is 0.4 wide.
	/// </summary>
	public float width  = 0.2f;
	private float length = 1f;
	public float tileLength = 1f;
	public float maxLength = 2f;

	public Transform cachedTransform { get; private set; }	// the transform attached to this GameObject
	public GameObject caster { get; set; }
	public int sourceLevel { get; set; }

	private void CreateMesh()
	{
		// Create the mesh
		mMesh = new Mesh();
		mMesh.name = "SkillshotAimMesh";
		mVerts = new Vector3[4];
		mUVs = new Vector2[4];
		UpdateMesh();
		// Triangles are assigned only after UpdateMesh has filled the four vertices they index.
		mMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		mMesh.RecalculateNormals();
		mMesh.RecalculateBounds();
		this.gameObject.GetComponent<MeshFilter>().mesh = mMesh;

		MeshRenderer mr = this.gameObject.GetComponent<MeshRenderer>();
		mr.sortingLayerName = "Level";
		mr.sortingOrder = 100;
	}

	private void UpdateMesh()
	{
		mVerts = new Vector3[] {
			new Vector3( -width, length, 0 ),
			new Vector3( width, length, 0 ),
			new Vector3( width, 0, 0 ),
			new Vector3( -width, 0, 0 )
		};
		mMesh.vertices = mVerts;

		// The v coordinate runs up to length / tileLength, so a length of 1.5 with tileLength 1
		// gives v from 0 to 1.5.
		mUVs = new Vector2[] {
			new Vector2( 0, length / tileLength ),
			new Vector2( 1, length / tileLength ),
			new Vector2( 1, 0 ),
			new Vector2( 0, 0 )
		};
		mMesh.uv = mUVs;
	}

	private void Awake()
	{
		cachedTransform 	= transform;
		CreateMesh();
	}

	// Use this for initialization
	private void Start()
	{
	}

	public void Set( Vector2 center, Vector2 target )
	{
		Vector3 newPos = (Vector3)center;
		newPos.z = cachedTransform.position.z;
		cachedTransform.position = newPos;

		Vector2 vectorToTarget = ( target - center );
		vectorToTarget.Normalize();
		// This is the angle that turns local +Y onto the target direction. A target straight to
		// the right, (1, 0), gives atan2(-1, 0) = -90 degrees.
		float angle = Mathf.Atan2( -vectorToTarget.x, vectorToTarget.y ) * Mathf.Rad2Deg;
		cachedTransform.rotation = Quaternion.Euler( 0, 0, angle );

		length = ( target - center ).magnitude;
		length = Mathf.Min( length, maxLength );

		UpdateMesh();
	}

	// Update is called once per frame
	private void Update()
	{
	}
}
