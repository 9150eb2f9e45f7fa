/*
 * Represents one armor material channel. It holds a proto id into the built-in material table, an
 * instantiated copy of that entry's Unity material, and editable colors seeded from the entry.
 * Import frees the old material before SetProto creates a new one, then overlays the stored
 * colors.
 */
using System;
using System.IO;
using UnityEngine;

public class MechaMaterial : BinaryData
{
	public int protoId;

	public Color32[] colors;

	public int itemId;

	public Material material;

	public void SetProto(int _protoId)
	{
		// Negative ids are flipped and then wrapped by the table length: with 8 entries, -10
		// becomes 10 and then 2.
		protoId = _protoId;
		if (protoId < 0)
		{
			protoId = -protoId;
		}
		MechaMaterialSetting[] mechaArmorMaterials = Configs.builtin.mechaArmorMaterials;
		protoId %= mechaArmorMaterials.Length;
		itemId = mechaArmorMaterials[protoId].itemId;
		material = UnityEngine.Object.Instantiate(mechaArmorMaterials[protoId].material);
		if (colors == null || colors.Length != mechaArmorMaterials[protoId].colors.Length)
		{
			colors = new Color32[((mechaArmorMaterials[protoId].colors != null) ? mechaArmorMaterials[protoId].colors.Length : 0)];
		}
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = mechaArmorMaterials[protoId].colors[i];
		}
	}

	public void Free()
	{
		protoId = 0;
		colors = null;
		itemId = 0;
		if (material != null)
		{
			UnityEngine.Object.Destroy(material);
			material = null;
		}
	}

	public override void Import(BinaryReader r)
	{
		Free();
		// This leading int is the marker Export writes as 0, and it is skipped.
		r.ReadInt32();
		protoId = r.ReadInt32();
		int num = r.ReadInt32();
		SetProto(protoId);
		for (int i = 0; i < num; i++)
		{
			if (i < colors.Length)
			{
				colors[i].r = r.ReadByte();
				colors[i].g = r.ReadByte();
				colors[i].b = r.ReadByte();
				colors[i].a = r.ReadByte();
			}
			else
			{
				r.ReadByte();
				r.ReadByte();
				r.ReadByte();
				r.ReadByte();
			}
		}
	}

	public override void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(protoId);
		w.Write(colors.Length);
		for (int i = 0; i < colors.Length; i++)
		{
			w.Write(colors[i].r);
			w.Write(colors[i].g);
			w.Write(colors[i].b);
			w.Write(colors[i].a);
		}
	}
}
