/*
 * Builds a display snapshot of one factory entity. SetBriefInfo resets every field, then copies
 * position, connections and power-network figures, and visits each component id set on the entity,
 * adding item counts to the storage, equipment and resource bundles. The generic stage, recipeId,
 * filterId, parameter0 and reading fields carry a meaning that depends on which component wrote
 * them. Blocks run in a fixed order, and later ones overwrite energy and ratio fields written
 * earlier. SetBriefInfoExtra must run after SetBriefInfo because it reads the stored entityId.
 */
using System;
using UnityEngine;

public class EntityBriefInfo
{
	public int planetId;

	public int entityId;

	public int protoId;

	public ItemProto itemProto;

	public PrefabDesc prefabDesc;

	public Vector3 pos;

	public Quaternion rot;

	/// <summary>
	/// Second end of an inserter; for every other entity SetBriefInfo copies pos here so readers
	/// can always use both pairs.
	/// </summary>
	public Vector3 pos2;

	public Quaternion rot2;

	public AnimData animation;

	public SignData sign;

	/// <summary>
	/// Shared by several components: inserter stage, monitor logic state, ejector or silo
	/// direction, or generator fuelIncLevel, whichever block ran last.
	/// </summary>
	public int stage;

	/// <summary>
	/// Assembler or matrix-lab recipe, monitor systemWarningSignalId, fractionator recipe matched
	/// by input fluid, or research-lab techId.
	/// </summary>
	public int recipeId;

	/// <summary>
	/// Splitter outFilter, monitor cargoFilter or inserter filter.
	/// </summary>
	public int filterId;

	/// <summary>
	/// Monitor pass or fail color, ejector orbitId, silo autoIndex plus siloId, lab mode (1 matrix,
	/// 2 research) or generator gamma mode (0, 1, 2).
	/// </summary>
	public int parameter0;

	/// <summary>
	/// Holds the factory's own entityNeeds array for the entity, so it shares that array rather
	/// than copying it; Reset sets it to null.
	/// </summary>
	public int[] needs;

	/// <summary>
	/// One entry per connection slot 0..15 read by SetBriefInfo; a slot whose object id is 0 is
	/// marked None.
	/// </summary>
	public IODir[] connDirs;

	public int[] connObjectIds;

	public int[] connSlots;

	/// <summary>
	/// Filled from the entity's power network, then overwritten by the generator, accumulator and
	/// exchanger blocks with their own per-entity ratios.
	/// </summary>
	public double powerConsumerRatio;

	public double powerGeneraterRatio;

	public double powerAccumulateRatio;

	public long energyAccumulated;

	/// <summary>
	/// Signed: consumer draw and charging are stored negative, generation and discharge positive.
	/// </summary>
	public long energyPerTick;

	public long energyCapPerTick;

	/// <summary>
	/// reading0 to reading3 hold component-specific figures: monitor flow and total, fractionator
	/// throughput, field values, or generator strength.
	/// </summary>
	public double reading0;

	public double reading1;

	public double reading2;

	public double reading3;

	/// <summary>
	/// storage, equipment and resource are item bundles whose meaning also depends on the
	/// component, for example fractionator input goes to equipment and output to storage.
	/// </summary>
	public ItemBundleInc storage;

	public ItemBundleInc equipment;

	public ItemBundle resource;

	public SimpleHash hash;

	/// <summary>
	/// Allocates the 16-entry arrays and the bundles once, so Reset can clear them in place on
	/// every reuse.
	/// </summary>
	public EntityBriefInfo()
	{
		this.connDirs = new IODir[16];
		this.connObjectIds = new int[16];
		this.connSlots = new int[16];
		this.storage = new ItemBundleInc();
		this.equipment = new ItemBundleInc();
		this.resource = new ItemBundle();
	}

	/// <summary>
	/// Returns each field to empty but keeps the arrays and bundles allocated. Rotations become
	/// identity (w = 1) rather than all zeros. It dereferences the arrays and bundles, so calling
	/// it after Free throws NullReferenceException.
	/// </summary>
	public void Reset()
	{
		this.planetId = 0;
		this.entityId = 0;
		this.protoId = 0;
		this.itemProto = null;
		this.prefabDesc = null;
		this.pos.x = 0f;
		this.pos.y = 0f;
		this.pos.z = 0f;
		this.rot.x = 0f;
		this.rot.y = 0f;
		this.rot.z = 0f;
		this.rot.w = 1f;
		this.pos2.x = 0f;
		this.pos2.y = 0f;
		this.pos2.z = 0f;
		this.rot2.x = 0f;
		this.rot2.y = 0f;
		this.rot2.z = 0f;
		this.rot2.w = 1f;
		this.animation.time = 0f;
		this.animation.prepare_length = 0f;
		this.animation.working_length = 0f;
		this.animation.state = 0U;
		this.animation.power = 0f;
		this.sign.SetEmpty();
		this.stage = 0;
		this.recipeId = 0;
		this.filterId = 0;
		this.parameter0 = 0;
		this.needs = null;
		Array.Clear(this.connDirs, 0, this.connDirs.Length);
		Array.Clear(this.connObjectIds, 0, this.connObjectIds.Length);
		Array.Clear(this.connSlots, 0, this.connSlots.Length);
		this.powerConsumerRatio = 0.0;
		this.powerGeneraterRatio = 0.0;
		this.powerAccumulateRatio = 0.0;
		this.energyAccumulated = 0L;
		this.energyPerTick = 0L;
		this.energyCapPerTick = 0L;
		this.reading0 = 0.0;
		this.reading1 = 0.0;
		this.reading2 = 0.0;
		this.reading3 = 0.0;
		this.storage.Clear();
		this.equipment.Clear();
		this.resource.Clear();
	}

	/// <summary>
	/// Clears everything and then drops the arrays and bundles; after this the instance cannot go
	/// through Reset or SetBriefInfo again.
	/// </summary>
	public void Free()
	{
		this.Reset();
		this.connDirs = null;
		this.connObjectIds = null;
		this.connSlots = null;
		this.storage = null;
		this.equipment = null;
		this.resource = null;
	}

	/// <summary>
	/// Always starts from Reset, so any early return leaves a fully empty snapshot rather than
	/// values from a previous entity.
	/// </summary>
	public void SetBriefInfo(PlanetFactory _factory, int _entityId)
	{
		this.Reset();
		if (_factory == null)
		{
			return;
		}
		if (_entityId == 0)
		{
			return;
		}
		EntityData[] entityPool = _factory.entityPool;
		InserterComponent[] inserterPool = _factory.factorySystem.inserterPool;
		PowerSystem powerSystem = _factory.powerSystem;
		CargoTraffic cargoTraffic = _factory.cargoTraffic;
		VeinData[] veinPool = _factory.veinPool;
		EntityData entityData = entityPool[_entityId];
		// A pool entry whose id is 0 is treated as absent.
		if (entityData.id == 0)
		{
			return;
		}
		this.planetId = _factory.planetId;
		this.entityId = _entityId;
		this.protoId = (int)entityData.protoId;
		this.itemProto = LDB.items.Select((int)entityData.protoId);
		this.prefabDesc = ((this.itemProto != null) ? this.itemProto.prefabDesc : null);
		this.pos = entityData.pos;
		this.rot = entityData.rot;
		this.hash = entityData.simpleHash;
		// Only inserters have a second endpoint; other entities mirror pos and rot.
		if (entityData.inserterId > 0)
		{
			this.pos2 = inserterPool[(int)entityData.inserterId].pos2;
			this.rot2 = inserterPool[(int)entityData.inserterId].rot2;
		}
		else
		{
			this.pos2 = this.pos;
			this.rot2 = this.rot;
		}
		this.animation = _factory.entityAnimPool[this.entityId];
		this.sign = _factory.entitySignPool[this.entityId];
		this.needs = _factory.entityNeeds[this.entityId];
		// Reads all 16 connection slots; the direction is Input when ReadObjectConn reports
		// inputFromSlot, Output otherwise.
		for (int i = 0; i < 16; i++)
		{
			bool inputFromSlot;
			_factory.ReadObjectConn(this.entityId, i, out inputFromSlot, out this.connObjectIds[i], out this.connSlots[i]);
			if (this.connObjectIds[i] != 0)
			{
				this.connDirs[i] = (inputFromSlot ? IODir.Input : IODir.Output);
			}
			else
			{
				this.connDirs[i] = IODir.None;
			}
		}
		// The network is taken from the consumer first, then the generator, then the power node;
		// with none of them networkId stays 0 and netPool[0] is read.
		int powerConId = (int)entityData.powerConId;
		int powerGenId = (int)entityData.powerGenId;
		int networkId = (powerConId > 0) ? powerSystem.consumerPool[powerConId].networkId : ((powerGenId > 0) ? powerSystem.genPool[powerGenId].networkId : 0);
		if (networkId == 0 && (int)entityData.powerNodeId > 0)
		{
			networkId = powerSystem.nodePool[(int)entityData.powerNodeId].networkId;
		}
		this.powerConsumerRatio = powerSystem.netPool[networkId].consumerRatio;
		this.powerGeneraterRatio = powerSystem.netPool[networkId].generaterRatio;
		// Consumers are stored negative and rounded by adding 0.5 before negation. Example:
		// requiredEnergy 1000 and ratio 0.5 give -(500 + 0.5) = -500.5, which the long cast
		// truncates to -500.
		this.energyPerTick = ((powerConId > 0) ? ((long)(-((double)powerSystem.consumerPool[powerConId].requiredEnergy * this.powerConsumerRatio + 0.5))) : ((powerGenId > 0) ? powerSystem.genPool[powerGenId].generateCurrentTick : 0L));
		// Consumer capacity is negated workEnergyPerTick, generator capacity is
		// capacityCurrentTick, and anything else gets 0.
		this.energyCapPerTick = ((powerConId > 0) ? (-powerSystem.consumerPool[powerConId].workEnergyPerTick) : ((powerGenId > 0) ? powerSystem.genPool[powerGenId].capacityCurrentTick : 0L));
		// Scans the belt's own slice of its cargo path buffer, from segIndex up to segIndex +
		// segLength, and adds every cargo found to storage.
		if (entityData.beltId > 0)
		{
			int beltId = (int)entityData.beltId;
			BeltComponent[] beltPool = cargoTraffic.beltPool;
			CargoPath cargoPath = cargoTraffic.GetCargoPath(beltPool[beltId].segPathId);
			CargoContainer container = cargoTraffic.container;
			int segIndex = (int)beltPool[beltId].segIndex;
			int segEndIndex = segIndex + (int)beltPool[beltId].segLength;
			byte[] buffer = cargoPath.buffer;
			for (int i = segIndex; i < segEndIndex; i++)
			{
				// A byte of 250 starts a cargo record. The next four bytes are base-100 digits,
				// each stored plus one. Example: bytes 6, 1, 2, 1 give 5 + 0 + 10000 + 0 = 10005.
				if (buffer[i] == 250)
				{
					int cargoIndex = (int)(buffer[i + 1] - 1) + (int)(buffer[i + 2] - 1) * 100 + (int)(buffer[i + 3] - 1) * 10000 + (int)(buffer[i + 4] - 1) * 1000000;
					int cargoItem = container.cargoPool[cargoIndex].item;
					int cargoStack = container.cargoPool[cargoIndex].stack;
					int cargoInc = container.cargoPool[cargoIndex].inc;
					this.storage.Add(cargoItem, cargoStack, cargoInc);
					// Together with the loop increment this moves 10 bytes, past the record just
					// read.
					i += 9;
				}
			}
		}
		if (entityData.splitterId > 0)
		{
			this.filterId = cargoTraffic.splitterPool[(int)entityData.splitterId].outFilter;
		}
		if (entityData.monitorId > 0)
		{
			int monitorId = (int)entityData.monitorId;
			MonitorComponent[] monitorPool = cargoTraffic.monitorPool;
			// Flow is cargoFlow / 10 divided by the period in units of 3600 ticks. Example:
			// cargoFlow 120 over 1800 ticks gives 12 / 0.5 = 24.
			double reading = (double)monitorPool[monitorId].cargoFlow / 10.0 / ((double)monitorPool[monitorId].curPeriodTickCount / 3600.0);
			this.reading0 = reading;
			this.reading1 = (double)monitorPool[monitorId].totalCargoBytes / 10.0;
			this.recipeId = monitorPool[monitorId].systemWarningSignalId;
			this.filterId = monitorPool[monitorId].cargoFilter;
			this.stage = (int)monitorPool[monitorId].GetLogicState();
			// The logic state selects the color: state 2 gives passColorId, state 1 gives
			// failColorId, and any other state gives 0.
			this.parameter0 = ((this.stage == 2) ? monitorPool[monitorId].passColorId : ((this.stage == 1) ? monitorPool[monitorId].failColorId : 0));
		}
		if (entityData.storageId > 0)
		{
			int storageId = (int)entityData.storageId;
			StorageComponent[] storagePool = _factory.factoryStorage.storagePool;
			// Adds every grid cell, including empty ones; handling of id 0 is left to the storage
			// bundle.
			for (int i = 0; i < storagePool[storageId].grids.Length; i++)
			{
				this.storage.Add((int)storagePool[storageId].grids[i].itemId, (int)storagePool[storageId].grids[i].count, (int)storagePool[storageId].grids[i].inc);
			}
		}
		if (entityData.tankId > 0)
		{
			int tankId = (int)entityData.tankId;
			TankComponent[] tankPool = _factory.factoryStorage.tankPool;
			if (tankPool[tankId].fluidId > 0)
			{
				this.storage.Add((int)tankPool[tankId].fluidId, tankPool[tankId].fluidCount, tankPool[tankId].fluidInc);
			}
		}
		if (entityData.minerId > 0)
		{
			int minerId = (int)entityData.minerId;
			MinerComponent[] minerPool = _factory.factorySystem.minerPool;
			if (minerPool[minerId].productId > 0)
			{
				this.storage.Add(minerPool[minerId].productId, minerPool[minerId].productCount, 0);
			}
			// Water miners report the planet's water item once. Other miners list each vein's type
			// in equipment with count 1.
			if (minerPool[minerId].type == EMinerType.Water)
			{
				this.resource.Alter(_factory.planet.waterItemId, 1);
			}
			else
			{
				for (int i = 0; i < (int)minerPool[minerId].veinCount; i++)
				{
					int veinType = (int)veinPool[minerPool[minerId].veins[i]].type;
					int stackCount = 1;
					int itemId = veinPool[minerPool[minerId].veins[i]].productId;
					int count = veinPool[minerPool[minerId].veins[i]].amount;
					this.equipment.Add(veinType, stackCount, 0);
					// Remaining vein amounts go to resource only for Vein miners and only when
					// resources are finite.
					if (minerPool[minerId].type == EMinerType.Vein && !GameMain.data.gameDesc.isInfiniteResource)
					{
						this.resource.Alter(itemId, count);
					}
				}
			}
		}
		if (entityData.inserterId > 0)
		{
			int inserterId = (int)entityData.inserterId;
			if (inserterPool[inserterId].itemId > 0)
			{
				this.storage.Add(inserterPool[inserterId].itemId, inserterPool[inserterId].itemCount, inserterPool[inserterId].itemInc);
			}
			this.stage = (int)inserterPool[inserterId].stage;
			this.filterId = inserterPool[inserterId].filter;
		}
		if (entityData.assemblerId > 0)
		{
			int assemblerId = (int)entityData.assemblerId;
			AssemblerComponent[] assemblerPool = _factory.factorySystem.assemblerPool;
			this.recipeId = assemblerPool[assemblerId].recipeId;
			int[] products = assemblerPool[assemblerId].products;
			int[] produced = assemblerPool[assemblerId].produced;
			int[] requires = assemblerPool[assemblerId].requires;
			int[] served = assemblerPool[assemblerId].served;
			int[] incServed = assemblerPool[assemblerId].incServed;
			if (products != null && produced != null)
			{
				for (int i = 0; i < products.Length; i++)
				{
					this.storage.Add(products[i], produced[i], 0);
				}
			}
			// Input slots add served counts together with their incServed values; output slots add
			// produced counts with inc 0.
			if (requires != null && served != null && incServed != null)
			{
				for (int i = 0; i < requires.Length; i++)
				{
					this.storage.Add(requires[i], served[i], incServed[i]);
				}
			}
		}
		if (entityData.fractionatorId > 0)
		{
			int fractionatorId = (int)entityData.fractionatorId;
			FractionatorComponent[] fractionatorPool = _factory.factorySystem.fractionatorPool;
			int fluidId = fractionatorPool[fractionatorId].fluidId;
			int productId = fractionatorPool[fractionatorId].productId;
			if (fluidId > 0 && productId > 0)
			{
				// The recipe is the first fractionator recipe whose first item equals the input
				// fluid; recipeId stays unchanged if none matches.
				RecipeProto[] fractionatorRecipes = RecipeProto.fractionatorRecipes;
				for (int i = 0; i < fractionatorRecipes.Length; i++)
				{
					if (fluidId == fractionatorRecipes[i].Items[0])
					{
						this.recipeId = fractionatorRecipes[i].ID;
						break;
					}
				}
				this.equipment.Add(fluidId, fractionatorPool[fractionatorId].fluidInputCount, fractionatorPool[fractionatorId].fluidInputInc);
				this.storage.Add(fluidId, fractionatorPool[fractionatorId].fluidOutputCount, fractionatorPool[fractionatorId].fluidOutputInc);
				this.storage.Add(productId, fractionatorPool[fractionatorId].productOutputCount, 0);
				float inputCargoCount = fractionatorPool[fractionatorId].fluidInputCargoCount;
				float inputStackRatio = 0f;
				// With no fluid in the input, the ratio stays 0. With a cargo count at or below
				// 1e-7 but fluid present, a ratio of 4 is assumed.
				if (fractionatorPool[fractionatorId].fluidInputCount == 0)
				{
					inputCargoCount = 0f;
				}
				else
				{
					inputStackRatio = ((inputCargoCount > 1E-07) ? ((float)fractionatorPool[fractionatorId].fluidInputCount / inputCargoCount) : 4f);
				}
				double consumerRatio = this.powerConsumerRatio;
				// A network ratio below 0.1 counts as no power, so reading0 drops to 0.
				if (consumerRatio < 0.10000000149011612)
				{
					consumerRatio = 0.0;
				}
				// The cargo count is capped at 30. Example: ratio 1, 20 cargos holding 80 fluid
				// give 1 * 20 * 4 * 60 = 4800.
				this.reading0 = consumerRatio * (double)((fractionatorPool[fractionatorId].fluidInputCargoCount < 30f) ? fractionatorPool[fractionatorId].fluidInputCargoCount : 30f) * (double)inputStackRatio * 60.0;
			}
		}
		if (entityData.ejectorId > 0)
		{
			int ejectorId = (int)entityData.ejectorId;
			EjectorComponent[] ejectorPool = _factory.factorySystem.ejectorPool;
			this.parameter0 = ejectorPool[ejectorId].orbitId;
			this.stage = ejectorPool[ejectorId].direction;
			this.storage.Add(ejectorPool[ejectorId].bulletId, ejectorPool[ejectorId].bulletCount, ejectorPool[ejectorId].bulletInc);
		}
		if (entityData.siloId > 0)
		{
			int siloId = (int)entityData.siloId;
			SiloComponent[] siloPool = _factory.factorySystem.siloPool;
			this.parameter0 = siloPool[siloId].autoIndex + siloId;
			this.stage = siloPool[siloId].direction;
			this.storage.Add(siloPool[siloId].bulletId, siloPool[siloId].bulletCount, siloPool[siloId].bulletInc);
		}
		if (entityData.labId > 0)
		{
			int labId = (int)entityData.labId;
			LabComponent[] labPool = _factory.factorySystem.labPool;
			// Matrix mode is checked first; a lab in neither mode writes nothing here.
			if (labPool[labId].matrixMode)
			{
				this.recipeId = labPool[labId].recipeId;
				this.parameter0 = 1;
				int[] products2 = labPool[labId].products;
				int[] produced2 = labPool[labId].produced;
				int[] requires2 = labPool[labId].requires;
				int[] served2 = labPool[labId].served;
				int[] incServed2 = labPool[labId].incServed;
				if (products2 != null && produced2 != null)
				{
					for (int i = 0; i < products2.Length; i++)
					{
						this.storage.Add(products2[i], produced2[i], 0);
					}
				}
				if (requires2 != null && served2 != null && incServed2 != null)
				{
					for (int i = 0; i < requires2.Length; i++)
					{
						this.storage.Add(requires2[i], served2[i], incServed2[i]);
					}
				}
			}
			else if (labPool[labId].researchMode)
			{
				this.parameter0 = 2;
				this.recipeId = labPool[labId].techId;
				int[] matrixIds = LabComponent.matrixIds;
				int[] matrixServed = labPool[labId].matrixServed;
				int[] matrixIncServed = labPool[labId].matrixIncServed;
				if (matrixIds != null && matrixServed != null && matrixIncServed != null)
				{
					for (int i = 0; i < matrixIds.Length; i++)
					{
						// Served values are divided by 3600 with integer division. Example: 7200
						// becomes 2, and 3599 becomes 0.
						this.storage.Add(matrixIds[i], matrixServed[i] / 3600, matrixIncServed[i] / 3600);
					}
				}
			}
		}
		if (entityData.fieldGenId > 0)
		{
			FieldGeneratorComponent fieldGeneratorComponent = _factory.defenseSystem.fieldGenerators.buffer[(int)entityData.fieldGenId];
			// Read only when the buffer slot's ID equals the entity's fieldGenId.
			if (fieldGeneratorComponent.ID > 0 && fieldGeneratorComponent.ID == entityData.fieldGenId)
			{
				PlanetATField planetATField = _factory.planetATField;
				long energy = planetATField.energy;
				long energyMax = planetATField.energyMax;
				double fieldReading = planetATField.physicsArgs[0] / (planetATField.physicsMeshVertsOriginal.Length * 1000.0);
				long fieldEnergyReading = energy / GameMain.history.planetaryATFieldEnergyRate / 100L;
				// Maps fieldHolding 0..1 onto about 0.3..1.0, then snaps the ends. Example:
				// holding 0 gives 0.3, which snaps to 0; 0.5 gives 0.65; 1 gives just under 1.0,
				// which snaps to 1.0.
				double holdingRatio = (double)fieldGeneratorComponent.fieldHolding * 0.699999988079071 + 0.3;
				if (holdingRatio < 0.3001)
				{
					holdingRatio = 0.0;
				}
				else if (holdingRatio > 0.99999)
				{
					holdingRatio = 1.0;
				}
				this.powerAccumulateRatio = holdingRatio;
				this.reading0 = fieldReading;
				this.reading1 = (double)energy;
				this.reading2 = (double)energyMax;
				this.reading3 = (double)fieldEnergyReading;
			}
		}
		if (entityData.stationId > 0)
		{
			StationComponent stationComponent = _factory.transport.stationPool[(int)entityData.stationId];
			if (stationComponent != null && stationComponent.storage != null)
			{
				for (int i = 0; i < stationComponent.storage.Length; i++)
				{
					this.storage.Add(stationComponent.storage[i].itemId, stationComponent.storage[i].count, stationComponent.storage[i].inc);
				}
				// Drone, ship and warper counts go into equipment under the fixed ids 5001, 5002
				// and 1210, each idle plus working.
				this.equipment.Add(5001, stationComponent.idleDroneCount + stationComponent.workDroneCount, 0);
				this.equipment.Add(5002, stationComponent.idleShipCount + stationComponent.workShipCount, 0);
				this.equipment.Add(1210, stationComponent.warperCount, 0);
				this.powerAccumulateRatio = (double)stationComponent.energy / stationComponent.energyMax;
				this.energyAccumulated = stationComponent.energy;
			}
		}
		if (entityData.dispenserId > 0)
		{
			DispenserComponent dispenserComponent = _factory.transport.dispenserPool[(int)entityData.dispenserId];
			if (dispenserComponent != null)
			{
				if (dispenserComponent.storage != null && dispenserComponent.filter > 0)
				{
					int filterCount = 0;
					int filterInc = 0;
					int inc = 0;
					StorageComponent storageComponent = dispenserComponent.storage;
					// Sums the filter item over this storage and every storage reached through
					// previousStorage, until that link is null.
					for (;;)
					{
						filterCount += storageComponent.GetItemCount(dispenserComponent.filter, out inc);
						filterInc += inc;
						storageComponent = storageComponent.previousStorage;
						if (storageComponent == null)
						{
							break;
						}
					}
					this.equipment.Add(dispenserComponent.filter, filterCount, filterInc);
				}
				// Idle plus working couriers are recorded in resource under the fixed id 5003.
				this.resource.Alter(5003, dispenserComponent.idleCourierCount + dispenserComponent.workCourierCount);
				if (dispenserComponent.holdupPackage != null)
				{
					for (int i = 0; i < dispenserComponent.holdupItemCount; i++)
					{
						this.storage.Add(dispenserComponent.holdupPackage[i].itemId, dispenserComponent.holdupPackage[i].count, dispenserComponent.holdupPackage[i].inc);
					}
				}
				this.powerAccumulateRatio = (double)dispenserComponent.energy / dispenserComponent.energyMax;
				this.energyAccumulated = dispenserComponent.energy;
			}
		}
		if (entityData.turretId > 0)
		{
			TurretComponent turretComponent = _factory.defenseSystem.turrets.buffer[(int)entityData.turretId];
			// Read only when the buffer slot's id equals the entity's turretId. The same item id
			// then appears in storage with its item count and in resource with its bullet count.
			if (turretComponent.id > 0 && turretComponent.id == entityData.turretId)
			{
				this.storage.Add(turretComponent.itemId, turretComponent.itemCount, turretComponent.itemInc);
				this.resource.Alter(turretComponent.itemId, turretComponent.bulletCount);
			}
		}
		// Only a bare power node with no generator, accumulator or exchanger shows whole-network
		// totals. This uses the networkId found above, which may come from its consumer.
		if (entityData.powerNodeId > 0 && entityData.powerGenId == 0 && entityData.powerAccId == 0 && entityData.powerExcId == 0)
		{
			PowerNetwork powerNetwork = powerSystem.netPool[networkId];
			// Positive accumulated or exchanged energy counts as outgoing demand and negative as
			// incoming capacity. Example: accumulated -300 and exchanged 200 give capacity + 300
			// and required + 200.
			long accumulatedOut = (powerNetwork.energyAccumulated > 0L) ? powerNetwork.energyAccumulated : 0L;
			long accumulatedIn = (powerNetwork.energyAccumulated < 0L) ? (-powerNetwork.energyAccumulated) : 0L;
			long exchangedOut = (powerNetwork.energyExchanged > 0L) ? powerNetwork.energyExchanged : 0L;
			long exchangedIn = (powerNetwork.energyExchanged < 0L) ? (-powerNetwork.energyExchanged) : 0L;
			long totalOut = accumulatedOut + exchangedOut;
			long totalIn = accumulatedIn + exchangedIn;
			long capacity = 0L;
			long capacityExtra = 0L;
			long required = 0L;
			long requiredExtra = 0L;
			capacity = powerNetwork.energyCapacity;
			capacityExtra = totalIn;
			required = powerNetwork.energyRequired;
			requiredExtra = totalOut;
			this.energyCapPerTick = capacity + capacityExtra;
			this.energyPerTick = required + requiredExtra;
		}
		if (entityData.powerGenId > 0)
		{
			int powerGenId2 = (int)entityData.powerGenId;
			PowerGeneratorComponent[] genPool = powerSystem.genPool;
			this.storage.Add(genPool[powerGenId2].fuelId, genPool[powerGenId2].fuelCount, genPool[powerGenId2].fuelInc);
			this.storage.Add(genPool[powerGenId2].productId, (int)genPool[powerGenId2].productCount, 0);
			// Catalyst points are divided by 3600 with integer division before being stored as a
			// count.
			this.equipment.Add(genPool[powerGenId2].catalystId, genPool[powerGenId2].catalystPoint / 3600, genPool[powerGenId2].catalystIncPoint / 3600);
			// The current fuel appears in resource only while fuelEnergy is above zero.
			if (genPool[powerGenId2].fuelEnergy > 0L)
			{
				this.resource.Alter(genPool[powerGenId2].curFuelId, 1);
			}
			this.stage = (int)genPool[powerGenId2].fuelIncLevel;
			this.reading0 = (double)genPool[powerGenId2].currentStrength;
			this.parameter0 = (genPool[powerGenId2].gamma ? ((genPool[powerGenId2].productId > 0) ? 2 : 1) : 0);
			// Generators with a product replace the network figures with their own current output
			// against MaxOutputCurrent_Gamma, and a zero maximum yields a ratio of 0.
			if (genPool[powerGenId2].productId > 0)
			{
				this.energyCapPerTick = genPool[powerGenId2].MaxOutputCurrent_Gamma();
				this.energyPerTick = genPool[powerGenId2].capacityCurrentTick;
				this.powerGeneraterRatio = 1.0;
				if (this.energyCapPerTick > 0L)
				{
					this.powerConsumerRatio = (double)this.energyPerTick / (double)this.energyCapPerTick;
				}
				else
				{
					this.powerConsumerRatio = 0.0;
				}
			}
		}
		if (entityData.powerAccId > 0)
		{
			int powerAccId = (int)entityData.powerAccId;
			PowerAccumulatorComponent[] accPool = powerSystem.accPool;
			PowerAccumulatorComponent powerAccumulatorComponent = accPool[powerAccId];
			this.powerAccumulateRatio = (double)accPool[powerAccId].curEnergy / (double)accPool[powerAccId].maxEnergy;
			this.energyAccumulated = accPool[powerAccId].curEnergy;
			// Charging (curPower > 0) is stored negative, and only while not full; discharging is
			// stored as positive -curPower, and only while energy remains.
			if (powerAccumulatorComponent.curPower > 0L)
			{
				if (powerAccumulatorComponent.curEnergy < powerAccumulatorComponent.maxEnergy)
				{
					this.energyPerTick = -powerAccumulatorComponent.curPower;
				}
				else
				{
					this.energyPerTick = 0L;
				}
			}
			else if (powerAccumulatorComponent.curPower < 0L)
			{
				if (powerAccumulatorComponent.curEnergy > 0L)
				{
					this.energyPerTick = -powerAccumulatorComponent.curPower;
				}
				else
				{
					this.energyPerTick = 0L;
				}
			}
			else
			{
				this.energyPerTick = 0L;
			}
			// The cap takes the sign of energyPerTick. Example: curPower 100 below full with
			// InputCap 400 gives energyPerTick -100, cap -400 and powerConsumerRatio 0.25.
			this.energyCapPerTick = ((this.energyPerTick > 0L) ? powerAccumulatorComponent.OutputCap() : ((this.energyPerTick < 0L) ? (-powerAccumulatorComponent.InputCap()) : 0L));
			if (this.energyCapPerTick > 0L)
			{
				this.powerGeneraterRatio = (double)this.energyPerTick / (double)this.energyCapPerTick;
			}
			else if (this.energyCapPerTick < 0L)
			{
				this.powerConsumerRatio = (double)this.energyPerTick / (double)this.energyCapPerTick;
			}
			else
			{
				this.powerGeneraterRatio = 0.0;
				this.powerConsumerRatio = 0.0;
			}
		}
		if (entityData.powerExcId > 0)
		{
			int powerExcId = (int)entityData.powerExcId;
			PowerExchangerComponent[] excPool = powerSystem.excPool;
			this.powerAccumulateRatio = (double)excPool[powerExcId].currPoolEnergy / (double)excPool[powerExcId].maxPoolEnergy;
			this.energyAccumulated = excPool[powerExcId].currPoolEnergy;
			this.storage.Add(excPool[powerExcId].emptyId, excPool[powerExcId].emptyCount, excPool[powerExcId].emptyInc);
			this.storage.Add(excPool[powerExcId].fullId, excPool[powerExcId].fullCount, excPool[powerExcId].fullInc);
			// State above 0 is treated as charging, with a negative cap, and below 0 as
			// discharging, with a positive cap; energyPerTick is always negated currEnergyPerTick.
			if (excPool[powerExcId].state > 0f)
			{
				long chargeEnergyPerTick = excPool[powerExcId].CalculateActualEnergyPerTick(false);
				this.energyCapPerTick = -chargeEnergyPerTick;
				this.energyPerTick = -excPool[powerExcId].currEnergyPerTick;
			}
			else if (excPool[powerExcId].state < 0f)
			{
				long dischargeEnergyPerTick = excPool[powerExcId].CalculateActualEnergyPerTick(true);
				this.energyCapPerTick = dischargeEnergyPerTick;
				this.energyPerTick = -excPool[powerExcId].currEnergyPerTick;
			}
			else
			{
				this.energyCapPerTick = 0L;
				this.energyPerTick = 0L;
			}
			// A positive cap sets the generator ratio and a negative cap sets the consumer ratio,
			// while zero clears both.
			if (this.energyCapPerTick > 0L)
			{
				this.powerGeneraterRatio = (double)this.energyPerTick / (double)this.energyCapPerTick;
			}
			else if (this.energyCapPerTick < 0L)
			{
				this.powerConsumerRatio = (double)this.energyPerTick / (double)this.energyCapPerTick;
			}
			else
			{
				this.powerGeneraterRatio = 0.0;
				this.powerConsumerRatio = 0.0;
			}
		}
		if (entityData.spraycoaterId > 0)
		{
			int spraycoaterId = (int)entityData.spraycoaterId;
			SpraycoaterComponent spraycoaterComponent = cargoTraffic.spraycoaterPool[spraycoaterId];
			if (spraycoaterComponent.incItemId > 0)
			{
				this.equipment.Add(spraycoaterComponent.incItemId, spraycoaterComponent.incCount + spraycoaterComponent.extraIncCount, 0);
			}
			// Looks ahead on the coater's belt for the first cargo record and stops after adding
			// it to storage.
			if (spraycoaterComponent.cargoBeltId > 0)
			{
				int cargoBeltId = spraycoaterComponent.cargoBeltId;
				BeltComponent[] beltPool2 = cargoTraffic.beltPool;
				CargoPath cargoPath2 = cargoTraffic.GetCargoPath(beltPool2[cargoBeltId].segPathId);
				if (cargoPath2 != null)
				{
					CargoContainer container2 = cargoTraffic.container;
					// The window starts one byte past segIndex + segPivotOffset and spans 15
					// bytes, clamped to pathLength. Example: start 98 on a path of length 100
					// reads bytes 98 and 99 only.
					int startIndex = (int)(beltPool2[cargoBeltId].segIndex + beltPool2[cargoBeltId].segPivotOffset + 1);
					int endIndex = startIndex + 10 + 5;
					byte[] buffer2 = cargoPath2.buffer;
					if (startIndex >= cargoPath2.pathLength)
					{
						startIndex = cargoPath2.pathLength - 1;
					}
					if (endIndex > cargoPath2.pathLength)
					{
						endIndex = cargoPath2.pathLength;
					}
					for (int i = startIndex; i < endIndex; i++)
					{
						if (buffer2[i] == 250)
						{
							int cargoIndex = (int)(buffer2[i + 1] - 1) + (int)(buffer2[i + 2] - 1) * 100 + (int)(buffer2[i + 3] - 1) * 10000 + (int)(buffer2[i + 4] - 1) * 1000000;
							int cargoItem = container2.cargoPool[cargoIndex].item;
							int cargoStack = container2.cargoPool[cargoIndex].stack;
							int cargoInc = container2.cargoPool[cargoIndex].inc;
							this.storage.Add(cargoItem, cargoStack, cargoInc);
							break;
						}
					}
				}
			}
		}
		if (entityData.pilerId > 0)
		{
			int pilerId = (int)entityData.pilerId;
			PilerComponent[] pilerPool = cargoTraffic.pilerPool;
			// Both cache slots are added as they are, whether or not they hold an item.
			this.storage.Add(pilerPool[pilerId].cacheItemId1, pilerPool[pilerId].cacheCargoStack1, pilerPool[pilerId].cacheCargoInc1);
			this.storage.Add(pilerPool[pilerId].cacheItemId2, pilerPool[pilerId].cacheCargoStack2, pilerPool[pilerId].cacheCargoInc2);
		}
	}

	/// <summary>
	/// Collects sign icons along the whole cargo path containing the entity's belt. It uses the
	/// entityId stored by SetBriefInfo, not _entityId.
	/// </summary>
	public void SetBriefInfoExtra(PlanetFactory _factory, int _entityId)
	{
		EntityData[] entityPool = _factory.entityPool;
		CargoTraffic cargoTraffic = _factory.cargoTraffic;
		EntityData entityData = entityPool[this.entityId];
		if (entityData.beltId > 0)
		{
			// resource is cleared only for belts, replacing what SetBriefInfo wrote; non-belt
			// entities keep their values.
			this.resource.Clear();
			int beltId = (int)entityData.beltId;
			BeltComponent[] beltPool = cargoTraffic.beltPool;
			CargoPath cargoPath = cargoTraffic.GetCargoPath(beltPool[beltId].segPathId);
			global::System.Collections.Generic.List<int> belts = cargoPath.belts;
			int count = cargoPath.belts.Count;
			SignData[] entitySignPool = _factory.entitySignPool;
			for (int i = 0; i < count; i++)
			{
				int entityId = beltPool[belts[i]].entityId;
				if (entitySignPool[entityId].iconId0 > 0U)
				{
					// Each belt whose sign has a nonzero iconId0 adds 1 under that icon, so
					// repeated icons accumulate counts.
					this.resource.Alter((int)entitySignPool[entityId].iconId0, 1);
				}
			}
		}
	}
}
