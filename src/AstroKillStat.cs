using System;
using System.IO;

// Token: 0x02000182 RID: 386
public class AstroKillStat
{
	// Token: 0x06001A37 RID: 6711 RVA: 0x00118658 File Offset: 0x00116858
	public void Init()
	{
		// One slot per model index; ModelProto.maxModelIndex must stay below 2048.
		this.killStatPool = new KillStat[2048];
		this.InitRegister();
	}

	// Token: 0x06001A38 RID: 6712 RVA: 0x00118670 File Offset: 0x00116870
	public void Free()
	{
		if (this.killStatPool != null)
		{
			for (int i = 0; i < this.killStatPool.Length; i++)
			{
				if (this.killStatPool[i] != null)
				{
					this.killStatPool[i].Free();
					this.killStatPool[i] = null;
				}
			}
			this.killStatPool = null;
		}
		if (this.killRegister != null)
		{
			this.killRegister = null;
		}
	}

	// Token: 0x06001A39 RID: 6713 RVA: 0x001186CE File Offset: 0x001168CE
	public void InitRegister()
	{
		this.killRegister = new int[2048];
	}

	// Token: 0x06001A3A RID: 6714 RVA: 0x001186DC File Offset: 0x001168DC
	public void ClearRegister()
	{
		Array.Clear(this.killRegister, 0, 2048);
	}

	// Token: 0x06001A3B RID: 6715 RVA: 0x001186F0 File Offset: 0x001168F0
	public void Export(Stream s, BinaryWriter w)
	{
		// Format: a leading 0, then for each of 2048 slots a presence byte (0 or 1), followed by
		// the stat's own data when 1.
		w.Write(0);
		for (int i = 0; i < 2048; i++)
		{
			if (this.killStatPool[i] == null)
			{
				w.Write((byte)0);
			}
			else
			{
				w.Write((byte)1);
				this.killStatPool[i].Export(s, w);
			}
		}
	}

	// Token: 0x06001A3C RID: 6716 RVA: 0x00118738 File Offset: 0x00116938
	public void Import(Stream s, BinaryReader r)
	{
		r.ReadInt32();
		this.killStatPool = new KillStat[2048];
		for (int i = 0; i < 2048; i++)
		{
			// Any byte other than 1 leaves the slot null.
			if (r.ReadByte() == 1)
			{
				this.killStatPool[i] = new KillStat();
				this.killStatPool[i].Init(true);
				this.killStatPool[i].Import(s, r);
			}
		}
	}

	// Token: 0x06001A3D RID: 6717 RVA: 0x0011878E File Offset: 0x0011698E
	public void PrepareTick()
	{
		// Clearing both before and after a tick leaves the register holding only counts recorded
		// between the two calls.
		this.ClearRegister();
	}

	// Token: 0x06001A3E RID: 6718 RVA: 0x0011878E File Offset: 0x0011698E
	public void AfterTick()
	{
		this.ClearRegister();
	}

	// Token: 0x06001A3F RID: 6719 RVA: 0x00118798 File Offset: 0x00116998
	public void GameTick(long time)
	{
		// Always true: level 0 is sampled every tick.
		if (time % 1L == 0L)
		{
			int num = 0;
			int num2 = 6;
			for (int i = 0; i <= ModelProto.maxModelIndex; i++)
			{
				int num3 = this.killRegister[i];
				// Stats are created only for models that have a nonzero count, so unused models
				// keep a null slot.
				if (this.killStatPool[i] == null)
				{
					if (num3 == 0)
					{
						continue;
					}
					this.killStatPool[i] = new KillStat();
					this.killStatPool[i].Init(i);
				}
				KillStat killStat = this.killStatPool[i];
				int[] array = killStat.count;
				int[] array2 = killStat.cursor;
				int[] array3 = killStat.total;
				int num4 = array2[num];
				// Slot num4 of the 600-slot ring is overwritten, so total[0] is a rolling sum of
				// the last 600 ticks. total[6] keeps an all-time sum.
				int num5 = num3 - array[num4];
				array[num4] = num3;
				array3[num] += num5;
				array3[num2] += num3;
				array2[num]++;
				if (array2[num] >= 600)
				{
					array2[num] -= 600;
				}
			}
		}
		if (time % 6L == 0L)
		{
			int num6 = 1;
			this.ComputeTheMiddleLevel(num6);
		}
		if (time % 60L == 0L)
		{
			int num7 = 2;
			this.ComputeTheMiddleLevel(num7);
		}
		if (time % 360L == 0L)
		{
			int num8 = 3;
			this.ComputeTheMiddleLevel(num8);
		}
		if (time % 3600L == 0L)
		{
			int num9 = 4;
			this.ComputeTheMiddleLevel(num9);
		}
		if (time % 36000L == 0L)
		{
			int num10 = 5;
			this.ComputeTheMiddleLevel(num10);
		}
	}

	// Token: 0x06001A40 RID: 6720 RVA: 0x001188D8 File Offset: 0x00116AD8
	private void ComputeTheMiddleLevel(int level)
	{
		int num = level - 1;
		int num2 = level;
		// Level L uses ring count[L*600 .. L*600+599]. Its cursor must start in that range,
		// because the wrap below keeps it there.
		int num3 = num * 600;
		int num4 = (level + 1) * 600;
		int num5 = 0;
		// Slots read from the level below: 6 for levels 1 and 3 and 10 for the others. Each level
		// slot therefore covers 6, 60, 360, 3600 and 36000 ticks, matching GameTick's periods.
		if (level == 1)
		{
			num5 = 7;
		}
		else if (level == 2)
		{
			num5 = 11;
		}
		else if (level == 3)
		{
			num5 = 7;
		}
		else if (level == 4)
		{
			num5 = 11;
		}
		else if (level == 5)
		{
			num5 = 11;
		}
		for (int i = 0; i <= ModelProto.maxModelIndex; i++)
		{
			KillStat killStat = this.killStatPool[i];
			if (killStat != null)
			{
				int[] array = killStat.count;
				int[] array2 = killStat.cursor;
				int[] array3 = killStat.total;
				int num6 = array2[num];
				int num7 = array2[num2];
				int num8 = 0;
				// Starts at 1 because a cursor points at the next slot to write, so cursor - 1 is
				// the newest.
				for (int j = 1; j < num5; j++)
				{
					int num9 = num6 - j;
					// Wraps back into the lower ring, e.g. cursor 600 with j = 1 reads slot 1199.
					int num10 = (num9 >= num3) ? num9 : (num9 + 600);
					num8 += array[num10];
				}
				int num11 = num8 - array[num7];
				array[num7] = num8;
				array3[level] += num11;
				array2[level]++;
				if (array2[level] >= num4)
				{
					array2[level] -= 600;
				}
			}
		}
	}

	// Token: 0x04000F87 RID: 3975
	public KillStat[] killStatPool;

	// Token: 0x04000F88 RID: 3976
	public int[] killRegister;
}
