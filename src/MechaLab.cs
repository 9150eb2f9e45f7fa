using System;
using System.IO;

// The mecha's own research lab: the research items it holds, by item id.
public class MechaLab
{
	// The core energy one hash costs.
	private const double kEnergyPerHash = 8000.0;

	public Mecha mecha;

	public ItemBundle itemPoints;

	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
		this.itemPoints = new ItemBundle();
	}

	// Researches the current tech when it is not a lab tech. With auto-supply on, each item it needs
	// is drawn from the package into points, 3600 an item; each tick then turns points and core
	// energy into up to techSpeed hashes.
	public void GameTick(long time, float dt)
	{
		GameHistoryData history = this.mecha.gameData.history;
		TechProto techProto = LDB.techs.Select(history.currentTech);
		if (techProto == null || techProto.IsLabTech)
		{
			return;
		}
		TechState techState = history.TechState(techProto.ID);
		long hashes = Math.Min((long)history.techSpeed, techState.hashNeeded - techState.hashUploaded);
		for (int i = 0; i < techProto.Items.Length; i++)
		{
			int itemId = techProto.Items[i];
			if (history.autoManageLabItems && this.itemPoints.GetCount(itemId) < techProto.ItemPoints[i] * hashes)
			{
				int takeId = itemId;
				int count = 1;
				int inc;
				this.mecha.player.package.TakeTailItems(ref takeId, ref count, out inc, false);
				if (count > 0)
				{
					this.itemPoints.Alter(itemId, 3600 * count);
					this.mecha.AddConsumptionStat(itemId, count, this.mecha.player.nearestFactory);
				}
			}
			hashes = Math.Min(hashes, this.itemPoints.GetCount(itemId) / techProto.ItemPoints[i]);
		}
		double energyPerHash = MechaLab.kEnergyPerHash * this.mecha.reactorPowerConsRatio;
		hashes = Math.Min(hashes, (long)(this.mecha.coreEnergy / energyPerHash));
		if (hashes <= 0L)
		{
			return;
		}
		for (int i = 0; i < techProto.Items.Length; i++)
		{
			this.itemPoints.Alter(techProto.Items[i], -(int)(techProto.ItemPoints[i] * hashes));
		}
		this.mecha.coreEnergy -= energyPerHash * hashes;
		this.mecha.MarkEnergyChange(7, -energyPerHash * hashes);
		history.AddTechHash(hashes);
	}

	public void Free()
	{
		if (this.itemPoints != null)
		{
			this.itemPoints.Free();
			this.itemPoints = null;
		}
		this.mecha = null;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.itemPoints.items.Count);
		foreach (var pair in this.itemPoints.items)
		{
			w.Write(pair.Key);
			w.Write(pair.Value);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.itemPoints.Clear();
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			int key = r.ReadInt32();
			this.itemPoints.items[key] = r.ReadInt32();
		}
	}
}
