/*
 * Keeps one FactoryProductionStat per factory slot of GameData, a list of recorded planet ids and
 * a fixed favorites table, and drives them through per-tick calls, saving and loading. Init must
 * run first, since it sizes every array from GameData; CreateFactoryStat or Import then fill pool
 * slots from index 0 upward. PrepareTick, GameTick and AfterTick each walk slots 0 to
 * factoryCount-1, so those slots must already hold a stat. ProductStat holds per-item count,
 * cursor and total arrays with its own versioned save format.
 */
using System;
using System.IO;

public class ProductionStatistics
	{
		public GameData gameData;
		public FactoryProductionStat[] factoryStatPool;
		public int[] firstCreateIds;
		public int[] favoriteIds;
		/// <summary>
		/// The LEVEL tick constants run 1, 6, 60, 360, 3600, 36000, alternating factors of 6 and
		/// 10, and GROUP_LENGTH is 6 times LEVEL_LENGTH.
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
		public const int SOLAR_SAIL_ID = 11901;
		public const int DYSON_STRUCTURE_ID = 11902;
		public const int DYSON_CELL_ID = 11903;

		public event Action onItemChange;

		public void Init(GameData _gameData)
		{
			this.gameData = _gameData;
			// The pool has a slot for every entry of the factories array, while ticking and Export
			// only touch the first factoryCount slots.
			this.factoryStatPool = new FactoryProductionStat[this.gameData.factories.Length];
			this.firstCreateIds = new int[this.gameData.galaxy.starCount];
			// favoriteIds is fixed at 12000 entries whatever the game data holds; Import clamps
			// saved lengths to this size.
			this.favoriteIds = new int[12000];
		}

		/// <summary>
		/// Stops at the first null stat and at the first zero id, relying on filled entries being
		/// packed from index 0; the arrays are then dropped, so Init must run again before any
		/// other call.
		/// </summary>
		public void Free()
		{
			for (int i = 0; i < this.factoryStatPool.Length; i++)
			{
				bool flag = this.factoryStatPool[i] == null;
				if (flag)
				{
					break;
				}
				this.factoryStatPool[i].Free();
				this.factoryStatPool[i] = null;
			}
			for (int j = 0; j < this.firstCreateIds.Length; j++)
			{
				bool flag2 = this.firstCreateIds[j] == 0;
				if (flag2)
				{
					break;
				}
				this.firstCreateIds[j] = 0;
			}
			this.factoryStatPool = null;
			this.firstCreateIds = null;
			this.favoriteIds = null;
		}

		/// <summary>
		/// Layout: an Int32 version 0, factoryCount, each factory stat in order, then the
		/// length-prefixed firstCreateIds and favoriteIds arrays; Import reads the same order.
		/// </summary>
		public void Export(BinaryWriter w)
		{
			Stream baseStream = w.BaseStream;
			w.Write(0);
			int factoryCount = this.gameData.factoryCount;
			w.Write(factoryCount);
			for (int i = 0; i < factoryCount; i++)
			{
				this.factoryStatPool[i].Export(baseStream, w);
			}
			int num = this.firstCreateIds.Length;
			w.Write(num);
			UnsafeIO.WriteInt32Array(baseStream, this.firstCreateIds, num);
			int num2 = this.favoriteIds.Length;
			w.Write(num2);
			UnsafeIO.WriteInt32Array(baseStream, this.favoriteIds, num2);
		}

		/// <summary>
		/// The version Int32 is read and ignored. A factory count outside 0 to the pool length
		/// throws InvalidDataException before any slot is touched; each slot then gets a fresh stat
		/// set up by InitRegister before its own Import.
		/// </summary>
		public void Import(BinaryReader r)
		{
			Stream baseStream = r.BaseStream;
			r.ReadInt32();
			int num = r.ReadInt32();
			if (num < 0 || num > this.factoryStatPool.Length)
			{
				throw new InvalidDataException("Factory stat count out of range: " + num);
			}
			for (int i = 0; i < num; i++)
			{
				this.factoryStatPool[i] = new FactoryProductionStat();
				this.factoryStatPool[i].InitRegister();
				this.factoryStatPool[i].Import(baseStream, r);
			}
			int num2 = r.ReadInt32();
			this.ReadClampedInt32Array(baseStream, r, this.firstCreateIds, num2);
			int num3 = r.ReadInt32();
			this.ReadClampedInt32Array(baseStream, r, this.favoriteIds, num3);
		}

		/// <summary>
		/// Reads min(count, array.Length) ints into the array, never fewer than zero, then reads
		/// and drops the rest so the stream stays aligned for the next field. Example: count 15
		/// into a 10-slot array reads 10 and skips 5; a negative count reads and skips nothing.
		/// Slots past readCount keep their old values.
		/// </summary>
		private void ReadClampedInt32Array(Stream s, BinaryReader r, int[] array, int count)
		{
			int readCount = (count < array.Length) ? count : array.Length;
			if (readCount < 0)
			{
				readCount = 0;
			}
			UnsafeIO.ReadInt32Array(s, array, readCount);
			for (int i = readCount; i < count; i++)
			{
				r.ReadInt32();
			}
		}

		/// <summary>
		/// Replaces any stat in the slot with a fresh one, then stores the planet id in the first
		/// zero slot of firstCreateIds only if planetId / 100 differs from that of the last stored
		/// entry, since flag is overwritten at each nonzero entry. Example: with [101, 205, 0],
		/// planet 207 is skipped (207/100 equals 205/100) and planet 301 goes to index 2. An empty
		/// list always accepts; a full list stores nothing.
		/// </summary>
		public void CreateFactoryStat(int factoryIndex)
		{
			this.factoryStatPool[factoryIndex] = new FactoryProductionStat();
			this.factoryStatPool[factoryIndex].Init();
			int planetId = this.gameData.factories[factoryIndex].planetId;
			int num = planetId / 100;
			bool flag = true;
			for (int i = 0; i < this.firstCreateIds.Length; i++)
			{
				bool flag2 = this.firstCreateIds[i] == 0;
				if (flag2)
				{
					bool flag3 = !flag;
					if (flag3)
					{
						break;
					}
					this.firstCreateIds[i] = planetId;
					break;
				}
				else
				{
					int num2 = this.firstCreateIds[i] / 100;
					flag = (num != num2);
				}
			}
		}

		public void PrepareTick()
		{
			int factoryCount = this.gameData.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				this.factoryStatPool[i].PrepareTick();
			}
		}

		public void AfterTick()
		{
			int factoryCount = this.gameData.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				this.factoryStatPool[i].AfterTick();
			}
		}

		/// <summary>
		/// onItemChange fires at most once per call, for the first factory whose itemChanged is set
		/// after its own GameTick; flag is cleared even with no subscriber. Handler exceptions are
		/// logged so the remaining factories still tick.
		/// </summary>
		public void GameTick(long time)
		{
			bool flag = true;
			int factoryCount = this.gameData.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				this.factoryStatPool[i].GameTick(time);
				bool flag2 = this.factoryStatPool[i].itemChanged && flag;
				if (flag2)
				{
					bool flag3 = this.onItemChange != null;
					if (flag3)
					{
						try
						{
							this.onItemChange();
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError(ex);
						}
					}
					flag = false;
				}
			}
		}
	}

/// <summary>
/// count is 12 segments of 600 slots, with cursor[i] starting at i*600, and total holds 14 running
/// sums.
/// </summary>
public class ProductStat
	{
		public int[] count;
		public int[] cursor;
		public long[] total;
		public int itemId;

		public void Init(int _itemId)
		{
			this.count = new int[7200];
			this.cursor = new int[12];
			this.total = new long[14];
			for (int i = 0; i < 12; i++)
			{
				this.cursor[i] = i * 600;
			}
			this.itemId = _itemId;
		}

		/// <summary>
		/// Allocates the same arrays as Init(int) but leaves cursors at 0 and itemId unchanged, for
		/// Import to fill.
		/// </summary>
		public void Init(bool import)
		{
			this.count = new int[7200];
			this.cursor = new int[12];
			this.total = new long[14];
		}

		public void Free()
		{
			this.itemId = 0;
			this.count = null;
			this.cursor = null;
			this.total = null;
		}

		/// <summary>
		/// Version 1 layout: length-prefixed count (7200 Int32), cursor (12 Int32) and total (14
		/// Int64), then itemId.
		/// </summary>
		public void Export(Stream s, BinaryWriter w)
		{
			w.Write(1);
			int num = 7200;
			w.Write(num);
			UnsafeIO.WriteInt32Array(s, this.count, num);
			int num2 = 12;
			w.Write(num2);
			for (int i = 0; i < num2; i++)
			{
				w.Write(this.cursor[i]);
			}
			int num3 = 14;
			w.Write(num3);
			for (int j = 0; j < num3; j++)
			{
				w.Write(this.total[j]);
			}
			w.Write(this.itemId);
		}

		/// <summary>
		/// The arrays must already be allocated. Each section is length-prefixed; entries past the
		/// local array size are read and dropped so any saved length keeps the stream in step.
		/// </summary>
		public void Import(Stream s, BinaryReader r)
		{
			int num = r.ReadInt32();
			int num2 = r.ReadInt32();
			int num3 = 7200;
			int num4 = (num2 < num3) ? num2 : num3;
			if (num4 < 0)
			{
				num4 = 0;
			}
			UnsafeIO.ReadInt32Array(s, this.count, num4);
			for (int i = num4; i < num2; i++)
			{
				r.ReadInt32();
			}
			int num5 = r.ReadInt32();
			int num6 = 12;
			for (int j = 0; j < num5; j++)
			{
				bool flag = j < num6;
				if (flag)
				{
					this.cursor[j] = r.ReadInt32();
				}
				else
				{
					r.ReadInt32();
				}
			}
			int num7 = r.ReadInt32();
			int num8 = 14;
			// Version 1 and later stores Int64 totals, kept as absolute values; older data holds
			// Int32 totals read as unsigned, so -1 becomes 4294967295.
			bool flag2 = num >= 1;
			if (flag2)
			{
				long num9 = 0L;
				for (int k = 0; k < num7; k++)
				{
					bool flag3 = k < num8;
					if (flag3)
					{
						num9 = r.ReadInt64();
						this.total[k] = ((num9 < 0L) ? (-num9) : num9);
					}
					else
					{
						r.ReadInt64();
					}
				}
			}
			else
			{
				for (int l = 0; l < num7; l++)
				{
					if (l < num8)
					{
						this.total[l] = (long)(uint)r.ReadInt32();
					}
					else
					{
						r.ReadInt32();
					}
				}
			}
			this.itemId = r.ReadInt32();
		}
	}
