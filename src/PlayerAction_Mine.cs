/*
 * Runs the mecha's per-tick resource gathering. On a gas planet it can auto-extract gas into the
 * player's package. On any factory planet it advances a fixed-point mining counter on the
 * vegetation or vein picked by a reached Mine order, paying mecha energy each tick and pulling
 * items, statistics and world removal when the counter fills. It ends by showing a resource tip
 * for the vein or plant under the cursor. Fields carry the target and progress from one tick to
 * the next, and the two flag fields are rebuilt from zero every tick.
 */
using System;
using UnityEngine;

public class PlayerAction_Mine : PlayerAction
	{
		/// <summary>
		/// Current target kind and id; Entity with id 0 means nothing is being mined, and a change
		/// of either resets miningTick.
		/// </summary>
		public EObjectType miningType;
		public int miningId;
		/// <summary>
		/// Progress in units of 1/10000; a target completes when it reaches MiningTime * 10000.
		/// </summary>
		public int miningTick;
		public bool autoExtractGas;
		/// <summary>
		/// Bit per vein type (1 &lt;&lt; type) set during this tick only, since GameTick zeroes
		/// both flag fields first.
		/// </summary>
		public int miningFlag;
		public int veinMiningFlag;
		/// <summary>
		/// One accumulator per gas slot, indexed like localPlanet.gasItems, so a planet may offer
		/// at most 32 gas items.
		/// </summary>
		public float[] extractGasProgress = new float[32];
		public float percent { get; private set; }
		public int miningProtoId { get; private set; }
		public override void GameTick(long timei)
		{
			// Seconds per tick at 60 ticks per second, used to scale per-second rates.
			double num = 0.0166666675359011;
			PlanetFactory factory = this.player.factory;
			this.miningFlag = 0;
			this.veinMiningFlag = 0;
			PlanetData localPlanet = GameMain.localPlanet;
			// Extraction only continues while standing, walking or flying on a gas planet with a
			// factory and a living player; otherwise the switch is turned off.
			if (factory != null && localPlanet != null && localPlanet.type == EPlanetType.Gas && this.player.movementState <= EMovementState.Fly && this.player.isAlive)
			{
				if (this.autoExtractGas)
				{
					float[] gasSpeeds = localPlanet.gasSpeeds;
					int[] gasItems = localPlanet.gasItems;
					int num2 = gasItems.Length;
					for (int i = 0; i < num2; i++)
					{
						// Progress grows by speed/60 per tick; for example a speed of 0.5 crosses
						// 1 after about 120 ticks, yields one item and keeps the remainder.
						this.extractGasProgress[i] += (float)((double)gasSpeeds[i] * num);
						if (this.extractGasProgress[i] > 1f)
						{
							this.extractGasProgress[i] -= 1f;
							int num3 = gasItems[i];
							int num4 = 1;
							if (num4 > 0 && LDB.items.Select(num3) != null)
							{
								int num5 = this.player.TryAddItemToPackage(num3, num4, 0, true, 0, false);
								AddProductionStat(num3, num4, factory);
								// Gas items are mapped back to a vein type to reuse the same
								// per-type flag bits as vein mining.
								this.miningFlag |= 1 << (int)LDB.veins.GetVeinTypeByItemId(num3);
								this.controller.gameData.history.AddFeatureValue(2250000 + num3, num4);
								if (num5 > 0)
								{
									UIItemup.Up(num3, num5);
									UIRealtimeTip.PopupItemGet(num3, num5, this.player.position - this.player.position.normalized * 2f, 0);
								}
							}
						}
					}
				}
			}
			else
			{
				this.autoExtractGas = false;
			}
			if (!this.autoExtractGas)
			{
				// Clearing here stops leftover progress from paying out instantly when extraction
				// is switched back on.
				Array.Clear(this.extractGasProgress, 0, this.extractGasProgress.Length);
			}
			if (factory == null)
			{
				this.miningId = 0;
			}
			else
			{
				if (this.controller.gameData.guideRunning)
				{
					// During the guide, mining and the resource tip are both skipped, leaving
					// target and progress untouched.
					return;
				}
				double reactorPowerConsRatio = this.player.mecha.reactorPowerConsRatio;
				// Energy requested for one tick; QueryEnergy returns what can actually be drawn
				// and the fraction granted, which scales mining speed below.
				double num6 = this.player.mecha.miningPower * reactorPowerConsRatio * num;
				double energyPerTick;
				float energyRatio;
				this.player.mecha.QueryEnergy(num6, out energyPerTick, out energyRatio);
				// Per-tick progress in 1/10000 units, rounded with +0.49; at miningSpeed 1 and
				// full energy this is 10000, so a MiningTime of 2 finishes in 2 ticks.
				int num7 = (int)(this.player.mecha.miningSpeed * energyRatio * 10000f + 0.49f);
				EObjectType eobjectType = EObjectType.Entity;
				int num8 = 0;
				OrderNode currentOrder = this.player.currentOrder;
				// Only a Mine order whose target has been reached supplies a target; any other
				// state falls back to no target.
				if (currentOrder != null && currentOrder.type == EOrderType.Mine && currentOrder.targetReached)
				{
					eobjectType = currentOrder.objType;
					num8 = currentOrder.objId;
				}
				if (eobjectType == EObjectType.Entity)
				{
					num8 = 0;
				}
				if (eobjectType == EObjectType.Vegetable && factory.GetVegeData(num8).id == 0)
				{
					num8 = 0;
				}
				// Missing veins and oil veins cannot be hand-mined, so they are treated as no
				// target.
				if (eobjectType == EObjectType.Vein)
				{
					if (factory.GetVeinData(num8).id == 0)
					{
						num8 = 0;
					}
					if (factory.GetVeinData(num8).type == EVeinType.Oil)
					{
						num8 = 0;
					}
				}
				if (this.miningType != eobjectType || this.miningId != num8)
				{
					this.miningType = eobjectType;
					this.miningId = num8;
					this.miningTick = 0;
				}
				if (this.miningId != 0)
				{
					if (this.miningType == EObjectType.Vegetable)
					{
						VegeData vegeData = factory.GetVegeData(this.miningId);
						this.miningProtoId = (int)vegeData.protoId;
						VegeProto vegeProto = LDB.veges.Select((int)vegeData.protoId);
						if (vegeProto != null)
						{
							this.miningTick += num7;
							this.player.mecha.coreEnergy -= energyPerTick;
							this.player.mecha.MarkEnergyChange(5, -num6);
							this.percent = Mathf.Clamp01((float)((double)this.miningTick / (double)(vegeProto.MiningTime * 10000)));
							if (this.miningTick >= vegeProto.MiningTime * 10000)
							{
								// Seeded from the plant id and the low 14 bits of the planet seed,
								// so the same plant always rolls the same drops.
								var drnd = new DotNet35Random((int)vegeData.id + ((this.player.planetData.seed & 16383) << 14));
								int num11 = 0;
								for (int j = 0; j < vegeProto.MiningItem.Length; j++)
								{
									if ((float)drnd.NextDouble() < vegeProto.MiningChance[j])
									{
										int num12 = vegeProto.MiningItem[j];
										// Drop count scales with the square of the plant's
										// vertical scale, rounded to nearest: a count of 2 at
										// scale 1.2 gives 2 * 1.44 + 0.5 = 3.38, so 3.
										int num13 = (int)((float)vegeProto.MiningCount[j] * (vegeData.scl.y * vegeData.scl.y) + 0.5f);
										if (num13 > 0 && LDB.items.Select(num12) != null)
										{
											int num14 = this.player.TryAddItemToPackage(num12, num13, 0, true, 0, false);
											AddProductionStat(num12, num13, factory);
											controller.gameData.history.AddFeatureValue(2150000 + num12, num13);
											if (num14 > 0)
											{
												UIItemup.Up(num12, num14);
												// num11 increments per shown popup so successive
												// drops from one plant are given distinct indices.
												UIRealtimeTip.PopupItemGet(num12, num14, vegeData.pos + vegeData.pos.normalized * 1f, num11++);
											}
										}
									}
								}
								VFEffectEmitter.Emit(vegeProto.MiningEffect, vegeData.pos, vegeData.rot);
								VFAudio.Create(vegeProto.MiningAudio, null, vegeData.pos, true, 0, -1, -1L);
								factory.RemoveVegeWithComponents(vegeData.id);
								GameMain.gameScenario.NotifyOnVegetableMined(vegeData.protoId);
								this.miningType = EObjectType.Entity;
								this.miningId = 0;
								this.miningTick = 0;
							}
						}
						else
						{
							// A plant with no prototype is removed outright without drops.
							this.miningTick = 0;
							this.percent = 0f;
							factory.RemoveVegeWithComponents(vegeData.id);
						}
					}
					else if (this.miningType == EObjectType.Vein)
					{
						bool isInfiniteResource = GameMain.data.gameDesc.isInfiniteResource;
						VeinData veinData = factory.GetVeinData(this.miningId);
						this.miningProtoId = (int)veinData.type;
						VeinProto veinProto = LDB.veins.Select((int)veinData.type);
						if (veinProto != null)
						{
							this.miningTick += num7;
							this.player.mecha.coreEnergy -= energyPerTick;
							this.player.mecha.MarkEnergyChange(5, -num6);
							this.percent = Mathf.Clamp01((float)((double)this.miningTick / (double)(veinProto.MiningTime * 10000)));
							// A loop rather than an if, so a tick whose progress covers several
							// MiningTime periods yields several items, and the remainder carries
							// over.
							while (this.miningTick >= veinProto.MiningTime * 10000)
							{
								this.miningTick -= veinProto.MiningTime * 10000;
								if (factory.veinPool[this.miningId].amount > 0)
								{
									int num15 = this.player.TryAddItemToPackage(veinProto.MiningItem, 1, 0, true, 0, false);
									AddProductionStat(veinProto.MiningItem, 1, factory);
									this.miningFlag |= 1 << (int)veinData.type;
									this.veinMiningFlag |= 1 << (int)veinData.type;
									if (num15 > 0)
									{
										UIItemup.Up(veinProto.MiningItem, num15);
										UIRealtimeTip.PopupItemGet(veinProto.MiningItem, num15, veinData.pos + veinData.pos.normalized * 2f, 0);
									}
									if (!isInfiniteResource)
									{
										// With infinite resources neither the vein nor its group
										// is decremented, so the vein never reaches zero from
										// mining.
										factory.veinPool[this.miningId].amount--;
										factory.veinGroups[(int)veinData.groupIndex].amount--;
									}
									VFEffectEmitter.Emit(veinProto.MiningEffect, veinData.pos, Maths.SphericalRotation(veinData.pos, 0f));
									VFAudio.Create(veinProto.MiningAudio, null, veinData.pos, true, 0, -1, -1L);
									int amount = (int)factory.veinPool[this.miningId].amount;
									// Depletion animation time rises as the vein empties: 20000 or
									// more gives 0, 10000 gives 0.5, 0 gives 1.
									factory.veinAnimPool[this.miningId].time = ((amount < 20000) ? (1f - (float)amount * 0.00005f) : 0f);
									controller.gameData.history.AddFeatureValue(2200000 + veinProto.MiningItem, 1);
								}
								if (factory.veinPool[this.miningId].amount <= 0)
								{
									int groupIndex = (int)veinData.groupIndex;
									VFEffectEmitter.Emit(veinProto.MiningEffect, veinData.pos, Maths.SphericalRotation(veinData.pos, 0f));
									VFAudio.Create(veinProto.MiningAudio, null, veinData.pos, true, 0, -1, -1L);
									factory.RemoveVeinWithComponents(veinData.id);
									factory.RecalculateVeinGroup(groupIndex);
									this.miningTick = 0;
									this.miningType = EObjectType.Entity;
									this.miningId = 0;
									if (GameMain.gameScenario != null)
									{
										GameMain.gameScenario.NotifyOnVeinExhausted();
										// Both branches break so the loop stops once the vein is
										// gone and miningId is 0.
										break;
									}
									break;
								}
							}
						}
						else
						{
							this.miningTick = 0;
							this.percent = 0f;
							factory.RemoveVeinWithComponents(veinData.id);
							// A vein with no prototype is removed and every group recomputed, as
							// its group index is not used here.
							factory.RecalculateAllVeinGroups();
						}
					}
					else
					{
						this.miningProtoId = 0;
						this.miningTick = 0;
						this.percent = 0f;
					}
				}
				else
				{
					this.miningProtoId = 0;
					this.miningTick = 0;
					this.percent = 0f;
				}
				if (this.controller.cmd.type != ECommand.Build && !this.player.combatState)
				{
					RaycastLogic raycast = this.controller.cmd.raycast;
					if (raycast.castVein.id > 0)
					{
						// Vein tips need the hit within 160 units and a non-oil vein; returning
						// here skips the plant check.
						if (raycast.castHit.dist < 160f && raycast.castVein.type != EVeinType.Oil)
						{
							int productId = raycast.castVein.productId;
							int amount2 = raycast.castVein.amount;
							UIResourceTip.Show(raycast.castVein.pos.normalized * 1f + raycast.castVein.pos, productId, amount2, 0.6f);
							return;
						}
					}
					else if (raycast.castVege.id > 0 && raycast.castHit.dist < 160f)
					{
						VegeProto vegeProto2 = LDB.veges.Select((int)raycast.castVege.protoId);
						if (vegeProto2 != null && vegeProto2.MiningItem.Length != 0 && vegeProto2.MiningCount.Length != 0)
						{
							// The plant tip shows only the first drop with its scaled count,
							// ignoring drop chance and other drops.
							int num18 = vegeProto2.MiningItem[0];
							int num19 = (int)((float)vegeProto2.MiningCount[0] * (raycast.castVege.scl.y * raycast.castVege.scl.y) + 0.5f);
							int protoId = num18;
							int amount3 = num19;
							UIResourceTip.Show(raycast.castVege.pos.normalized * 1f + raycast.castVege.pos, protoId, amount3, 0.6f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the yield to the production statistics pool selected by the factory's index.
		/// </summary>
		public void AddProductionStat(int itemId, int itemCount, PlanetFactory factory)
		{
			GameMain.statistics.production.factoryStatPool[factory.index].AddProductionToTotalArray(itemId, itemCount);
		}
	}
