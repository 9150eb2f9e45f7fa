/// <summary>
/// Evaluates a comparison chosen at run time by an ECompare value. Overloads cover bool, int,
/// float, double and string operand pairs. Each overload switches on the operator and returns false
/// for any value outside the six members, including 0, which is the enum's default value.
/// </summary>
public static class ValueCompare
{
    /// <summary>
    /// Members are numbered 1 to 6 in declaration order, so reordering them changes their numeric
    /// values.
    /// </summary>
    public enum ECompare
    {
        Greater = 1,
        GreaterEqual,
        Equal,
        NotEqual,
        LessEqual,
        Less
    }

	public static bool Compare(bool lhs, bool rhs, ECompare comp)
	{
		// Booleans become 0 and 1, so true is greater than false. For example, Compare(true,
		// false, Greater) is true.
		int num = (lhs ? 1 : 0);
		int num2 = (rhs ? 1 : 0);
		switch (comp)
		{
		case ECompare.Greater:
			return num > num2;
		case ECompare.GreaterEqual:
			return num >= num2;
		case ECompare.Equal:
			return num == num2;
		case ECompare.NotEqual:
			return num != num2;
		case ECompare.LessEqual:
			return num <= num2;
		case ECompare.Less:
			return num < num2;
		default:
			return false;
		}
	}

	public static bool Compare(int lhs, int rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return lhs > rhs;
		case ECompare.GreaterEqual:
			return lhs >= rhs;
		case ECompare.Equal:
			return lhs == rhs;
		case ECompare.NotEqual:
			return lhs != rhs;
		case ECompare.LessEqual:
			return lhs <= rhs;
		case ECompare.Less:
			return lhs < rhs;
		default:
			return false;
		}
	}

	/// <summary>
	/// The int is converted to float, which rounds values above 2^24. 16777217 becomes 16777216, so
	/// Compare(16777216f, 16777217, Equal) returns true.
	/// </summary>
	public static bool Compare(float lhs, int rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return lhs > (float)rhs;
		case ECompare.GreaterEqual:
			return lhs >= (float)rhs;
		case ECompare.Equal:
			return lhs == (float)rhs;
		case ECompare.NotEqual:
			return lhs != (float)rhs;
		case ECompare.LessEqual:
			return lhs <= (float)rhs;
		case ECompare.Less:
			return lhs < (float)rhs;
		default:
			return false;
		}
	}

	public static bool Compare(int lhs, float rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return (float)lhs > rhs;
		case ECompare.GreaterEqual:
			return (float)lhs >= rhs;
		case ECompare.Equal:
			return (float)lhs == rhs;
		case ECompare.NotEqual:
			return (float)lhs != rhs;
		case ECompare.LessEqual:
			return (float)lhs <= rhs;
		case ECompare.Less:
			return (float)lhs < rhs;
		default:
			return false;
		}
	}

	/// <summary>
	/// With NaN on either side, every case returns false except NotEqual, which returns true.
	/// </summary>
	public static bool Compare(float lhs, float rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return lhs > rhs;
		case ECompare.GreaterEqual:
			return lhs >= rhs;
		case ECompare.Equal:
			return lhs == rhs;
		case ECompare.NotEqual:
			return lhs != rhs;
		case ECompare.LessEqual:
			return lhs <= rhs;
		case ECompare.Less:
			return lhs < rhs;
		default:
			return false;
		}
	}

	/// <summary>
	/// The float widens to double exactly. Compare(0.1, 0.1f, Equal) is false because 0.1f widens
	/// to about 0.100000001490116, not the double 0.1.
	/// </summary>
	public static bool Compare(double lhs, float rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return lhs > (double)rhs;
		case ECompare.GreaterEqual:
			return lhs >= (double)rhs;
		case ECompare.Equal:
			return lhs == (double)rhs;
		case ECompare.NotEqual:
			return lhs != (double)rhs;
		case ECompare.LessEqual:
			return lhs <= (double)rhs;
		case ECompare.Less:
			return lhs < (double)rhs;
		default:
			return false;
		}
	}

	public static bool Compare(float lhs, double rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return (double)lhs > rhs;
		case ECompare.GreaterEqual:
			return (double)lhs >= rhs;
		case ECompare.Equal:
			return (double)lhs == rhs;
		case ECompare.NotEqual:
			return (double)lhs != rhs;
		case ECompare.LessEqual:
			return (double)lhs <= rhs;
		case ECompare.Less:
			return (double)lhs < rhs;
		default:
			return false;
		}
	}

	public static bool Compare(double lhs, double rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return lhs > rhs;
		case ECompare.GreaterEqual:
			return lhs >= rhs;
		case ECompare.Equal:
			return lhs == rhs;
		case ECompare.NotEqual:
			return lhs != rhs;
		case ECompare.LessEqual:
			return lhs <= rhs;
		case ECompare.Less:
			return lhs < rhs;
		default:
			return false;
		}
	}

	/// <summary>
	/// Every int fits exactly in a double, so this overload and the next one compare without
	/// rounding.
	/// </summary>
	public static bool Compare(int lhs, double rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return (double)lhs > rhs;
		case ECompare.GreaterEqual:
			return (double)lhs >= rhs;
		case ECompare.Equal:
			return (double)lhs == rhs;
		case ECompare.NotEqual:
			return (double)lhs != rhs;
		case ECompare.LessEqual:
			return (double)lhs <= rhs;
		case ECompare.Less:
			return (double)lhs < rhs;
		default:
			return false;
		}
	}

	public static bool Compare(double lhs, int rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return lhs > (double)rhs;
		case ECompare.GreaterEqual:
			return lhs >= (double)rhs;
		case ECompare.Equal:
			return lhs == (double)rhs;
		case ECompare.NotEqual:
			return lhs != (double)rhs;
		case ECompare.LessEqual:
			return lhs <= (double)rhs;
		case ECompare.Less:
			return lhs < (double)rhs;
		default:
			return false;
		}
	}

	/// <summary>
	/// string.Compare with two arguments is culture-sensitive and uses the current culture. Null
	/// sorts before any string, and two nulls compare as equal.
	/// </summary>
	public static bool Compare(string lhs, string rhs, ECompare comp)
	{
		switch (comp)
		{
		case ECompare.Greater:
			return string.Compare(lhs, rhs) > 0;
		case ECompare.GreaterEqual:
			return string.Compare(lhs, rhs) >= 0;
		case ECompare.Equal:
			return string.Compare(lhs, rhs) == 0;
		case ECompare.NotEqual:
			return string.Compare(lhs, rhs) != 0;
		case ECompare.LessEqual:
			return string.Compare(lhs, rhs) <= 0;
		case ECompare.Less:
			return string.Compare(lhs, rhs) < 0;
		default:
			return false;
		}
	}
}
