/*
 * Parses text into numbers, booleans, enums, Unity vectors, rects, colors and animation curves in
 * TryParse style, returning success and giving the result through an out parameter, and formats
 * colors back to hex text. Composite values are comma-separated components and arrays are
 * semicolon-separated elements, so one element parser can run unchanged on each piece. The typed
 * array wrappers all route through one generic splitter that receives the element parser as a
 * delegate. Integer and float parsing follows the current culture.
 */
using System;
using System.Linq;
using System.Globalization;

using UnityEngine;

public static class StringConversion
{
	/// <summary>
	/// Matches the shape of the single-value parsers so ToArray can take any of them as a method
	/// group.
	/// </summary>
	private delegate bool ConvertFunc<T>(string s, out T o);

	#region Numerics
	public static bool ToInt(this string s, out int o)
	{
		return Int32.TryParse(s, out o);
	}
	public static bool ToLong(this string s, out long o)
	{
		return Int64.TryParse(s, out o);
	}
	public static bool ToShort(this string s, out short o)
	{
		return Int16.TryParse(s, out o);
	}
	public static bool ToByte(this string s, out byte o)
	{
		return Byte.TryParse(s, out o);
	}
	public static bool ToUInt(this string s, out uint o)
	{
		return UInt32.TryParse(s, out o);
	}
	public static bool ToULong(this string s, out ulong o)
	{
		return UInt64.TryParse(s, out o);
	}
	public static bool ToUShort(this string s, out ushort o)
	{
		return UInt16.TryParse(s, out o);
	}
	public static bool ToSByte(this string s, out sbyte o)
	{
		return SByte.TryParse(s, out o);
	}
	public static bool ToFloat(this string s, out float o)
	{
		// NumberStyles.Float allows a sign, a decimal point and an exponent such as "1e3", but not
		// thousands separators.
		return Single.TryParse(s, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out o);
	}
	public static bool ToDouble(this string s, out double o)
	{
		return Double.TryParse(s, NumberStyles.Float, NumberFormatInfo.CurrentInfo, out o);
	}

	#endregion
	#region Bool
	/// <summary>
	/// Accepts "true" or "false" in any case, or any integer where nonzero means true: "2" gives
	/// true and "0" false. On failure o is false.
	/// </summary>
	public static bool ToBool(this string s, out bool o)
	{
		if (Boolean.TryParse(s, out o))
		{
			return true;
		}
		else
		{
			int num = 0;
			if (Int32.TryParse(s, out num))
			{
				o = (num != 0);
				return true;
			}
		}
		return false;
	}
	#endregion
	#region Enum
	/// <summary>
	/// Whitespace-only text yields the enum value 0 whether or not it is named; anything else goes
	/// to a case-insensitive Enum.Parse, which throws for unknown names instead of returning false.
	/// </summary>
	public static object ToEnum(this string s, Type t)
	{
		if (s.Trim().Length == 0)
		{
			return Enum.ToObject(t, 0);
		}
		return Enum.Parse(t, s, true);
	}
	#endregion
	#region Vector
	public static bool ToVector4(this string s, out Vector4 o)
	{
		// o is set first and copied from the local only after all four parts parse, so a failure
		// never leaves a partly filled vector.
		o = Vector4.zero;
		Vector4 v = Vector4.zero;
		// Exactly four comma-separated parts are required, so "1,2,3" and "1,2,3,4,5" both fail.
		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);
		if (values.Length != 4)
		{
			return false;
		}
		if (!Single.TryParse(values[0], out v.x))
		{
			return false;
		}
		if (!Single.TryParse(values[1], out v.y))
		{
			return false;
		}
		if (!Single.TryParse(values[2], out v.z))
		{
			return false;
		}
		if (!Single.TryParse(values[3], out v.w))
		{
			return false;
		}
		o = v;
		return true;
	}

	public static bool ToVector3(this string s, out Vector3 o)
	{
		o = Vector3.zero;
		Vector3 v = Vector3.zero;
		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);
		if (values.Length != 3)
		{
			return false;
		}
		if (!Single.TryParse(values[0], out v.x))
		{
			return false;
		}
		if (!Single.TryParse(values[1], out v.y))
		{
			return false;
		}
		if (!Single.TryParse(values[2], out v.z))
		{
			return false;
		}
		o = v;
		return true;
	}

	public static bool ToVector2(this string s, out Vector2 o)
	{
		o = Vector2.zero;
		Vector2 v = Vector2.zero;
		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);
		if (values.Length != 2)
		{
			return false;
		}
		if (!Single.TryParse(values[0], out v.x))
		{
			return false;
		}
		if (!Single.TryParse(values[1], out v.y))
		{
			return false;
		}
		o = v;
		return true;
	}
	#endregion
	#region IntRange
	public static bool ToIntRange(this string s, out IntRange o)
	{
		// Blank or whitespace text succeeds with a default-constructed IntRange. One number sets
		// start and end alike, so "5" gives 5..5; two or more use the first two and ignore the
		// rest, so "3,7,9" gives 3..7.
		o = new IntRange();

		if (string.IsNullOrWhiteSpace(s))
		{
			return true;
		}

		int start = 0, end = 0;

		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);

		int len = values.Length;

		if (len == 0)
		{
			return true;
		}
		else if (len == 1)
		{			
			if (!Int32.TryParse(values[0], out start))
			{
				return false;
			}
			o.start = start;
			o.end = start;
		}
		else
		{
			if (!Int32.TryParse(values[0], out start))
			{
				return false;
			}
			if (!Int32.TryParse(values[1], out end))
			{
				return false;
			}
			o.start = start;
			o.end = end;
				
		}

		return true;
	}
	#endregion
	#region Quaternion
	public static bool ToQuaternion(this string s, out Quaternion o)
	{
		// Components are read as raw x, y, z, w, not Euler angles, and stored without normalizing;
		// failure leaves identity.
		o = Quaternion.identity;
		Quaternion q = Quaternion.identity;
		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);
		if (values.Length != 4)
		{
			return false;
		}
		if (!Single.TryParse(values[0], out q.x))
		{
			return false;
		}
		if (!Single.TryParse(values[1], out q.y))
		{
			return false;
		}
		if (!Single.TryParse(values[2], out q.z))
		{
			return false;
		}
		if (!Single.TryParse(values[3], out q.w))
		{
			return false;
		}
		o = q;
		return true;
	}
	#endregion
	#region Rect
	public static bool ToRect(this string s, out Rect o)
	{
		o = new Rect(0, 0, 0, 0);
		float x, y, w, h;
		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);
		if (values.Length != 4)
		{
			return false;
		}
		if (!Single.TryParse(values[0], out x))
		{
			return false;
		}
		if (!Single.TryParse(values[1], out y))
		{
			return false;
		}
		if (!Single.TryParse(values[2], out w))
		{
			return false;
		}
		if (!Single.TryParse(values[3], out h))
		{
			return false;
		}
		// Parts map in order to x, y, width, height.
		o = new Rect(x, y, w, h);
		return true;
	}

	#endregion
	#region RectOffset
	public static bool ToRectOffset(this string s, out RectOffset o)
	{
		o = new RectOffset(0, 0, 0, 0);
		int l, t, r, b;
		string[] values = s.Split(new string[] { "," }, StringSplitOptions.None);
		if (values.Length != 4)
		{
			return false;
		}
		if (!Int32.TryParse(values[0], out l))
		{
			return false;
		}
		if (!Int32.TryParse(values[1], out t))
		{
			return false;
		}
		if (!Int32.TryParse(values[2], out r))
		{
			return false;
		}
		if (!Int32.TryParse(values[3], out b))
		{
			return false;
		}
		// Parts pass positionally to RectOffset(left, right, top, bottom), so the second part
		// becomes right and the third top.
		o = new RectOffset(l, t, r, b);
		return true;
	}
	#endregion
	#region Color

	public static bool ToColor32(this string s, out Color32 o)
	{
		o = new Color32(0, 0, 0, 0);
		// Accepts "#RRGGBB" or "#AARRGGBB" with alpha first; the length check rejects every other
		// form before any hex parsing.
		if (s.Length != 7 && s.Length != 9)
		{
			return false;
		}
		if (s[0] != '#')
		{
			return false;
		}

		// Non-hex digits make Convert.ToInt64 throw, which is caught and reported as false with o
		// left transparent black.
		try
		{
			o = HexToColor32(s.Substring(1, s.Length - 1));
		}
		catch
		{
			return false;
		}

		// Six hex digits leave the top byte 0, so alpha is forced opaque: "#FF8000" gives 255,
		// 128, 0, 255.
		if (s.Length == 7)
		{
			o.a = 255;
		}
		return true;
	}

	public static bool ToColor(this string s, out Color o)
	{
		o = Color.clear;
		Color32 o32;
		bool b = ToColor32(s, out o32);
		if (b)
		{
			// Color32 converts to Color by dividing each byte by 255.
			o = o32;
		}
		return b;
	}

	public static string ColorToString(Color c)
	{
		// The Color is converted to Color32 on the way in, so the output is "#AARRGGBB" and
		// re-parses with ToColor.
		return Color32ToString(c);
	}

	public static string Color32ToString(Color32 c32)
	{
		// PadLeft keeps each byte two digits: opaque red gives "#FFFF0000", and a byte of 5 gives
		// "05".
		return string.Format("#{0}{1}{2}{3}", c32.a.ToString("X").PadLeft(2, '0'), c32.r.ToString("X").PadLeft(2, '0'), c32.g.ToString("X").PadLeft(2, '0'), c32.b.ToString("X").PadLeft(2, '0'));
	}

	static Color32 HexToColor32(string str)
	{
		// Bytes are read from the low end: blue, green, red, then alpha.
		Int64 number = System.Convert.ToInt64(str, 16);
		Color32 rgba = new Color32();
		rgba.b = (byte)(number & 0xFF);
		number >>= 8;
		rgba.g = (byte)(number & 0xFF);
		number >>= 8;
		rgba.r = (byte)(number & 0xFF);
		number >>= 8;
		rgba.a = (byte)(number & 0xFF);
		return rgba;
	}

	public static string Color32RGBToString(Color32 c32)
	{
		return string.Format("#{0}{1}{2}", c32.r.ToString("X").PadLeft(2, '0'), c32.g.ToString("X").PadLeft(2, '0'), c32.b.ToString("X").PadLeft(2, '0'));
	}

	/// <summary>
	/// Takes only the low 24 bits and always sets alpha to 255.
	/// </summary>
	static Color32 HexToColor32RGB(string str)
	{
		Int64 number = System.Convert.ToInt64(str, 16);
		Color32 rgba = new Color32();
		rgba.b = (byte)(number & 0xFF);
		number >>= 8;
		rgba.g = (byte)(number & 0xFF);
		number >>= 8;
		rgba.r = (byte)(number & 0xFF);
		rgba.a = 255;
		return rgba;
	}
	#endregion
	#region AnimationCurve

	/// <summary>
	/// Fills the given curve instead of an out value and returns false for null. Whitespace text
	/// leaves one default key; otherwise keys are semicolon-separated
	/// "time,value,inTangent,outTangent" groups, so "0,0,0,1;1,1,1,0" adds two keys. Any malformed
	/// group clears all keys and returns false.
	/// </summary>
	public static bool ToAnimationCurve(this string s, AnimationCurve o)
	{
		if (o == null)
		{
			return false;
		}

		if (string.IsNullOrEmpty(s.Trim()))
		{
			o.keys = new Keyframe[1];
			return true;
		}

		// Existing keys are cleared first so the parsed keys replace them rather than join them.
		o.keys = new Keyframe[0];

		string[] keys = s.Split(new string[] { ";" }, StringSplitOptions.None);
		foreach (var key in keys)
		{
			string[] values = key.Split(new string[] { "," }, StringSplitOptions.None);
			if (values.Length != 4)
			{
				o.keys = new Keyframe[0];
				return false;
			}

			float time = 0, value = 0, inTangent = 0, outTangent = 0;
			if (!Single.TryParse(values[0], out time))
			{
				o.keys = new Keyframe[0];
				return false;
			}
			if (!Single.TryParse(values[1], out value))
			{
				o.keys = new Keyframe[0];
				return false;
			}
			if (!Single.TryParse(values[2], out inTangent))
			{
				o.keys = new Keyframe[0];
				return false;
			}
			if (!Single.TryParse(values[3], out outTangent))
			{
				o.keys = new Keyframe[0];
				return false;
			}

			o.AddKey(new Keyframe(time, value, inTangent, outTangent));
		}
		return true;
	}

	#endregion
	#region Array

	/// <summary>
	/// Blank text yields an empty array. Each semicolon piece, including an empty one after a
	/// trailing ';', goes to func, so "1,2;3,4" gives two Vector2 values. On the first failure it
	/// returns false with o already sized and holding the earlier results.
	/// </summary>
	static bool ToArray<T>(this string s, out T[] o, ConvertFunc<T> func)
	{
		if (s.Trim().Length == 0)
		{
			o = new T[0];
			return true;
		}

		string[] values = s.Split(new string[] { ";" }, StringSplitOptions.None);
		o = new T[values.Length];
		for (int i = 0; i < values.Length; ++i)
		{
			if(!func(values[i], out o[i])){
				return false;
			}
		}
		return true;
	}


	/// <summary>
	/// Each wrapper only picks its element parser; ToArray does the splitting and failure handling.
	/// </summary>
	public static bool ToBoolArray(this string s, out bool[] o)
	{
		return s.ToArray<bool>(out o, ToBool);
	}

	public static bool ToIntArray(this string s, out int[] o)
	{
		return s.ToArray<int>(out o, ToInt);
	}
	public static bool ToLongArray(this string s, out long[] o)
	{
		return s.ToArray<long>(out o, ToLong);
	}
	public static bool ToShortArray(this string s, out short[] o)
	{
		return s.ToArray<short>(out o, ToShort);
	}
	public static bool ToByteArray(this string s, out byte[] o)
	{
		return s.ToArray<byte>(out o, ToByte);
	}
	public static bool ToUIntArray(this string s, out uint[] o)
	{
		return s.ToArray<uint>(out o, ToUInt);
	}
	public static bool ToULongArray(this string s, out ulong[] o)
	{
		return s.ToArray<ulong>(out o, ToULong);
	}
	public static bool ToUShortArray(this string s, out ushort[] o)
	{
		return s.ToArray<ushort>(out o, ToUShort);
	}
	public static bool ToSByteArray(this string s, out sbyte[] o)
	{
		return s.ToArray<sbyte>(out o, ToSByte);
	}
	public static bool ToFloatArray(this string s, out float[] o)
	{
		return s.ToArray<float>(out o, ToFloat);
	}
	public static bool ToDoubleArray(this string s, out double[] o)
	{
		return s.ToArray<double>(out o, ToDouble);
	}
	public static bool ToIntRangeArray(this string s, out IntRange[] o)
	{
		return s.ToArray<IntRange>(out o, ToIntRange);
	}
	public static bool ToVector2Array(this string s, out Vector2[] o)
	{
		return s.ToArray<Vector2>(out o, ToVector2);
	}
	public static bool ToVector3Array(this string s, out Vector3[] o)
	{
		return s.ToArray<Vector3>(out o, ToVector3);
	}
	public static bool ToVector4Array(this string s, out Vector4[] o)
	{
		return s.ToArray<Vector4>(out o, ToVector4);
	}
	public static bool ToQuaternionArray(this string s, out Quaternion[] o)
	{
		return s.ToArray<Quaternion>(out o, ToQuaternion);
	}
	public static bool ToRectArray(this string s, out Rect[] o)
	{
		return s.ToArray<Rect>(out o, ToRect);
	}
	public static bool ToRectOffsetArray(this string s, out RectOffset[] o)
	{
		return s.ToArray<RectOffset>(out o, ToRectOffset);
	}
	public static bool ToColorArray(this string s, out Color[] o)
	{
		return s.ToArray<Color>(out o, ToColor);
	}
	public static bool ToColor32Array(this string s, out Color32[] o)
	{
		return s.ToArray<Color32>(out o, ToColor32);
	}
	#endregion
}
