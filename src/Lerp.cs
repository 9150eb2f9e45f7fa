using UnityEngine;

/// <summary>
/// Frame-rate independent easing toward a target: each call closes the fraction
/// 1 - e^(-speed * deltaTime) of the remaining gap.
/// </summary>
public static class Lerp
{
	private static float Factor(float speed)
	{
		return 1f - Mathf.Exp(-speed * Time.deltaTime);
	}

	private static double Factor(double speed)
	{
		return 1.0 - System.Math.Exp(-speed * (double)Time.deltaTime);
	}

	public static float Tween(float a, float b, float speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static double Tween(double a, double b, double speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static Vector2 Tween(Vector2 a, Vector2 b, float speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static Vector3 Tween(Vector3 a, Vector3 b, float speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static VectorLF3 Tween(VectorLF3 a, VectorLF3 b, float speed)
	{
		return a + (b - a) * (double)Lerp.Factor(speed);
	}

	public static VectorLF3 Tween(VectorLF3 a, VectorLF3 b, double speed)
	{
		return a + (b - a) * Lerp.Factor(speed);
	}

	public static Color Tween(Color a, Color b, float speed)
	{
		return Color.Lerp(a, b, Lerp.Factor(speed));
	}

	public static Quaternion Tween(Quaternion a, Quaternion b, float speed)
	{
		return Quaternion.Slerp(a, b, Lerp.Factor(speed));
	}

	/// <summary>
	/// Eases an angle in degrees along the shorter way round.
	/// </summary>
	public static float TweenAngle(float a, float b, float speed)
	{
		float delta = Mathf.Repeat(b - a + 180f, 360f) - 180f;
		return a + delta * Lerp.Factor(speed);
	}
}
