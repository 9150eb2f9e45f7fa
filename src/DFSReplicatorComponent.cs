/*
 * A pooled replicator that turns its builder's matter and energy into units of one formation. A
 * tick runs when its builder is active and the formation has vacancies and a positive supply
 * balance. It then pays one step, or under hive turbo several steps capped by aggression level.
 * Every productSpMax steps adds a unit, and the hive is asked to spawn it at the stored initial
 * pose only when isLocal. Export narrows many fields, so Import must read the same widths in the
 * same order.
 */
using System.IO;
using UnityEngine;

public struct DFSReplicatorComponent : IPoolElement
{
	public int id;

	public int enemyId;

	public int builderId;

	public int productId;

	public int productFormId;

	public int productSpMatter;

	public int productSpEnergy;

	public int productSpMax;

	public int turboSpeed;

	public int unitSupply;

	public Vector3 productInitialPos;

	public Quaternion productInitialRot;

	public Vector3 productInitialVel;

	public int productInitialTick;

	public int productSp;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public void Reset()
	{
		this = default(DFSReplicatorComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write((ushort)id);
		if (id > 0)
		{
			w.Write(enemyId);
			w.Write(builderId);
			// productId is written as short; form and unitSupply as byte; matter cost, max,
			// turboSpeed, initial tick and progress as ushort. Values outside those ranges wrap.
			w.Write((short)productId);
			w.Write((byte)productFormId);
			w.Write((ushort)productSpMatter);
			w.Write(productSpEnergy);
			w.Write((ushort)productSpMax);
			w.Write((ushort)turboSpeed);
			w.Write((byte)unitSupply);
			w.Write(productInitialPos.x);
			w.Write(productInitialPos.y);
			w.Write(productInitialPos.z);
			w.Write(productInitialRot.x);
			w.Write(productInitialRot.y);
			w.Write(productInitialRot.z);
			w.Write(productInitialRot.w);
			w.Write(productInitialVel.x);
			w.Write(productInitialVel.y);
			w.Write(productInitialVel.z);
			w.Write((ushort)productInitialTick);
			w.Write((ushort)productSp);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadUInt16();
		if (id > 0)
		{
			enemyId = r.ReadInt32();
			builderId = r.ReadInt32();
			productId = r.ReadInt16();
			productFormId = r.ReadByte();
			productSpMatter = r.ReadUInt16();
			productSpEnergy = r.ReadInt32();
			productSpMax = r.ReadUInt16();
			turboSpeed = r.ReadUInt16();
			unitSupply = r.ReadByte();
			productInitialPos.x = r.ReadSingle();
			productInitialPos.y = r.ReadSingle();
			productInitialPos.z = r.ReadSingle();
			productInitialRot.x = r.ReadSingle();
			productInitialRot.y = r.ReadSingle();
			productInitialRot.z = r.ReadSingle();
			productInitialRot.w = r.ReadSingle();
			productInitialVel.x = r.ReadSingle();
			productInitialVel.y = r.ReadSingle();
			productInitialVel.z = r.ReadSingle();
			productInitialTick = r.ReadUInt16();
			productSp = r.ReadUInt16();
		}
	}

	public void LogicTick(EnemyDFHiveSystem hive, EnemyBuilderComponent[] builderPool, EAggressiveLevel agglv, float turboRatio, bool isLocal)
	{
		// The caller's turboRatio is replaced by 1, so the value passed in has no effect on the
		// cap.
		turboRatio = 1f;
		ref EnemyBuilderComponent reference = ref builderPool[builderId];
		if (reference.state >= 3)
		{
			bool flag = false;
			EnemyFormation enemyFormation = hive.forms[productFormId];
			if (enemyFormation.vacancyCount > 0 && enemyFormation.supplyBalance > 0)
			{
				if (hive.turboTicks > 0)
				{
					// Under turbo, the step count is the lesser of what matter and energy can pay
					// for and a cap from turboSpeed scaled by aggression level. Levels outside the
					// switch leave the cap at 1. With turboSpeed 5 at Sharp the cap is (int)(3.75
					// + 0.5) = 4, so matter for 10 steps and energy for 6 pays 4.
					int num = reference.matter / productSpMatter;
					int num2 = reference.energy / productSpEnergy;
					int num3 = ((num < num2) ? num : num2);
					if (num3 >= 1)
					{
						int num4 = 1;
						switch (agglv)
						{
						case EAggressiveLevel.Rampage:
							num4 = (int)((float)turboSpeed * turboRatio * 1f + 0.5f);
							break;
						case EAggressiveLevel.Sharp:
							num4 = (int)((float)turboSpeed * turboRatio * 0.75f + 0.5f);
							break;
						case EAggressiveLevel.Normal:
							num4 = (int)((float)turboSpeed * turboRatio * 0.5f + 0.5f);
							break;
						case EAggressiveLevel.Torpid:
							num4 = (int)((float)turboSpeed * turboRatio * 0.4f + 0.5f);
							break;
						case EAggressiveLevel.Passive:
							num4 = (int)((float)turboSpeed * turboRatio * 0.4f + 0.5f);
							break;
						case EAggressiveLevel.Dummy:
							num4 = (int)((float)turboSpeed * turboRatio * 0.4f + 0.5f);
							break;
						}
						num3 = ((num3 < num4) ? num3 : num4);
						reference.matter -= productSpMatter * num3;
						reference.energy -= productSpEnergy * num3;
						productSp += num3;
						hive.matterConsumeStat += productSpMatter * num3;
						// This is a loop because several steps can finish more than one unit. A
						// spawn is queued only for a positive AddUnit result on the local side.
						while (productSp >= productSpMax)
						{
							productSp -= productSpMax;
							int num5 = enemyFormation.AddUnit();
							if (isLocal && num5 > 0)
							{
								hive.InitiateUnitDeferred(productFormId, num5, productInitialPos, productInitialRot, productInitialVel, productInitialTick);
							}
						}
					}
				}
				else if (reference.matter >= productSpMatter && reference.energy >= productSpEnergy)
				{
					reference.matter -= productSpMatter;
					reference.energy -= productSpEnergy;
					productSp++;
					hive.matterConsumeStat += productSpMatter;
					while (productSp >= productSpMax)
					{
						productSp -= productSpMax;
						int num6 = enemyFormation.AddUnit();
						if (isLocal && num6 > 0)
						{
							hive.InitiateUnitDeferred(productFormId, num6, productInitialPos, productInitialRot, productInitialVel, productInitialTick);
						}
					}
				}
				// The builder is marked busy whenever the formation has room and supply, even on a
				// tick where nothing could be paid.
				flag = true;
			}
			reference.state = (flag ? 4 : 3);
		}
	}

	public void DebugGUI()
	{
		GUILayout.Space(6f);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Replicate", GUILayout.Width(150f));
		GUILayout.Label($"{productSp}/{productSpMax}");
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Returns 8113 - id, so 8113 maps to 0 and 8111 to 2; ids above 8113 give a negative result.
	/// </summary>
	public static int ProductToForm(int _protoId)
	{
		return 8113 - _protoId;
	}
}
