/*
 * Stores a mecha's look and reads or writes it in a versioned binary form. The look is a name, a
 * description, a thumbnail, an 8-color main palette, per-part colors for 64 parts, hide and custom
 * bit masks, and a MechaArmor. Init must run before any Reset, Import or color method, because
 * those write into the arrays and armor it allocates. A part's colors follow the main palette
 * unless its bit in partCustomMask is set. SaveToFile and LoadFromFile wrap Export and Import with
 * a fixed magic string and four reserved ints, while LoadHeaderFromFile reads only the name,
 * description and thumbnail.
 */
using System;
using System.IO;
using UnityEngine;

public class MechaAppearance : BinaryData
{
	public const int kColorMaxCount = 8;
	public string overrideName;

	public string description;

	public byte[] thumbnail;

	public Color32[] mainColors;

	/// <summary>
	/// Bit i set hides part i; CalculateProperty subtracts that part's config values for hidden
	/// parts among bits 0 to 62.
	/// </summary>
	public ulong partHideMask;

	/// <summary>
	/// Bit i set means part i keeps its own colors; without it, NormalizePartColors overwrites that
	/// part's row with mainColors.
	/// </summary>
	public ulong partCustomMask;

	/// <summary>
	/// Indexed as [part 0–63, palette slot 0–7], allocated by Init.
	/// </summary>
	public Color32[,] partColors;

	public MechaArmor customArmor;

	public string displayName
	{
		get
		{
			// Null and empty mean different things here: null, which LoadHeaderFromFile sets for a
			// missing or unreadable file, gives an empty string, while an empty name falls back to
			// a localized default name.
			if (overrideName == null)
			{
				return "";
			}
			if (string.IsNullOrEmpty(overrideName))
			{
				return Localization.Translate("伊卡洛斯号");
			}
			return overrideName;
		}
	}

	public void Init()
	{
		overrideName = "";
		description = "";
		thumbnail = null;
		mainColors = new Color32[8];
		partHideMask = 0uL;
		partCustomMask = 0uL;
		partColors = new Color32[64, 8];
		customArmor = new MechaArmor();
		customArmor.Init();
	}

	public void Free()
	{
		overrideName = null;
		description = null;
		thumbnail = null;
		mainColors = null;
		partHideMask = 0uL;
		partCustomMask = 0uL;
		partColors = null;
		if (customArmor != null)
		{
			customArmor.Free();
			customArmor = null;
		}
	}

	public void ResetAppearance()
	{
		ResetHeader();
		ResetPartAppearance();
		ResetBoneAppearance();
	}

	public void ResetHeader()
	{
		overrideName = "";
		description = "";
		thumbnail = null;
	}

	public void ResetPartAppearance()
	{
		// Fixed default palette; every part row then gets a copy of it, and both masks are cleared
		// so no part is hidden or custom.
		mainColors[0] = new Color32(209, 151, 76, byte.MaxValue);
		mainColors[1] = new Color32(184, 90, 72, byte.MaxValue);
		mainColors[2] = new Color32(94, 92, 92, byte.MaxValue);
		mainColors[3] = new Color32(123, 234, byte.MaxValue, byte.MaxValue);
		mainColors[4] = new Color32(229, 155, 94, byte.MaxValue);
		mainColors[5] = new Color32(byte.MaxValue, 243, 235, byte.MaxValue);
		mainColors[6] = new Color32(byte.MaxValue, 248, 245, byte.MaxValue);
		mainColors[7] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		partHideMask = 0uL;
		partCustomMask = 0uL;
		for (int i = 0; i < 64; i++)
		{
			partColors[i, 0] = mainColors[0];
			partColors[i, 1] = mainColors[1];
			partColors[i, 2] = mainColors[2];
			partColors[i, 3] = mainColors[3];
			partColors[i, 4] = mainColors[4];
			partColors[i, 5] = mainColors[5];
			partColors[i, 6] = mainColors[6];
			partColors[i, 7] = mainColors[7];
		}
	}

	public void ResetBoneAppearance()
	{
		customArmor.Reset();
	}

	public void ResetPartColors()
	{
		partCustomMask = 0uL;
		for (int i = 0; i < 64; i++)
		{
			partColors[i, 0] = mainColors[0];
			partColors[i, 1] = mainColors[1];
			partColors[i, 2] = mainColors[2];
			partColors[i, 3] = mainColors[3];
			partColors[i, 4] = mainColors[4];
			partColors[i, 5] = mainColors[5];
			partColors[i, 6] = mainColors[6];
			partColors[i, 7] = mainColors[7];
		}
	}

	public void ResetPartColors(int partId)
	{
		// partId must be 0–63 to index partColors; clearing its custom bit lets later
		// NormalizePartColors calls keep this part in step with mainColors.
		partCustomMask &= ~(1uL << partId);
		partColors[partId, 0] = mainColors[0];
		partColors[partId, 1] = mainColors[1];
		partColors[partId, 2] = mainColors[2];
		partColors[partId, 3] = mainColors[3];
		partColors[partId, 4] = mainColors[4];
		partColors[partId, 5] = mainColors[5];
		partColors[partId, 6] = mainColors[6];
		partColors[partId, 7] = mainColors[7];
	}

	public void NormalizePartColors()
	{
		// With partCustomMask 0b101, parts 0 and 2 keep their colors and the other 62 parts take
		// the current mainColors.
		for (int i = 0; i < 64; i++)
		{
			if ((partCustomMask & (ulong)(1L << i)) == 0L)
			{
				partColors[i, 0] = mainColors[0];
				partColors[i, 1] = mainColors[1];
				partColors[i, 2] = mainColors[2];
				partColors[i, 3] = mainColors[3];
				partColors[i, 4] = mainColors[4];
				partColors[i, 5] = mainColors[5];
				partColors[i, 6] = mainColors[6];
				partColors[i, 7] = mainColors[7];
			}
		}
	}

	public void NormalizePartColors(int partId)
	{
		if ((partCustomMask & (ulong)(1L << partId)) == 0L)
		{
			partColors[partId, 0] = mainColors[0];
			partColors[partId, 1] = mainColors[1];
			partColors[partId, 2] = mainColors[2];
			partColors[partId, 3] = mainColors[3];
			partColors[partId, 4] = mainColors[4];
			partColors[partId, 5] = mainColors[5];
			partColors[partId, 6] = mainColors[6];
			partColors[partId, 7] = mainColors[7];
		}
	}

	public void NotifyAllEvents()
	{
		customArmor.NotifyBoneArmorArrayChange();
	}

	/// <summary>
	/// Resets property, then sums durability, weight and per-channel cost over every bone, and
	/// finally scales these into the reported values. boneArmorModels is indexed by boneId, and a
	/// bone whose model is null is skipped.
	/// </summary>
	public void CalculateProperty(BoneArmorModel[] boneArmorModels, MechaArmorPropertyDesc property)
	{
		property.Reset();
		int[] array = new int[8];
		double[] array2 = new double[8];
		double[] array3 = new double[8];
		double[] array4 = new double[8];
		double[] array5 = new double[8];
		MechaMaterialSetting[] mechaArmorMaterials = Configs.builtin.mechaArmorMaterials;
		// For each channel, looks up the setting chosen by materials[i].protoId: array holds item
		// ids, array2 cost, array3 durability and array4 density, while array5 accumulates cost.
		for (int i = 0; i < 8; i++)
		{
			int protoId = customArmor.materials[i].protoId;
			array[i] = mechaArmorMaterials[protoId].itemId;
			array2[i] = mechaArmorMaterials[protoId].cost;
			array3[i] = mechaArmorMaterials[protoId].durability;
			array4[i] = mechaArmorMaterials[protoId].density;
		}
		BoneArmor[] boneArmors = customArmor.boneArmors;
		foreach (BoneArmor boneArmor in boneArmors)
		{
			if (boneArmor == null)
			{
				continue;
			}
			BoneArmorModel boneArmorModel = boneArmorModels[boneArmor.boneId];
			if (!(boneArmorModel == null))
			{
				Vector3 defBox = boneArmorModel.defBox;
				double num = defBox.x * defBox.y * defBox.z;
				double num2 = 0.0;
				double num3 = 0.0;
				double num4 = 0.0;
				// voxels is read as pairs of a state and an index into matIds that gives the
				// channel. A state of 0 or less is skipped, 1 counts fully and any other positive
				// value counts as half. Cost is added in full for every filled voxel, but the
				// count, durability and density are halved for half voxels.
				for (int j = 0; j < boneArmor.voxels.Length - 1; j += 2)
				{
					if (boneArmor.voxels[j] > 0)
					{
						int num5 = boneArmor.voxels[j + 1];
						int num6 = boneArmor.matIds[num5];
						array5[num6] += array2[num6];
						if (boneArmor.voxels[j] == 1)
						{
							num2 += 1.0;
							num3 += array3[num6];
							num4 += array4[num6];
						}
						else
						{
							num2 += 0.5;
							num3 += array3[num6] * 0.5;
							num4 += array4[num6] * 0.5;
						}
					}
				}
				// Fill ratio over the bone's default box, divided by 1.5, is compressed twice by
				// ln(x)+1 when above 1. Example: ratio 2.718 → 2 → 1.693, so num9 = 1.693/2.718 ≈
				// 0.62 scales this bone's durability down; at a ratio of 1 or less num9 is 1.
				double num7 = num2 / num / 1.5;
				double num8 = num7;
				if (num8 > 1.0)
				{
					num8 = Math.Log(num8) + 1.0;
					num8 = Math.Log(num8) + 1.0;
				}
				double num9 = (num7 == 0.0) ? 1.0 : (num8 / num7);
				property.durability += num3 * num9 * boneArmorModel.durability;
				// Density total times the cube of voxelSize, divided by 1,000,000.
				property.weight += num4 * (boneArmorModel.voxelSize * boneArmorModel.voxelSize * boneArmorModel.voxelSize) / 1000000.0;
			}
		}
		for (int k = 0; k < 8; k++)
		{
			// Rounds to nearest: a cost of 12.5 becomes 13 items of that channel's item id.
			property.costItems.Alter(array[k], (int)(array5[k] + 0.5));
		}
		// Base durability is 1500 and base weight 2000, each lowered by the config entry of every
		// hidden part.
		double num10 = 1500.0;
		double num11 = 2000.0;
		for (int l = 0; l < 63; l++)
		{
			if ((partHideMask & (ulong)(1L << l)) != 0L)
			{
				num10 -= (double)Configs.builtin.mechaArmorProperties[l].x;
				num11 -= (double)Configs.builtin.mechaArmorProperties[l].y;
			}
		}
		// Example: a raw sum of 77000 gives 3500 + 1500 = 5000, then /2500 = 2, then ln 2 + 1 ≈
		// 1.693, then ×250000 ≈ 423287. The result is never below 1.
		property.durability /= 22.0;
		property.durability += num10;
		property.durability /= 2500.0;
		if (property.durability > 1.0)
		{
			property.durability = Math.Log(property.durability) + 1.0;
		}
		property.durability *= 250000.0;
		if (property.durability < 1.0)
		{
			property.durability = 1.0;
		}
		property.weight += num11;
		// Consumption is 0.5 + weight/4000, compressed twice when above 1: weight 6000 gives 2,
		// then ≈1.693, then ≈1.527. It uses the weight before the 0.01 floor below is applied.
		property.consumption = property.weight / 2000.0;
		property.consumption = property.consumption * 0.5 + 0.5;
		if (property.consumption > 1.0)
		{
			property.consumption = Math.Log(property.consumption) + 1.0;
			property.consumption = Math.Log(property.consumption) + 1.0;
		}
		if (property.weight < 0.01)
		{
			property.weight = 0.01;
		}
	}

	public override void Import(BinaryReader r)
	{
		// Resets first, so anything the data does not carry keeps its default: the header when the
		// version is below 1, and palette slots beyond the stored count.
		ResetAppearance();
		int num = r.ReadInt32();
		if (num >= 1)
		{
			overrideName = r.ReadString();
			description = r.ReadString();
			int num2 = r.ReadInt32();
			CheckThumbnailLength(r, num2);
			if (num2 == 0)
			{
				thumbnail = null;
			}
			else
			{
				thumbnail = new byte[num2];
				// CheckThumbnailLength only rejects lengths beyond the remaining data on seekable
				// streams.
				r.BaseStream.ReadExactly(thumbnail, 0, num2);
			}
		}
		int num3 = r.ReadInt32();
		// The stored color count may differ from 8. Extra entries are read and discarded so the
		// stream stays aligned, and missing ones keep the reset palette; the 64 part rows use the
		// same count.
		for (int i = 0; i < num3; i++)
		{
			if (i < 8)
			{
				mainColors[i].r = r.ReadByte();
				mainColors[i].g = r.ReadByte();
				mainColors[i].b = r.ReadByte();
				mainColors[i].a = r.ReadByte();
			}
			else
			{
				r.ReadByte();
				r.ReadByte();
				r.ReadByte();
				r.ReadByte();
			}
		}
		for (int j = 0; j < 64; j++)
		{
			for (int k = 0; k < num3; k++)
			{
				if (k < 8)
				{
					partColors[j, k].r = r.ReadByte();
					partColors[j, k].g = r.ReadByte();
					partColors[j, k].b = r.ReadByte();
					partColors[j, k].a = r.ReadByte();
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
		partHideMask = r.ReadUInt64();
		partCustomMask = r.ReadUInt64();
		customArmor.Import(r);
	}

	public override void Export(BinaryWriter w)
	{
		// Writes version 1. Null name and description become empty and are cut to 64 and 1024
		// characters, which changes the fields themselves, before being written as length-prefixed
		// strings.
		w.Write(1);
		if (overrideName == null)
		{
			overrideName = "";
		}
		if (description == null)
		{
			description = "";
		}
		if (overrideName.Length > 64)
		{
			overrideName = overrideName.Substring(0, 64);
		}
		if (description.Length > 1024)
		{
			description = description.Substring(0, 1024);
		}
		w.Write(overrideName);
		w.Write(description);
		// A zero length stands for no thumbnail; otherwise the raw bytes follow the length.
		if (thumbnail == null)
		{
			w.Write(0);
		}
		else
		{
			w.Write(thumbnail.Length);
			w.BaseStream.Write(thumbnail, 0, thumbnail.Length);
		}
		// The count written here tells Import how many 4-byte entries the palette and each part
		// row hold.
		w.Write(mainColors.Length);
		for (int i = 0; i < mainColors.Length; i++)
		{
			w.Write(mainColors[i].r);
			w.Write(mainColors[i].g);
			w.Write(mainColors[i].b);
			w.Write(mainColors[i].a);
		}
		for (int j = 0; j < 64; j++)
		{
			for (int k = 0; k < mainColors.Length; k++)
			{
				w.Write(partColors[j, k].r);
				w.Write(partColors[j, k].g);
				w.Write(partColors[j, k].b);
				w.Write(partColors[j, k].a);
			}
		}
		w.Write(partHideMask);
		w.Write(partCustomMask);
		customArmor.Export(w);
	}

	/// <summary>
	/// Creates the folder if needed, then writes the magic string, four zero ints that both loaders
	/// skip, and Export. Any exception makes it return false.
	/// </summary>
	public bool SaveToFile(string filepath)
	{
		try
		{
			FileInfo fileInfo = new FileInfo(filepath);
			if (!Directory.Exists(fileInfo.Directory.FullName))
			{
				Directory.CreateDirectory(fileInfo.Directory.FullName);
			}
			using (FileStream output = new FileStream(filepath, FileMode.Create, FileAccess.Write))
			{
				using (BinaryWriter w = new BinaryWriter(output))
				{
					w.Write("DSPMechaAppearance");
					w.Write(0);
					w.Write(0);
					w.Write(0);
					w.Write(0);
					Export(w);
				}
			}
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Returns false only when reading fails, after resetting and logging. A missing file is logged
	/// and returns true, with the appearance left as it was.
	/// </summary>
	public bool LoadFromFile(string filepath)
	{
		if (File.Exists(filepath))
		{
			ResetAppearance();
			try
			{
				using (FileStream input = new FileStream(filepath, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader r = new BinaryReader(input))
					{
						if (!r.ReadString().Equals("DSPMechaAppearance"))
						{
							throw new IOException("Invalid appearance format");
						}
						r.ReadInt32();
						r.ReadInt32();
						r.ReadInt32();
						r.ReadInt32();
						Import(r);
					}
				}
			}
			catch
			{
				ResetAppearance();
				Debug.LogError("Corrupt armor file! \r\n" + filepath);
				return false;
			}
		}
		else
		{
			Debug.LogWarning("File does not exist! \r\n" + filepath);
		}
		return true;
	}

	/// <summary>
	/// Reads only up to the thumbnail and leaves colors and armor untouched. On a missing or
	/// unreadable file overrideName becomes null, which displayName turns into an empty string.
	/// </summary>
	public void LoadHeaderFromFile(string filepath)
	{
		ResetHeader();
		if (File.Exists(filepath))
		{
			try
			{
				using FileStream input = new FileStream(filepath, FileMode.Open, FileAccess.Read);
				using BinaryReader r = new BinaryReader(input);
				if (!r.ReadString().Equals("DSPMechaAppearance"))
				{
					throw new IOException("Invalid appearance format");
				}
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				if (r.ReadInt32() >= 1)
				{
					overrideName = r.ReadString();
					description = r.ReadString();
					int num = r.ReadInt32();
					CheckThumbnailLength(r, num);
					if (num == 0)
					{
						thumbnail = null;
					}
					else
					{
						thumbnail = new byte[num];
						r.BaseStream.ReadExactly(thumbnail, 0, num);
					}
				}
			}
			catch
			{
				ResetHeader();
				overrideName = null;
			}
		}
		else
		{
			overrideName = null;
		}
	}

	/// <summary>
	/// Negative lengths are always rejected, and lengths past the remaining bytes are rejected only
	/// when the stream can seek.
	/// </summary>
	private static void CheckThumbnailLength(BinaryReader r, int length)
	{
		Stream stream = r.BaseStream;
		if (length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
		{
			throw new IOException("Invalid thumbnail length");
		}
	}
}
