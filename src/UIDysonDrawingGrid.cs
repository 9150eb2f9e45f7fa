/*
 * Builds a scalable grid sphere for the Dyson editor. It turns a loaded mesh into unique edge
 * segments and draws them with GL lines after the camera renders. Lines fade by facing, by
 * distance to the cursor snap point and by latitude limit. It also snaps or casts view rays onto
 * the grid. All geometry is kept in unit space: radius scales the transform, RaySnap divides ray
 * origins by it, and drawing multiplies vertices by it. InitLineSegs must run before drawing or
 * mesh snapping, because it fills linesegs, vertices and indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDysonDrawingGrid : MonoBehaviour
{
	public float radius
	{
		get
		{
			return this._radius;
		}
		set
		{
			this._radius = value;
			// Uniform scale, so unit-space mesh vertices land at this radius.
			base.transform.localScale = Vector3.one * this.radius;
		}
	}

	public double realRadius
	{
		get
		{
			// realRadius and radius differ by 0.00025: a realRadius of 4000 gives a radius of 1.
			return this._radius / 0.00025;
		}
		set
		{
			this.radius = (float)(value * 0.00025);
		}
	}
	public void Awake()
	{
		// Each grid gets its own material copy, so the SetFloat calls below do not change the
		// shared asset.
		sr.sharedMaterial = srmat = Instantiate(sr.sharedMaterial);
	}

	private void LateUpdate()
	{
		this.srmat.SetFloat("_Latitude", GameMain.history.dysonNodeLatitude);

		this.srmat.SetFloat("_Highlight", this.highlight ? 1 : 0);
		// Highlight lasts one frame; it must be set again each frame to stay lit.
		this.highlight = false;
	}

	public void InitLineSegs()
	{
		MeshData meshData = MeshData.LoadFromResource(UIDysonDrawingGrid.grid_path_pre + this.meshName);
		Mesh mesh = new Mesh();
		meshData.FillMesh(mesh);
		meshData.Free();
		this.meshFilter.mesh = mesh;
		// Edge segments are built only with a mesh collider; otherwise linesegs is null and the
		// count is 0, so nothing is drawn.
		if (this.mcl != null)
		{
			this._tmp_hash = new HashSet<int>();
			this.mcl.sharedMesh = mesh;
			Mesh sharedMesh = this.mcl.sharedMesh;
			Vector3[] vertices = sharedMesh.vertices;
			int[] triangles = sharedMesh.triangles;
			Color[] colors = sharedMesh.colors;
			this.vertices = vertices;
			this.indices = triangles;
			// Each triangle index yields at most one edge with two endpoints, so twice the index
			// count always fits.
			this.linesegs = new Vector3[triangles.Length * 2];
			this.lineWeights = new float[triangles.Length * 2];
			this.lineseg_cnt = 0;
			for (int i = 0; i < triangles.Length; i++)
			{
				// This is the next corner of the same triangle, wrapping around: i=4 gives 3+2=5,
				// and i=5 gives 3+0=3.
				var v = i / 3 * 3 + (i + 1) % 3;
				int num = triangles[i];
				int num2 = triangles[v];
				if (num2 < num)
				{
					int num3 = num;
					num = num2;
					num2 = num3;
				}
				// Ordering the ends first gives a shared edge one key from either triangle: ends 5
				// and 2 give 2<<16|5 = 131077. Keys stay distinct while indices are below 65536.
				int num4 = num << 16 | num2;
				if (!this._tmp_hash.Contains(num4))
				{
					this._tmp_hash.Add(num4);
					Vector3 v2 = vertices[num];
					Vector3 v3 = vertices[num2];
					// The line weight is the smaller red channel of the two end colors.
					float num5 = Mathf.Min(colors[num].r, colors[num2].r);

					if (this.isGraticule)
					{
						// For graticule meshes, an edge that changes y is kept only if its
						// horizontal directions differ by at most 0.5 degrees. Level edges and
						// edges along one longitude pass; diagonals are dropped. A dropped edge is
						// already hashed, so its twin is dropped too.
						if (Mathf.Abs((v3 - v2).y) > 0.001f)
						{
							Vector3 from = v2;
							Vector3 to = v3;
							from.y = 0;
							to.y = 0;
							if (Mathf.Abs(Vector3.Angle(from, to)) > 0.5f)
							{
								continue;
							}
						}
					}

					this.linesegs[this.lineseg_cnt * 2] = v2;
					this.linesegs[this.lineseg_cnt * 2 + 1] = v3;
					this.lineWeights[this.lineseg_cnt * 2] = num5;
					this.lineWeights[this.lineseg_cnt * 2 + 1] = num5;
					this.lineseg_cnt++;
				}
			}
			this._tmp_hash.Clear();
			this._tmp_hash = null;
			return;
		}
		this.linesegs = null;
		this.lineseg_cnt = 0;
	}

	public void OnCameraPostRender(Camera cam, Quaternion rotation)
	{
		Vector3 zero = Vector3.zero;
		// Snap point in unit space; light lines fade around it below.
		this.RaySnap(cam.ScreenPointToRay(Input.mousePosition), out zero);
		DebugUtils.DebugDrawPoint(zero * this.radius, 0.01f, Color.white);
		Vector3 rhs = cam.transform.localPosition;
		// Moves the camera position into the grid's unrotated unit space, where linesegs live.
		rhs /= this.radius;
		rhs = Maths.QInvRotate(rotation, rhs);
		if (this.lineseg_cnt > 0)
		{
			Color c = this.gridColor;
			Color c2 = this.limitColor;
			// Sine of the latitude limit, capped at 90 degrees: 30 gives about sin(30.5°) ≈ 0.507.
			// Segments with an end beyond ±that y use limitColor.
			float num = Mathf.Sin(Mathf.Min(90f, GameMain.history.dysonNodeLatitude + 0.49999f) * 0.017453292f) + 0.0001f;
			GL.PushMatrix();
			GL.MultMatrix(Matrix4x4.Rotate(rotation));
			if (this.glmat.SetPass(0))
			{
				GL.Begin(GL.LINES);
				for (int i = 0; i < this.lineseg_cnt; i++)
				{
					int num2 = i * 2;
					float num3 = 0f;
					if (this.lineWeights[num2] <= 0.5f)
					{
						Vector3 vector = this.linesegs[num2] - zero;
						// Light lines (weight ≤ 0.5) fade with squared distance d² from the snap
						// point: d² = 0.1 gives 0.6, and d² ≥ 0.2 is skipped. Heavier lines use 1.
						num3 = (0.2f - (vector.x * vector.x + vector.y * vector.y + vector.z * vector.z)) * 6f;
						if (num3 < 0f)
						{
							continue;
						}
					}
					else
					{
						num3 = 1f;
					}
					Vector3 vector2 = rhs - this.linesegs[num2];
					// The dot product of camera offset and point is positive on the camera-facing
					// side; the 0.1 bias keeps lines near the rim. Negative values are skipped and
					// values above 1 are clamped.
					float num4 = vector2.x * this.linesegs[num2].x + vector2.y * this.linesegs[num2].y + vector2.z * this.linesegs[num2].z + 0.1f;
					if (num4 >= 0f)
					{
						if (num4 > 1f)
						{
							num4 = 1f;
						}
						float y = this.linesegs[num2].y;
						float y2 = this.linesegs[num2 + 1].y;
						if (y < -num || y > num || y2 < -num || y2 > num)
						{
							// Alpha is weight × facing × fade²: with 1, 1 and 0.6 it is 0.36.
							c2.a = this.lineWeights[num2] * num4 * num3 * num3;
							GL.Color(c2);
							GL.Vertex3(this.linesegs[num2].x * this._radius, y * this._radius, this.linesegs[num2].z * this._radius);
							GL.Vertex3(this.linesegs[num2 + 1].x * this._radius, y2 * this._radius, this.linesegs[num2 + 1].z * this._radius);
						}
						else
						{
							c.a = this.lineWeights[num2] * num4 * num3 * num3;
							GL.Color(c);
							GL.Vertex3(this.linesegs[num2].x * this._radius, y * this._radius, this.linesegs[num2].z * this._radius);
							GL.Vertex3(this.linesegs[num2 + 1].x * this._radius, y2 * this._radius, this.linesegs[num2 + 1].z * this._radius);
						}
					}
				}
				GL.End();
			}
			GL.PopMatrix();
		}
	}

	/// <summary>
	/// A sphere collider takes precedence: its hit is normalized onto the unit sphere. A mesh hit
	/// snaps to the corner with the largest barycentric weight, and ties go to the earlier corner.
	/// triIdx stays -1 unless the mesh is hit.
	/// </summary>
	public bool RaySnap(Ray lookRay, out Vector3 snap, out int triIdx)
	{
		lookRay.origin /= this.radius;
		snap = Vector3.zero;
		triIdx = -1;
		if (this.scl != null)
		{
			RaycastHit raycastHit;
			bool flag = this.scl.Raycast(lookRay, out raycastHit, 200f);
			if (flag)
			{
				snap = base.transform.InverseTransformPoint(raycastHit.point);
				snap.Normalize();
			}
			return flag;
		}
		if (this.mcl != null)
		{
			RaycastHit raycastHit;
			bool flag2 = this.mcl.Raycast(lookRay, out raycastHit, 200f);
			if (flag2)
			{
				Vector3 barycentricCoordinate = raycastHit.barycentricCoordinate;
				int triangleIndex = raycastHit.triangleIndex;
				if (barycentricCoordinate.x >= barycentricCoordinate.y && barycentricCoordinate.x >= barycentricCoordinate.z)
				{
					snap = this.vertices[this.indices[triangleIndex * 3]];
				}
				else if (barycentricCoordinate.y > barycentricCoordinate.x && barycentricCoordinate.y >= barycentricCoordinate.z)
				{
					snap = this.vertices[this.indices[triangleIndex * 3 + 1]];
				}
				else
				{
					snap = this.vertices[this.indices[triangleIndex * 3 + 2]];
				}
				triIdx = triangleIndex;
			}
			return flag2;
		}
		return false;
	}

	/// <summary>
	/// Same snapping as the overload above, without the triangle index.
	/// </summary>
	public bool RaySnap(Ray lookRay, out Vector3 snap)
	{
		lookRay.origin /= this.radius;
		snap = Vector3.zero;
		if (this.scl != null)
		{
			RaycastHit raycastHit;
			bool flag = this.scl.Raycast(lookRay, out raycastHit, 200f);
			if (flag)
			{
				snap = base.transform.InverseTransformPoint(raycastHit.point);
				snap.Normalize();
			}
			return flag;
		}
		if (this.mcl != null)
		{
			RaycastHit raycastHit;
			bool flag2 = this.mcl.Raycast(lookRay, out raycastHit, 200f);
			if (flag2)
			{
				Vector3 barycentricCoordinate = raycastHit.barycentricCoordinate;
				int triangleIndex = raycastHit.triangleIndex;
				if (barycentricCoordinate.x >= barycentricCoordinate.y && barycentricCoordinate.x >= barycentricCoordinate.z)
				{
					snap = this.vertices[this.indices[triangleIndex * 3]];
					return flag2;
				}
				if (barycentricCoordinate.y > barycentricCoordinate.x && barycentricCoordinate.y >= barycentricCoordinate.z)
				{
					snap = this.vertices[this.indices[triangleIndex * 3 + 1]];
					return flag2;
				}
				snap = this.vertices[this.indices[triangleIndex * 3 + 2]];
			}
			return flag2;
		}
		return false;
	}

	public bool RayCast(Ray lookRay, Quaternion rotation, float layerRadius, out Vector3 castPoint, bool front = true)
	{
		// An analytic sphere test at layerRadius × 0.00025 around the origin, without colliders.
		float radius = (float)(layerRadius * 0.00025);
		castPoint = Vector3.zero;
		if (front)
		{
			RCHCPU rchcpu;
			bool flag = Phys.RayCastSphere(lookRay.origin, lookRay.direction, 200f, Vector3.zero, radius, out rchcpu);
			// A zero hit distance counts as a miss.
			if (rchcpu.dist == 0f)
			{
				flag = false;
			}
			if (flag)
			{
				// Rotates the hit into the grid's frame and normalizes it to a unit direction.
				castPoint = Quaternion.Inverse(rotation) * rchcpu.point;
				castPoint.Normalize();
			}
			return flag;
		}
		RCHCPU rchcpu2;
		// For the back face, the cast starts 100 along the ray and runs backward, so it hits the
		// far side of the sphere first.
		bool flag2 = Phys.RayCastSphere(lookRay.GetPoint(100f), -lookRay.direction, 100f, Vector3.zero, radius, out rchcpu2);
		if (rchcpu2.dist == 0f)
		{
			flag2 = false;
		}
		if (flag2)
		{
			castPoint = Quaternion.Inverse(rotation) * rchcpu2.point;
			castPoint.Normalize();
		}
		return flag2;
	}

	private void OnEnable()
	{
		// The collider objects are shown and hidden together with the grid.
		if (this.scl != null)
		{
			this.scl.gameObject.SetActive(true);
		}
		if (this.mcl != null)
		{
			this.mcl.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		if (this.scl != null)
		{
			this.scl.gameObject.SetActive(false);
		}
		if (this.mcl != null)
		{
			this.mcl.gameObject.SetActive(false);
		}
	}

	public MeshFilter meshFilter;

	public Renderer sr;

	public SphereCollider scl;

	public MeshCollider mcl;

	public string meshName;

	public bool isGraticule;

	[NonSerialized]
	public bool highlight;

	private float _radius;

	public Color gridColor = Color.white;

	public Color limitColor = Color.white;

	public Material srmat;

	public Material glmat;

	private Vector3[] linesegs;

	private float[] lineWeights;

	private int lineseg_cnt;

	private HashSet<int> _tmp_hash;

	private Vector3[] vertices;

	private int[] indices;

	/// <summary>
	/// Prefix joined with meshName to find the resource in InitLineSegs.
	/// </summary>
	public static string grid_path_pre = "Dyson Sphere/MeshDatas/dyson-grid-";
}
