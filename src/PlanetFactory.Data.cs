using System;
using System.IO;
using UnityEngine;

public partial class PlanetFactory
{
	public int entityCursor = 1;

	public int prebuildCursor = 1;

	public int craftCursor = 1;

	public int enemyCursor = 1;

	public int veinCursor = 1;

	public int vegeCursor = 1;

	public int ruinCursor = 1;

	#region capacities

	private void SetPrebuildCapacity(int newCapacity)
	{
		PrebuildData[] old = this.prebuildPool;
		this.prebuildPool = new PrebuildData[newCapacity];
		this.prebuildRecycle = new int[newCapacity];
		int copy = (newCapacity > this.prebuildCapacity) ? this.prebuildCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.prebuildPool, copy);
		}
		int[] oldConn = this.prebuildConnPool;
		this.prebuildConnPool = new int[newCapacity * 16];
		if (oldConn != null)
		{
			Array.Copy(oldConn, this.prebuildConnPool, copy * 16);
		}
		this.prebuildCapacity = newCapacity;
	}

	private void SetCraftCapacity(int newCapacity)
	{
		CraftData[] old = this.craftPool;
		this.craftPool = new CraftData[newCapacity];
		this.craftRecycle = new int[newCapacity];
		int copy = (newCapacity > this.craftCapacity) ? this.craftCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.craftPool, copy);
		}
		AnimData[] oldAnim = this.craftAnimPool;
		this.craftAnimPool = new AnimData[newCapacity];
		if (oldAnim != null)
		{
			Array.Copy(oldAnim, this.craftAnimPool, copy);
		}
		this.craftCapacity = newCapacity;
	}

	private void SetEnemyCapacity(int newCapacity)
	{
		EnemyData[] old = this.enemyPool;
		this.enemyPool = new EnemyData[newCapacity];
		this.enemyRecycle = new int[newCapacity];
		int copy = (newCapacity > this.enemyCapacity) ? this.enemyCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.enemyPool, copy);
		}
		AnimData[] oldAnim = this.enemyAnimPool;
		this.enemyAnimPool = new AnimData[newCapacity];
		if (oldAnim != null)
		{
			Array.Copy(oldAnim, this.enemyAnimPool, copy);
		}
		this.enemyCapacity = newCapacity;
	}

	private void SetVeinCapacity(int newCapacity)
	{
		VeinData[] old = this.veinPool;
		this.veinPool = new VeinData[newCapacity];
		this.veinRecycle = new int[newCapacity];
		int copy = (newCapacity > this.veinCapacity) ? this.veinCapacity : newCapacity;
		if (old != null)
		{
			Array.Copy(old, this.veinPool, copy);
		}
		AnimData[] oldAnim = this.veinAnimPool;
		this.veinAnimPool = new AnimData[newCapacity];
		if (oldAnim != null)
		{
			Array.Copy(oldAnim, this.veinAnimPool, copy);
		}
		this.veinCapacity = newCapacity;
	}

	private void SetVegeCapacity(int newCapacity)
	{
		VegeData[] old = this.vegePool;
		this.vegePool = new VegeData[newCapacity];
		this.vegeRecycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, this.vegePool, (newCapacity > this.vegeCapacity) ? this.vegeCapacity : newCapacity);
		}
		this.vegeCapacity = newCapacity;
	}

	private void SetRuinCapacity(int newCapacity)
	{
		RuinData[] old = this.ruinPool;
		this.ruinPool = new RuinData[newCapacity];
		this.ruinRecycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, this.ruinPool, (newCapacity > this.ruinCapacity) ? this.ruinCapacity : newCapacity);
		}
		this.ruinCapacity = newCapacity;
	}

	#endregion

	#region getters

	public EntityData GetEntityData(int id)
	{
		return (id > 0 && id < this.entityCursor) ? this.entityPool[id] : default(EntityData);
	}

	public PrebuildData GetPrebuildData(int id)
	{
		return (id > 0 && id < this.prebuildCursor) ? this.prebuildPool[id] : default(PrebuildData);
	}

	public CraftData GetCraftData(int id)
	{
		return (id > 0 && id < this.craftCursor) ? this.craftPool[id] : default(CraftData);
	}

	public EnemyData GetEnemyData(int id)
	{
		return (id > 0 && id < this.enemyCursor) ? this.enemyPool[id] : default(EnemyData);
	}

	public VeinData GetVeinData(int id)
	{
		return (id > 0 && id < this.veinCursor) ? this.veinPool[id] : default(VeinData);
	}

	public VegeData GetVegeData(int id)
	{
		return (id > 0 && id < this.vegeCursor) ? this.vegePool[id] : default(VegeData);
	}

	public RuinData GetRuinData(int id)
	{
		return (id > 0 && id < this.ruinCursor) ? this.ruinPool[id] : default(RuinData);
	}

	#endregion

	#region prebuild, craft, vein, vege, ruin pools

	public int AddPrebuildData(PrebuildData prebuild)
	{
		if (this.prebuildRecycleCursor > 0)
		{
			prebuild.id = this.prebuildRecycle[--this.prebuildRecycleCursor];
		}
		else
		{
			prebuild.id = this.prebuildCursor++;
		}
		if (prebuild.id == this.prebuildCapacity)
		{
			this.SetPrebuildCapacity(this.prebuildCapacity * 2);
		}
		this.prebuildPool[prebuild.id] = prebuild;
		Array.Clear(this.prebuildConnPool, prebuild.id * 16, 16);
		this.prebuildPool[prebuild.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(-prebuild.id, prebuild.pos, EObjectType.Prebuild);
		return prebuild.id;
	}

	public void RemovePrebuildData(int id)
	{
		if (id <= 0 || this.prebuildPool[id].id != id)
		{
			return;
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.prebuildPool[id].hashAddress);
		for (int i = 0; i < 16; i++)
		{
			this.ClearObjectConn(-id, i);
		}
		this.prebuildPool[id].SetNull();
		this.prebuildRecycle[this.prebuildRecycleCursor++] = id;
	}

	public int AddCraftData(ref CraftData craftData)
	{
		if (this.craftRecycleCursor > 0)
		{
			craftData.id = this.craftRecycle[--this.craftRecycleCursor];
		}
		else
		{
			craftData.id = this.craftCursor++;
		}
		if (craftData.id == this.craftCapacity)
		{
			this.SetCraftCapacity(this.craftCapacity * 2);
		}
		this.craftPool[craftData.id] = craftData;
		this.craftAnimPool[craftData.id] = default(AnimData);
		return craftData.id;
	}

	public void RemoveCraftData(int id)
	{
		if (id <= 0 || this.craftPool[id].id != id)
		{
			return;
		}
		this.craftPool[id].SetEmpty();
		this.craftAnimPool[id] = default(AnimData);
		this.craftRecycle[this.craftRecycleCursor++] = id;
	}

	public int AddVeinData(VeinData newVeinData)
	{
		if (this.veinRecycleCursor > 0)
		{
			newVeinData.id = this.veinRecycle[--this.veinRecycleCursor];
		}
		else
		{
			newVeinData.id = this.veinCursor++;
		}
		if (newVeinData.id == this.veinCapacity)
		{
			this.SetVeinCapacity(this.veinCapacity * 2);
		}
		this.veinPool[newVeinData.id] = newVeinData;
		this.veinAnimPool[newVeinData.id] = default(AnimData);
		this.veinPool[newVeinData.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(newVeinData.id, newVeinData.pos, EObjectType.Vein);
		return newVeinData.id;
	}

	public void RemoveVeinData(int id)
	{
		if (id <= 0 || this.veinPool[id].id != id)
		{
			return;
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.veinPool[id].hashAddress);
		this.veinPool[id] = default(VeinData);
		this.veinAnimPool[id] = default(AnimData);
		this.veinRecycle[this.veinRecycleCursor++] = id;
	}

	public int AddVegeData(VegeData newVegeData)
	{
		if (this.vegeRecycleCursor > 0)
		{
			newVegeData.id = this.vegeRecycle[--this.vegeRecycleCursor];
		}
		else
		{
			newVegeData.id = this.vegeCursor++;
		}
		if (newVegeData.id == this.vegeCapacity)
		{
			this.SetVegeCapacity(this.vegeCapacity * 2);
		}
		this.vegePool[newVegeData.id] = newVegeData;
		this.vegePool[newVegeData.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(newVegeData.id, newVegeData.pos, EObjectType.Vegetable);
		return newVegeData.id;
	}

	public void RemoveVegeData(int id)
	{
		if (id <= 0 || this.vegePool[id].id != id)
		{
			return;
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.vegePool[id].hashAddress);
		this.vegePool[id] = default(VegeData);
		this.vegeRecycle[this.vegeRecycleCursor++] = id;
	}

	/// <summary>
	/// Removes a vege with its model and colliders, if it has any on display.
	/// </summary>
	public void RemoveVegeWithComponents(int id)
	{
		if (id <= 0 || id >= this.vegeCursor || this.vegePool[id].id != id)
		{
			return;
		}
		if (this.vegePool[id].modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(this.vegePool[id].modelIndex, this.vegePool[id].modelId);
		}
		if (this.vegePool[id].colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(this.vegePool[id].colliderId);
		}
		this.RemoveVegeData(id);
	}

	/// <summary>
	/// Removes a vein with its model, colliders and miner display, if it has any on display.
	/// </summary>
	public void RemoveVeinWithComponents(int id)
	{
		if (id <= 0 || id >= this.veinCursor || this.veinPool[id].id != id)
		{
			return;
		}
		if (this.veinPool[id].modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(this.veinPool[id].modelIndex, this.veinPool[id].modelId);
		}
		if (this.veinPool[id].colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(this.veinPool[id].colliderId);
		}
		this.veinPool[id].minerCount = 0;
		this.RefreshVeinMiningDisplay(id, 0, 0);
		this.RemoveVeinData(id);
	}

	public int AddRuinData(RuinData ruin)
	{
		if (this.ruinRecycleCursor > 0)
		{
			ruin.id = this.ruinRecycle[--this.ruinRecycleCursor];
		}
		else
		{
			ruin.id = this.ruinCursor++;
		}
		if (ruin.id == this.ruinCapacity)
		{
			this.SetRuinCapacity(this.ruinCapacity * 2);
		}
		this.ruinPool[ruin.id] = ruin;
		this.ruinPool[ruin.id].hashAddress = this.hashSystemStatic.AddObjectToBucket(ruin.id, ruin.pos, EObjectType.Ruin);
		return ruin.id;
	}

	/// <summary>
	/// Removes a ruin with its model, minimap block and colliders.
	/// </summary>
	public void RemoveRuinWithComponet(int id)
	{
		if (id <= 0 || id >= this.ruinCursor || this.ruinPool[id].id != id)
		{
			return;
		}
		if (this.ruinPool[id].modelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(this.ruinPool[id].modelIndex, this.ruinPool[id].modelId);
		}
		if (this.ruinPool[id].mmblockId != 0)
		{
			this.blockContainer.RemoveMiniBlock(this.ruinPool[id].mmblockId);
		}
		if (this.ruinPool[id].colliderId != 0)
		{
			this.planet.physics.RemoveLinkedColliderData(this.ruinPool[id].colliderId);
		}
		this.hashSystemStatic.RemoveObjectFromBucket(this.ruinPool[id].hashAddress);
		this.ruinPool[id].SetEmpty();
		this.ruinRecycle[this.ruinRecycleCursor++] = id;
	}

	/// <summary>
	/// Counts down every ruin's life time and removes the ruins whose time has run out.
	/// </summary>
	public void RuinDataGameTick(long time)
	{
		for (int i = 1; i < this.ruinCursor; i++)
		{
			if (this.ruinPool[i].id == i && !this.ruinPool[i].UpdateLifeTime())
			{
				this.RemoveRuinWithComponet(i);
			}
		}
	}

	#endregion

	#region veins

	private void InitVeinHashAddress()
	{
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i)
			{
				this.veinPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.veinPool[i].pos, EObjectType.Vein);
			}
		}
	}

	private void InitVegeHashAddress()
	{
		for (int i = 1; i < this.vegeCursor; i++)
		{
			if (this.vegePool[i].id == i)
			{
				this.vegePool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.vegePool[i].pos, EObjectType.Vegetable);
			}
		}
	}

	/// <summary>
	/// Sizes the group table to the largest group index of the veins, then sums every group.
	/// </summary>
	private void InitVeinGroups(PlanetData _planet)
	{
		int max = 0;
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i && this.veinPool[i].groupIndex > max)
			{
				max = this.veinPool[i].groupIndex;
			}
		}
		this.veinGroups = new VeinGroup[max + 1];
		this.RecalculateAllVeinGroups();
	}

	public void RecalculateAllVeinGroups()
	{
		for (int i = 0; i < this.veinGroups.Length; i++)
		{
			this.veinGroups[i].SetNull();
		}
		for (int j = 1; j < this.veinCursor; j++)
		{
			if (this.veinPool[j].id == j && this.veinPool[j].groupIndex > 0 && this.veinPool[j].groupIndex < this.veinGroups.Length)
			{
				this.AddVeinToGroup(ref this.veinPool[j]);
			}
		}
		this.FinishVeinGroups(0, this.veinGroups.Length);
	}

	public void RecalculateVeinGroup(int groupIndex)
	{
		if (groupIndex <= 0 || groupIndex >= this.veinGroups.Length)
		{
			return;
		}
		this.veinGroups[groupIndex].SetNull();
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i && this.veinPool[i].groupIndex == groupIndex)
			{
				this.AddVeinToGroup(ref this.veinPool[i]);
			}
		}
		this.FinishVeinGroups(groupIndex, groupIndex + 1);
	}

	private void AddVeinToGroup(ref VeinData vein)
	{
		ref VeinGroup group = ref this.veinGroups[vein.groupIndex];
		group.type = vein.type;
		group.count++;
		group.amount += vein.amount;
		group.pos += vein.pos;
	}

	/// <summary>
	/// The summed positions become the group's direction on the unit sphere.
	/// </summary>
	private void FinishVeinGroups(int begin, int end)
	{
		for (int i = begin; i < end; i++)
		{
			if (this.veinGroups[i].count > 0)
			{
				this.veinGroups[i].pos = this.veinGroups[i].pos.normalized;
			}
		}
	}

	/// <summary>
	/// Joins a new vein to the group of a nearby vein of its type, or opens a new group.
	/// </summary>
	public void AssignGroupIndexForNewVein(ref VeinData newVeinData)
	{
		float best = 25f;
		int groupIndex = 0;
		for (int i = 1; i < this.veinCursor; i++)
		{
			if (this.veinPool[i].id == i && this.veinPool[i].type == newVeinData.type && this.veinPool[i].groupIndex > 0)
			{
				float sqr = (this.veinPool[i].pos - newVeinData.pos).sqrMagnitude;
				if (sqr < best)
				{
					best = sqr;
					groupIndex = this.veinPool[i].groupIndex;
				}
			}
		}
		if (groupIndex == 0)
		{
			groupIndex = Math.Max(this.veinGroups.Length, 1);
			VeinGroup[] old = this.veinGroups;
			this.veinGroups = new VeinGroup[groupIndex + 1];
			Array.Copy(old, this.veinGroups, old.Length);
		}
		newVeinData.groupIndex = (short)groupIndex;
	}

	public void NotifyVeinExhausted()
	{
		GameMain.gameScenario?.NotifyOnVeinExhausted();
	}

	/// <summary>
	/// Records a miner entity joining (add) or leaving (remove) a vein in its four miner slots, then
	/// rebuilds the base and circle models stacked above the vein at 0.1, 0.4, 0.6, 0.8 and 1.0.
	/// </summary>
	public void RefreshVeinMiningDisplay(int veinId, int addMinerId, int removeMinerId)
	{
		if (veinId <= 0 || veinId >= this.veinCursor)
		{
			return;
		}
		ref VeinData vein = ref this.veinPool[veinId];
		int[] miners = new int[] { vein.minerId0, vein.minerId1, vein.minerId2, vein.minerId3 };
		int count = 0;
		int[] kept = new int[4];
		for (int i = 0; i < 4; i++)
		{
			if (miners[i] > 0 && miners[i] != removeMinerId && miners[i] != addMinerId)
			{
				kept[count++] = miners[i];
			}
		}
		if (addMinerId > 0 && count < 4 && vein.id == veinId)
		{
			kept[count++] = addMinerId;
		}
		vein.minerId0 = kept[0];
		vein.minerId1 = kept[1];
		vein.minerId2 = kept[2];
		vein.minerId3 = kept[3];
		vein.minerCount = count;
		VeinProto veinProto = LDB.veins.Select((int)vein.type);
		if (veinProto == null || GameMain.gpuiManager == null)
		{
			return;
		}
		int[] circles = new int[] { vein.minerCircleModelId0, vein.minerCircleModelId1, vein.minerCircleModelId2, vein.minerCircleModelId3 };
		if (vein.minerBaseModelId != 0)
		{
			GameMain.gpuiManager.RemoveModel(veinProto.MinerBaseModelIndex, vein.minerBaseModelId);
		}
		for (int i = 0; i < 4; i++)
		{
			if (circles[i] != 0)
			{
				GameMain.gpuiManager.RemoveModel(veinProto.MinerCircleModelIndex, circles[i]);
				circles[i] = 0;
			}
		}
		vein.minerBaseModelId = 0;
		if (count > 0 && this.planet.factoryLoaded)
		{
			float mag = vein.pos.magnitude;
			Vector3 up = vein.pos / mag;
			Quaternion rot = Quaternion.FromToRotation(Vector3.up, up);
			float[] heights = new float[] { 0.4f, 0.6f, 0.8f, 1f };
			vein.minerBaseModelId = GameMain.gpuiManager.AddModel(veinProto.MinerBaseModelIndex, kept[0], up * (mag + 0.1f), rot, true);
			for (int i = 0; i < count; i++)
			{
				circles[i] = GameMain.gpuiManager.AddModel(veinProto.MinerCircleModelIndex, kept[i], up * (mag + heights[i]), rot, true);
			}
		}
		vein.minerCircleModelId0 = circles[0];
		vein.minerCircleModelId1 = circles[1];
		vein.minerCircleModelId2 = circles[2];
		vein.minerCircleModelId3 = circles[3];
	}

	#endregion

	#region connections

	/// <summary>
	/// A slot's int packs the other end: bit 29 the direction, bit 28 a prebuild, bits 24-27 the other
	/// slot and the low 24 bits the other object's id. 0 is an empty slot.
	/// </summary>
	private static int PackConn(bool isOutput, int otherObjId, int otherSlot)
	{
		if (otherObjId == 0)
		{
			return 0;
		}
		return (isOutput ? 0x20000000 : 0) | ((otherObjId < 0) ? 0x10000000 : 0) | ((otherSlot & 15) << 24) | ((otherObjId < 0 ? -otherObjId : otherObjId) & 0xFFFFFF);
	}

	private int[] ConnPool(int objId, out int index)
	{
		if (objId > 0)
		{
			index = objId * 16;
			return this.entityConnPool;
		}
		index = -objId * 16;
		return this.prebuildConnPool;
	}

	public void ReadObjectConn(int objId, int slot, out bool isOutput, out int otherObjId, out int otherSlot)
	{
		isOutput = false;
		otherObjId = 0;
		otherSlot = 0;
		if (objId == 0)
		{
			return;
		}
		int[] pool = this.ConnPool(objId, out int index);
		int v = pool[index + slot];
		if (v == 0)
		{
			return;
		}
		isOutput = (v & 0x20000000) != 0;
		otherObjId = v & 0xFFFFFF;
		if ((v & 0x10000000) != 0)
		{
			otherObjId = -otherObjId;
		}
		otherSlot = (v >> 24) & 15;
	}

	/// <summary>
	/// Links both ends. An other slot of -1 takes the first free slot of the other object from 4 on.
	/// </summary>
	public void WriteObjectConn(int objId, int slot, bool isOutput, int otherObjId, int otherSlot)
	{
		if (objId == 0)
		{
			return;
		}
		if (otherSlot == -1 && otherObjId != 0)
		{
			int[] otherPool = this.ConnPool(otherObjId, out int otherIndex);
			otherSlot = 4;
			while (otherSlot < 12 && otherPool[otherIndex + otherSlot] != 0)
			{
				otherSlot++;
			}
		}
		this.ClearObjectConn(objId, slot);
		int[] pool = this.ConnPool(objId, out int index);
		pool[index + slot] = PackConn(isOutput, otherObjId, otherSlot);
		if (otherObjId != 0)
		{
			this.ClearObjectConn(otherObjId, otherSlot);
			int[] pool2 = this.ConnPool(otherObjId, out int index2);
			pool2[index2 + otherSlot] = PackConn(!isOutput, objId, slot);
		}
	}

	/// <summary>
	/// Empties a slot and the slot at its other end.
	/// </summary>
	public void ClearObjectConn(int objId, int slot)
	{
		if (objId == 0)
		{
			return;
		}
		this.ReadObjectConn(objId, slot, out bool _, out int otherObjId, out int otherSlot);
		int[] pool = this.ConnPool(objId, out int index);
		pool[index + slot] = 0;
		if (otherObjId != 0)
		{
			this.ReadObjectConn(otherObjId, otherSlot, out bool _, out int backId, out int backSlot);
			if (backId == objId && backSlot == slot)
			{
				int[] pool2 = this.ConnPool(otherObjId, out int index2);
				pool2[index2 + otherSlot] = 0;
			}
		}
	}

	/// <summary>
	/// Writes back the other end of every link of an object that its partner lost.
	/// </summary>
	public void EnsureObjectConn(int objId)
	{
		for (int i = 0; i < 16; i++)
		{
			this.ReadObjectConn(objId, i, out bool isOutput, out int otherObjId, out int otherSlot);
			if (otherObjId != 0)
			{
				this.ReadObjectConn(otherObjId, otherSlot, out bool _, out int backId, out int backSlot);
				if (backId != objId || backSlot != i)
				{
					int[] pool2 = this.ConnPool(otherObjId, out int index2);
					pool2[index2 + otherSlot] = PackConn(!isOutput, objId, i);
				}
			}
		}
	}

	/// <summary>
	/// Moves the links of a prebuild that became an entity over to the entity, at both ends.
	/// </summary>
	private void HandleObjectConnChangeWhenBuild(int oldId, int newId)
	{
		for (int i = 0; i < 16; i++)
		{
			this.ReadObjectConn(oldId, i, out bool isOutput, out int otherObjId, out int otherSlot);
			int[] pool = this.ConnPool(oldId, out int index);
			pool[index + i] = 0;
			int[] pool1 = this.ConnPool(newId, out int index1);
			pool1[index1 + i] = PackConn(isOutput, otherObjId, otherSlot);
			if (otherObjId != 0)
			{
				int[] pool2 = this.ConnPool(otherObjId, out int index2);
				pool2[index2 + otherSlot] = PackConn(!isOutput, newId, i);
			}
		}
	}

	#endregion

	#region save

	/// <summary>
	/// Field order here must match Import; the leading byte is the format version.
	/// </summary>
	public void Export(Stream baseStream, BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.planet.id);
		w.Write(this.landed);
		w.Write(this.entityCapacity);
		w.Write(this.entityCursor);
		w.Write(this.entityRecycleCursor);
		for (int i = 1; i < this.entityCursor; i++)
		{
			this.entityPool[i].Export(w);
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			w.Write(this.entityAnimPool[i].time);
			w.Write(this.entityAnimPool[i].prepare_length);
			w.Write(this.entityAnimPool[i].working_length);
			w.Write(this.entityAnimPool[i].state);
			w.Write(this.entityAnimPool[i].power);
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			ref SignData sign = ref this.entitySignPool[i];
			w.Write(sign.signType);
			w.Write(sign.iconType);
			w.Write(sign.iconId0);
			w.Write(sign.count0);
			w.Write(sign.x);
			w.Write(sign.y);
			w.Write(sign.z);
			w.Write(sign.w);
		}
		for (int i = 16; i < this.entityCursor * 16; i++)
		{
			w.Write(this.entityConnPool[i]);
		}
		for (int i = 0; i < this.entityRecycleCursor; i++)
		{
			w.Write(this.entityRecycle[i]);
		}
		w.Write(this.prebuildCapacity);
		w.Write(this.prebuildCursor);
		w.Write(this.prebuildRecycleCursor);
		for (int i = 1; i < this.prebuildCursor; i++)
		{
			this.prebuildPool[i].Export(w);
		}
		for (int i = 16; i < this.prebuildCursor * 16; i++)
		{
			w.Write(this.prebuildConnPool[i]);
		}
		for (int i = 0; i < this.prebuildRecycleCursor; i++)
		{
			w.Write(this.prebuildRecycle[i]);
		}
		w.Write(this.craftCapacity);
		w.Write(this.craftCursor);
		w.Write(this.craftRecycleCursor);
		for (int i = 1; i < this.craftCursor; i++)
		{
			this.craftPool[i].Export(w);
		}
		for (int i = 0; i < this.craftRecycleCursor; i++)
		{
			w.Write(this.craftRecycle[i]);
		}
		w.Write(this.enemyCapacity);
		w.Write(this.enemyCursor);
		w.Write(this.enemyRecycleCursor);
		for (int i = 1; i < this.enemyCursor; i++)
		{
			this.enemyPool[i].Export(w);
		}
		for (int i = 0; i < this.enemyRecycleCursor; i++)
		{
			w.Write(this.enemyRecycle[i]);
		}
		w.Write(this.veinCapacity);
		w.Write(this.veinCursor);
		w.Write(this.veinRecycleCursor);
		for (int i = 1; i < this.veinCursor; i++)
		{
			this.veinPool[i].Export(w);
		}
		for (int i = 0; i < this.veinRecycleCursor; i++)
		{
			w.Write(this.veinRecycle[i]);
		}
		w.Write(this.veinGroups.Length);
		w.Write(this.vegeCapacity);
		w.Write(this.vegeCursor);
		w.Write(this.vegeRecycleCursor);
		for (int i = 1; i < this.vegeCursor; i++)
		{
			this.vegePool[i].Export(w);
		}
		for (int i = 0; i < this.vegeRecycleCursor; i++)
		{
			w.Write(this.vegeRecycle[i]);
		}
		w.Write(this.ruinCapacity);
		w.Write(this.ruinCursor);
		w.Write(this.ruinRecycleCursor);
		for (int i = 1; i < this.ruinCursor; i++)
		{
			this.ruinPool[i].Export(w);
		}
		for (int i = 0; i < this.ruinRecycleCursor; i++)
		{
			w.Write(this.ruinRecycle[i]);
		}
		this.cargoContainer.Export(w);
		this.cargoTraffic.Export(w);
		this.factoryStorage.Export(w);
		this.powerSystem.Export(w);
		this.constructionSystem.Export(w);
		this.factorySystem.Export(w);
		this.enemySystem.Export(w);
		this.combatGroundSystem.Export(w);
		this.defenseSystem.Export(w);
		this.planetATField.Export(w);
		this.transport.Export(w);
		this.platformSystem.Export(w);
		this.digitalSystem.Export(w);
	}

	/// <summary>
	/// Builds the factory of a saved planet: the pools come from the save, the hash buckets and
	/// vein groups are rebuilt from them, and each subsystem reads its own part.
	/// </summary>
	public void Import(int _index, GameData _gameData, Stream baseStream, BinaryReader r)
	{
		r.ReadByte();
		this.index = _index;
		this.gameData = _gameData;
		this.planet = _gameData.galaxy.PlanetById(r.ReadInt32());
		this.planet.factory = this;
		this.sector = _gameData.spaceSector;
		this.skillSystem = _gameData.spaceSector.skillSystem;
		this.landed = r.ReadBoolean();
		this.hashSystemDynamic = new HashSystem();
		this.hashSystemStatic = new HashSystem();
		this.SetEntityCapacity(r.ReadInt32());
		this.entityCursor = r.ReadInt32();
		this.entityRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.entityCursor; i++)
		{
			this.entityPool[i].Import(r);
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			this.entityAnimPool[i].time = r.ReadSingle();
			this.entityAnimPool[i].prepare_length = r.ReadSingle();
			this.entityAnimPool[i].working_length = r.ReadSingle();
			this.entityAnimPool[i].state = r.ReadUInt32();
			this.entityAnimPool[i].power = r.ReadSingle();
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			ref SignData sign = ref this.entitySignPool[i];
			sign.signType = r.ReadUInt32();
			sign.iconType = r.ReadUInt32();
			sign.iconId0 = r.ReadUInt32();
			sign.count0 = r.ReadSingle();
			sign.x = r.ReadSingle();
			sign.y = r.ReadSingle();
			sign.z = r.ReadSingle();
			sign.w = r.ReadSingle();
		}
		for (int i = 16; i < this.entityCursor * 16; i++)
		{
			this.entityConnPool[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.entityRecycleCursor; i++)
		{
			this.entityRecycle[i] = r.ReadInt32();
		}
		for (int i = 1; i < this.entityCursor; i++)
		{
			if (this.entityPool[i].id == i)
			{
				this.entityMutexs[i] = new Mutex(i);
				this.entityPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(i, this.entityPool[i].pos, EObjectType.Entity);
			}
		}
		this.SetPrebuildCapacity(r.ReadInt32());
		this.prebuildCursor = r.ReadInt32();
		this.prebuildRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.prebuildCursor; i++)
		{
			this.prebuildPool[i].Import(r);
		}
		for (int i = 16; i < this.prebuildCursor * 16; i++)
		{
			this.prebuildConnPool[i] = r.ReadInt32();
		}
		for (int i = 0; i < this.prebuildRecycleCursor; i++)
		{
			this.prebuildRecycle[i] = r.ReadInt32();
		}
		for (int i = 1; i < this.prebuildCursor; i++)
		{
			if (this.prebuildPool[i].id == i)
			{
				this.prebuildPool[i].hashAddress = this.hashSystemStatic.AddObjectToBucket(-i, this.prebuildPool[i].pos, EObjectType.Prebuild);
			}
		}
		this.SetCraftCapacity(r.ReadInt32());
		this.craftCursor = r.ReadInt32();
		this.craftRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.craftCursor; i++)
		{
			this.craftPool[i].Import(r);
		}
		for (int i = 0; i < this.craftRecycleCursor; i++)
		{
			this.craftRecycle[i] = r.ReadInt32();
		}
		this.SetEnemyCapacity(r.ReadInt32());
		this.enemyCursor = r.ReadInt32();
		this.enemyRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.enemyCursor; i++)
		{
			this.enemyPool[i].Import(r);
		}
		for (int i = 0; i < this.enemyRecycleCursor; i++)
		{
			this.enemyRecycle[i] = r.ReadInt32();
		}
		this.SetVeinCapacity(r.ReadInt32());
		this.veinCursor = r.ReadInt32();
		this.veinRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.veinCursor; i++)
		{
			this.veinPool[i].Import(r);
		}
		for (int i = 0; i < this.veinRecycleCursor; i++)
		{
			this.veinRecycle[i] = r.ReadInt32();
		}
		this.veinGroups = new VeinGroup[r.ReadInt32()];
		this.InitVeinHashAddress();
		this.RecalculateAllVeinGroups();
		this.SetVegeCapacity(r.ReadInt32());
		this.vegeCursor = r.ReadInt32();
		this.vegeRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.vegeCursor; i++)
		{
			this.vegePool[i].Import(r);
		}
		for (int i = 0; i < this.vegeRecycleCursor; i++)
		{
			this.vegeRecycle[i] = r.ReadInt32();
		}
		this.InitVegeHashAddress();
		this.SetRuinCapacity(r.ReadInt32());
		this.ruinCursor = r.ReadInt32();
		this.ruinRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.ruinCursor; i++)
		{
			this.ruinPool[i].Import(r);
		}
		for (int i = 0; i < this.ruinRecycleCursor; i++)
		{
			this.ruinRecycle[i] = r.ReadInt32();
		}
		this.cargoContainer = new CargoContainer();
		this.cargoContainer.Import(r);
		this.cargoTraffic = new CargoTraffic(this.planet);
		this.cargoTraffic.Import(r);
		this.blockContainer = new MiniBlockContainer();
		this.factoryStorage = new FactoryStorage(this.planet);
		this.factoryStorage.Import(r);
		this.powerSystem = new PowerSystem(this.planet);
		this.powerSystem.Import(r);
		this.constructionSystem = new ConstructionSystem(this.planet);
		this.constructionSystem.Import(r);
		this.factorySystem = new FactorySystem(this.planet);
		this.factorySystem.Import(r);
		this.enemySystem = new EnemyDFGroundSystem(this.planet);
		this.enemySystem.Import(r);
		this.combatGroundSystem = new CombatGroundSystem(this.planet);
		this.combatGroundSystem.Import(r);
		this.defenseSystem = new DefenseSystem(this.planet);
		this.defenseSystem.Import(r);
		this.planetATField = new PlanetATField(this.planet);
		this.planetATField.Import(r);
		this.transport = new PlanetTransport(_gameData, this.planet);
		this.transport.Init();
		this.transport.Import(r);
		this.platformSystem = new PlatformSystem(this.planet);
		this.platformSystem.Import(r);
		this.digitalSystem = new DigitalSystem(this.planet);
		this.digitalSystem.Import(r);
	}

	#endregion
}
