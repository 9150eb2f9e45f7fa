using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The thrown-away items of the game. Thrown trash flies from the player, pulled by the near star
/// and its planets, until it lands on a planet; there it stays (expire below 0) until picked up.
/// A pickup starts when expire is set above 0; when it has counted down to 0 the item goes to the
/// player.
/// </summary>
public class TrashSystem
{
	public GameData gameData;

	public TrashContainer container;

	/// <summary>
	/// Runs the worker threads' trash step on the main thread while they are off.
	/// </summary>
	private WorkerThreadExecutor executor = new WorkerThreadExecutor(1, 0);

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
	/// Trash thrown by the player: it leaves from the player's place with the player's velocity.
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
	/// Moves trash on with the worker threads' trash step (drifting trash pulled by the near star and
	/// planets until it lands, landed trash carried with its planet, both placed relative to the
	/// player's frame), then hands finished pickups to the player.
	/// </summary>
	public void GameTick(long time)
	{
		PlanetData planet = this.gameData.localPlanet;
		StarData star = this.gameData.localStar;
		AstroData[] astros = this.gameData.galaxy.astrosData;
		int localPlanetId = (planet != null) ? planet.id : 0;
		// Drifting trash near the local star takes it as its near star, with the pull that
		// DysonSphere.gravity reckons from the star's mass.
		int testStarId = (star != null) ? star.astroId : 0;
		double testStarGravity = (star != null) ? (86646732.73933044 * (double)star.mass * 4.0) : 0.0;
		double dt = 1.0 / 60.0;
		MultithreadSystem threads = GameMain.multithreadSystem;
		if (threads.multithreadSystemEnable)
		{
			threads.PrepareTrashData(this.container, astros, localPlanetId, testStarId, testStarGravity, this.gameData.relativePos, this.gameData.relativeRot, dt);
			threads.Schedule();
			threads.Complete();
		}
		else
		{
			this.executor.trashContainer = this.container;
			this.executor.astroPoses = astros;
			this.executor.localPlanetId = localPlanetId;
			this.executor.testStarId = testStarId;
			this.executor.testStarGravity = testStarGravity;
			this.executor.relativePos = this.gameData.relativePos;
			this.executor.relativeRot = this.gameData.relativeRot;
			this.executor.dt = dt;
			this.executor.TrashPartExecute();
		}
		TrashObject[] objPool = this.container.trashObjPool;
		Player player = this.gameData.mainPlayer;
		for (int i = 0; i < this.container.trashCursor; i++)
		{
			// The trash step counts a pickup down and leaves it at 0 once it is done.
			if (objPool[i].item > 0 && objPool[i].expire == 0)
			{
				if (player != null)
				{
					player.TryAddItemToPackage(objPool[i].item, objPool[i].count, objPool[i].inc, true, 0, true);
					UIItemup.Up(objPool[i].item, objPool[i].count);
				}
				this.container.RemoveTrash(i);
			}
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
