/*
 * Owns statistics objects for each star, each factory and the mecha, each created the first time a
 * kill is registered for it. The Register methods bump the model's slot in that object's
 * killRegister. PrepareTick, GameTick and AfterTick forward to every existing object in the same
 * order: stars, then factories, then the mecha. Export and Import write and read a version int,
 * each pool as a length followed by a presence byte per slot, the mecha flag, and favoriteIds.
 * Init must run before Import so that the pools and favoriteIds exist.
 */
using System.IO;

public class KillStatistics
{
  public GameData gameData;
  public AstroKillStat[] starKillStatPool;
  public AstroKillStat[] factoryKillStatPool;
  public AstroKillStat mechaKillStat;
  public int[] favoriteIds;
  /// <summary>
  /// Six levels of 600 entries give GROUP_LENGTH 3600, matching the size of KillStat.count.
  /// </summary>
  public const int STAT_LEVEL_COUNT = 6;
  public const int LEVEL_LENGTH = 600;
  public const int GROUP_LENGTH = 3600;
  public const int TOTAL_LEVEL = 7;
  public const int LEVEL0_TICK = 1;
  public const int LEVEL1_TICK = 6;
  public const int LEVEL2_TICK = 60;
  public const int LEVEL3_TICK = 360;
  public const int LEVEL4_TICK = 3600;
  public const int LEVEL5_TICK = 36000;

  public void Init(GameData _gameData)
  {
    this.gameData = _gameData;
    // Sized starCount + 1 so that indices up to starCount are valid.
    this.starKillStatPool = new AstroKillStat[this.gameData.gameDesc.starCount + 1];
    this.factoryKillStatPool = new AstroKillStat[this.gameData.factories.Length];
    this.mechaKillStat = (AstroKillStat) null;
    // Fixed at 2048 entries; Import fills at most this many.
    this.favoriteIds = new int[2048];
  }

  public void Free()
  {
    for (int index = 0; index < this.starKillStatPool.Length; ++index)
    {
      if (this.starKillStatPool[index] != null)
      {
        this.starKillStatPool[index].Free();
        this.starKillStatPool[index] = (AstroKillStat) null;
      }
    }
    for (int index = 0; index < this.factoryKillStatPool.Length; ++index)
    {
      if (this.factoryKillStatPool[index] != null)
      {
        this.factoryKillStatPool[index].Free();
        this.factoryKillStatPool[index] = (AstroKillStat) null;
      }
    }
    if (this.mechaKillStat != null)
    {
      this.mechaKillStat.Free();
      this.mechaKillStat = (AstroKillStat) null;
    }
    this.favoriteIds = (int[]) null;
  }

  public void Export(BinaryWriter w)
  {
    Stream baseStream = w.BaseStream;
    // Version int; Import reads it and ignores it.
    w.Write(0);
    int length1 = this.starKillStatPool.Length;
    w.Write(length1);
    for (int index = 0; index < length1; ++index)
    {
      // A zero byte marks an empty slot; Import builds an object only when it reads a 1.
      if (this.starKillStatPool[index] == null)
      {
        w.Write((byte) 0);
      }
      else
      {
        w.Write((byte) 1);
        this.starKillStatPool[index].Export(baseStream, w);
      }
    }
    int length2 = this.factoryKillStatPool.Length;
    w.Write(length2);
    for (int index = 0; index < length2; ++index)
    {
      if (this.factoryKillStatPool[index] == null)
      {
        w.Write((byte) 0);
      }
      else
      {
        w.Write((byte) 1);
        this.factoryKillStatPool[index].Export(baseStream, w);
      }
    }
    if (this.mechaKillStat == null)
    {
      w.Write((byte) 0);
    }
    else
    {
      w.Write((byte) 1);
      this.mechaKillStat.Export(baseStream, w);
    }
    // The length is written so that Import can skip entries beyond its own array size.
    w.Write(this.favoriteIds.Length);
    UnsafeIO.WriteInt32Array(baseStream, this.favoriteIds, this.favoriteIds.Length);
  }

  public void Import(BinaryReader r)
  {
    Stream baseStream = r.BaseStream;
    r.ReadInt32();
    int length1 = r.ReadInt32();
    for (int index = 0; index < length1; ++index)
    {
      if (r.ReadByte() == (byte) 1)
      {
        AstroKillStat astroKillStat = new AstroKillStat();
        // Imported objects call InitRegister before Import, whereas registration uses Init.
        astroKillStat.InitRegister();
        astroKillStat.Import(baseStream, r);
        // The unsigned compare rejects indices past the pool. The object is still read so the
        // stream stays aligned, and is then freed.
        if ((uint) index < (uint) this.starKillStatPool.Length)
          this.starKillStatPool[index] = astroKillStat;
        else
          astroKillStat.Free();
      }
    }
    int length2 = r.ReadInt32();
    for (int index = 0; index < length2; ++index)
    {
      if (r.ReadByte() == (byte) 1)
      {
        AstroKillStat astroKillStat = new AstroKillStat();
        astroKillStat.InitRegister();
        astroKillStat.Import(baseStream, r);
        if ((uint) index < (uint) this.factoryKillStatPool.Length)
          this.factoryKillStatPool[index] = astroKillStat;
        else
          astroKillStat.Free();
      }
    }
    // With a flag of 0, any existing mechaKillStat is kept unchanged.
    if (r.ReadByte() == (byte) 1)
    {
      this.mechaKillStat = new AstroKillStat();
      this.mechaKillStat.InitRegister();
      this.mechaKillStat.Import(baseStream, r);
    }
    int num = r.ReadInt32();
    // Clamps to 0..favoriteIds.Length; for example a stored 3000 against 2048 slots reads 2048 and
    // skips 952.
    int _count = num < 0 ? 0 : (num < this.favoriteIds.Length ? num : this.favoriteIds.Length);
    UnsafeIO.ReadInt32Array(baseStream, this.favoriteIds, _count);
    for (int index = _count; index < num; ++index)
      r.ReadInt32();
  }

  public void RegisterStarKillStat(int starId, int modelIndex)
  {
    // The first kill for a star creates its object; starId must lie in 0..starCount, and
    // modelIndex must fit killRegister.
    if (this.starKillStatPool[starId] == null)
    {
      this.starKillStatPool[starId] = new AstroKillStat();
      this.starKillStatPool[starId].Init();
    }
    ++this.starKillStatPool[starId].killRegister[modelIndex];
  }

  public void RegisterFactoryKillStat(int factoryIndex, int modelIndex)
  {
    if (this.factoryKillStatPool[factoryIndex] == null)
    {
      this.factoryKillStatPool[factoryIndex] = new AstroKillStat();
      this.factoryKillStatPool[factoryIndex].Init();
    }
    ++this.factoryKillStatPool[factoryIndex].killRegister[modelIndex];
  }

  public void RegisterMechaKillStat(int modelIndex)
  {
    if (this.mechaKillStat == null)
    {
      this.mechaKillStat = new AstroKillStat();
      this.mechaKillStat.Init();
    }
    ++this.mechaKillStat.killRegister[modelIndex];
  }

  /// <summary>
  /// Each tick pass skips null slots, since objects exist only after a first registration or an
  /// import.
  /// </summary>
  public void PrepareTick()
  {
    for (int index = 0; index < this.starKillStatPool.Length; ++index)
    {
      if (this.starKillStatPool[index] != null)
        this.starKillStatPool[index].PrepareTick();
    }
    for (int index = 0; index < this.factoryKillStatPool.Length; ++index)
    {
      if (this.factoryKillStatPool[index] != null)
        this.factoryKillStatPool[index].PrepareTick();
    }
    if (this.mechaKillStat == null)
      return;
    this.mechaKillStat.PrepareTick();
  }

  public void AfterTick()
  {
    for (int index = 0; index < this.starKillStatPool.Length; ++index)
    {
      if (this.starKillStatPool[index] != null)
        this.starKillStatPool[index].AfterTick();
    }
    for (int index = 0; index < this.factoryKillStatPool.Length; ++index)
    {
      if (this.factoryKillStatPool[index] != null)
        this.factoryKillStatPool[index].AfterTick();
    }
    if (this.mechaKillStat == null)
      return;
    this.mechaKillStat.AfterTick();
  }

  public void GameTick(long time)
  {
    for (int index = 0; index < this.starKillStatPool.Length; ++index)
    {
      if (this.starKillStatPool[index] != null)
        this.starKillStatPool[index].GameTick(time);
    }
    for (int index = 0; index < this.factoryKillStatPool.Length; ++index)
    {
      if (this.factoryKillStatPool[index] != null)
        this.factoryKillStatPool[index].GameTick(time);
    }
    if (this.mechaKillStat == null)
      return;
    this.mechaKillStat.GameTick(time);
  }
}
