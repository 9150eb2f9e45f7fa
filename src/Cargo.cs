using UnityEngine;

/// <summary>
/// A stack of one item riding a belt, with its spray points (inc). The tables give what spray
/// points do, indexed by the average points per item from 0 to 10.
/// </summary>
public struct Cargo
{
	public short item;

	public byte stack;

	public byte inc;

	public Vector3 position;

	public Quaternion rotation;

	/// <summary>
	/// Extra output, in tenths of a percent.
	/// </summary>
	public static int[] incTable = new int[] { 0, 62, 125, 187, 250, 312, 375, 437, 500, 562, 625 };

	/// <summary>
	/// Extra speed, in tenths of a percent.
	/// </summary>
	public static int[] accTable = new int[] { 0, 250, 500, 750, 1000, 1250, 1500, 1750, 2000, 2250, 2500 };

	/// <summary>
	/// Extra power draw, in tenths of a percent.
	/// </summary>
	public static int[] powerTable = new int[] { 0, 375, 750, 1125, 1500, 1875, 2250, 2625, 3000, 3375, 3750 };

	/// <summary>
	/// incTable as a fraction, e.g. 250 as 0.25.
	/// </summary>
	public static double[] incTableMilli = new double[] { 0.0, 0.062, 0.125, 0.187, 0.25, 0.312, 0.375, 0.437, 0.5, 0.562, 0.625 };

	/// <summary>
	/// accTable as a fraction.
	/// </summary>
	public static double[] accTableMilli = new double[] { 0.0, 0.25, 0.5, 0.75, 1.0, 1.25, 1.5, 1.75, 2.0, 2.25, 2.5 };

	/// <summary>
	/// How many spray arrows an icon shows for the average points per item.
	/// </summary>
	public static int[] fastIncArrowTable = new int[] { 0, 1, 2, 2, 3, 3, 3, 3, 3, 3, 3 };

	public CargoView GetCargoView(int signIndex)
	{
		CargoView view = default(CargoView);
		view.item = this.item;
		view.stack = this.stack;
		view.inc = this.inc;
		view.signIndex = signIndex;
		return view;
	}
}
