using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A blueprint: a header (icons and their layout, when and by which version it was made, a
/// short and a long description), the grid areas it covers and its buildings. As text it is
/// "BLUEPRINT:" and the comma-separated header, then the content (areas and buildings) packed,
/// compressed and in base64 between double quotes, then an MD5 of all that came before it.
/// </summary>
public class BlueprintData
{
	public EIconLayout layout;

	public int icon0;

	public int icon1;

	public int icon2;

	public int icon3;

	public int icon4;

	public DateTime time;

	public string gameVersion;

	public string shortDesc;

	public string desc;

	public int cursorOffset_x;

	public int cursorOffset_y;

	public int cursorTargetArea;

	public int dragBoxSize_x;

	public int dragBoxSize_y;

	public int primaryAreaIdx;

	public BlueprintArea[] areas;

	public BlueprintBuilding[] buildings;

	/// <summary>
	/// Whether the last text read was a whole, unchanged blueprint.
	/// </summary>
	public bool isValid;

	private const string kHead = "BLUEPRINT:";

	private const int kContentVersion = 1;

	public bool isEmpty
	{
		get
		{
			// Null buildings, as after Free, also count as empty.
			return this.buildings == null || this.buildings.Length == 0;
		}
	}

	public static bool IsNullOrEmpty(BlueprintData blueprint)
	{
		// A blueprint that failed to read counts as empty even when its header was read.
		return blueprint == null || !blueprint.isValid || blueprint.isEmpty;
	}

	public static BlueprintData CreateNew()
	{
		BlueprintData blueprint = new BlueprintData();
		blueprint.ResetAsEmpty();
		return blueprint;
	}

	public static BlueprintData CreateFromFile(string fullPath)
	{
		BlueprintData blueprint = new BlueprintData();
		if (File.Exists(fullPath))
		{
			blueprint.FromBase64String(File.ReadAllText(fullPath));
		}
		// Null when the file is missing or its text is not a whole, unchanged blueprint.
		return blueprint.isValid ? blueprint : null;
	}

	public static string GenerateNewFileName()
	{
		return BlueprintData.GenerateNewFileName(GameConfig.blueprintFolder);
	}

	/// <summary>
	/// A file name in the folder that is not taken yet: "Blueprint", then "Blueprint 2", and so on.
	/// </summary>
	public static string GenerateNewFileName(string folderName)
	{
		string folder = folderName.EndsWith("/") ? folderName : (folderName + "/");
		string path = folder + "Blueprint.txt";
		// The plain name is tried first, so the first numbered name is "Blueprint 2".
		for (int i = 2; File.Exists(path); i++)
		{
			path = folder + "Blueprint " + i + ".txt";
		}
		return path;
	}

	public static string GenerateNewFolderName(string folderName)
	{
		string folder = folderName.EndsWith("/") ? folderName : (folderName + "/");
		string path = folder + "New Folder";
		for (int i = 2; Directory.Exists(path); i++)
		{
			path = folder + "New Folder " + i;
		}
		return path;
	}

	public void Reset()
	{
		this.layout = EIconLayout.None;
		this.icon0 = 0;
		this.icon1 = 0;
		this.icon2 = 0;
		this.icon3 = 0;
		this.icon4 = 0;
		this.time = DateTime.MinValue;
		this.gameVersion = "";
		this.shortDesc = "";
		this.desc = "";
		this.isValid = false;
		this.ResetContentAsEmpty();
	}

	/// <summary>
	/// A new, valid blueprint with nothing in it, made now by this version.
	/// </summary>
	public void ResetAsEmpty()
	{
		this.Reset();
		// This is local time; ToBase64StringBuilder saves it as ticks.
		this.time = DateTime.Now;
		this.gameVersion = GameConfig.gameVersion.ToString();
		this.shortDesc = "New Blueprint";
		this.isValid = true;
	}

	public void ResetContentAsEmpty()
	{
		this.cursorOffset_x = 0;
		this.cursorOffset_y = 0;
		this.cursorTargetArea = 0;
		// The drag box starts at 1 by 1, not 0 by 0.
		this.dragBoxSize_x = 1;
		this.dragBoxSize_y = 1;
		this.primaryAreaIdx = 0;
		this.areas = new BlueprintArea[0];
		this.buildings = new BlueprintBuilding[0];
	}

	public void Free()
	{
		this.areas = null;
		this.buildings = null;
	}

	public BlueprintData Clone()
	{
		BlueprintData clone = new BlueprintData();
		// The copy goes through the text form, so the clone shares no areas or buildings with this
		// one, and its links point at its own buildings.
		clone.FromBase64String(this.ToBase64StringBuilder().ToString());
		return clone;
	}

	/// <summary>
	/// Drops the buildings of that item; links to them are cut.
	/// </summary>
	public void RemoveBuildings(int itemId)
	{
		List<BlueprintBuilding> kept = new List<BlueprintBuilding>();
		foreach (BlueprintBuilding building in this.buildings)
		{
			if (building.itemId != itemId)
			{
				kept.Add(building);
			}
		}
		this.SetBuildings(kept);
	}

	/// <summary>
	/// Drops buildings whose item or model is unknown, and links to buildings not in the blueprint.
	/// </summary>
	public void CheckBuildingData()
	{
		List<BlueprintBuilding> kept = new List<BlueprintBuilding>();
		foreach (BlueprintBuilding building in this.buildings)
		{
			// A building is kept only if its item and model exist and its area index lies inside
			// areas.
			if (building != null && LDB.items.Select(building.itemId) != null && LDB.models.Select(building.modelIndex) != null && building.areaIndex >= 0 && building.areaIndex < this.areas.Length)
			{
				kept.Add(building);
			}
		}
		this.SetBuildings(kept);
	}

	private void SetBuildings(List<BlueprintBuilding> kept)
	{
		// Links are checked against the kept set, so a link to a dropped building becomes null.
		HashSet<BlueprintBuilding> set = new HashSet<BlueprintBuilding>(kept);
		for (int i = 0; i < kept.Count; i++)
		{
			// After this, each building's index equals its position in the array.
			kept[i].index = i;
			if (kept[i].outputObj != null && !set.Contains(kept[i].outputObj))
			{
				kept[i].outputObj = null;
			}
			if (kept[i].inputObj != null && !set.Contains(kept[i].inputObj))
			{
				kept[i].inputObj = null;
			}
			if (kept[i].parameters == null)
			{
				kept[i].parameters = new int[0];
			}
		}
		this.buildings = kept.ToArray();
	}

	public StringBuilder ToBase64StringBuilder()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(kHead);
		// Header fields by number: 0 and 7 are fixed zeros that ReadHeader skips, 1 is layout, 2
		// to 6 are icons, 8 is time ticks, 9 is version, and 10 and 11 are the descriptions.
		sb.Append("0,");
		sb.Append((int)this.layout).Append(',');
		sb.Append(this.icon0).Append(',');
		sb.Append(this.icon1).Append(',');
		sb.Append(this.icon2).Append(',');
		sb.Append(this.icon3).Append(',');
		sb.Append(this.icon4).Append(',');
		sb.Append("0,");
		sb.Append(this.time.Ticks).Append(',');
		sb.Append(this.gameVersion ?? "").Append(',');
		// Escaping keeps commas and quotes in the descriptions from splitting fields or ending the
		// header early.
		sb.Append(Uri.EscapeDataString(this.shortDesc ?? "")).Append(',');
		sb.Append(Uri.EscapeDataString(this.desc ?? ""));
		sb.Append('"');
		sb.Append(Convert.ToBase64String(this.PackContent()));
		// The hash covers everything up to and including the base64 text but not the closing
		// quote, which matches the Substring(0, quote1) check in FromBase64String.
		string body = sb.ToString();
		sb.Append('"');
		sb.Append(Md5Hex(body));
		return sb;
	}

	/// <summary>
	/// Reads a blueprint; isValid tells whether it was whole and unchanged.
	/// </summary>
	public void FromBase64String(string str)
	{
		this.Reset();
		if (string.IsNullOrEmpty(str))
		{
			return;
		}
		// Without the trim, surrounding whitespace such as a trailing newline in a file would be
		// read as part of the hash.
		str = str.Trim();
		int quote0 = str.IndexOf('"');
		int quote1 = str.LastIndexOf('"');
		// Base64 and hex never contain a quote, so the first quote ends the header and the last
		// one ends the content.
		if (quote0 < 0 || quote1 <= quote0 || !this.ReadHeader(str.Substring(0, quote0)))
		{
			return;
		}
		string body = str.Substring(0, quote1);
		// Md5Hex writes upper case, but lower-case hashes are accepted too.
		if (!string.Equals(Md5Hex(body), str.Substring(quote1 + 1), StringComparison.OrdinalIgnoreCase))
		{
			return;
		}
		try
		{
			this.UnpackContent(Convert.FromBase64String(str.Substring(quote0 + 1, quote1 - quote0 - 1)));
			this.isValid = true;
		}
		catch (Exception)
		{
			// When the content does not unpack, the header read above stays, the content is
			// emptied and isValid stays false.
			this.ResetContentAsEmpty();
		}
	}

	/// <summary>
	/// Reads only the header of a blueprint file: 0 when it is read, 1 when the file is missing,
	/// 2 when it is not a blueprint.
	/// </summary>
	public int LoadHeader(string fullPath)
	{
		this.Reset();
		if (!File.Exists(fullPath))
		{
			return 1;
		}
		string str = File.ReadAllText(fullPath);
		int quote0 = str.IndexOf('"');
		// Only the header is parsed here; the hash is not checked and isValid stays false.
		if (quote0 < 0 || !this.ReadHeader(str.Substring(0, quote0)))
		{
			return 2;
		}
		return 0;
	}

	public bool SaveBlueprintData(string fullPath)
	{
		try
		{
			// A bare file name has no folder part. CreateDirectory leaves an existing folder as it
			// is.
			string folder = Path.GetDirectoryName(fullPath);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(fullPath, this.ToBase64StringBuilder().ToString());
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private bool ReadHeader(string header)
	{
		if (!header.StartsWith(kHead))
		{
			return false;
		}
		string[] fields = header.Substring(kHead.Length).Split(',');
		// At least 12 fields are needed; any after the twelfth are ignored.
		if (fields.Length < 12)
		{
			return false;
		}
		try
		{
			this.layout = (EIconLayout)int.Parse(fields[1]);
			this.icon0 = int.Parse(fields[2]);
			this.icon1 = int.Parse(fields[3]);
			this.icon2 = int.Parse(fields[4]);
			this.icon3 = int.Parse(fields[5]);
			this.icon4 = int.Parse(fields[6]);
			// Ticks outside the DateTime range throw here and make the header unreadable.
			this.time = new DateTime(long.Parse(fields[8]));
			this.gameVersion = fields[9];
			this.shortDesc = Uri.UnescapeDataString(fields[10]);
			this.desc = Uri.UnescapeDataString(fields[11]);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private static string Md5Hex(string text)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder sb = new StringBuilder(32);
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
	}

	private byte[] PackContent()
	{
		using (MemoryStream ms = new MemoryStream())
		{
			// leaveOpen keeps the memory stream usable after the gzip stream is disposed.
			// Disposing flushes the compressed bytes, so ToArray must come after it.
			using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal, true))
			using (BinaryWriter w = new BinaryWriter(gz))
			{
				// UnpackContent reads this version and ignores it.
				w.Write(kContentVersion);
				w.Write(this.cursorOffset_x);
				w.Write(this.cursorOffset_y);
				w.Write(this.cursorTargetArea);
				w.Write(this.dragBoxSize_x);
				w.Write(this.dragBoxSize_y);
				w.Write(this.primaryAreaIdx);
				w.Write(this.areas.Length);
				foreach (BlueprintArea area in this.areas)
				{
					w.Write(area.index);
					w.Write(area.parentIndex);
					w.Write(area.tropicAnchor);
					w.Write(area.areaSegments);
					w.Write(area.anchorLocalOffsetX);
					w.Write(area.anchorLocalOffsetY);
					w.Write(area.width);
					w.Write(area.height);
				}
				w.Write(this.buildings.Length);
				Dictionary<BlueprintBuilding, int> positions = new Dictionary<BlueprintBuilding, int>();
				for (int i = 0; i < this.buildings.Length; i++)
				{
					positions[this.buildings[i]] = i;
				}
				foreach (BlueprintBuilding building in this.buildings)
				{
					// Links are saved as array positions, or -1 when absent or pointing outside
					// this blueprint.
					int outputPos = (building.outputObj != null && positions.TryGetValue(building.outputObj, out int o)) ? o : -1;
					int inputPos = (building.inputObj != null && positions.TryGetValue(building.inputObj, out int p)) ? p : -1;
					building.Export(w, outputPos, inputPos);
				}
			}
			return ms.ToArray();
		}
	}

	private void UnpackContent(byte[] data)
	{
		using (MemoryStream ms = new MemoryStream(data))
		using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
		using (BinaryReader r = new BinaryReader(gz))
		{
			r.ReadInt32();
			this.cursorOffset_x = r.ReadInt32();
			this.cursorOffset_y = r.ReadInt32();
			this.cursorTargetArea = r.ReadInt32();
			this.dragBoxSize_x = r.ReadInt32();
			this.dragBoxSize_y = r.ReadInt32();
			this.primaryAreaIdx = r.ReadInt32();
			// A negative count throws here, and FromBase64String catches it.
			this.areas = new BlueprintArea[r.ReadInt32()];
			for (int i = 0; i < this.areas.Length; i++)
			{
				BlueprintArea area = new BlueprintArea();
				area.index = r.ReadInt32();
				area.parentIndex = r.ReadInt32();
				area.tropicAnchor = r.ReadInt32();
				area.areaSegments = r.ReadInt32();
				area.anchorLocalOffsetX = r.ReadInt32();
				area.anchorLocalOffsetY = r.ReadInt32();
				area.width = r.ReadInt32();
				area.height = r.ReadInt32();
				this.areas[i] = area;
			}
			this.buildings = new BlueprintBuilding[r.ReadInt32()];
			int[] outputs = new int[this.buildings.Length];
			int[] inputs = new int[this.buildings.Length];
			for (int i = 0; i < this.buildings.Length; i++)
			{
				this.buildings[i] = new BlueprintBuilding();
				this.buildings[i].Import(r, out outputs[i], out inputs[i]);
			}
			// Links are resolved in a second pass because a building may point at one read after
			// it. A position outside the array becomes null.
			for (int i = 0; i < this.buildings.Length; i++)
			{
				this.buildings[i].outputObj = (outputs[i] >= 0 && outputs[i] < this.buildings.Length) ? this.buildings[outputs[i]] : null;
				this.buildings[i].inputObj = (inputs[i] >= 0 && inputs[i] < this.buildings.Length) ? this.buildings[inputs[i]] : null;
			}
		}
	}
}
