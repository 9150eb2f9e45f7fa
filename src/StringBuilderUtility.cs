/*
 * Writes numbers into fixed-width slots of an existing StringBuilder in place, overwriting
 * characters by index instead of building new strings. Most writers walk a field from its
 * rightmost slot leftward, writing digits while value remains or a minimum digit count is unmet
 * and blanks after that. The KMG writers end at a given index, shorten large values with a unit
 * letter, and space-fill everything to their left down to index 0. The builder must already be
 * long enough, since its indexer throws past its length.
 */
using UnityEngine;
using System.Text;


public static class StringBuilderUtility
{
	static private char[] numChars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
	/// <summary>
	/// Indexed by decimal count; WritePositiveFloat clamps that count to 9, the last index.
	/// </summary>
	static private uint[] pow10 = { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };

	/// <summary>
	/// Right-aligns value in [index, index+length), and digits that do not fit are lost from the
	/// left. Example: 42 with length 5 gives "   42", and with zerodigits 3 gives "  042".
	/// </summary>
	public static void WriteUInt(this StringBuilder str, int index, int length, uint value, int zerodigits = 1, char blank = ' ')
	{
		int d = 0;
		for (int i = index + length - 1; i >= index; --i)
		{
			uint n = value % 10;
			if (value > 0 || d < zerodigits)
			{
				str[i] = numChars[(int)n];
			}
			else
			{
				str[i] = blank;
			}
			value /= 10;
			++d;
		}
	}

	public static void WriteSignedInt(StringBuilder str, int index, int length, int value, int zerodigits = 1, char blank = ' ')
	{
		int d = 0;
		bool issigned = (value > 0);
		bool issignednegative = (value < 0);

		if (value < 0)
		{
			value = -value;
		}
		int lastIndex = index + length - 1;
		for (int i = index + length - 1; i >= index; --i)
		{
			int n = value % 10;
			if (value > 0 || d < zerodigits)
			{
				str[i] = numChars[(int)n];
				lastIndex = i;
			}
			else
			{
				str[i] = blank;
			}
			value /= 10;
			++d;
		}

		// The sign goes one slot left of the leading digit, and only when that slot is inside the
		// field; zero gets no sign. Example: -42 in length 5 gives "  -42".
		if (lastIndex > index)
		{
			if (issigned)
			{
				str[lastIndex - 1] = '+';
			}
			else if (issignednegative)
			{
				str[lastIndex - 1] = '-';
			}
		}
	}

	/// <summary>
	/// A comma follows every third digit only while higher digits remain, so no leading comma
	/// appears. Example: 1234567 in length 9 gives "1,234,567".
	/// </summary>
	public static void WriteCommaULong(this StringBuilder str, int index, int length, ulong value, int zerodigits = 1, char blank = ' ')
	{
		int d = 0;
		int c = 0;
		for (int i = index + length - 1; i >= index; --i)
		{
			ulong n = value % 10;
			if (value > 0 || d < zerodigits)
			{
				str[i] = numChars[(int)n];
			}
			else
			{
				str[i] = blank;
			}
			value /= 10;
			d++;
			if (value > 0)
			{
				++c;
				if (c == 3 && i > index)
				{
					// The extra decrement skips the comma slot. When the comma would fall before index,
					// it is dropped.
					--i;
					str[i] = ',';
					c = 0;
				}
			}
		}
	}

	public static void WritePositiveFloat(this StringBuilder str, int index, int length, float valuef, int deccnt = 2, char blank = ' ')
	{
		if (valuef < 0)
		{
			valuef = 0;
		}
		if (deccnt > 9)
		{
			deccnt = 9;
		}
		// Scales to an integer holding deccnt fractional digits and rounds it; 3.14159 with deccnt
		// 2 becomes 314.
		uint value = (uint)Mathf.RoundToInt(valuef * pow10[deccnt]);

		if (deccnt == 0)
		{
			int d = 0;
			for (int i = index + length - 1; i >= index; --i)
			{
				uint n = value % 10;
				if (value > 0 || d == 0)
				{
					str[i] = numChars[(int)n];
				}
				else
				{
					str[i] = blank;
				}
				value /= 10;
				++d;
			}
			return;
		}
		else
		{
			int d = -deccnt;
			for (int i = index + length - 1; i >= index; --i)
			{
				uint n = value % 10;
				// d <= 0 keeps writing zeros through the fractional digits and one integer digit,
				// and the point takes the extra slot once d reaches 0: 5 (0.05) in length 6 gives
				// "  0.05", 314 gives "  3.14".
				if (value > 0 || d <= 0)
				{
					str[i] = numChars[(int)n];
				}
				else
				{
					str[i] = blank;
				}
				value /= 10;
				++d;
				if (d == 0)
				{
					--i;
					str[i] = '.';
				}
			}
		}
	}

	private static void WriteKMGCore(StringBuilder str, int lastIndex, long valuel, long plainLimit, bool blank = false)
	{
		int issign = 0;
		if (valuel > 0)
		{
			issign = 1;
		}
		else if (valuel < 0)
		{
			issign = -1;
			valuel = -valuel;
		}

		if (valuel < plainLimit)
		{
			if (blank)
			{
				str[lastIndex--] = ' ';
			}

			while (valuel > 0)
			{
				int n = (int)(valuel % 10);
				str[lastIndex--] = numChars[n];
				if (lastIndex < 0)
				{
					return;
				}
				valuel /= 10;
			}
		}
		else
		{
			char e = ' ';
			long kmgLimit = 1;

			if (valuel < 1000000)
			{
				e = 'k';
				kmgLimit = 1000;
			}
			else if (valuel < 1000000000)
			{
				e = 'M';
				kmgLimit = 1000000;
			}
			else if (valuel < 1000000000000)
			{
				e = 'G';
				kmgLimit = 1000000000;
			}
			else if (valuel < 1000000000000000)
			{
				e = 'T';
				kmgLimit = 1000000000000;
			}
			else if (valuel < 1000000000000000000)
			{
				e = 'P';
				kmgLimit = 1000000000000000;
			}
			else
			{
				e = 'E';
				kmgLimit = 1000000000000000000;
			}
			str[lastIndex--] = e;
			if (blank)
			{
				str[lastIndex--] = ' ';
			}
			// Drops low digits until three remain, counting the scale in keta; the point goes in
			// when keta reaches the unit size. 12345 gives "12.3k" and 1234567 gives "1.23M",
			// while 999999 reaches 999 with keta already at 1000, so it gives "999k" with no
			// point.
			long keta = 1;
			for (; valuel >= 1000; )
			{
				valuel /= 10;
				keta *= 10;
			}
			for (; valuel > 0;)
			{
				int n = (int)(valuel % 10);
				str[lastIndex--] = numChars[n];
				if (lastIndex < 0)
				{
					return;
				}
				valuel /= 10;
				keta *= 10;
				if (keta == kmgLimit)
				{
					str[lastIndex--] = '.';
					if(lastIndex < 0)
					{
						return;
					}
				}
			}
		}
		if (issign == 0)
		{
			str[lastIndex--] = '0';
		}
		else if (issign < 0)
		{
			str[lastIndex--] = '-';
		}

		// Space-fills every slot left of the number down to index 0.
		while (lastIndex >= 0)
		{
			str[lastIndex--] = ' ';
		}

	}


	/// <summary>
	/// Suffixes values from 1000 upward, while WriteKMG keeps values up to 9999 plain.
	/// </summary>
	public static void WriteKMG1000(StringBuilder str, int lastIndex, long valuel, bool blank = false)
	{
		WriteKMGCore(str, lastIndex, valuel, 1000, blank);		
	}

	public static void WriteKMG(this StringBuilder str, int lastIndex, long valuel, bool unitSpace = false)
	{
		WriteKMGCore(str, lastIndex, valuel, 10000, unitSpace);
	}


}
