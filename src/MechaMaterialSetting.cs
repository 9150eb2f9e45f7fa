/*
 * Serializable per-material settings; CalculateProperty reads cost, durability and density, and
 * MechaMaterial copies material and colors.
 */
using System;
using UnityEngine;

[Serializable]
public class MechaMaterialSetting
{
	public string name;

	public int itemId;

	public Material material;

	public Color32[] colors;

	public bool canModifyColor;

	public bool transparent;

	public float cost;

	public float durability;

	public float density;
}
