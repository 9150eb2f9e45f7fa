using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The thrown-away items of the game. Trash thrown on a planet lands where it was thrown and
/// stays there (expire below 0) until picked up; trash in space drifts with the velocity it was
/// thrown at. A pickup starts when expire is set above 0; when it has counted down to 0 the item
/// goes to the player.
/// </summary>
public class TrashSystem
{
	public GameData gameData;

	public TrashContainer container;

	/// <summary>
	/// Items the player does not want enemies to drop.
	/// </summary>
	public HashSet<int> enemyDropBans = new HashSet<int>();

	public int trashCount
	{
		get
		{
			return this.container.trashCount;
		}
	}

	public TrashSystem(GameData _gameData)
	{
		this.gameData = _gameData;
		this.container = new TrashContainer();
	}

	public void SetForNewGame()
	{
		this.container.Free();
		this.container = new TrashContainer();
		this.enemyDropBans.Clear();
	}

	public void Free()
	{
		this.container?.Free();
		this.container = null;
		this.gameData = null;
	}

	/// <summary>
	/// Trash thrown by the player: it lands at the player's feet on a planet, or drifts from the
	/// player in space.
	/// </summary>
	public void AddTrash(int itemId, int count, int inc, int objId, int life = 0)
	{
		if (itemId <= 0 || count <= 0)
		{
			return;
		}
		Player player = this.gameData.mainPlayer;
		TrashData data = default(TrashData);
		data.uPos = player.uPosition;
		data.uVel = player.uVelocity;
		data.uRot = Quaternion.identity;
		data.uAgl = Random.onUnitSphere;
		PlanetData planet = this.gameData.localPlanet;
		if (planet != null)
		{
			data.landPlanetId = planet.id;
			data.lPos = (VectorLF3)player.position;
		}
		this.container.NewTrash(new TrashObject(itemId, count, inc, player.position, Quaternion.identity) { expire = -1 }, data);
		GameMain.gameScenario?.NotifyOnAddTrash(itemId, count);
	}

	/// <summary>
	/// Items dropped by a building (objId) on a planet: they land beside it.
	/// </summary>
	public void AddTrashOnPlanet(int itemId, int count, int inc, int objId, PlanetData planet)
	{
		if (itemId <= 0 || count <= 0 || planet == null || planet.factory == null)
		{
			return;
		}
		Vector3 pos = (objId > 0 && objId < planet.factory.entityCursor) ? planet.factory.entityPool[objId].pos : Vector3.zero;
		pos += Random.insideUnitSphere * 1.5f;
		TrashData data = default(TrashData);
		data.landPlanetId = planet.id;
		data.lPos = (VectorLF3)pos;
		data.uRot = Quaternion.identity;
		data.uAgl = Random.onUnitSphere;
		this.container.NewTrash(new TrashObject(itemId, count, inc, pos, Quaternion.identity) { expire = -1 }, data);
	}

	public void ClearAllTrash()
	{
		for (int i = 0; i < this.container.trashCursor; i++)
		{
			this.container.RemoveTrash(i);
		}
	}

	/// <summary>
	/// Moves trash on (landed trash with its planet, drifting trash by its velocity), places it
	/// relative to the player's frame, and hands finished pickups to the player.
	/// </summary>
	public void GameTick(long time)
	{
		TrashObject[] objPool = this.container.trashObjPool;
		TrashData[] dataPool = this.container.trashDataPool;
		AstroData[] astros = this.gameData.galaxy.astrosData;
		VectorLF3 relativePos = this.gameData.relativePos;
		Quaternion relativeRot = this.gameData.relativeRot;
		Player player = this.gameData.mainPlayer;
		double dt = 1.0 / 60.0;
		for (int i = 0; i < this.container.trashCursor; i++)
		{
			if (objPool[i].item <= 0)
			{
				continue;
			}
			if (objPool[i].expire > 0)
			{
				objPool[i].expire--;
				if (objPool[i].expire == 0)
				{
					if (player != null)
					{
						player.TryAddItemToPackage(objPool[i].item, objPool[i].count, objPool[i].inc, true, 0, true);
						UIItemup.Up(objPool[i].item, objPool[i].count);
					}
					this.container.RemoveTrash(i);
					continue;
				}
			}
			int planetId = dataPool[i].landPlanetId;
			if (planetId > 0 && astros != null && planetId < astros.Length)
			{
				dataPool[i].uPos = Maths.QRotateLF(astros[planetId].uRot, dataPool[i].lPos) + astros[planetId].uPos;
			}
			else
			{
				dataPool[i].uPos += dataPool[i].uVel * dt;
			}
			dataPool[i].uRot = Quaternion.AngleAxis(1f, dataPool[i].uAgl) * dataPool[i].uRot;
			objPool[i].rPos = Maths.QInvRotateLF(relativeRot, dataPool[i].uPos - relativePos);
			objPool[i].rRot = Quaternion.Inverse(relativeRot) * dataPool[i].uRot;
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		this.container.Export(w);
		w.Write(this.enemyDropBans.Count);
		foreach (int itemId in this.enemyDropBans)
		{
			w.Write(itemId);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.container.Import(r);
		this.enemyDropBans.Clear();
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			this.enemyDropBans.Add(r.ReadInt32());
		}
	}
}
