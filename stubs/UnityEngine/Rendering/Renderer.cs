// Stands in for Unity's renderers and mesh filters: they keep their materials, meshes and settings and draw nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] materialArray = new Material[0];
		bool instanced;

		public bool enabled = true;
		public bool receiveShadows = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public MotionVectorGenerationMode motionVectorGenerationMode;
		public LightProbeUsage lightProbeUsage;
		public string sortingLayerName = "Default";
		public int sortingOrder;

		public Material[] sharedMaterials
		{
			get { return (Material[])this.materialArray.Clone(); }
			set
			{
				this.materialArray = value == null ? new Material[0] : (Material[])value.Clone();
				this.instanced = false;
			}
		}

		public Material sharedMaterial
		{
			get { return this.materialArray.Length > 0 ? this.materialArray[0] : null; }
			set
			{
				if (this.materialArray.Length == 0)
					this.materialArray = new Material[1];
				this.materialArray[0] = value;
				this.instanced = false;
			}
		}

		// The renderer's own copy of its first material, made on first use as Unity does.
		public Material material
		{
			get
			{
				if (!this.instanced && this.sharedMaterial != null)
				{
					Material copy = new Material(this.sharedMaterial);
					copy.name = this.sharedMaterial.name + " (Instance)";
					this.materialArray[0] = copy;
					this.instanced = true;
				}
				return this.sharedMaterial;
			}
			set { this.sharedMaterial = value; }
		}

		internal virtual Mesh BoundsMesh
		{
			get
			{
				MeshFilter filter = this.GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}

		// The world-space box around the mesh.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = this.BoundsMesh;
				if (mesh == null)
					return new Bounds(this.transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
					Vector3 p = this.transform.TransformPoint(corner);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		internal override Mesh BoundsMesh
		{
			get { return this.sharedMesh; }
		}

		// The mesh in its current pose; nothing animates it here, so its rest pose.
		public void BakeMesh(Mesh mesh)
		{
			mesh.Clear();
			if (this.sharedMesh == null)
				return;
			mesh.vertices = this.sharedMesh.vertices;
			mesh.normals = this.sharedMesh.normals;
			mesh.tangents = this.sharedMesh.tangents;
			mesh.colors = this.sharedMesh.colors;
			mesh.uv = this.sharedMesh.uv;
			mesh.uv2 = this.sharedMesh.uv2;
			mesh.subMeshCount = this.sharedMesh.subMeshCount;
			for (int i = 0; i < this.sharedMesh.subMeshCount; i++)
				mesh.SetTriangles(this.sharedMesh.GetTriangles(i), i);
		}
	}

	public class LineRenderer : Renderer
	{
		// A new line renderer has two points, as in Unity.
		Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

		public float startWidth = 1f;
		public float endWidth = 1f;
		public float widthMultiplier = 1f;
		public bool useWorldSpace = true;
		public LineTextureMode textureMode;

		public int positionCount
		{
			get { return this.positions.Length; }
			set { Array.Resize(ref this.positions, Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			this.positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
		}
	}

	public class TrailRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		Mesh meshShared;
		bool instanced;

		public Mesh sharedMesh
		{
			get { return this.meshShared; }
			set
			{
				this.meshShared = value;
				this.instanced = false;
			}
		}

		// The filter's own copy of its mesh, made on first use as Unity does.
		public Mesh mesh
		{
			get
			{
				if (!this.instanced && this.sharedMesh != null)
				{
					this.meshShared = Object.Instantiate(this.meshShared);
					this.instanced = true;
				}
				return this.sharedMesh;
			}
			set
			{
				this.meshShared = value;
				this.instanced = true;
			}
		}
	}

	public enum LineTextureMode
	{
		Stretch = 0,
		Tile = 1
	}

	public enum MotionVectorGenerationMode
	{
		Camera = 0,
		Object = 1,
		ForceNoMotion = 2
	}
}
