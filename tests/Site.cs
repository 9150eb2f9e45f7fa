// Builds on the running game's local planet the way the build tools do: a prebuild with its settings,
// then the construction's last step (PlanetFactory.BuildFinally).
using System;
using UnityEngine;

namespace Tests;

static class Site
{
	public static PlanetFactory factory
	{
		get { return GameMain.localPlanet.factory; }
	}

	// A point on the ground, east and north of where the player stands, in metres.
	public static Vector3 Spot(float east, float north)
	{
		float r = GameMain.localPlanet.realRadius;
		Vector3 up = GameMain.mainPlayer.position.normalized;
		Vector3 eastDir = Vector3.Cross(Vector3.up, up);
		eastDir = eastDir.sqrMagnitude < 1e-6f ? Vector3.right : eastDir.normalized;
		Vector3 northDir = Vector3.Cross(up, eastDir);
		return (up * r + eastDir * east + northDir * north).normalized * (r + 0.2f);
	}

	// Places one building as BuildTool_Click does and finishes its construction; returns the entity id.
	public static int Build(int itemId, Vector3 pos, int recipeId = 0, int[] parameters = null)
	{
		int prebuildId = Site.Prebuild(itemId, pos, recipeId, parameters);
		return Site.Finish(prebuildId, pos);
	}

	public static int Prebuild(int itemId, Vector3 pos, int recipeId = 0, int[] parameters = null)
	{
		ItemProto item = LDB.items.Select(itemId);
		PrebuildData prebuild = new PrebuildData();
		prebuild.protoId = (short)itemId;
		prebuild.modelIndex = (short)item.ModelIndex;
		prebuild.pos = pos;
		prebuild.pos2 = pos;
		prebuild.rot = Maths.SphericalRotation(pos, 0f);
		prebuild.rot2 = prebuild.rot;
		prebuild.recipeId = recipeId;
		if (parameters != null)
		{
			prebuild.InitParametersArray(parameters.Length);
			Array.Copy(parameters, prebuild.parameters, parameters.Length);
		}
		return Site.factory.AddPrebuildDataWithComponents(prebuild);
	}

	public static int Finish(int prebuildId, Vector3 pos)
	{
		PlanetFactory f = Site.factory;
		f.BuildFinally(GameMain.mainPlayer, prebuildId, true, false);
		for (int i = f.entityCursor - 1; i > 0; i--)
		{
			if (f.entityPool[i].id == i && f.entityPool[i].pos == pos)
			{
				return i;
			}
		}
		return 0;
	}

	// A point on another planet, x and z metres east and north of its north pole.
	public static Vector3 Pole(PlanetData planet, float x, float z)
	{
		return new Vector3(x, planet.realRadius, z).normalized * (planet.realRadius + 0.2f);
	}

	// Builds on another planet's factory as Build does on the local one; returns the entity id.
	public static int BuildOn(PlanetFactory f, int itemId, Vector3 pos)
	{
		PrebuildData prebuild = new PrebuildData();
		prebuild.protoId = (short)itemId;
		prebuild.modelIndex = (short)LDB.items.Select(itemId).ModelIndex;
		prebuild.pos = pos;
		prebuild.pos2 = pos;
		prebuild.rot = Maths.SphericalRotation(pos, 0f);
		prebuild.rot2 = prebuild.rot;
		f.BuildFinally(GameMain.mainPlayer, f.AddPrebuildDataWithComponents(prebuild), true, false);
		for (int i = f.entityCursor - 1; i > 0; i--)
		{
			if (f.entityPool[i].id == i && f.entityPool[i].pos == pos)
			{
				return i;
			}
		}
		return 0;
	}

	// A row of belts from a to b, each feeding the next, written as BuildTool_Path links its previews.
	public static int[] Belts(Vector3[] points)
	{
		int[] pre = new int[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			pre[i] = Site.Prebuild(2001, points[i]);
		}
		for (int i = 0; i + 1 < points.Length; i++)
		{
			Site.factory.WriteObjectConn(-pre[i], 0, true, -pre[i + 1], 1);
		}
		int[] ids = new int[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			ids[i] = Site.Finish(pre[i], points[i]);
		}
		return ids;
	}
}
