/*
 * Quick-fills a placed factory entity from the main player's package or from the item held in
 * hand, and tops up couriers, drones and ships from the package. EntityFastFillIn reads which
 * component ids the entity's record carries and handles each non-zero one in a fixed order. For
 * each it works out how much the component lacks, pulls items through the player's take methods
 * and adds what was obtained to the component's counters. Belt-fed parts go through
 * BeltFastFillIn, which inserts at most one item per call. The reused _tmp_items bundle, passed to
 * the take calls, is handed back as itemBundle; _tmp_itemIds and _tmp_package are scratch buffers
 * shared by both fill methods. EntityAutoReplenishIfNeeded works on its own, taking items from the
 * tail of the package and showing a localized popup tip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlanetFactory
{
	/// <summary>
	/// itemBundle is the shared _tmp_items object, reset at entry, so callers must read it before
	/// the next call. When an entity carries several component ids, they are handled in this order,
	/// so earlier parts get items first.
	/// </summary>
	public void EntityFastFillIn(int entityId, bool fromPackage, out ItemBundle itemBundle)
	{
		if (this._tmp_items == null)
		{
			this._tmp_items = new ItemBundle();
		}
		// Cleared before the entity check, so an invalid entity returns an empty bundle rather
		// than the previous call's totals.
		this._tmp_items.Clear();
		itemBundle = this._tmp_items;
		if (this._tmp_itemIds == null)
		{
			this._tmp_itemIds = new ItemBundle();
		}
		// Scratch set of candidate item ids; only its keys are used, by BeltFastFillIn and the
		// spraycoater belt path.
		this._tmp_itemIds.Clear();
		// Id 0, or a pool slot whose stored id differs from entityId, means there is no live
		// entity here.
		if (entityId == 0 || this.entityPool[entityId].id != entityId)
		{
			return;
		}
		Player player = this.gameData.mainPlayer;
		int size = player.package.size;
		// Snapshot of the package that BeltFastFillIn probes. It is created here, before any belt
		// fill can run, and resized to the current package size so that copying size grids fits.
		if (this._tmp_package == null)
		{
			this._tmp_package = new StorageComponent(size);
		}
		if (size != this._tmp_package.size)
		{
			this._tmp_package.SetSize(size);
		}
		Array.Copy(player.package.grids, this._tmp_package.grids, size);
		// In hand mode with nothing held there is nothing to give, so return once the snapshot is
		// set up.
		if (!fromPackage && (player.inhandItemCount == 0 || player.inhandItemId == 0))
		{
			return;
		}
		EntityData entityData = this.entityPool[entityId];
		if (entityData.beltId > 0)
		{
			this.BeltFastFillIn(entityData.beltId, 0, fromPackage, 0, 0);
		}
		// The splitter's filter is passed as the required item for output0 and as the blocked item
		// for outputs 1 to 3. With outFilter X, output0 takes only X and the other outputs take
		// anything except X.
		if (entityData.splitterId > 0)
		{
			int splitterId = entityData.splitterId;
			SplitterComponent[] splitterPool = this.cargoTraffic.splitterPool;
			int outFilter = splitterPool[splitterId].outFilter;
			int output0 = splitterPool[splitterId].output0;
			int output1 = splitterPool[splitterId].output1;
			int output2 = splitterPool[splitterId].output2;
			int output3 = splitterPool[splitterId].output3;
			if (output0 > 0)
			{
				this.BeltFastFillIn(output0, 0, fromPackage, outFilter, 0);
			}
			if (output1 > 0)
			{
				this.BeltFastFillIn(output1, 0, fromPackage, 0, outFilter);
			}
			if (output2 > 0)
			{
				this.BeltFastFillIn(output2, 0, fromPackage, 0, outFilter);
			}
			if (output3 > 0)
			{
				this.BeltFastFillIn(output3, 0, fromPackage, 0, outFilter);
			}
		}
		if (entityData.monitorId > 0)
		{
			int monitorId = entityData.monitorId;
			int targetBeltId = this.cargoTraffic.monitorPool[monitorId].targetBeltId;
			if (targetBeltId > 0)
			{
				// An offset of -10 targets a point ten positions back along the path from the
				// belt's own index. BeltFastFillIn clamps it to the path start, and the monitor's
				// cargoFilter limits which item may go in.
				this.BeltFastFillIn(targetBeltId, -10, fromPackage, this.cargoTraffic.monitorPool[monitorId].cargoFilter, 0);
			}
		}
		if (entityData.storageId > 0)
		{
			if (fromPackage)
			{
				StorageComponent package = player.package;
				// The package is moved into the storage by TransferTo, which receives _tmp_items
				// for the tally.
				StorageComponent storageComponent = this.factoryStorage.storagePool[entityData.storageId];
				package.TransferTo(storageComponent, this._tmp_items);
			}
			else
			{
				StorageComponent storageComponent2 = this.factoryStorage.storagePool[entityData.storageId];
				int handItemId = player.inhandItemId;
				int handItemCount = player.inhandItemCount;
				int handItemInc = player.inhandItemInc;
				int remainInc = 0;
				// added is how many held items the storage accepted, and remainInc is the inc left
				// over for the rest. For example, holding 30 with room for 20 leaves 10 in hand
				// carrying remainInc.
				int added = storageComponent2.AddItemStacked(handItemId, handItemCount, handItemInc, out remainInc);
				int remainCount = handItemCount - added;
				this._tmp_items.Alter(handItemId, added);
				// The unsafe setters write the hand fields directly. Setting all three to 0 when
				// nothing remains empties the hand.
				if (remainCount > 0)
				{
					player.SetHandItemId_Unsafe(handItemId);
					player.SetHandItemCount_Unsafe(remainCount);
					player.SetHandItemInc_Unsafe(remainInc);
				}
				else
				{
					player.SetHandItemId_Unsafe(0);
					player.SetHandItemCount_Unsafe(0);
					player.SetHandItemInc_Unsafe(0);
				}
			}
		}
		if (entityData.tankId > 0)
		{
			int tankId = entityData.tankId;
			TankComponent[] tankPool = this.factoryStorage.tankPool;
			if (fromPackage)
			{
				// For an empty tank, connected tanks are searched for a fluid so that only a
				// matching fluid is pulled from the package.
				int fluidId = tankPool[tankId].fluidId;
				if (fluidId == 0)
				{
					bool isOutput;
					int otherId;
					int otherSlot;
					// The walk is capped at 60 hops so that a connection chain that loops back
					// cannot spin forever.
					int searchLimit = 60;
					// Follows the chain through the multi-level input slot first. Negative ids are
					// followed but their tank is not read.
					this.planet.factory.ReadObjectConn(entityId, PlanetFactory.kMultiLevelInputSlot, out isOutput, out otherId, out otherSlot);
					while (otherId != 0 && searchLimit > 0)
					{
						searchLimit--;
						if (otherId > 0)
						{
							int otherTankId = this.entityPool[otherId].tankId;
							fluidId = tankPool[otherTankId].fluidId;
						}
						if (fluidId > 0)
						{
							break;
						}
						this.planet.factory.ReadObjectConn(otherId, PlanetFactory.kMultiLevelInputSlot, out isOutput, out otherId, out otherSlot);
					}
				}
				// If the input side found nothing, the output-slot chain is walked the same way.
				if (fluidId == 0)
				{
					bool isOutput;
					int otherId;
					int otherSlot;
					int searchLimit = 60;
					this.planet.factory.ReadObjectConn(entityId, PlanetFactory.kMultiLevelOutputSlot, out isOutput, out otherId, out otherSlot);
					while (otherId != 0 && searchLimit > 0)
					{
						searchLimit--;
						if (otherId > 0)
						{
							int otherTankId = this.entityPool[otherId].tankId;
							fluidId = tankPool[otherTankId].fluidId;
						}
						if (fluidId > 0)
						{
							break;
						}
						this.planet.factory.ReadObjectConn(otherId, PlanetFactory.kMultiLevelOutputSlot, out isOutput, out otherId, out otherSlot);
					}
				}
				StorageComponent.GRID[] grids = player.package.grids;
				// At most 2 fluid units are moved per call from the package.
				int remainFill = 2;
				// Grids are scanned from the last slot backward. A grid is accepted only if it
				// holds a fluid matching fluidId, or any fluid when fluidId is still 0.
				for (int gridIndex = grids.Length - 1; gridIndex >= 0; gridIndex--)
				{
					if (grids[gridIndex].count != 0 && grids[gridIndex].itemId != 0 && ItemProto.isFluid(grids[gridIndex].itemId) && (grids[gridIndex].itemId == fluidId || fluidId == 0))
					{
						int takeItemId = fluidId;
						int inc;
						// The take is capped by both remainFill and the tank's free space. For
						// example, a grid of 5 with remainFill 2 and space 1 takes 1.
						int takeCount = (grids[gridIndex].count > remainFill) ? remainFill : grids[gridIndex].count;
						int space = tankPool[tankId].fluidCapacity - tankPool[tankId].fluidCount;
						if (space == 0)
						{
							break;
						}
						if (space < takeCount)
						{
							takeCount = space;
						}
						if (takeCount > 0)
						{
							// TakeItemFromGrid can lower takeCount or change takeItemId, so the
							// tank is updated only with what was actually taken.
							player.package.TakeItemFromGrid(gridIndex, ref takeItemId, ref takeCount, out inc);
							if (takeCount > 0 && takeItemId > 0)
							{
								// A typeless tank takes the type of the first fluid put in.
								if (tankPool[tankId].fluidId == 0)
								{
									tankPool[tankId].fluidId = takeItemId;
								}
								tankPool[tankId].fluidCount += takeCount;
								tankPool[tankId].fluidInc += inc;
								this._tmp_items.Alter(takeItemId, takeCount);
							}
							// If the first grid gave only 1, the scan goes on to earlier grids for
							// the second unit.
							remainFill -= takeCount;
							if (remainFill == 0)
							{
								break;
							}
						}
					}
				}
			}
			else if (player.inhandItemId > 0 && ItemProto.isFluid(player.inhandItemId) && player.inhandItemCount > 0 && (player.inhandItemId == tankPool[tankId].fluidId || tankPool[tankId].fluidId == 0 || tankPool[tankId].fluidCount == 0))
			{
				// Hand mode accepts a held fluid that matches the tank, or any fluid when the tank
				// is typeless or empty.
				int inhandItemId = player.inhandItemId;
				// Holding 2 or more moves 2 units, holding 1 moves 1, and either is then capped by
				// free space.
				int fillCount = (player.inhandItemCount > 1) ? 2 : 1;
				int space = tankPool[tankId].fluidCapacity - tankPool[tankId].fluidCount;
				if (space < fillCount)
				{
					fillCount = space;
				}
				if (fillCount > 0)
				{
					int inc;
					player.UseHandItems(fillCount, out inc);
					// An empty tank is retyped to the held fluid even if it kept an old fluidId.
					if (tankPool[tankId].fluidId == 0 || tankPool[tankId].fluidCount == 0)
					{
						tankPool[tankId].fluidId = inhandItemId;
					}
					tankPool[tankId].fluidCount += fillCount;
					tankPool[tankId].fluidInc += inc;
					// Once the hand count reaches 0, the hand is reset to id, count and inc 0.
					if (player.inhandItemCount <= 0)
					{
						player.SetHandItems(0, 0, 0);
					}
					// The tally is logged under the tank's fluidId, which the lines above have set
					// to the held fluid when needed.
					this._tmp_items.Alter(tankPool[tankId].fluidId, fillCount);
				}
			}
		}
		if (entityData.minerId > 0)
		{
			// A miner is filled through the belt it inserts into, restricted to its product.
			MinerComponent minerComponent = this.factorySystem.minerPool[entityData.minerId];
			int productId = minerComponent.productId;
			// A miner with no product set falls back to the product of its current vein.
			if (productId == 0 && minerComponent.veinCount > 0)
			{
				productId = this.veinPool[minerComponent.veins[minerComponent.currentVeinIndex]].productId;
			}
			if (productId > 0 && minerComponent.insertTarget > 0)
			{
				int beltId = this.entityPool[minerComponent.insertTarget].beltId;
				if (beltId > 0)
				{
					this.BeltFastFillIn(beltId, 0, fromPackage, productId, 0);
				}
			}
		}
		// Each recipe input is topped up to requireCounts times 50 for smelting recipes and times
		// 20 otherwise.
		if (entityData.assemblerId > 0)
		{
			int assemblerId = entityData.assemblerId;
			AssemblerComponent[] assemblerPool = this.factorySystem.assemblerPool;
			if (assemblerPool[assemblerId].recipeId > 0)
			{
				int[] requires = assemblerPool[assemblerId].requires;
				int[] requireCounts = assemblerPool[assemblerId].requireCounts;
				int[] served = assemblerPool[assemblerId].served;
				int[] incServed = assemblerPool[assemblerId].incServed;
				for (int i = 0; i < requires.Length; i++)
				{
					int itemId = requires[i];
					// For example, a non-smelt input needing 2 with 15 served asks for 2*20-15 =
					// 25. A value at or above the target gives 0 or less, and nothing is taken.
					int count = requireCounts[i] * ((assemblerPool[assemblerId].recipeType == ERecipeType.Smelt) ? 50 : 20) - served[i];
					int inc = 0;
					if (count > 0)
					{
						// TakeItemFromPlayer can lower count to what was available and reports the
						// inc taken with it.
						player.TakeItemFromPlayer(ref itemId, ref count, out inc, fromPackage, this._tmp_items);
					}
					// served only grows by the count actually obtained, never by the amount
					// requested.
					if (count > 0)
					{
						served[i] += count;
						incServed[i] += inc;
					}
				}
			}
		}
		if (entityData.fractionatorId > 0)
		{
			int fractionatorId = entityData.fractionatorId;
			FractionatorComponent fractionatorComponent = this.factorySystem.fractionatorPool[fractionatorId];
			int fluidId = fractionatorComponent.fluidId;
			// With no fluid set, the first entry of RecipeProto.fractionatorNeeds is used as the
			// item to feed.
			if (fluidId == 0)
			{
				fluidId = RecipeProto.fractionatorNeeds[0];
			}
			if (fluidId > 0)
			{
				// Only belts attached as inputs are filled; output belts are skipped.
				if (fractionatorComponent.belt1 > 0 && !fractionatorComponent.isOutput1)
				{
					this.BeltFastFillIn(fractionatorComponent.belt1, 0, fromPackage, fluidId, 0);
				}
				if (fractionatorComponent.belt2 > 0 && !fractionatorComponent.isOutput2)
				{
					this.BeltFastFillIn(fractionatorComponent.belt2, 0, fromPackage, fluidId, 0);
				}
			}
		}
		if (entityData.ejectorId > 0)
		{
			int ejectorId = entityData.ejectorId;
			EjectorComponent[] ejectorPool = this.factorySystem.ejectorPool;
			int bulletId = ejectorPool[ejectorId].bulletId;
			// The ejector is topped up to 20 of its current bulletId. With 7 loaded, it asks for
			// 13.
			int count = 20 - ejectorPool[ejectorId].bulletCount;
			int inc = 0;
			if (count > 0)
			{
				player.TakeItemFromPlayer(ref bulletId, ref count, out inc, fromPackage, this._tmp_items);
			}
			if (count > 0)
			{
				ejectorPool[ejectorId].bulletCount += count;
				ejectorPool[ejectorId].bulletInc += inc;
			}
		}
		if (entityData.siloId > 0)
		{
			int siloId = entityData.siloId;
			SiloComponent[] siloPool = this.factorySystem.siloPool;
			int bulletId = siloPool[siloId].bulletId;
			// Same top-up to 20 as the ejector, using the silo's bulletId.
			int count = 20 - siloPool[siloId].bulletCount;
			int inc = 0;
			if (count > 0)
			{
				player.TakeItemFromPlayer(ref bulletId, ref count, out inc, fromPackage, this._tmp_items);
			}
			if (count > 0)
			{
				siloPool[siloId].bulletCount += count;
				siloPool[siloId].bulletInc += inc;
			}
		}
		if (entityData.labId > 0)
		{
			int labId = entityData.labId;
			LabComponent[] labPool = this.factorySystem.labPool;
			// In matrix mode, each required input is topped up to 100 served.
			if (labPool[labId].matrixMode)
			{
				int[] requires = labPool[labId].requires;
				int[] served = labPool[labId].served;
				int[] incServed = labPool[labId].incServed;
				for (int i = 0; i < requires.Length; i++)
				{
					int itemId = requires[i];
					int count = 100 - served[i];
					int inc = 0;
					if (count > 0)
					{
						player.TakeItemFromPlayer(ref itemId, ref count, out inc, fromPackage, this._tmp_items);
					}
					if (count > 0)
					{
						served[i] += count;
						incServed[i] += inc;
					}
				}
			}
			else if (labPool[labId].researchMode)
			{
				// In research mode, matrixServed counts 3600 per item, so 36000 served means 10
				// items and asks for 90, which is added back as 90*3600. Only matrices the history
				// marks as unlocked are filled.
				int[] matrixIds = LabComponent.matrixIds;
				int[] matrixServed = labPool[labId].matrixServed;
				int[] matrixIncServed = labPool[labId].matrixIncServed;
				for (int i = 0; i < matrixIds.Length; i++)
				{
					int matrixId = matrixIds[i];
					if (this.gameData.history.ItemUnlocked(matrixId))
					{
						int count = 100 - matrixServed[i] / 3600;
						int inc = 0;
						if (count > 0)
						{
							player.TakeItemFromPlayer(ref matrixId, ref count, out inc, fromPackage, this._tmp_items);
						}
						if (count > 0)
						{
							matrixServed[i] += count * 3600;
							matrixIncServed[i] += inc * 3600;
						}
					}
				}
			}
		}
		if (entityData.stationId > 0)
		{
			int stationId = entityData.stationId;
			StationComponent stationComponent = this.transport.stationPool[stationId];
			if (!fromPackage)
			{
				// Only hand mode fills station storage. The cap is the model's stationMaxItemCount
				// plus an extra-storage bonus from history.
				int maxCount = LDB.models.Select((int)entityData.modelIndex).prefabDesc.stationMaxItemCount;
				int extraStorage = 0;
				// Collectors are checked first, so a stellar collector still gets the local bonus.
				// Only non-collector stellar stations use the remote bonus.
				if (stationComponent.isCollector)
				{
					extraStorage = this.gameData.history.localStationExtraStorage;
				}
				else if (stationComponent.isVeinCollector)
				{
					extraStorage = this.gameData.history.localStationExtraStorage;
				}
				else if (stationComponent.isStellar)
				{
					extraStorage = this.gameData.history.remoteStationExtraStorage;
				}
				else
				{
					extraStorage = this.gameData.history.localStationExtraStorage;
				}
				maxCount += extraStorage;
				for (int i = 0; i < stationComponent.storage.Length; i++)
				{
					int itemId = stationComponent.storage[i].itemId;
					// Only the first slot whose item equals the held item is filled, up to
					// maxCount.
					if (itemId > 0 && itemId == player.inhandItemId)
					{
						int count = maxCount - stationComponent.storage[i].count;
						int inc = 0;
						if (count > 0)
						{
							player.TakeItemFromPlayer(ref itemId, ref count, out inc, fromPackage, this._tmp_items);
						}
						// The loop stops if the take changed the item or gave nothing. In every
						// case, at most one slot is considered.
						if (itemId != stationComponent.storage[i].itemId || count <= 0)
						{
							break;
						}
						stationComponent.storage[i].count += count;
						stationComponent.storage[i].inc += inc;
						break;
					}
				}
			}
			// This runs in both modes. The lack is the drone capacity minus working minus idle
			// drones, for example 50-10-5 = 35, and the id in droneItemId is requested.
			if (!stationComponent.isCollector && !stationComponent.isVeinCollector)
			{
				int droneItemId = 5001;
				int droneCount = stationComponent.workDroneDatas.Length - stationComponent.workDroneCount - stationComponent.idleDroneCount;
				int inc = 0;
				if (droneCount > 0)
				{
					player.TakeItemFromPlayer(ref droneItemId, ref droneCount, out inc, fromPackage, this._tmp_items);
				}
				if (droneCount > 0)
				{
					stationComponent.idleDroneCount += droneCount;
				}
			}
			// Ships are filled only on stellar, non-collector stations, using the same
			// capacity-minus-working-minus-idle rule.
			if (stationComponent.isStellar && !stationComponent.isCollector && !stationComponent.isVeinCollector)
			{
				int shipItemId = 5002;
				int shipCount = stationComponent.workShipDatas.Length - stationComponent.workShipCount - stationComponent.idleShipCount;
				int inc = 0;
				if (shipCount > 0)
				{
					player.TakeItemFromPlayer(ref shipItemId, ref shipCount, out inc, fromPackage, this._tmp_items);
				}
				if (shipCount > 0)
				{
					stationComponent.idleShipCount += shipCount;
				}
			}
			// Warpers are topped up to warperMaxCount only while
			// gameData.history.logisticShipWarpDrive is set.
			if (stationComponent.isStellar && !stationComponent.isCollector && !stationComponent.isVeinCollector && this.gameData.history.logisticShipWarpDrive)
			{
				int warperItemId = 1210;
				int warperCount = stationComponent.warperMaxCount - stationComponent.warperCount;
				int inc = 0;
				if (warperCount > 0)
				{
					player.TakeItemFromPlayer(ref warperItemId, ref warperCount, out inc, fromPackage, this._tmp_items);
				}
				if (warperCount > 0)
				{
					stationComponent.warperCount += warperCount;
				}
			}
		}
		if (entityData.dispenserId > 0)
		{
			int dispenserId = entityData.dispenserId;
			DispenserComponent dispenserComponent = this.transport.dispenserPool[dispenserId];
			int courierItemId = 5003;
			// Courier lack is computed like the station's drone lack.
			int courierCount = dispenserComponent.workCourierDatas.Length - dispenserComponent.workCourierCount - dispenserComponent.idleCourierCount;
			int inc = 0;
			if (courierCount > 0)
			{
				player.TakeItemFromPlayer(ref courierItemId, ref courierCount, out inc, fromPackage, this._tmp_items);
			}
			if (courierCount > 0)
			{
				dispenserComponent.idleCourierCount += courierCount;
			}
		}
		if (entityData.turretId > 0)
		{
			// Bound by ref, so SetNewItem writes straight into the stored turret struct.
			ref TurretComponent turret = ref this.defenseSystem.turrets.buffer[entityData.turretId];
			int itemId = turret.itemId;
			// The target is 100 of the loaded item.
			int count = 100 - turret.itemCount;
			int inc = 0;
			// A fully empty turret has no item type yet, so one is picked from
			// ItemProto.turretNeeds for its type.
			if (itemId == 0 && turret.itemCount == 0 && turret.bulletCount == 0)
			{
				int[] needs = ItemProto.turretNeeds[(int)((byte)turret.type)];
				if (needs != null && needs.Length > 0)
				{
					if (fromPackage)
					{
						StorageComponent.GRID[] grids = player.package.grids;
						// In package mode, the package is scanned from the last slot backward, and
						// the first grid whose item appears in needs wins.
						for (int gridIndex = size - 1; gridIndex >= 0; gridIndex--)
						{
							int gridItemId = grids[gridIndex].itemId;
							if (gridItemId > 0)
							{
								for (int i = 0; i < needs.Length; i++)
								{
									if (needs[i] == gridItemId)
									{
										itemId = gridItemId;
										break;
									}
								}
							}
							if (itemId > 0)
							{
								break;
							}
						}
					}
					else
					{
						// In hand mode, the held item is used only if it appears in needs.
						int inhandItemId = player.inhandItemId;
						if (inhandItemId > 0)
						{
							for (int i = 0; i < needs.Length; i++)
							{
								if (needs[i] == inhandItemId)
								{
									itemId = inhandItemId;
									break;
								}
							}
						}
					}
				}
			}
			if (itemId > 0 && count > 0)
			{
				// Hand mode moves 1 item per call. Package mode moves at most 2, so 99 loaded asks
				// for min(1, 2) = 1.
				if (!fromPackage)
				{
					count = 1;
				}
				else
				{
					count = ((count > 2) ? 2 : count);
				}
				player.TakeItemFromPlayer(ref itemId, ref count, out inc, fromPackage, this._tmp_items);
			}
			if (itemId > 0 && count > 0)
			{
				// The new count and inc are narrowed to short when stored.
				turret.SetNewItem(itemId, (short)((int)turret.itemCount + count), (short)((int)turret.itemInc + inc));
			}
		}
		if (entityData.powerGenId > 0)
		{
			int genId = entityData.powerGenId;
			PowerGeneratorComponent[] genPool = this.powerSystem.genPool;
			// Fuel-burning generators have a non-zero fuelMask and are topped up to 100 fuel
			// items.
			if (genPool[genId].fuelMask > 0)
			{
				int fuelId = (int)genPool[genId].fuelId;
				int count = (int)(100 - genPool[genId].fuelCount);
				int inc = 0;
				// An empty generator picks a fuel from ItemProto.fuelNeeds for its mask, the same
				// way turrets pick ammo.
				if (fuelId == 0 && genPool[genId].fuelCount == 0)
				{
					int[] needs = ItemProto.fuelNeeds[(int)genPool[genId].fuelMask];
					if (needs != null && needs.Length > 0)
					{
						if (fromPackage)
						{
							StorageComponent.GRID[] grids = player.package.grids;
							for (int gridIndex = size - 1; gridIndex >= 0; gridIndex--)
							{
								int gridItemId = grids[gridIndex].itemId;
								if (gridItemId > 0)
								{
									for (int i = 0; i < needs.Length; i++)
									{
										if (needs[i] == gridItemId)
										{
											fuelId = gridItemId;
											break;
										}
									}
								}
								if (fuelId > 0)
								{
									break;
								}
							}
						}
						else
						{
							int inhandItemId = player.inhandItemId;
							if (inhandItemId > 0)
							{
								for (int i = 0; i < needs.Length; i++)
								{
									if (needs[i] == inhandItemId)
									{
										fuelId = inhandItemId;
										break;
									}
								}
							}
						}
					}
				}
				if (fuelId > 0 && count > 0)
				{
					if (!fromPackage)
					{
						count = 1;
					}
					else
					{
						count = ((count > 2) ? 2 : count);
					}
					player.TakeItemFromPlayer(ref fuelId, ref count, out inc, fromPackage, this._tmp_items);
				}
				if (fuelId > 0 && count > 0)
				{
					ItemProto itemProto = LDB.items.Select(fuelId);
					// Fuel is committed only for an item with a positive HeatValue, and fuelHeat
					// is set from that item.
					if (itemProto != null && itemProto.HeatValue > 0L)
					{
						genPool[genId].fuelId = (short)fuelId;
						genPool[genId].fuelCount += (short)count;
						genPool[genId].fuelInc += (short)inc;
						genPool[genId].fuelHeat = itemProto.HeatValue;
					}
				}
			}
			else if (genPool[genId].gamma)
			{
				// catalystPoint counts 3600 per item, and the target is one full stack. With
				// StackSize 20 and 18000 points (5 items), it asks for 15. This is gated by
				// gameData.history.useIonLayer.
				int catalystId = (int)genPool[genId].catalystId;
				ItemProto catalystProto = LDB.items.Select(catalystId);
				if (catalystProto != null && this.gameData.history.useIonLayer)
				{
					int count = catalystProto.StackSize - genPool[genId].catalystPoint / 3600;
					int inc = 0;
					if (catalystId > 0 && count > 0)
					{
						player.TakeItemFromPlayer(ref catalystId, ref count, out inc, fromPackage, this._tmp_items);
					}
					if (catalystId > 0 && count > 0)
					{
						genPool[genId].catalystPoint += count * 3600;
						genPool[genId].catalystIncPoint += inc * 3600;
					}
				}
			}
		}
		if (entityData.powerExcId > 0)
		{
			int excId = entityData.powerExcId;
			PowerExchangerComponent[] excPool = this.powerSystem.excPool;
			// A positive state refills empty items and a negative state refills full items, each
			// topped up to 20. A state of 0 fills nothing.
			if (excPool[excId].state > 0f)
			{
				int emptyId = (int)excPool[excId].emptyId;
				int count = (int)(20 - excPool[excId].emptyCount);
				int inc = 0;
				if (count > 0)
				{
					player.TakeItemFromPlayer(ref emptyId, ref count, out inc, fromPackage, this._tmp_items);
				}
				if (count > 0)
				{
					excPool[excId].emptyCount += (short)count;
					excPool[excId].emptyInc += (short)inc;
				}
			}
			else if (excPool[excId].state < 0f)
			{
				int fullId = (int)excPool[excId].fullId;
				int count = (int)(20 - excPool[excId].fullCount);
				int inc = 0;
				if (count > 0)
				{
					player.TakeItemFromPlayer(ref fullId, ref count, out inc, fromPackage, this._tmp_items);
				}
				if (count > 0)
				{
					excPool[excId].fullCount += (short)count;
					excPool[excId].fullInc += (short)inc;
				}
			}
		}
		if (entityData.spraycoaterId > 0)
		{
			int spraycoaterId = entityData.spraycoaterId;
			SpraycoaterComponent[] spraycoaterPool = this.cargoTraffic.spraycoaterPool;
			// Candidate spray items come from the model's prefab incItemId list.
			int[] incItemIds = LDB.models.Select((int)entityData.modelIndex).prefabDesc.incItemId;
			// A drained coater is reset, so it can accept a different spray item.
			if (spraycoaterPool[spraycoaterId].incCount <= 0)
			{
				spraycoaterPool[spraycoaterId].incItemId = 0;
				spraycoaterPool[spraycoaterId].incCount = 0;
				spraycoaterPool[spraycoaterId].incAbility = 0;
				spraycoaterPool[spraycoaterId].extraIncCount = 0;
			}
			if (fromPackage)
			{
				StorageComponent.GRID[] grids = player.package.grids;
				int itemId = spraycoaterPool[spraycoaterId].incItemId;
				// With no item set, the candidate list is walked from its last entry, and the
				// first one present anywhere in the package is chosen.
				if (itemId == 0)
				{
					for (int i = incItemIds.Length - 1; i >= 0; i--)
					{
						int candidateId = incItemIds[i];
						if (candidateId != 0)
						{
							for (int gridIndex = size - 1; gridIndex >= 0; gridIndex--)
							{
								if (grids[gridIndex].itemId == candidateId)
								{
									itemId = candidateId;
									break;
								}
							}
							if (itemId > 0)
							{
								break;
							}
						}
					}
				}
				if (itemId > 0)
				{
					ItemProto itemProto = LDB.items.Select(itemId);
					if (itemProto != null)
					{
						// Spray uses are added, not items: one item adds hpMax to incCount.
						int ability = itemProto.Ability;
						int hpMax = itemProto.HpMax;
						// Only 0 or 1 item is asked for, depending on whether capacity minus
						// incCount minus extraIncCount is still positive.
						int count = (spraycoaterPool[spraycoaterId].incCapacity - spraycoaterPool[spraycoaterId].incCount - spraycoaterPool[spraycoaterId].extraIncCount > 0) ? 1 : 0;
						int inc = 0;
						if (count > 0)
						{
							player.TakeItemFromPlayer(ref itemId, ref count, out inc, fromPackage, this._tmp_items);
						}
						if (itemId > 0 && count > 0)
						{
							// inc is capped at 10 because it indexes Cargo.incTable. The extra
							// uses are hpMax times that entry times 0.001, truncated; for example,
							// hpMax 60 and an entry of 250 give 15.
							inc = ((inc > 10) ? 10 : inc);
							spraycoaterPool[spraycoaterId].incItemId = itemId;
							spraycoaterPool[spraycoaterId].incAbility = ability;
							spraycoaterPool[spraycoaterId].incSprayTimes = hpMax;
							spraycoaterPool[spraycoaterId].incCount += count * hpMax;
							spraycoaterPool[spraycoaterId].extraIncCount += (int)(hpMax * (Cargo.incTable[inc] * 0.001));
						}
					}
				}
			}
			else
			{
				// In hand mode the held item is loaded only if it matches the coater's item or one
				// of the candidates. Otherwise the coater's belt is fed with it.
				bool canTake = false;
				int itemId = spraycoaterPool[spraycoaterId].incItemId;
				int count = 0;
				int inc = 0;
				if (itemId == 0)
				{
					for (int i = incItemIds.Length - 1; i >= 0; i--)
					{
						int candidateId = incItemIds[i];
						if (candidateId != 0 && player.inhandItemId == candidateId)
						{
							itemId = candidateId;
							break;
						}
						if (itemId > 0)
						{
							break;
						}
					}
				}
				if (itemId > 0)
				{
					// The capacity check is the same as in package mode, and at most 1 item is
					// asked for.
					count = ((spraycoaterPool[spraycoaterId].incCapacity - spraycoaterPool[spraycoaterId].incCount - spraycoaterPool[spraycoaterId].extraIncCount > 0) ? 1 : 0);
				}
				if (count > 0 && player.inhandItemId == itemId)
				{
					canTake = true;
				}
				if (canTake)
				{
					ItemProto itemProto = LDB.items.Select(itemId);
					if (itemProto != null)
					{
						int ability = itemProto.Ability;
						int hpMax = itemProto.HpMax;
						player.TakeItemFromPlayer(ref itemId, ref count, out inc, fromPackage, this._tmp_items);
						if (itemId > 0 && count > 0)
						{
							inc = ((inc > 10) ? 10 : inc);
							spraycoaterPool[spraycoaterId].incItemId = itemId;
							spraycoaterPool[spraycoaterId].incAbility = ability;
							spraycoaterPool[spraycoaterId].incSprayTimes = hpMax;
							spraycoaterPool[spraycoaterId].incCount += count * hpMax;
							spraycoaterPool[spraycoaterId].extraIncCount += (int)(hpMax * (Cargo.incTable[inc] * 0.001));
						}
					}
				}
				else
				{
					// The coater's cargo belt is treated like BeltFastFillIn's hand mode. It
					// accepts the held item only if that item is already on the path, or on its
					// belt signs when the path is empty.
					BeltComponent[] beltPool = this.cargoTraffic.beltPool;
					int cargoBeltId = this.cargoTraffic.spraycoaterPool[spraycoaterId].cargoBeltId;
					if (cargoBeltId > 0)
					{
						CargoPath cargoPath = this.cargoTraffic.GetCargoPath(beltPool[cargoBeltId].segPathId);
						this._tmp_itemIds.Clear();
						// The path is sampled every 10 positions; only the ids collected matter,
						// not the stack totals.
						for (int index = 0; index < cargoPath.pathLength; index += 10)
						{
							byte cargoStack;
							byte cargoInc;
							int cargoItemId = cargoPath.QueryItemAtIndex(index, out cargoStack, out cargoInc);
							if (cargoItemId > 0)
							{
								this._tmp_itemIds.Alter(cargoItemId, (int)cargoStack);
							}
						}
						if (this._tmp_itemIds.items.Count == 0)
						{
							for (int j = 0; j < cargoPath.belts.Count; j++)
							{
								int beltEntityId = beltPool[cargoPath.belts[j]].entityId;
								if (this.entitySignPool[beltEntityId].iconId0 > 0U)
								{
									this._tmp_itemIds.Alter((int)this.entitySignPool[beltEntityId].iconId0, 1);
								}
							}
						}
						int inhandItemId = player.inhandItemId;
						if (inhandItemId != 0 && player.inhandItemCount > 0 && this._tmp_itemIds.items.ContainsKey(inhandItemId))
						{
							// The inc for one held item is read first, and the item leaves the
							// hand only if TryInsertItem succeeds.
							inc = this._test_take_player_inhand_inc(1);
							if (this.cargoTraffic.TryInsertItem(cargoBeltId, 0, inhandItemId, 1, (byte)inc))
							{
								this._do_remove_player_inhand_item(1);
								this._tmp_items.Alter(inhandItemId, 1);
							}
						}
					}
				}
			}
		}
		if (entityData.pilerId > 0)
		{
			// Pilers always feed their input belt from the hand, whatever the caller asked for.
			fromPackage = false;
			int pilerId = entityData.pilerId;
			int inputBeltId = this.cargoTraffic.pilerPool[pilerId].inputBeltId;
			if (inputBeltId > 0)
			{
				this.BeltFastFillIn(inputBeltId, 0, fromPackage, 0, 0);
			}
		}
	}

	/// <summary>
	/// Inserts at most one item onto beltId at its path position plus offset. filterId, when
	/// non-zero, is the only allowed item and blackId is excluded. It relies on _tmp_package having
	/// been created by EntityFastFillIn.
	/// </summary>
	private void BeltFastFillIn(int beltId, int offset, bool fromPackage, int filterId, int blackId)
	{
		if (beltId == 0)
		{
			return;
		}
		Player mainPlayer = this.gameData.mainPlayer;
		StorageComponent package = mainPlayer.package;
		int size = package.size;
		BeltComponent[] beltPool = this.cargoTraffic.beltPool;
		// A pool slot that is 0 or holds a different id means there is no live belt.
		if (beltPool[beltId].id == 0 || beltPool[beltId].id != beltId)
		{
			return;
		}
		CargoPath cargoPath = this.cargoTraffic.GetCargoPath(beltPool[beltId].segPathId);
		// The belt's index on its cargo path. offset is clamped so the target stays within the
		// path: index 4 with offset -10 becomes offset -4, giving index 0.
		int beltIndex = beltPool[beltId].segIndex + beltPool[beltId].segPivotOffset;
		if (beltIndex + offset < 0)
		{
			offset = 0 - beltIndex;
		}
		else if (beltIndex + offset > cargoPath.pathLength)
		{
			offset = cargoPath.pathLength - beltIndex - 1;
		}
		if (fromPackage)
		{
			this._tmp_itemIds.Clear();
			// A filter alone decides the candidate, so a filtered package fill takes only that
			// item.
			if (filterId > 0)
			{
				this._tmp_itemIds.Alter(filterId, 1);
			}
			else
			{
				// Without a filter, candidates are items already on the path, sampled every 10
				// positions.
				for (int i = 0; i < cargoPath.pathLength; i += 10)
				{
					byte cargoStack;
					byte cargoInc;
					int cargoItemId = cargoPath.QueryItemAtIndex(i, out cargoStack, out cargoInc);
					if (cargoItemId > 0)
					{
						this._tmp_itemIds.Alter(cargoItemId, (int)cargoStack);
					}
				}
				// An empty path falls back to the sign icons set on the belts of that path.
				if (this._tmp_itemIds.items.Count == 0)
				{
					for (int j = 0; j < cargoPath.belts.Count; j++)
					{
						int entityId = beltPool[cargoPath.belts[j]].entityId;
						if (this.entitySignPool[entityId].iconId0 > 0U)
						{
							this._tmp_itemIds.Alter((int)this.entitySignPool[entityId].iconId0, 1);
						}
					}
				}
			}
			// The blocked id is removed after collection, so it can never be chosen even when it
			// is on the belt.
			this._tmp_itemIds.items.Remove(blackId);
			if (this._tmp_itemIds.items.Count <= 0)
			{
				return;
			}
			// The snapshot is re-copied because earlier fills in the same call may have changed
			// the package.
			Array.Copy(package.grids, this._tmp_package.grids, size);
			// Slots are tried from last to first. Taking one item from the copy reveals the grid's
			// id and inc without touching the real package.
			for (int k = size - 1; k >= 0; k--)
			{
				int itemId = 0;
				int count = 1;
				int inc = 0;
				this._tmp_package.TakeItemFromGrid(k, ref itemId, ref count, out inc);
				// Only when the belt accepts the item is the same grid taken from the real
				// package, and the method returns after one success.
				if (itemId > 0 && count > 0 && this._tmp_itemIds.items.ContainsKey(itemId) && this.cargoTraffic.TryInsertItem(beltId, offset, itemId, (byte)count, (byte)inc))
				{
					package.TakeItemFromGrid(k, ref itemId, ref count, out inc);
					this._tmp_items.Alter(itemId, count);
					return;
				}
			}
			return;
		}
		int inhandItemId = mainPlayer.inhandItemId;
		int inhandItemCount = mainPlayer.inhandItemCount;
		if (inhandItemId <= 0 || inhandItemCount <= 0)
		{
			return;
		}
		// Hand mode inserts the held item only if it passes the filter and is not the blocked id.
		if (filterId != 0 && filterId != inhandItemId)
		{
			return;
		}
		if (blackId == inhandItemId)
		{
			return;
		}
		// The inc is read before inserting, and the item leaves the hand only if TryInsertItem
		// succeeds.
		int handInc = this._test_take_player_inhand_inc(1);
		if (this.cargoTraffic.TryInsertItem(beltId, offset, inhandItemId, 1, (byte)handInc))
		{
			this._do_remove_player_inhand_item(1);
			this._tmp_items.Alter(inhandItemId, 1);
		}
	}

	/// <summary>
	/// Tops up idle couriers, drones and ships from the package for components whose auto-replenish
	/// flag is on. It does nothing while a guide runs, and shows a tip only when something was
	/// added or found lacking.
	/// </summary>
	public void EntityAutoReplenishIfNeeded(int entityId, Vector2 tipUiPos, bool tipOnMouse = false)
	{
		if (this.gameData.guideRunning)
		{
			return;
		}
		Player mainPlayer = this.gameData.mainPlayer;
		string tip = "";
		bool replenished = false;
		ref EntityData entity = ref this.entityPool[entityId];
		Vector3 tipPos = entity.pos;
		if (entity.dispenserId > 0)
		{
			DispenserComponent dispenserComponent = this.transport.dispenserPool[entity.dispenserId];
			// A dispenser without auto-replenish ends the whole method, so a station part on the
			// same entity is not processed.
			if (dispenserComponent == null || !dispenserComponent.courierAutoReplenish)
			{
				return;
			}
			// The tip anchor is pushed outward along the entity position's own direction: 1 unit
			// for dispensers and 13 for stations.
			tipPos += tipPos.normalized * 1f;
			int lack = dispenserComponent.workCourierDatas.Length - (dispenserComponent.idleCourierCount + dispenserComponent.workCourierCount);
			if (lack > 0)
			{
				int courierItemId = 5003;
				int itemCount = mainPlayer.package.GetItemCount(courierItemId);
				if (itemCount > 0)
				{
					// It takes the smaller of what the package holds and what is lacking. With 5
					// lacking and 3 owned, it takes 3 and appends the shortage text.
					int takeCount = (itemCount < lack) ? itemCount : lack;
					int itemId = courierItemId;
					int count = takeCount;
					int inc = 0;
					// TakeTailItems takes from the package's tail and can return less than
					// requested, so the count added below uses its result.
					mainPlayer.package.TakeTailItems(ref itemId, ref count, out inc, false);
					if (itemId > 0 && count > 0)
					{
						dispenserComponent.idleCourierCount += count;
						tip += string.Format(Localization.Translate("已自动补充提示"), count, LDB.items.Select(itemId).name);
						if (count < lack)
						{
							tip += Localization.Translate("自动补充物品不足0");
						}
						tip += "\r\n";
						replenished = true;
					}
				}
				else
				{
					// When none is in the package, the tip only reports the lack, naming the item.
					tip = tip + string.Format(Localization.Translate("自动补充物品不足1"), LDB.items.Select(courierItemId).name) + "\r\n";
				}
			}
		}
		if (entity.stationId > 0)
		{
			StationComponent stationComponent = this.transport.stationPool[entity.stationId];
			// Collector stations have no drone or ship top-up, so the method returns.
			if (stationComponent == null || stationComponent.isCollector || stationComponent.isVeinCollector)
			{
				return;
			}
			tipPos += tipPos.normalized * 13f;
			if (stationComponent.droneAutoReplenish)
			{
				int lack = stationComponent.workDroneDatas.Length - (stationComponent.idleDroneCount + stationComponent.workDroneCount);
				if (lack > 0)
				{
					int droneItemId = 5001;
					int itemCount = mainPlayer.package.GetItemCount(droneItemId);
					if (itemCount > 0)
					{
						int takeCount = (itemCount < lack) ? itemCount : lack;
						int itemId = droneItemId;
						int count = takeCount;
						int inc = 0;
						mainPlayer.package.TakeTailItems(ref itemId, ref count, out inc, false);
						if (itemId > 0 && count > 0)
						{
							stationComponent.idleDroneCount += count;
							tip += string.Format(Localization.Translate("已自动补充提示"), count, LDB.items.Select(itemId).name);
							if (count < lack)
							{
								tip += Localization.Translate("自动补充物品不足0");
							}
							tip += "\r\n";
							replenished = true;
						}
					}
					else
					{
						tip = tip + string.Format(Localization.Translate("自动补充物品不足1"), LDB.items.Select(droneItemId).name) + "\r\n";
					}
				}
			}
			// Ships are topped up only on stellar stations with shipAutoReplenish, using the same
			// rule as drones.
			if (stationComponent.isStellar && stationComponent.shipAutoReplenish)
			{
				int lack = stationComponent.workShipDatas.Length - (stationComponent.idleShipCount + stationComponent.workShipCount);
				if (lack > 0)
				{
					int shipItemId = 5002;
					int itemCount = mainPlayer.package.GetItemCount(shipItemId);
					if (itemCount > 0)
					{
						int takeCount = (itemCount < lack) ? itemCount : lack;
						int itemId = shipItemId;
						int count = takeCount;
						int inc = 0;
						mainPlayer.package.TakeTailItems(ref itemId, ref count, out inc, false);
						if (itemId > 0 && count > 0)
						{
							stationComponent.idleShipCount += count;
							tip += string.Format(Localization.Translate("已自动补充提示"), count, LDB.items.Select(itemId).name);
							if (count < lack)
							{
								tip += Localization.Translate("自动补充物品不足0");
							}
							tip += "\r\n";
							replenished = true;
						}
					}
					else
					{
						tip = tip + string.Format(Localization.Translate("自动补充物品不足1"), LDB.items.Select(shipItemId).name) + "\r\n";
					}
				}
			}
		}
		// A tip is shown only if some branch appended text.
		if (tip != null && tip.Length > 0)
		{
			if (tipOnMouse)
			{
				UIRealtimeTip.Popup(tip, false, 0);
			}
			else if (tipUiPos.sqrMagnitude < 0.1f)
			{
				// A tipUiPos with squared length under 0.1 is treated as unset, so the tip is
				// anchored at the world point tipPos.
				UIRealtimeTip.Popup(tip, tipPos, false, 0);
			}
			else
			{
				UIRealtimeTip.Popup(tip, tipUiPos, false);
			}
			// The sound plays only when at least one top-up actually added items.
			if (replenished)
			{
				VFAudio.Create("equip-1", mainPlayer.transform, Vector3.zero, true, 4, -1, -1L);
			}
		}
	}
}
