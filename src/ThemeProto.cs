using System;
using UnityEngine;

/// <summary>
/// A planet theme: the planet type and climate, the terrain algorithms it may use, its water,
/// gases, vegetation and veins, and its materials.
/// </summary>
[Serializable]
public class ThemeProto : Proto
{
	public EPlanetType PlanetType;

	public string BriefIntroduction;

	/// <summary>
	/// Resources folder of the theme's materials (terrain, ocean, atmosphere, clouds, ...).
	/// </summary>
	public string MaterialPath;

	/// <summary>
	/// The theme's bit in enemy drop masks.
	/// </summary>
	public int EigenBit;

	public int[] Algos;

	public Vector2 ModX;

	public Vector2 ModY;

	public float Temperature;

	public float Wind;

	public float IonHeight;

	public float WaterHeight;

	public int WaterItemId;

	public int IceFlag;

	public float CullingRadius;

	public int[] Musics;

	public int[] GasItems;

	public float[] GasSpeeds;

	public int[] Vegetables0;

	public int[] Vegetables1;

	public int[] Vegetables2;

	public int[] Vegetables3;

	public int[] Vegetables4;

	public int[] Vegetables5;

	/// <summary>
	/// Per vein type from type 1 on: spots, count and opacity.
	/// </summary>
	public int[] VeinSpot;

	public float[] VeinCount;

	public float[] VeinOpacity;

	/// <summary>
	/// Rare vein types, and four numbers each in RareSettings: the chance on the birth star, the
	/// chance elsewhere, the extra chance and the count and opacity scale.
	/// </summary>
	public int[] RareVeins;

	public float[] RareSettings;

	/// <summary>
	/// Every theme id, filled before the themes preload.
	/// </summary>
	public static int[] themeIds;

	[NonSerialized]
	public Material[] terrainMat;

	[NonSerialized]
	public Material[] oceanMat;

	[NonSerialized]
	public Material[] atmosMat;

	[NonSerialized]
	public Material[] nephogramMat;

	[NonSerialized]
	public Material[] cloudMat;

	[NonSerialized]
	public Material[] lowMat;

	[NonSerialized]
	public Material[] thumbMat;

	[NonSerialized]
	public Material[] minimapMat;

	private Material[] LoadMaterials(string kind)
	{
		Material material = Resources.Load<Material>(this.MaterialPath + kind);
		return (material != null) ? new Material[] { material } : new Material[0];
	}

	public void Preload()
	{
		this.name = this.Name.Translate();
		this.terrainMat = this.LoadMaterials("terrain");
		this.oceanMat = this.LoadMaterials("ocean");
		this.atmosMat = this.LoadMaterials("atmosphere");
		this.nephogramMat = this.LoadMaterials("nephogram");
		this.cloudMat = this.LoadMaterials("clouds");
		this.lowMat = this.LoadMaterials("low");
		this.thumbMat = this.LoadMaterials("thumb");
		this.minimapMat = this.LoadMaterials("minimap");
	}
}
