/*
 * Tracks which numbered ports of a formation are occupied. units is a tag array indexed by port
 * (index 0 unused), and vacancies is a stack of free ports with vacancyCursor as its top.
 * SetPortCount or Import must run before the members that index the arrays.
 */
using System;
using System.IO;

public class EnemyFormation
{
	public EnemyFormation()
	{
		this.units = null;
		this.vacancies = null;
		this.vacancyCursor = 0;
	}

	/// <summary>
	/// The count is clamped to 0..65535 to fit Export's ushort. The stack is filled in descending
	/// order, so a count of 3 gives [3,2,1] and the first AddUnit returns 1.
	/// </summary>
	public void SetPortCount(int _portcount)
	{
		if (_portcount < 0)
		{
			_portcount = 0;
		}
		else if (_portcount > 65535)
		{
			_portcount = 65535;
		}
		this.units = new int[_portcount + 1];
		this.vacancies = new int[_portcount];
		for (int i = 0; i < _portcount; i++)
		{
			this.vacancies[i] = _portcount - i;
		}
		this.vacancyCursor = _portcount;
	}

	public int portCount
	{
		get
		{
			if (this.units != null)
			{
				return this.units.Length - 1;
			}
			return 0;
		}
	}

	public int vacancyCount
	{
		get
		{
			if (this.units != null)
			{
				return this.vacancyCursor;
			}
			return 0;
		}
	}

	public int unitCount
	{
		get
		{
			if (this.units != null)
			{
				return this.units.Length - this.vacancyCount - 1;
			}
			return 0;
		}
	}

	public int supplyBalance
	{
		get
		{
			if (this.units != null)
			{
				// The result is negative when more ports are occupied than supply allows.
				return this.supply - (this.units.Length - this.vacancyCount - 1);
			}
			return 0;
		}
	}

	public void Free()
	{
		this.units = null;
		this.vacancies = null;
		this.vacancyCursor = 0;
	}

	public void Clear()
	{
		Array.Clear(this.units, 0, this.units.Length);
		int count = this.portCount;
		int i = 0;
		int length = this.vacancies.Length;
		while (i < length)
		{
			this.vacancies[i] = count - i;
			i++;
		}
		this.vacancyCursor = count;
	}

	/// <summary>
	/// Pops the most recently freed port, so a port removed last is reused first. It returns 0,
	/// which is never a valid port, when no port is free.
	/// </summary>
	public int AddUnit()
	{
		if (this.vacancyCursor > 0)
		{
			this.vacancyCursor--;
			int port = this.vacancies[this.vacancyCursor];
			Assert.True(this.units[port] == 0);
			this.units[port] = 1;
			return port;
		}
		return 0;
	}

	/// <summary>
	/// A port that is already empty is ignored, so removing it twice cannot push a duplicate.
	/// </summary>
	public void RemoveUnit(int port)
	{
		if (this.units[port] != 0)
		{
			this.vacancies[this.vacancyCursor++] = port;
			this.units[port] = 0;
		}
	}

	/// <summary>
	/// Counts only ports tagged 1 and returns false for an empty formation.
	/// </summary>
	public bool TestUnitCountEnoughInForm(int reqCount)
	{
		int count = this.portCount;
		for (int i = 1; i <= count; i++)
		{
			if (this.units[i] == 1)
			{
				reqCount--;
			}
			if (reqCount == 0)
			{
				return true;
			}
		}
		return false;
	}

	public int UnitCountWithTag(int tag)
	{
		int result = 0;
		int count = this.portCount;
		for (int i = 1; i <= count; i++)
		{
			if (this.units[i] == tag)
			{
				result++;
			}
		}
		return result;
	}

	public bool HasUnitWithTag(int tag)
	{
		int count = this.portCount;
		for (int i = 1; i <= count; i++)
		{
			if (this.units[i] == tag)
			{
				return true;
			}
		}
		return false;
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		int count = (int)r.ReadUInt16();
		// SetPortCount rebuilds both arrays, after which the stack is cleared and refilled from
		// the stream.
		this.SetPortCount(count);
		Array.Clear(this.vacancies, 0, this.vacancies.Length);
		this.vacancyCursor = (int)r.ReadUInt16();
		this.units[0] = 0;
		for (int i = 1; i <= this.portCount; i++)
		{
			this.units[i] = (int)r.ReadByte();
		}
		if (this.portCount <= 255)
		{
			for (int i = 0; i < this.vacancyCursor; i++)
			{
				this.vacancies[i] = (int)r.ReadByte();
			}
			return;
		}
		for (int i = 0; i < this.vacancyCursor; i++)
		{
			this.vacancies[i] = (int)r.ReadUInt16();
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write((ushort)this.portCount);
		w.Write((ushort)this.vacancyCursor);
		for (int i = 1; i <= this.portCount; i++)
		{
			// Tags are written as bytes, so a tag above 255 keeps only its low 8 bits.
			w.Write((byte)this.units[i]);
		}
		// Free ports fit in a byte only when portCount is at most 255, and Import uses the same
		// test to choose the width.
		if (this.portCount <= 255)
		{
			for (int i = 0; i < this.vacancyCursor; i++)
			{
				w.Write((byte)this.vacancies[i]);
			}
			return;
		}
		for (int i = 0; i < this.vacancyCursor; i++)
		{
			w.Write((ushort)this.vacancies[i]);
		}
	}

	public int[] units;

	private int[] vacancies;

	private int vacancyCursor;

	public int supply;
}
