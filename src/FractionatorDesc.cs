using UnityEngine;

/// <summary>
/// Inspector settings for a fractionator: how much fluid it takes in, and how much product and
/// passed-on fluid it holds for its output belts.
/// </summary>
public class FractionatorDesc : MonoBehaviour
{
	public int fluidInputMax;

	public int productOutputMax;

	public int fluidOutputMax;
}
