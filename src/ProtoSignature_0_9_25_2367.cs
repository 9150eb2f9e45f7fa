/*
 * Computes a content signature for a proto table. For item, recipe, tech, vegetation and vein
 * tables it writes selected gameplay fields of each record, in order, into a memory stream and
 * hashes that stream with MD5F.Compute_Opt. Each type check returns as soon as it matches, so only
 * one branch runs. A null table, or a table of any other type, gives an empty string. Only the
 * listed fields are written, so changing text or other unlisted fields leaves the signature
 * unchanged, while changing a listed value, an array length or the record order changes the bytes
 * that are hashed.
 */
using System;
using System.IO;

public class ProtoSignature_0_9_25_2367
{
	public static string CalculateSignature(ProtoTable protoSet)
	{
		if (protoSet == null)
		{
			// A null table yields an empty string and nothing is hashed.
			return "";
		}
		// The using blocks dispose the stream and the writer on every return path; 1024 is only
		// the starting capacity.
		using (MemoryStream memoryStream = new MemoryStream(1024))
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				if (protoSet is ItemProtoSet)
				{
					ItemProtoSet itemProtoSet = protoSet as ItemProtoSet;
					ItemProto[] dataArray = itemProtoSet.dataArray;
					if (dataArray != null)
					{
						// The count includes null slots, which write nothing, so an array of 3
						// with one null writes 3 and then two records.
						binaryWriter.Write(itemProtoSet.Length);
						for (int i = 0; i < dataArray.Length; i++)
						{
							if (dataArray[i] != null)
							{
								// These ten item fields, in this order, make up each item's bytes.
								binaryWriter.Write(dataArray[i].StackSize);
								binaryWriter.Write(dataArray[i].HpMax);
								binaryWriter.Write(dataArray[i].Ability);
								binaryWriter.Write(dataArray[i].HeatValue);
								binaryWriter.Write(dataArray[i].Potential);
								binaryWriter.Write(dataArray[i].ReactorInc);
								binaryWriter.Write(dataArray[i].UnlockKey);
								binaryWriter.Write(dataArray[i].PreTechOverride);
								binaryWriter.Write(dataArray[i].IsFluid);
								binaryWriter.Write(dataArray[i].BuildInGas);
							}
						}
					}
					// Rewinds so the hash reads from the first written byte, because the writer
					// leaves the position at the end; if dataArray is null, the hash covers an
					// empty stream.
					memoryStream.Seek(0L, SeekOrigin.Begin);
					return MD5F.Compute_Opt(memoryStream);
				}
				if (protoSet is RecipeProtoSet)
				{
					RecipeProtoSet recipeProtoSet = protoSet as RecipeProtoSet;
					RecipeProto[] dataArray2 = recipeProtoSet.dataArray;
					if (dataArray2 != null)
					{
						// The recipe count also includes null slots.
						binaryWriter.Write(recipeProtoSet.Length);
						for (int j = 0; j < dataArray2.Length; j++)
						{
							RecipeProto recipeProto = dataArray2[j];
							if (recipeProto != null)
							{
								// The enum is written as its int value.
								binaryWriter.Write((int)recipeProto.Type);
								binaryWriter.Write(recipeProto.Handcraft);
								binaryWriter.Write(recipeProto.TimeSpend);
								// Each array is written as its length and then its elements; a
								// null array writes nothing, which differs from an empty array,
								// which writes a count of 0.
								if (recipeProto.Items != null)
								{
									binaryWriter.Write(recipeProto.Items.Length);
									for (int k = 0; k < recipeProto.Items.Length; k++)
									{
										binaryWriter.Write(recipeProto.Items[k]);
									}
								}
								if (recipeProto.ItemCounts != null)
								{
									binaryWriter.Write(recipeProto.ItemCounts.Length);
									for (int l = 0; l < recipeProto.ItemCounts.Length; l++)
									{
										binaryWriter.Write(recipeProto.ItemCounts[l]);
									}
								}
								if (recipeProto.Results != null)
								{
									binaryWriter.Write(recipeProto.Results.Length);
									for (int m = 0; m < recipeProto.Results.Length; m++)
									{
										binaryWriter.Write(recipeProto.Results[m]);
									}
								}
								if (recipeProto.ResultCounts != null)
								{
									binaryWriter.Write(recipeProto.ResultCounts.Length);
									for (int n = 0; n < recipeProto.ResultCounts.Length; n++)
									{
										binaryWriter.Write(recipeProto.ResultCounts[n]);
									}
								}
							}
						}
					}
					// Rewinds as in the item branch; a null recipe array hashes an empty stream.
					memoryStream.Seek(0L, SeekOrigin.Begin);
					return MD5F.Compute_Opt(memoryStream);
				}
				if (protoSet is TechProtoSet)
				{
					TechProtoSet techProtoSet = protoSet as TechProtoSet;
					TechProto[] dataArray3 = techProtoSet.dataArray;
					if (dataArray3 != null)
					{
						// Writes the count first, then each non-null tech.
						binaryWriter.Write(techProtoSet.Length);
						for (int num = 0; num < dataArray3.Length; num++)
						{
							TechProto techProto = dataArray3[num];
							if (techProto != null)
							{
								// The tech fields are written in a fixed order, and reordering
								// these writes changes every tech signature.
								binaryWriter.Write(techProto.Level);
								binaryWriter.Write(techProto.MaxLevel);
								binaryWriter.Write(techProto.LevelCoef1);
								binaryWriter.Write(techProto.LevelCoef2);
								binaryWriter.Write(techProto.HashNeeded);
								// Follows the recipe rule: a length prefix, then the elements, and
								// nothing for a null array.
								if (techProto.PreTechs != null)
								{
									binaryWriter.Write(techProto.PreTechs.Length);
									for (int num2 = 0; num2 < techProto.PreTechs.Length; num2++)
									{
										binaryWriter.Write(techProto.PreTechs[num2]);
									}
								}
								if (techProto.PreTechsImplicit != null)
								{
									binaryWriter.Write(techProto.PreTechsImplicit.Length);
									for (int num3 = 0; num3 < techProto.PreTechsImplicit.Length; num3++)
									{
										binaryWriter.Write(techProto.PreTechsImplicit[num3]);
									}
								}
								if (techProto.Items != null)
								{
									binaryWriter.Write(techProto.Items.Length);
									for (int num4 = 0; num4 < techProto.Items.Length; num4++)
									{
										binaryWriter.Write(techProto.Items[num4]);
									}
								}
								if (techProto.ItemPoints != null)
								{
									binaryWriter.Write(techProto.ItemPoints.Length);
									for (int num5 = 0; num5 < techProto.ItemPoints.Length; num5++)
									{
										binaryWriter.Write(techProto.ItemPoints[num5]);
									}
								}
								if (techProto.UnlockRecipes != null)
								{
									binaryWriter.Write(techProto.UnlockRecipes.Length);
									for (int num6 = 0; num6 < techProto.UnlockRecipes.Length; num6++)
									{
										binaryWriter.Write(techProto.UnlockRecipes[num6]);
									}
								}
								if (techProto.UnlockFunctions != null)
								{
									binaryWriter.Write(techProto.UnlockFunctions.Length);
									for (int num7 = 0; num7 < techProto.UnlockFunctions.Length; num7++)
									{
										binaryWriter.Write(techProto.UnlockFunctions[num7]);
									}
								}
								// UnlockFunctions and UnlockValues are separate arrays, each with
								// its own length prefix, so their lengths need not match for
								// writing.
								if (techProto.UnlockValues != null)
								{
									binaryWriter.Write(techProto.UnlockValues.Length);
									for (int num8 = 0; num8 < techProto.UnlockValues.Length; num8++)
									{
										binaryWriter.Write(techProto.UnlockValues[num8]);
									}
								}
								if (techProto.AddItems != null)
								{
									binaryWriter.Write(techProto.AddItems.Length);
									for (int num9 = 0; num9 < techProto.AddItems.Length; num9++)
									{
										binaryWriter.Write(techProto.AddItems[num9]);
									}
								}
								if (techProto.AddItemCounts != null)
								{
									binaryWriter.Write(techProto.AddItemCounts.Length);
									for (int num10 = 0; num10 < techProto.AddItemCounts.Length; num10++)
									{
										binaryWriter.Write(techProto.AddItemCounts[num10]);
									}
								}
							}
						}
					}
					memoryStream.Seek(0L, SeekOrigin.Begin);
					return MD5F.Compute_Opt(memoryStream);
				}
				if (protoSet is VegeProtoSet)
				{
					VegeProtoSet vegeProtoSet = protoSet as VegeProtoSet;
					VegeProto[] dataArray4 = vegeProtoSet.dataArray;
					if (dataArray4 != null)
					{
						// The vegetation count keeps its prefix, but the per-record arrays below
						// have none.
						binaryWriter.Write(vegeProtoSet.Length);
						for (int num11 = 0; num11 < dataArray4.Length; num11++)
						{
							VegeProto vegeProto = dataArray4[num11];
							if (vegeProto != null)
							{
								binaryWriter.Write(vegeProto.MiningTime);
								binaryWriter.Write(vegeProto.HpMax);
								// Only the elements are written here, with no length prefix.
								if (vegeProto.MiningItem != null)
								{
									for (int num12 = 0; num12 < vegeProto.MiningItem.Length; num12++)
									{
										binaryWriter.Write(vegeProto.MiningItem[num12]);
									}
								}
								if (vegeProto.MiningCount != null)
								{
									for (int num13 = 0; num13 < vegeProto.MiningCount.Length; num13++)
									{
										binaryWriter.Write(vegeProto.MiningCount[num13]);
									}
								}
								if (vegeProto.MiningChance != null)
								{
									for (int num14 = 0; num14 < vegeProto.MiningChance.Length; num14++)
									{
										binaryWriter.Write(vegeProto.MiningChance[num14]);
									}
								}
							}
						}
					}
					// Each branch rewinds before hashing, for the same reason as the item branch.
					memoryStream.Seek(0L, SeekOrigin.Begin);
					return MD5F.Compute_Opt(memoryStream);
				}
				if (protoSet is VeinProtoSet)
				{
					VeinProtoSet veinProtoSet = protoSet as VeinProtoSet;
					VeinProto[] dataArray5 = veinProtoSet.dataArray;
					if (dataArray5 != null)
					{
						// Writes the count first, then two fields per non-null vein.
						binaryWriter.Write(veinProtoSet.Length);
						for (int num15 = 0; num15 < dataArray5.Length; num15++)
						{
							VeinProto veinProto = dataArray5[num15];
							if (veinProto != null)
							{
								// Only MiningItem and MiningTime contribute for veins.
								binaryWriter.Write(veinProto.MiningItem);
								binaryWriter.Write(veinProto.MiningTime);
							}
						}
					}
					memoryStream.Seek(0L, SeekOrigin.Begin);
					return MD5F.Compute_Opt(memoryStream);
				}
			}
		}
		// Reached for table types other than the five handled above.
		return "";
	}
}
