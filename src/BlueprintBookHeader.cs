using System;
using System.IO;

// Token: 0x02000201 RID: 513
public class BlueprintBookHeader
{
	// Token: 0x17000217 RID: 535
	// (get) Token: 0x06001F36 RID: 7990 RVA: 0x0014D103 File Offset: 0x0014B303
	// (set) Token: 0x06001F37 RID: 7991 RVA: 0x0014D10C File Offset: 0x0014B30C
	public string headerStr
	{
		get
		{
			// Produces 9 comma-separated fields after "BPBOOK:". The shortest output is 23
			// characters, which passes the setter's length check.
			return "BPBOOK:0," + ((int)this.layout).ToString() + "," + this.icon0.ToString() + "," + this.icon1.ToString() + "," + this.icon2.ToString() + "," + this.icon3.ToString() + "," + this.icon4.ToString() + ",0," + StringExtension.Escape(this.desc);
		}
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				this.Reset();
				return;
			}
			// Strings under 22 characters, or without the "BPBOOK:" prefix, reset every field.
			if (value.Length < 22)
			{
				this.Reset();
				return;
			}
			if (value[0] != 'B' || value[1] != 'P' || value[2] != 'B' || value[3] != 'O' || value[4] != 'O' || value[5] != 'K' || value[6] != ':')
			{
				this.Reset();
				return;
			}
			try
			{
				string[] array = value.Substring(7, value.Length - 7).Split(new char[]
				{
					','
				});
				// Returns without Reset, so the earlier values remain; the file loaders call Reset
				// beforehand.
				if (array.Length < 9)
				{
					return;
				}
				int num;
				// Fields 0 and 7 are not read. layout is assigned last, after every number has
				// been parsed.
				StringConversion.ToInt(array[1], out num);
				StringConversion.ToInt(array[2], out this.icon0);
				StringConversion.ToInt(array[3], out this.icon1);
				StringConversion.ToInt(array[4], out this.icon2);
				StringConversion.ToInt(array[5], out this.icon3);
				StringConversion.ToInt(array[6], out this.icon4);
				// Only field 8 is taken as the description, so a comma left in desc after Escape
				// would cut it short.
				this.desc = StringExtension.Unescape(array[8]);
				this.layout = (EIconLayout)num;
			}
			catch
			{
				this.Reset();
			}
		}
	}

	// Token: 0x06001F38 RID: 7992 RVA: 0x0014D22C File Offset: 0x0014B42C
	public void Reset()
	{
		this.layout = EIconLayout.NoIcon;
		this.icon0 = (this.icon1 = (this.icon2 = (this.icon3 = (this.icon4 = 0))));
		this.desc = "";
	}

	// Token: 0x06001F39 RID: 7993 RVA: 0x0014D274 File Offset: 0x0014B474
	public void LoadFromConfig(string relativePath)
	{
		this.Reset();
		try
		{
			// The header lives in a file named _intro_ inside the book's directory. A missing file
			// or an exception leaves the header reset.
			string path = GameConfig.blueprintFolder + CommonUtils.SlashDirectory(relativePath) + "_intro_";
			if (File.Exists(path))
			{
				this.headerStr = File.ReadAllText(path);
			}
		}
		catch
		{
		}
	}

	// Token: 0x06001F3A RID: 7994 RVA: 0x0014D2C4 File Offset: 0x0014B4C4
	public void LoadFromConfigFullPath(string fullPath)
	{
		this.Reset();
		try
		{
			string path = CommonUtils.SlashDirectory(fullPath) + "_intro_";
			if (File.Exists(path))
			{
				this.headerStr = File.ReadAllText(path);
			}
		}
		catch
		{
		}
	}

	// Token: 0x06001F3B RID: 7995 RVA: 0x0014D30C File Offset: 0x0014B50C
	public void SaveToConfig(string relativePath)
	{
		try
		{
			string text = GameConfig.blueprintFolder + CommonUtils.SlashDirectory(relativePath);
			string text2 = text + "_intro_";
			// File.WriteAllText throws when the directory is missing, so the directory is created
			// first.
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			File.WriteAllText(text2, this.headerStr);
		}
		catch
		{
			// A failed write also clears the header in memory.
			this.Reset();
		}
	}

	// Token: 0x04001248 RID: 4680
	public EIconLayout layout;

	// Token: 0x04001249 RID: 4681
	public int icon0;

	// Token: 0x0400124A RID: 4682
	public int icon1;

	// Token: 0x0400124B RID: 4683
	public int icon2;

	// Token: 0x0400124C RID: 4684
	public int icon3;

	// Token: 0x0400124D RID: 4685
	public int icon4;

	// Token: 0x0400124E RID: 4686
	public string desc;
}
