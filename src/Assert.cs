using UnityEngine;

/// <summary>
/// The game's own checks of what must hold; a failed check is logged as an error and the game goes on.
/// </summary>
public static class Assert
{
	public static void True(bool condition, string message = null)
	{
		if (!condition)
		{
			Assert.Fail(message ?? "Assert.True failed");
		}
	}

	public static void False(bool condition, string message = null)
	{
		if (condition)
		{
			Assert.Fail(message ?? "Assert.False failed");
		}
	}

	public static void NotNull(object obj)
	{
		if (obj == null)
		{
			Assert.Fail("Assert.NotNull failed");
		}
	}

	public static void Null(object obj, string message = null)
	{
		if (obj != null)
		{
			Assert.Fail(message ?? "Assert.Null failed");
		}
	}

	public static void Positive(long value)
	{
		if (value <= 0)
		{
			Assert.Fail("Assert.Positive failed: " + value);
		}
	}

	public static void Zero(long value)
	{
		if (value != 0)
		{
			Assert.Fail("Assert.Zero failed: " + value);
		}
	}

	public static void CannotBeReached(string message = null)
	{
		Assert.Fail(message ?? "Assert.CannotBeReached failed");
	}

	private static void Fail(string message)
	{
		Debug.LogError(message);
	}
}
