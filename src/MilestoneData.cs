using System.IO;

// Token: 0x02000A35 RID: 2613
public class MilestoneData
{
	// Token: 0x06007A18 RID: 31256 RVA: 0x003759AF File Offset: 0x00373BAF
	public MilestoneData()
	{
		this.protoId = 0;
		this.unlockTick = 0L;
		// A journal exists even before Init, so Import on a fresh object has something to read
		// into.
		this.journalData = new JournalData();
	}

	// Token: 0x06007A19 RID: 31257 RVA: 0x003759D0 File Offset: 0x00373BD0
	public void Init(MilestoneProto proto)
	{
		this.protoId = proto.ID;
		this.unlockTick = 0L;
		this.journalData = new JournalData();
		JournalPatternProto proto2 = LDB.journalPatterns.Select(proto.JournalPatternId);
		this.journalData.Init(proto2);
	}

	// Token: 0x06007A1A RID: 31258 RVA: 0x00375A14 File Offset: 0x00373C14
	public void Free()
	{
		if (this.journalData != null)
		{
			this.journalData.Free();
			this.journalData = null;
		}
	}

	// Token: 0x06007A1B RID: 31259 RVA: 0x00375A30 File Offset: 0x00373C30
	public void Set(long gameTick)
	{
		this.unlockTick = gameTick;
	}

	// Token: 0x06007A1C RID: 31260 RVA: 0x00375A3A File Offset: 0x00373C3A
	public void Import(BinaryReader r)
	{
		// The leading int is a format version; it is read and ignored, and Export always writes 0.
		r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.unlockTick = r.ReadInt64();
		this.journalData.Import(r);
	}

	// Token: 0x06007A1D RID: 31261 RVA: 0x00375A66 File Offset: 0x00373C66
	public void Export(BinaryWriter w)
	{
		// Field order must match Import exactly.
		w.Write(0);
		w.Write(this.protoId);
		w.Write(this.unlockTick);
		this.journalData.Export(w);
	}

	// Token: 0x04008A90 RID: 35472
	public int protoId;

	// Token: 0x04008A91 RID: 35473
	public long unlockTick;

	// Token: 0x04008A92 RID: 35474
	public JournalData journalData;
}
