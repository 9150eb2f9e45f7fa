using System;
using System.IO;

/// <summary>
/// One journal record: the journal pattern it follows and the raw values that fill the pattern's
/// placeholders, one per data type of the pattern.
/// </summary>
public class JournalData
{
	public int patternId;

	public long[] parameters;

	public JournalData()
	{
		this.patternId = 0;
		this.parameters = new long[0];
	}

	/// <summary>
	/// Takes the pattern id and makes one zeroed parameter per data type; a missing pattern leaves
	/// no parameters.
	/// </summary>
	public void Init(JournalPatternProto proto)
	{
		this.patternId = ((proto != null) ? proto.ID : 0);
		int count = ((proto != null && proto.dataTypes != null) ? proto.dataTypes.Length : 0);
		this.parameters = new long[count];
	}

	public void Free()
	{
		this.patternId = 0;
		this.parameters = null;
	}

	/// <summary>
	/// Stores a value in one placeholder; an index the pattern does not have is ignored.
	/// </summary>
	public void Set(int index, long value)
	{
		if (this.parameters != null && index >= 0 && index < this.parameters.Length)
		{
			this.parameters[index] = value;
		}
	}

	/// <summary>
	/// Stores a fractional value as fixed point with four decimal places, as DoubleValue reads it.
	/// </summary>
	public void Set(int index, double value)
	{
		this.Set(index, (long)(value * 10000.0));
	}

	public JournalData Clone()
	{
		JournalData journalData = new JournalData();
		journalData.patternId = this.patternId;
		journalData.parameters = ((this.parameters != null) ? ((long[])this.parameters.Clone()) : new long[0]);
		return journalData;
	}

	/// <summary>
	/// Fills the pattern's localized text with each parameter as its data type displays it; an
	/// unknown pattern gives an empty string.
	/// </summary>
	public string Translate(GameData gameData)
	{
		JournalPatternProto proto = LDB.journalPatterns.Select(this.patternId);
		if (proto == null || proto.journalDesc == null)
		{
			return "";
		}
		int count = (this.parameters != null) ? this.parameters.Length : 0;
		object[] args = new object[count];
		for (int i = 0; i < count; i++)
		{
			EJournalDataType type = (proto.dataTypes != null && i < proto.dataTypes.Length) ? proto.dataTypes[i] : EJournalDataType.Default;
			args[i] = JournalUtility.DataTranslate(gameData, this.parameters[i], type);
		}
		try
		{
			return string.Format(proto.journalDesc, args);
		}
		catch (FormatException)
		{
			return proto.journalDesc;
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.patternId = r.ReadInt32();
		int count = r.ReadInt32();
		this.parameters = new long[count];
		for (int i = 0; i < count; i++)
		{
			this.parameters[i] = r.ReadInt64();
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.patternId);
		int count = (this.parameters != null) ? this.parameters.Length : 0;
		w.Write(count);
		for (int i = 0; i < count; i++)
		{
			w.Write(this.parameters[i]);
		}
	}
}
