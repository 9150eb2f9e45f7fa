/*
 * Builds Unity meshes made of many identical unit quads stacked at the origin. Each quad faces +Z
 * and carries full 0..1 UVs. Init fills eight static properties through the two GenerateNew
 * overloads, and Free destroys those meshes and clears the references. Init must therefore run
 * before any property is read, and Free only once the meshes are no longer used. The two-argument
 * overload adds a strip of vertex pairs after the quads.
 */
using System;
using UnityEngine;

public static class ParticleMesh
{
	/// <summary>
	/// The mk_ meshes hold only quads, and the suffix is the quad count: mk_20 has 80 vertices and
	/// 120 triangle indices.
	/// </summary>
	public static Mesh mk_20
	{
		get;
		private set;
	}

	public static Mesh mk_50
	{
		get;
		private set;
	}

	public static Mesh mk_100
	{
		get;
		private set;
	}

	public static Mesh mk_200
	{
		get;
		private set;
	}

	public static Mesh mk_500
	{
		get;
		private set;
	}

	public static Mesh mk_1000
	{
		get;
		private set;
	}

	/// <summary>
	/// The pt_ suffix is the sum of both GenerateNew arguments: pt_128 is 64 quads plus 64 strip
	/// pairs, and pt_200 is 100 plus 100.
	/// </summary>
	public static Mesh pt_128
	{
		get;
		private set;
	}

	public static Mesh pt_200
	{
		get;
		private set;
	}

	public static void Init()
	{
		ParticleMesh.mk_20 = ParticleMesh.GenerateNew(20);
		ParticleMesh.mk_50 = ParticleMesh.GenerateNew(50);
		ParticleMesh.mk_100 = ParticleMesh.GenerateNew(100);
		ParticleMesh.mk_200 = ParticleMesh.GenerateNew(200);
		ParticleMesh.mk_500 = ParticleMesh.GenerateNew(500);
		ParticleMesh.mk_1000 = ParticleMesh.GenerateNew(1000);
		ParticleMesh.pt_128 = ParticleMesh.GenerateNew(64, 64);
		ParticleMesh.pt_200 = ParticleMesh.GenerateNew(100, 100);
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, and the properties are nulled so later
	/// reads see null rather than a destroyed mesh.
	/// </summary>
	public static void Free()
	{
		UnityEngine.Object.Destroy(ParticleMesh.mk_20);
		UnityEngine.Object.Destroy(ParticleMesh.mk_50);
		UnityEngine.Object.Destroy(ParticleMesh.mk_100);
		UnityEngine.Object.Destroy(ParticleMesh.mk_200);
		UnityEngine.Object.Destroy(ParticleMesh.mk_500);
		UnityEngine.Object.Destroy(ParticleMesh.mk_1000);
		UnityEngine.Object.Destroy(ParticleMesh.pt_128);
		UnityEngine.Object.Destroy(ParticleMesh.pt_200);
		ParticleMesh.mk_20 = null;
		ParticleMesh.mk_50 = null;
		ParticleMesh.mk_100 = null;
		ParticleMesh.mk_200 = null;
		ParticleMesh.mk_500 = null;
		ParticleMesh.mk_1000 = null;
		ParticleMesh.pt_128 = null;
		ParticleMesh.pt_200 = null;
	}

	public static Mesh GenerateNew(int particle_count)
	{
		// Particle i owns vertices 4i..4i+3, ordered bottom-left, bottom-right, top-right,
		// top-left; every quad shares the same corners.
		Vector3[] array = new Vector3[particle_count * 4];
		for (int num = 0; num < particle_count; num++)
		{
			array[4 * num] = new Vector3(-0.5f, -0.5f, 0f);
			array[4 * num + 1] = new Vector3(0.5f, -0.5f, 0f);
			array[4 * num + 2] = new Vector3(0.5f, 0.5f, 0f);
			array[4 * num + 3] = new Vector3(-0.5f, 0.5f, 0f);
		}
		Vector3[] array2 = new Vector3[particle_count * 4];
		for (int num2 = 0; num2 < particle_count; num2++)
		{
			array2[4 * num2] = new Vector3(0f, 0f, 1f);
			array2[4 * num2 + 1] = new Vector3(0f, 0f, 1f);
			array2[4 * num2 + 2] = new Vector3(0f, 0f, 1f);
			array2[4 * num2 + 3] = new Vector3(0f, 0f, 1f);
		}
		Vector2[] array3 = new Vector2[particle_count * 4];
		for (int num3 = 0; num3 < particle_count; num3++)
		{
			array3[4 * num3] = new Vector2(0f, 0f);
			array3[4 * num3 + 1] = new Vector2(1f, 0f);
			array3[4 * num3 + 2] = new Vector2(1f, 1f);
			array3[4 * num3 + 3] = new Vector2(0f, 1f);
		}
		// Each quad gets two triangles, offsets 0-3-2 and 2-1-0 from 4i; this winding decides
		// which side of the quad is rendered.
		int[] array4 = new int[particle_count * 6];
		for (int num4 = 0; num4 < particle_count; num4++)
		{
			array4[6 * num4] = 4 * num4;
			array4[6 * num4 + 1] = 4 * num4 + 3;
			array4[6 * num4 + 2] = 4 * num4 + 2;
			array4[6 * num4 + 3] = 4 * num4 + 2;
			array4[6 * num4 + 4] = 4 * num4 + 1;
			array4[6 * num4 + 5] = 4 * num4;
		}
		return new Mesh
		{
			vertices = array,
			normals = array2,
			uv = array3,
			triangles = array4
		};
	}

	public static Mesh GenerateNew(int particle_count, int segment_count)
	{
		// For (64,64) this gives 256 quad vertices plus 128 strip vertices, 384 in all; num2 is
		// the index where the strip starts.
		int num = particle_count * 4 + segment_count * 2;
		int num2 = particle_count * 4;
		Vector3[] array = new Vector3[num];
		for (int i = 0; i < particle_count; i++)
		{
			array[4 * i] = new Vector3(-0.5f, -0.5f, 0f);
			array[4 * i + 1] = new Vector3(0.5f, -0.5f, 0f);
			array[4 * i + 2] = new Vector3(0.5f, 0.5f, 0f);
			array[4 * i + 3] = new Vector3(-0.5f, 0.5f, 0f);
		}
		for (int j = 0; j < segment_count; j++)
		{
			// Pair j lies at x = j and spans y from -0.5 to 0.5, so the strip runs segment_count-1
			// units along X.
			array[num2 + 2 * j] = new Vector3(j, -0.5f, 0f);
			array[num2 + 2 * j + 1] = new Vector3(j, 0.5f, 0f);
		}
		Vector3[] array2 = new Vector3[num];
		for (int k = 0; k < num; k++)
		{
			array2[k] = new Vector3(0f, 0f, 1f);
		}
		Vector2[] array3 = new Vector2[num];
		for (int l = 0; l < particle_count; l++)
		{
			array3[4 * l] = new Vector2(0f, 0f);
			array3[4 * l + 1] = new Vector2(1f, 0f);
			array3[4 * l + 2] = new Vector2(1f, 1f);
			array3[4 * l + 3] = new Vector2(0f, 1f);
		}
		for (int m = 0; m < segment_count; m++)
		{
			// U grows by one per pair, so each strip segment spans one full texture width.
			array3[num2 + 2 * m] = new Vector2(m, 0f);
			array3[num2 + 2 * m + 1] = new Vector2(m, 1f);
		}
		// The strip needs segment_count-1 quads between consecutive pairs: for (64,64) that is 384
		// + 378 = 762 indices.
		int[] array4 = new int[particle_count * 6 + (segment_count - 1) * 6];
		for (int n = 0; n < particle_count; n++)
		{
			array4[6 * n] = 4 * n;
			array4[6 * n + 1] = 4 * n + 3;
			array4[6 * n + 2] = 4 * n + 2;
			array4[6 * n + 3] = 4 * n + 2;
			array4[6 * n + 4] = 4 * n + 1;
			array4[6 * n + 5] = 4 * n;
		}
		int num3 = 6 * particle_count;
		for (int num4 = 0; num4 < segment_count - 1; num4++)
		{
			// Strip quad j joins pair j (bottom 2j, top 2j+1) to pair j+1 (2j+2, 2j+3). It uses
			// the same bottom, top, top and top, bottom, bottom pattern as the particle quads.
			array4[num3 + 6 * num4] = num2 + 2 * num4;
			array4[num3 + 6 * num4 + 1] = num2 + 2 * num4 + 1;
			array4[num3 + 6 * num4 + 2] = num2 + 2 * num4 + 3;
			array4[num3 + 6 * num4 + 3] = num2 + 2 * num4 + 3;
			array4[num3 + 6 * num4 + 4] = num2 + 2 * num4 + 2;
			array4[num3 + 6 * num4 + 5] = num2 + 2 * num4;
		}
		return new Mesh
		{
			vertices = array,
			normals = array2,
			uv = array3,
			triangles = array4
		};
	}
}
