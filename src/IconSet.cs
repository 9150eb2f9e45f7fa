/*
 * Builds a shared icon atlas and lookup tables for shaders. Create copies each distinct sprite of
 * items, recipes, techs and signals into an 80-pixel cell of a 2000x2000 texture, a 25 by 25 grid.
 * It records each proto's cell number in per-kind index arrays and in one combined signal array,
 * uploads them to compute buffers, and loads 40 floats of per-icon data from a resource file.
 * SetShaderVars exposes the results as global shader properties, and Destroy frees them and clears
 * those globals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IconSet
{
	public void Create()
	{
		// Repeat calls do nothing until Destroy resets loaded.
		if (loaded)
			return;
		HighStopwatch highStopwatch = new HighStopwatch();
		highStopwatch.Begin();
		texture = new Texture2D(2000, 2000, TextureFormat.ARGB32, true);
		itemIconIndex = new uint[12000];
		recipeIconIndex = new uint[12000];
		techIconIndex = new uint[12000];
		signalIconIndex = new uint[60000];
		// 25000 floats hold 40 per cell for all 625 cells.
		itemDescArr = new float[25000];
		itemIconIndexBuffer = new ComputeBuffer(12000, 4);
		recipeIconIndexBuffer = new ComputeBuffer(12000, 4);
		techIconIndexBuffer = new ComputeBuffer(12000, 4);
		signalIconIndexBuffer = new ComputeBuffer(60000, 4);
		itemIconDescBuffer = new ComputeBuffer(25000, 4);
		spriteIndexMap = new Dictionary<Sprite, uint>();

		// The texture starts filled with default Color values, all components zero, so unused
		// cells and cell 0 stay transparent black.
		Color[] clearPixels = new Color[4000000];
		texture.SetPixels(clearPixels);
		texture.Apply();
		clearPixels = null;

		// Cell numbers are handed out by pre-incrementing, so the first new sprite gets cell 1 and
		// 0 is left to mean no icon.
		uint iconCount = 0U;

		ItemProto[] items = LDB.items.dataArray;
		int itemCount = items.Length;
		for (int i = 0; i < itemCount; i++)
		{
			uint itemSlot = 0U;
			Sprite itemSprite = items[i].iconSprite;
			if (itemSprite != null)
			{
				// A sprite shared by several protos is copied once and reuses its cell through
				// spriteIndexMap, across all four kinds.
				if (spriteIndexMap.ContainsKey(itemSprite))
				{
					itemSlot = spriteIndexMap[itemSprite];
				}
				else
				{
					itemSlot = (iconCount += 1U);
					// Past cell 624 the sprite gets 0 and a warning is logged. iconCount keeps
					// growing, so every later new sprite also gets 0, and the map stores 0 for it.
					if (itemSlot >= 625U)
					{
						itemSlot = 0U;
						Debug.LogWarning("图标图集空间不足！");
					}
					else
					{
						// Cell 27 gives column 2 and row 1, so the 80x80 block from the sprite
						// texture's origin lands at pixel (160, 80).
						int column = (int)(itemSlot % 25U);
						int row = (int)(itemSlot / 25U);
						Graphics.CopyTexture(items[i].iconSprite.texture, 0, 0, 0, 0, 80, 80, texture, 0, 0, column * 80, row * 80);
					}
					spriteIndexMap[itemSprite] = itemSlot;
				}
			}
			// Proto IDs index arrays of 12000 entries directly, so each ID must be below 12000.
			itemIconIndex[items[i].ID] = itemSlot;
			// signalIconIndex combines all kinds: items at their ID, recipes at ID + 20000, techs
			// at ID + 40000, and signals at their own ID, which overwrites any item entry with the
			// same ID.
			signalIconIndex[items[i].ID] = itemSlot;
		}
		itemIconIndexBuffer.SetData(itemIconIndex);

		RecipeProto[] recipes = LDB.recipes.dataArray;
		int recipeCount = recipes.Length;
		for (int j = 0; j < recipeCount; j++)
		{
			uint recipeSlot = 0U;
			Sprite recipeSprite = recipes[j].iconSprite;
			if (recipeSprite != null)
			{
				if (spriteIndexMap.ContainsKey(recipeSprite))
				{
					recipeSlot = spriteIndexMap[recipeSprite];
				}
				else
				{
					recipeSlot = (iconCount += 1U);
					if (recipeSlot >= 625U)
					{
						recipeSlot = 0U;
						Debug.LogWarning("图标图集空间不足！");
					}
					else
					{
						int column = (int)(recipeSlot % 25U);
						int row = (int)(recipeSlot / 25U);
						Graphics.CopyTexture(recipes[j].iconSprite.texture, 0, 0, 0, 0, 80, 80, texture, 0, 0, column * 80, row * 80);
					}
					spriteIndexMap[recipeSprite] = recipeSlot;
				}
			}
			recipeIconIndex[recipes[j].ID] = recipeSlot;
			signalIconIndex[recipes[j].ID + 20000] = recipeSlot;
		}
		recipeIconIndexBuffer.SetData(recipeIconIndex);

		TechProto[] techs = LDB.techs.dataArray;
		int techCount = techs.Length;
		for (int k = 0; k < techCount; k++)
		{
			uint techSlot = 0U;
			Sprite techSprite = techs[k].iconSprite;
			if (techSprite != null)
			{
				if (spriteIndexMap.ContainsKey(techSprite))
				{
					techSlot = spriteIndexMap[techSprite];
				}
				else
				{
					techSlot = (iconCount += 1U);
					if (techSlot >= 625U)
					{
						techSlot = 0U;
						Debug.LogWarning("图标图集空间不足！");
					}
					else
					{
						int column = (int)(techSlot % 25U);
						int row = (int)(techSlot / 25U);
						Graphics.CopyTexture(techs[k].iconSprite.texture, 0, 0, 0, 0, 80, 80, texture, 0, 0, column * 80, row * 80);
					}
					spriteIndexMap[techSprite] = techSlot;
				}
			}
			techIconIndex[techs[k].ID] = techSlot;
			signalIconIndex[techs[k].ID + 40000] = techSlot;
		}
		techIconIndexBuffer.SetData(techIconIndex);

		SignalProto[] signals = LDB.signals.dataArray;
		int signalCount = signals.Length;
		for (int l = 0; l < signalCount; l++)
		{
			uint signalSlot = 0U;
			Sprite signalSprite = signals[l].iconSprite;
			if (signalSprite != null)
			{
				if (spriteIndexMap.ContainsKey(signalSprite))
				{
					signalSlot = spriteIndexMap[signalSprite];
				}
				else
				{
					signalSlot = (iconCount += 1U);
					if (signalSlot >= 625U)
					{
						signalSlot = 0U;
						Debug.LogWarning("图标图集空间不足！");
					}
					else
					{
						int column = (int)(signalSlot % 25U);
						int row = (int)(signalSlot / 25U);
						Graphics.CopyTexture(signals[l].iconSprite.texture, 0, 0, 0, 0, 80, 80, texture, 0, 0, column * 80, row * 80);
					}
					spriteIndexMap[signalSprite] = signalSlot;
				}
			}
			signalIconIndex[signals[l].ID] = signalSlot;
		}
		signalIconIndexBuffer.SetData(signalIconIndex);

		// Apply(true) uploads the CPU-side pixels and rebuilds the mipmaps.
		texture.Apply(true);
		Array.Clear(itemDescArr, 0, itemDescArr.Length);
		TextAsset descAsset = Resources.Load<TextAsset>(iconDescPath);
		if (descAsset != null)
		{
			using (MemoryStream memoryStream = new MemoryStream(descAsset.bytes))
			{
				using (BinaryReader binaryReader = new BinaryReader(memoryStream))
				{
					// File layout: an int that is skipped, an entry count, then for each entry a
					// skipped int, an item ID and 40 floats.
					binaryReader.ReadInt32();
					int entryCount = binaryReader.ReadInt32();
					for (int m = 0; m < entryCount; m++)
					{
						binaryReader.ReadInt32();
						int itemId = binaryReader.ReadInt32();
						// For entries whose ID is outside 1 to 11999 or whose item has cell 0, the
						// 40 floats are still read to keep the stream aligned, but nothing is
						// stored.
						uint descSlot = (uint)((itemId < 12000 && itemId > 0) ? ((int)itemIconIndex[itemId]) : 0);
						for (int n = 0; n < 40; n++)
						{
							float value = binaryReader.ReadSingle();
							if (descSlot > 0U)
							{
								// Cell 3 stores its floats at positions 120 to 159.
								itemDescArr[(long)(descSlot * 40U) + n] = value;
							}
						}
					}
				}
			}
		}

		itemIconDescBuffer.SetData(itemDescArr);
		loaded = true;
		double duration = highStopwatch.duration; 
        Debug.Log(string.Format("Icon set generated. Time cost: {0:0.000} s", duration));
	}

	/// <summary>
	/// Must follow Create, because before it the texture and buffers are null.
	/// </summary>
	public void SetShaderVars()
	{
		Shader.SetGlobalTexture("_Global_IconTex", texture);
		Shader.SetGlobalBuffer("_Global_ItemIconIndexBuffer", itemIconIndexBuffer);
		Shader.SetGlobalBuffer("_Global_RecipeIconIndexBuffer", recipeIconIndexBuffer);
		Shader.SetGlobalBuffer("_Global_TechIconIndexBuffer", techIconIndexBuffer);
		Shader.SetGlobalBuffer("_Global_SignalIconIndexBuffer", signalIconIndexBuffer);
		Shader.SetGlobalBuffer("_Global_ItemDescBuffer", itemIconDescBuffer);
	}

	public void Destroy()
	{
		// Does nothing unless Create has run; after it, Create can run again.
		if (loaded)
		{
            UnityEngine.Object.Destroy(texture);
			itemIconIndexBuffer.Release();
			recipeIconIndexBuffer.Release();
			techIconIndexBuffer.Release();
			signalIconIndexBuffer.Release();
			itemIconDescBuffer.Release();
			spriteIndexMap.Clear();
			texture = null;
			itemIconIndex = null;
			recipeIconIndex = null;
			techIconIndex = null;
			signalIconIndex = null;
			itemDescArr = null;
			itemIconIndexBuffer = null;
			recipeIconIndexBuffer = null;
			techIconIndexBuffer = null;
			signalIconIndexBuffer = null;
			itemIconDescBuffer = null;
			spriteIndexMap = null;
			loaded = false;
			Shader.SetGlobalTexture("_Global_IconTex", null);
			Shader.SetGlobalBuffer("_Global_ItemIconIndexBuffer", null);
			Shader.SetGlobalBuffer("_Global_RecipeIconIndexBuffer", null);
			Shader.SetGlobalBuffer("_Global_TechIconIndexBuffer", null);
			Shader.SetGlobalBuffer("_Global_SignalIconIndexBuffer", null);
			Shader.SetGlobalBuffer("_Global_ItemDescBuffer", null);
		}
	}

	/// <summary>
	/// These constants match the literals Create uses: 25 cells of 80 pixels span the 2000-pixel
	/// texture.
	/// </summary>
	public const int kIconSize = 80;
	public const int kIconCountPerAxis = 25;
	public const int kTextureSize = 2000;

	public bool loaded;
	public Texture2D texture;

	public uint[] itemIconIndex;
	public uint[] recipeIconIndex;
	public uint[] techIconIndex;
	public uint[] signalIconIndex;
	public float[] itemDescArr;

	public ComputeBuffer itemIconIndexBuffer;
	public ComputeBuffer recipeIconIndexBuffer;
	public ComputeBuffer techIconIndexBuffer;
	public ComputeBuffer signalIconIndexBuffer;
	public ComputeBuffer itemIconDescBuffer;

	public Dictionary<Sprite, uint> spriteIndexMap;

	/// <summary>
	/// Resources path of the per-icon float data. If it fails to load, itemDescArr stays all zeros.
	/// </summary>
	public static string iconDescPath = "Icons/icondesc";
}
