// Stands in for Unity's meshes: the geometry set on a mesh is kept and read back (as copies, like Unity's).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Mesh : Object
	{
		internal Vector3[] vertexArray = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		Vector4[] tangentArray = new Vector4[0];
		Color[] colorArray = new Color[0];
		Vector2[][] uvArrays = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
		internal List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Bounds bounds;

		public IndexFormat indexFormat;

		static T[] Copy<T>(T[] array)
		{
			return array == null ? new T[0] : (T[])array.Clone();
		}

		public Vector3[] vertices
		{
			get { return Mesh.Copy(this.vertexArray); }
			set
			{
				this.vertexArray = Mesh.Copy(value);
				this.RecalculateBounds();
			}
		}

		public int vertexCount
		{
			get { return this.vertexArray.Length; }
		}

		public Vector3[] normals
		{
			get { return Mesh.Copy(this.normalArray); }
			set { this.normalArray = Mesh.Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return Mesh.Copy(this.tangentArray); }
			set { this.tangentArray = Mesh.Copy(value); }
		}

		public Color[] colors
		{
			get { return Mesh.Copy(this.colorArray); }
			set { this.colorArray = Mesh.Copy(value); }
		}

		public Vector2[] uv
		{
			get { return Mesh.Copy(this.uvArrays[0]); }
			set { this.uvArrays[0] = Mesh.Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return Mesh.Copy(this.uvArrays[1]); }
			set { this.uvArrays[1] = Mesh.Copy(value); }
		}

		public Vector2[] uv3
		{
			get { return Mesh.Copy(this.uvArrays[2]); }
			set { this.uvArrays[2] = Mesh.Copy(value); }
		}

		public Vector2[] uv4
		{
			get { return Mesh.Copy(this.uvArrays[3]); }
			set { this.uvArrays[3] = Mesh.Copy(value); }
		}

		public int subMeshCount
		{
			get { return this.subMeshes.Count; }
			set
			{
				while (this.subMeshes.Count > value && this.subMeshes.Count > 0)
					this.subMeshes.RemoveAt(this.subMeshes.Count - 1);
				while (this.subMeshes.Count < value)
					this.subMeshes.Add(new int[0]);
			}
		}

		// All sub-meshes' triangles one after another; setting them makes a single sub-mesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] indices in this.subMeshes)
					all.AddRange(indices);
				return all.ToArray();
			}
			set
			{
				this.subMeshes.Clear();
				this.subMeshes.Add(Mesh.Copy(value));
			}
		}

		public int[] GetTriangles(int submesh)
		{
			return Mesh.Copy(this.subMeshes[submesh]);
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (this.subMeshCount <= submesh)
				this.subMeshCount = submesh + 1;
			this.subMeshes[submesh] = Mesh.Copy(triangles);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			// The topology is ignored and the indices are kept as triangles; Unity keeps each
			// sub-mesh's topology.
			this.SetTriangles(indices, submesh);
			if (calculateBounds)
				this.RecalculateBounds();
		}

		// Out of range, Unity logs an error and answers 0; a blank placeholder mesh has one empty sub-mesh.
		public uint GetIndexStart(int submesh)
		{
			uint start = 0;
			for (int i = 0; i < submesh && i < this.subMeshes.Count; i++)
				start += (uint)this.subMeshes[i].Length;
			return start;
		}

		public uint GetIndexCount(int submesh)
		{
			return submesh < this.subMeshes.Count ? (uint)this.subMeshes[submesh].Length : 0u;
		}

		/// <summary>
		/// Always 0 in this stub; Unity returns the base vertex set with the sub-mesh's indices.
		/// </summary>
		public uint GetBaseVertex(int submesh)
		{
			return 0u;
		}

		public void RecalculateBounds()
		{
			if (this.vertexArray.Length == 0)
			{
				this.bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = this.vertexArray[0];
			Vector3 max = this.vertexArray[0];
			foreach (Vector3 v in this.vertexArray)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			this.bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void Clear()
		{
			this.vertexArray = new Vector3[0];
			this.normalArray = new Vector3[0];
			this.tangentArray = new Vector4[0];
			this.colorArray = new Color[0];
			this.uvArrays = new Vector2[][] { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
			this.subMeshes = new List<int[]> { new int[0] };
			this.bounds = new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		Points = 5
	}
}
