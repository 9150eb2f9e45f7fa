using System.IO;

// Token: 0x020000DC RID: 220
public struct AccountData
{
	// Token: 0x0400062D RID: 1581
	public ESalePlatform platform;

	// Token: 0x0400062E RID: 1582
	public ulong userId;

	// Token: 0x0400062F RID: 1583
	public AccountData.Detail detail;

	// Token: 0x04000630 RID: 1584
	public static AccountData me;

	// Token: 0x1700009E RID: 158
	// (get) Token: 0x06000E20 RID: 3616 RVA: 0x000B8892 File Offset: 0x000B6A92
	public bool isNull
	{
		get
		{
			return this.userId == 0UL;
		}
	}

	// Token: 0x1700009F RID: 159
	// (get) Token: 0x06000E21 RID: 3617 RVA: 0x000B889E File Offset: 0x000B6A9E
	public static AccountData NULL
	{
		get
		{
			return new AccountData
			{
				platform = ESalePlatform.Standalone,
				userId = 0UL,
				detail = AccountData.Detail.NULL
			};
		}
	}

	// Token: 0x06000E23 RID: 3619 RVA: 0x000B88EC File Offset: 0x000B6AEC
	public static bool operator ==(AccountData l, AccountData r)
	{
		// Two accounts with userId 0 compare equal whatever their platform, so every null account
		// matches NULL.
		return (l.platform == r.platform && l.userId == r.userId) || (l.userId == r.userId && l.userId == 0UL);
	}

	// Token: 0x06000E24 RID: 3620 RVA: 0x000B8918 File Offset: 0x000B6B18
	public static bool operator !=(AccountData l, AccountData r)
	{
		return !(l == r);
	}

	// Token: 0x06000E25 RID: 3621 RVA: 0x000B8949 File Offset: 0x000B6B49
	public override bool Equals(object obj)
	{
		// A null object counts as equal only to an account whose userId is 0, in line with isNull.
		return (obj == null && this.userId == 0UL) || (obj is AccountData && this == (AccountData)obj);
	}

	// Token: 0x06000E26 RID: 3622 RVA: 0x000B8971 File Offset: 0x000B6B71
	public override int GetHashCode()
	{
		// Uses the low 32 bits of userId and ignores platform, so accounts that == treats as equal
		// hash alike.
		return (int)this.userId;
	}

	// Token: 0x06000E27 RID: 3623 RVA: 0x000B897F File Offset: 0x000B6B7F
	public override string ToString()
	{
		if (this.userId == 0UL)
		{
			return "NULL Account";
		}
		return string.Format("{0} user: {1} {2}", this.platform, this.userId, this.detail.userName);
	}

	// Token: 0x170000A0 RID: 160
	// (get) Token: 0x06000E28 RID: 3624 RVA: 0x000B89BF File Offset: 0x000B6BBF
	public string userName
	{
		get
		{
			return this.detail.userName;
		}
	}

	// Token: 0x06000E29 RID: 3625 RVA: 0x000B89CC File Offset: 0x000B6BCC
	public void Import(BinaryReader r)
	{
		// Leading int is the 0 that Export writes first; it is read and discarded.
		r.ReadInt32();
		this.platform = (ESalePlatform)r.ReadInt32();
		this.userId = r.ReadUInt64();
		this.detail.userName = r.ReadString();
		// For ids at or above 2^63 this clears the top bit, e.g. 2^63 + 5 is kept as 5.
		if (this.userId >= 9223372036854775807UL)
		{
			this.userId -= 9223372036854775808UL;
		}
	}

	// Token: 0x06000E2A RID: 3626 RVA: 0x000B8A28 File Offset: 0x000B6C28
	public void Export(BinaryWriter w)
	{
		// Changes this struct's own userId before writing, with the same rule Import applies.
		if (this.userId >= 9223372036854775807UL)
		{
			this.userId -= 9223372036854775808UL;
		}
		w.Write(0);
		w.Write((int)this.platform);
		w.Write(this.userId);
		// BinaryWriter.Write(string) throws on null, so a missing name is stored as an empty
		// string.
		if (this.detail.userName == null)
		{
			this.detail.userName = "";
		}
		w.Write(this.detail.userName);
	}

	// Token: 0x020000FD RID: 253
	public struct Detail
	{
		// Token: 0x04000805 RID: 2053
		public string userName;

		// Token: 0x17000163 RID: 355
		// (get) Token: 0x060010E4 RID: 4324 RVA: 0x000D0A96 File Offset: 0x000CEC96
		public static AccountData.Detail NULL
		{
			get
			{
				return new AccountData.Detail
				{
					userName = ""
				};
			}
		}
	}
}
