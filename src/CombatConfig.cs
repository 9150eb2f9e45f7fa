/*
 * Holds combat asset references and tuning numbers as a ScriptableObject, and at runtime generates
 * the simple meshes that projectile, laser, trail and skill-hit descriptors receive.
 * BuildProcedureMeshes caches the AT field physics mesh's vertex and index arrays. It then builds
 * quads, a ten-quad cluster, a strip and a disc in code, writes each into the meshProcedured slot
 * of matching RenderableObjectDesc fields, and hands other descriptors shared ParticleMesh meshes
 * instead. Each mesh it creates is recorded in procedureMeshes, which DestoryProcedureMeshes walks
 * to destroy them. Build has to run before any descriptor's meshProcedured is used, and each build
 * starts a new list, so the previous set should be destroyed first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatConfig : ScriptableObject
{
	[Header("Planet AT Field")]
	public Mesh planetATFieldPhysicsMesh;
	/// <summary>
	/// Filled by BuildProcedureMeshes; NonSerialized keeps these arrays out of the saved asset, so
	/// they stay null until that method runs.
	/// </summary>
	[NonSerialized]
	public Vector3[] planetATFieldPhysicsVerts;
	[NonSerialized]
	public int[] planetATFieldPhysicsIndices;
	public ComputeShader planetATFieldGenerateShader;

	public Mesh planetATFieldDisplayMesh;
	public Material planetATFieldDisplayMat;

	[Header("Dark Fog Space")]
	public AnimationCurve DFSpaceHiveGrowthCurve;
	public float TinderTriggerGrowth = 0.9f;
	public int RelaySpMatter = 5;
	public int RelaySpEnergy = 1000;
	public int TinderSpMatter = 18;
	public int TinderSpEnergy = 1800;

	[Header("GPU Batching")]
	public Material[] dfCarrierUIMats;
	public Mesh dfCarrierUIMesh;

	[Header("Pool Renderers")]
	public RenderableObjectDesc[] spaceLancerFormationDescs;
	public RenderableObjectDesc[] spaceHumpbackFormationDescs;
	public RenderableObjectDesc[] spaceFortressFormationDescs;

	public RenderableObjectDesc spaceLancerFormationUIDesc;
	public RenderableObjectDesc spaceHumpbackFormationUIDesc;
	public RenderableObjectDesc spaceFortressFormationUIDesc;

	public ComputeShader spaceLancerFormationCulling;
	public ComputeShader spaceHumpbackFormationCulling;
	public ComputeShader spaceFortressFormationCulling;

	public RenderableObjectDesc[] groundRaiderFormationDescs;
	public RenderableObjectDesc[] groundRangerFormationDescs;
	public RenderableObjectDesc[] groundGuardianFormationDescs;

	public ComputeShader groundRaiderFormationCulling;
	public ComputeShader groundRangerFormationCulling;
	public ComputeShader groundGuardianFormationCulling;

	public ComputeShader spaceAntCulling;
	public ComputeShader groundTruckCulling;

	/// <summary>
	/// Apart from turretMissileDesc and mechaMissileDesc, which BuildProcedureMeshes leaves as they
	/// are, each descriptor from here down gets meshProcedured set there, either to a mesh
	/// generated in code or to a shared ParticleMesh mesh.
	/// </summary>
	public RenderableObjectDesc localGeneralProjectileDesc;
	public RenderableObjectDesc localLaserContinuousDesc;
	public RenderableObjectDesc localLaserOneShotDesc;

	public RenderableObjectDesc generalMissileDesc;
	public RenderableObjectDesc generalProjectileDesc;
	public RenderableObjectDesc spaceLaserOneShotDesc;
	public RenderableObjectDesc spaceLaserSweepDesc;
	public RenderableObjectDesc raiderLaserDesc;
	public RenderableObjectDesc rangerPlasmaDesc;
	public RenderableObjectDesc guardianPlasmaDesc;
	public RenderableObjectDesc fighterLaserDesc;
	public RenderableObjectDesc fighterPlasmaDesc;
	public RenderableObjectDesc fighterShieldPlasmaDesc;
	public RenderableObjectDesc turretLaserContinuousDesc;
	public RenderableObjectDesc turretGaussGeneralDesc;
	public RenderableObjectDesc turretPlasmaDesc;
	public RenderableObjectDesc turretMissileDesc;
	public RenderableObjectDesc turretMissileTrailDesc;
	public RenderableObjectDesc dfgTowerPlasmaDesc;
	public RenderableObjectDesc dfgTowerLaserDesc;
	public RenderableObjectDesc dfsTowerPlasmaDesc;
	public RenderableObjectDesc dfsTowerLaserOneShotDesc;
	public RenderableObjectDesc lancerPlasmaDesc;
	public RenderableObjectDesc lancerLaserOneShotDesc;
	public RenderableObjectDesc lancerLaserSweepDesc;
	public RenderableObjectDesc humpbackProjectileDesc;
	public RenderableObjectDesc warshipTypeFLaserDesc;
	public RenderableObjectDesc warshipTypeFPlasmaDesc;
	public RenderableObjectDesc warshipTypeAPlasmaDesc;
	public RenderableObjectDesc mechaLocalGaussProjectileDesc;
	public RenderableObjectDesc mechaSpaceGaussProjectileDesc;
	public RenderableObjectDesc mechaLocalLaserDesc;
	public RenderableObjectDesc mechaSpaceLaserDesc;
	public RenderableObjectDesc mechaPlasmaDesc;
	public RenderableObjectDesc mechaMissileDesc;
	public RenderableObjectDesc mechaMissileTrailDesc;
	public RenderableObjectDesc[] skillHitDescs;

	[Header("Mecha")]
	public ParticleSystem vfxMechaExplosionPrefab;
	public ParticleSystem vfxMechaRespawnPrefab;
	public ParticleSystem vfxMechaPartBurningPrefab;
	public FleetGroupDesc mechaGroundFleetGroupDesc;
	public FleetGroupDesc mechaSpaceFleetGroupDesc;

	/// <summary>
	/// Every mesh created by BuildProcedureMeshes is added here so DestoryProcedureMeshes can
	/// destroy it; ParticleMesh meshes are assigned to descriptors but never added.
	/// </summary>
	[NonSerialized]
	public List<Mesh> procedureMeshes;

	/// <summary>
	/// Steps run in a fixed order: cache the physics arrays, start a new list, then build each
	/// mesh, add it to the list and assign it; the skill-hit defaults come last so they only fill
	/// slots the earlier lines left empty.
	/// </summary>
	public void BuildProcedureMeshes()
	{
		planetATFieldPhysicsVerts = planetATFieldPhysicsMesh.vertices;
		planetATFieldPhysicsIndices = planetATFieldPhysicsMesh.triangles;

		// A new list replaces any earlier one, so meshes from a previous build that was not
		// followed by DestoryProcedureMeshes are no longer reachable from here.
		procedureMeshes = new List<Mesh>();

		// Unit quad in the YZ plane: y runs from 0.5 to -0.5 and z from 0.05 back to -0.95, so it
		// stretches 1 unit behind the origin with a 0.05 lip in front; u follows z (0 at the
		// front, 1 at the back) and v follows y (1 at the top).
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[4]
		{
			new Vector3(0,  0.5f,  0.05f),
			new Vector3(0, -0.5f,  0.05f),
			new Vector3(0, -0.5f, -0.95f),
			new Vector3(0,  0.5f, -0.95f),
		};
		mesh.normals = new Vector3[4]
		{
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
		};
		mesh.uv = new Vector2[4]
		{
			new Vector2(0, 1f),
			new Vector2(0, 0),
			new Vector2(1f, 0),
			new Vector2(1f, 1f),
		};
		mesh.SetTriangles(new int[6] { 0, 1, 2, 2, 3, 0 }, 0);
		procedureMeshes.Add(mesh);
		// This one quad instance is shared by all the descriptors below; each assignment is
		// guarded by the descriptor's bool conversion, so a descriptor that tests false keeps its
		// current meshProcedured.
		if((bool)localGeneralProjectileDesc)
			localGeneralProjectileDesc.meshProcedured = mesh;
		if((bool)generalMissileDesc)
			generalMissileDesc.meshProcedured = mesh;
		if((bool)generalProjectileDesc)
			generalProjectileDesc.meshProcedured = mesh;
		if((bool)lancerPlasmaDesc)
			lancerPlasmaDesc.meshProcedured = mesh;
		if((bool)turretGaussGeneralDesc)
			turretGaussGeneralDesc.meshProcedured = mesh;
		if((bool)turretPlasmaDesc)
			turretPlasmaDesc.meshProcedured = mesh;
		if((bool)warshipTypeFPlasmaDesc)
			warshipTypeFPlasmaDesc.meshProcedured = mesh;
		if((bool)warshipTypeAPlasmaDesc)
			warshipTypeAPlasmaDesc.meshProcedured = mesh;
		if((bool)mechaLocalGaussProjectileDesc)
			mechaLocalGaussProjectileDesc.meshProcedured = mesh;
		if((bool)mechaSpaceGaussProjectileDesc)
			mechaSpaceGaussProjectileDesc.meshProcedured = mesh;
		if((bool)mechaPlasmaDesc)
			mechaPlasmaDesc.meshProcedured = mesh;
		// Shared ParticleMesh meshes like this are not added to procedureMeshes, so
		// DestoryProcedureMeshes leaves them alone.
		if((bool)localLaserOneShotDesc)
			localLaserOneShotDesc.meshProcedured = ParticleMesh.mk_20;

		// Unlike the shared ParticleMesh fields, the result of GenerateNew is tracked in
		// procedureMeshes, so DestoryProcedureMeshes destroys it along with the meshes built here.
		Mesh laserMesh = ParticleMesh.GenerateNew(2);
		procedureMeshes.Add(laserMesh);
		if((bool)dfsTowerLaserOneShotDesc)
			dfsTowerLaserOneShotDesc.meshProcedured = laserMesh;
		if((bool)spaceLaserOneShotDesc)
			spaceLaserOneShotDesc.meshProcedured = laserMesh;
		if((bool)spaceLaserSweepDesc)
			spaceLaserSweepDesc.meshProcedured = laserMesh;
		if((bool)lancerLaserSweepDesc)
			lancerLaserSweepDesc.meshProcedured = laserMesh;
		if((bool)warshipTypeFLaserDesc)
			warshipTypeFLaserDesc.meshProcedured = laserMesh;
		if((bool)mechaSpaceLaserDesc)
			mechaSpaceLaserDesc.meshProcedured = laserMesh;
		if((bool)dfgTowerLaserDesc)
			dfgTowerLaserDesc.meshProcedured = laserMesh;
		if((bool)mechaLocalLaserDesc)
			mechaLocalLaserDesc.meshProcedured = laserMesh;

		// Ten quads in one mesh: 40 vertices and 60 indices, with quad i using vertices from i * 4
		// and indices from i * 6.
		mesh = new Mesh();
		Vector3[] verts = new Vector3[4 * 10];
		Vector3[] normals = new Vector3[4 * 10];
		Vector2[] uvs = new Vector2[4 * 10];
		Color[] colors = new Color[4 * 10];
		int[] tris = new int[6 * 10];
		for(int i = 0; i < 10; i++)
		{
			// The last quad (i = 9) is a 2 by 2 square in the XY plane at z = 0; the other nine
			// are copies of the unit quad above.
			if(i == 9)
			{
				verts[i * 4] = new Vector3(1f, 1f, 0f);
				verts[i * 4 + 1] = new Vector3(-1f, 1f, 0f);
				verts[i * 4 + 2] = new Vector3(-1f, -1f, 0f);
				verts[i * 4 + 3] = new Vector3(1f, -1f, 0f);
			}
			else
			{
				// Quads 0 to 8 rotate the unit quad about Z by 45 * i degrees, so i = 2 sits at 90
				// degrees and i = 8 reaches 360 degrees, the same placement as i = 0 but with its
				// own color tag.
				verts[i * 4] = Quaternion.Euler(0f, 0f, 45 * i) * new Vector3(0f, 0.5f, 0.05f);
				verts[i * 4 + 1] = Quaternion.Euler(0f, 0f, 45 * i) * new Vector3(0f, -0.5f, 0.05f);
				verts[i * 4 + 2] = Quaternion.Euler(0f, 0f, 45 * i) * new Vector3(0f, -0.5f, -0.95f);
				verts[i * 4 + 3] = Quaternion.Euler(0f, 0f, 45 * i) * new Vector3(0f, 0.5f, -0.95f);
			}
			normals[i * 4] = new Vector3(0f, 0f, 1f);
			normals[i * 4 + 1] = new Vector3(0f, 0f, 1f);
			normals[i * 4 + 2] = new Vector3(0f, 0f, 1f);
			normals[i * 4 + 3] = new Vector3(0f, 0f, 1f);
			uvs[i * 4] = new Vector2(0f, 1f);
			uvs[i * 4 + 1] = new Vector2(0f, 0f);
			uvs[i * 4 + 2] = new Vector2(1f, 0f);
			uvs[i * 4 + 3] = new Vector2(1f, 1f);
			// Each quad repeats the 0-1-2, 2-3-0 pattern offset by its base vertex; for i = 3 the
			// indices are 12, 13, 14, 14, 15, 12.
			tris[i * 6] = i * 4;
			tris[i * 6 + 1] = i * 4 + 1;
			tris[i * 6 + 2] = i * 4 + 2;
			tris[i * 6 + 3] = i * 4 + 2;
			tris[i * 6 + 4] = i * 4 + 3;
			tris[i * 6 + 5] = i * 4;
			// All four vertices of quad i get red i % 4 and green i with zero blue and alpha, e.g.
			// i = 6 gives (2, 6, 0, 0), so each quad carries its index in the vertex colors.
			colors[i * 4] = new Color((float)(i % 4), i, 0f, 0f);
			colors[i * 4 + 1] = new Color((float)(i % 4), i, 0f, 0f);
			colors[i * 4 + 2] = new Color((float)(i % 4), i, 0f, 0f);
			colors[i * 4 + 3] = new Color((float)(i % 4), i, 0f, 0f);
		}
		// Vertices are assigned before triangles because Unity checks triangle indices against the
		// current vertex count.
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = tris;
		mesh.colors = colors;
		procedureMeshes.Add(mesh);
		if((bool)localLaserContinuousDesc)
			localLaserContinuousDesc.meshProcedured = mesh;

		if((bool)raiderLaserDesc)
			raiderLaserDesc.meshProcedured = ParticleMesh.mk_20;

		// The ranger, fighter and fighter shield plasma meshes repeat the unit quad geometry as
		// separate Mesh objects, so each of those descriptors holds its own instance.
		Mesh rangerPlasmaMesh = new Mesh();
		rangerPlasmaMesh.vertices = new Vector3[4]
		{
			new Vector3(0,  0.5f,  0.05f),
			new Vector3(0, -0.5f,  0.05f),
			new Vector3(0, -0.5f, -0.95f),
			new Vector3(0,  0.5f, -0.95f),
		};
		rangerPlasmaMesh.normals = new Vector3[4]
		{
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
		};
		rangerPlasmaMesh.uv = new Vector2[4]
		{
			new Vector2(0, 1f),
			new Vector2(0, 0),
			new Vector2(1f, 0),
			new Vector2(1f, 1f),
		};
		rangerPlasmaMesh.SetTriangles(new int[6] { 0, 1, 2, 2, 3, 0 }, 0);
		procedureMeshes.Add(rangerPlasmaMesh);
		if((bool)rangerPlasmaDesc)
			rangerPlasmaDesc.meshProcedured = rangerPlasmaMesh;

		if((bool)fighterLaserDesc)
			fighterLaserDesc.meshProcedured = ParticleMesh.mk_20;

		Mesh fighterPlasmaMesh = new Mesh();
		fighterPlasmaMesh.vertices = new Vector3[4]
		{
			new Vector3(0,  0.5f,  0.05f),
			new Vector3(0, -0.5f,  0.05f),
			new Vector3(0, -0.5f, -0.95f),
			new Vector3(0,  0.5f, -0.95f),
		};
		fighterPlasmaMesh.normals = new Vector3[4]
		{
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
		};
		fighterPlasmaMesh.uv = new Vector2[4]
		{
			new Vector2(0, 1f),
			new Vector2(0, 0),
			new Vector2(1f, 0),
			new Vector2(1f, 1f),
		};
		fighterPlasmaMesh.SetTriangles(new int[6] { 0, 1, 2, 2, 3, 0 }, 0);
		procedureMeshes.Add(fighterPlasmaMesh);
		if((bool)fighterPlasmaDesc)
			fighterPlasmaDesc.meshProcedured = fighterPlasmaMesh;

		Mesh fighterShieldPlasmaMesh = new Mesh();
		fighterShieldPlasmaMesh.vertices = new Vector3[4]
		{
			new Vector3(0,  0.5f,  0.05f),
			new Vector3(0, -0.5f,  0.05f),
			new Vector3(0, -0.5f, -0.95f),
			new Vector3(0,  0.5f, -0.95f),
		};
		fighterShieldPlasmaMesh.normals = new Vector3[4]
		{
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 1f),
		};
		fighterShieldPlasmaMesh.uv = new Vector2[4]
		{
			new Vector2(0, 1f),
			new Vector2(0, 0),
			new Vector2(1f, 0),
			new Vector2(1f, 1f),
		};
		fighterShieldPlasmaMesh.SetTriangles(new int[6] { 0, 1, 2, 2, 3, 0 }, 0);
		procedureMeshes.Add(fighterShieldPlasmaMesh);
		if((bool)fighterShieldPlasmaDesc)
			fighterShieldPlasmaDesc.meshProcedured = fighterShieldPlasmaMesh;

		// Same ten-quad layout as the mesh for localLaserContinuousDesc, rebuilt into new arrays
		// so turretLaserContinuousDesc gets a separate mesh.
		Mesh turretLaserMesh = new Mesh();
		verts = new Vector3[4 * 10];
		normals = new Vector3[4 * 10];
		uvs = new Vector2[4 * 10];
		colors = new Color[4 * 10];
		tris = new int[6 * 10];
		for(int j = 0; j < 10; j++)
		{
			if(j == 9)
			{
				verts[j * 4] = new Vector3(1f, 1f, 0f);
				verts[j * 4 + 1] = new Vector3(-1f, 1f, 0f);
				verts[j * 4 + 2] = new Vector3(-1f, -1f, 0f);
				verts[j * 4 + 3] = new Vector3(1f, -1f, 0f);
			}
			else
			{
				verts[j * 4] = Quaternion.Euler(0f, 0f, 45 * j) * new Vector3(0f, 0.5f, 0.05f);
				verts[j * 4 + 1] = Quaternion.Euler(0f, 0f, 45 * j) * new Vector3(0f, -0.5f, 0.05f);
				verts[j * 4 + 2] = Quaternion.Euler(0f, 0f, 45 * j) * new Vector3(0f, -0.5f, -0.95f);
				verts[j * 4 + 3] = Quaternion.Euler(0f, 0f, 45 * j) * new Vector3(0f, 0.5f, -0.95f);
			}
			normals[j * 4] = new Vector3(0f, 0f, 1f);
			normals[j * 4 + 1] = new Vector3(0f, 0f, 1f);
			normals[j * 4 + 2] = new Vector3(0f, 0f, 1f);
			normals[j * 4 + 3] = new Vector3(0f, 0f, 1f);
			uvs[j * 4] = new Vector2(0f, 1f);
			uvs[j * 4 + 1] = new Vector2(0f, 0f);
			uvs[j * 4 + 2] = new Vector2(1f, 0f);
			uvs[j * 4 + 3] = new Vector2(1f, 1f);
			tris[j * 6] = j * 4;
			tris[j * 6 + 1] = j * 4 + 1;
			tris[j * 6 + 2] = j * 4 + 2;
			tris[j * 6 + 3] = j * 4 + 2;
			tris[j * 6 + 4] = j * 4 + 3;
			tris[j * 6 + 5] = j * 4;
			colors[j * 4] = new Color((float)(j % 4), j, 0f, 0f);
			colors[j * 4 + 1] = new Color((float)(j % 4), j, 0f, 0f);
			colors[j * 4 + 2] = new Color((float)(j % 4), j, 0f, 0f);
			colors[j * 4 + 3] = new Color((float)(j % 4), j, 0f, 0f);
		}
		turretLaserMesh.vertices = verts;
		turretLaserMesh.normals = normals;
		turretLaserMesh.uv = uvs;
		turretLaserMesh.triangles = tris;
		turretLaserMesh.colors = colors;
		procedureMeshes.Add(turretLaserMesh);
		if((bool)turretLaserContinuousDesc)
			turretLaserContinuousDesc.meshProcedured = turretLaserMesh;

		if((bool)dfgTowerPlasmaDesc)
			dfgTowerPlasmaDesc.meshProcedured = ParticleMesh.mk_50;
		if((bool)dfsTowerPlasmaDesc)
			dfsTowerPlasmaDesc.meshProcedured = ParticleMesh.mk_50;
		if((bool)guardianPlasmaDesc)
			guardianPlasmaDesc.meshProcedured = ParticleMesh.mk_100;
		if((bool)lancerLaserOneShotDesc)
			lancerLaserOneShotDesc.meshProcedured = ParticleMesh.mk_20;

		// Strip of four unit quads end to end along -Z: quad k spans z = -k to -k - 1, so k = 3
		// covers -3 to -4 and the strip is 4 units long; every quad gets the full 0..1 UV range,
		// so the texture repeats once per quad.
		Mesh humpbackMesh = new Mesh();
		Vector3[] stripVerts = new Vector3[16];
		Vector3[] stripNormals = new Vector3[16];
		Vector2[] stripUvs = new Vector2[16];
		int[] stripTris = new int[24];
		for(int k = 0; k < 4; k++)
		{
			stripVerts[k * 4] = new Vector3(0f, 0.5f, -k);
			stripVerts[k * 4 + 1] = new Vector3(0f, -0.5f, -k);
			stripVerts[k * 4 + 2] = new Vector3(0f, -0.5f, -k - 1f);
			stripVerts[k * 4 + 3] = new Vector3(0f, 0.5f, -k - 1f);
			stripNormals[k * 4] = new Vector3(0f, 0f, 1f);
			stripNormals[k * 4 + 1] = new Vector3(0f, 0f, 1f);
			stripNormals[k * 4 + 2] = new Vector3(0f, 0f, 1f);
			stripNormals[k * 4 + 3] = new Vector3(0f, 0f, 1f);
			stripUvs[k * 4] = new Vector2(0f, 1f);
			stripUvs[k * 4 + 1] = new Vector2(0f, 0f);
			stripUvs[k * 4 + 2] = new Vector2(1f, 0f);
			stripUvs[k * 4 + 3] = new Vector2(1f, 1f);
			stripTris[k * 6] = k * 4;
			stripTris[k * 6 + 1] = k * 4 + 1;
			stripTris[k * 6 + 2] = k * 4 + 2;
			stripTris[k * 6 + 3] = k * 4 + 2;
			stripTris[k * 6 + 4] = k * 4 + 3;
			stripTris[k * 6 + 5] = k * 4;
		}
		humpbackMesh.vertices = stripVerts;
		humpbackMesh.normals = stripNormals;
		humpbackMesh.uv = stripUvs;
		humpbackMesh.triangles = stripTris;
		procedureMeshes.Add(humpbackMesh);
		if((bool)humpbackProjectileDesc)
			humpbackProjectileDesc.meshProcedured = humpbackMesh;

		if((bool)turretMissileTrailDesc)
			turretMissileTrailDesc.meshProcedured = ParticleMesh.pt_200;
		if((bool)mechaMissileTrailDesc)
			mechaMissileTrailDesc.meshProcedured = ParticleMesh.pt_200;

		// Flat disc in the XY plane from a center vertex plus rings of segment vertices: 12
		// segments and 2 rings give 12 * 2 + 1 = 25 vertices and 12 * 2 * 2 - 12 = 36 triangles,
		// 12 in the center fan and 24 in the band between the rings.
		Mesh discMesh = new Mesh();
		int segments = 12;
		int rings = 2;
		int vertCount = segments * rings + 1;
		int triCount = segments * rings * 2 - segments;
		Vector3[] discVerts = new Vector3[vertCount];
		Vector3[] discNormals = new Vector3[vertCount];
		Vector2[] discUvs = new Vector2[vertCount];
		int[] discTris = new int[triCount * 3];
		discVerts[0] = new Vector3(0f, 0f, 0f);
		int ringTriStart;
		for(int ring = 1; ring <= rings; ring++)
		{
			for(int seg = 0; seg < segments; seg++)
			{
				// Angle steps by 2π / 12 = 30 degrees; ring 1 has radius 0.26 and ring 2 radius
				// 0.52, and ring 1 fills indices 1..12 while ring 2 fills 13..24.
				float angle = 6.2831855f * (float)seg / segments;
				float radius = (float)ring / rings * 0.52f;
				discVerts[1 + seg + (ring - 1) * segments] = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
			}
		}
		for(int v = 0; v < vertCount; v++)
		{
			discNormals[v] = new Vector3(0f, 0f, 1f);
			// UVs equal vertex x and y, so they run from -0.52 to 0.52 with the center at (0, 0)
			// rather than spanning 0..1.
			discUvs[v] = new Vector2(discVerts[v].x, discVerts[v].y);
		}
		// Center fan: triangle seg joins vertex 0 to ring-1 vertex seg + 1 and the next one,
		// wrapping at the end, so seg = 11 gives 0, 12, 1.
		for(int seg = 0; seg < segments; seg++)
		{
			discTris[seg * 3] = 0;
			discTris[seg * 3 + 1] = seg + 1;
			discTris[seg * 3 + 2] = (seg + 1) % segments + 1;
		}
		// The fan fills the first 36 indices, so the band starts at index 36.
		ringTriStart = segments * 3;
		// With 2 rings this runs once, linking ring 1 to ring 2 with two triangles per segment at
		// 36 + seg * 6; seg = 0 gives 1, 13, 14 and 14, 2, 1, and seg = 11 ends at index 107, the
		// last of the 108.
		for(int ring = 1; ring < rings; ring++)
		{
			int ringOffset = (ring - 1) * segments;
			int innerStart = ringOffset;
			int outerStart = innerStart + segments;
			for(int seg = 0; seg < segments; seg++)
			{
				int triIndex = ringTriStart + (seg + ringOffset) * 6;
				int innerA = seg + innerStart + 1;
				int outerA = seg + outerStart + 1;
				int outerB = (seg + 1) % segments + outerStart + 1;
				int innerB = (seg + 1) % segments + innerStart + 1;
				discTris[triIndex] = innerA;
				discTris[triIndex + 1] = outerA;
				discTris[triIndex + 2] = outerB;
				discTris[triIndex + 3] = outerB;
				discTris[triIndex + 4] = innerB;
				discTris[triIndex + 5] = innerA;
			}
		}
		discMesh.vertices = discVerts;
		discMesh.normals = discNormals;
		discMesh.uv = discUvs;
		discMesh.triangles = discTris;
		procedureMeshes.Add(discMesh);
		// skillHitDescs is indexed directly, so it needs at least 15 entries with slots 8, 9, 10,
		// 11 and 14 set; these assignments come before the fill loop, which only touches slots
		// whose meshProcedured is still null.
		skillHitDescs[8].meshProcedured = discMesh;
		skillHitDescs[9].meshProcedured = discMesh;
		skillHitDescs[14].meshProcedured = discMesh;
		skillHitDescs[10].meshProcedured = ParticleMesh.mk_100;
		skillHitDescs[11].meshProcedured = ParticleMesh.mk_50;
		// Starting at 1 leaves slot 0 as it was; any later slot that tests true and still has no
		// mesh falls back to ParticleMesh.mk_50.
		for(int h = 1; h < skillHitDescs.Length; h++)
		{
			if((bool)skillHitDescs[h] && skillHitDescs[h].meshProcedured == null)
			{
				skillHitDescs[h].meshProcedured = ParticleMesh.mk_50;
			}
		}
	}

	/// <summary>
	/// A second call does nothing because the list is null after the first; descriptors keep their
	/// meshProcedured references, which point at destroyed meshes until the next build.
	/// </summary>
	public void DestoryProcedureMeshes()
	{
		if(procedureMeshes != null)
		{
			for(int i = 0; i < procedureMeshes.Count; i++)
			{
				UnityEngine.Object.Destroy(procedureMeshes[i]);
				procedureMeshes[i] = null;
			}
			procedureMeshes.Clear();
			procedureMeshes = null;
		}
	}
}
