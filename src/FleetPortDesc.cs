using UnityEngine;

/// <summary>
/// One fighter port of a fleet's prefab: the size of craft it takes, its cell in the fleet panel
/// and the fighter's place in formation.
/// </summary>
public class FleetPortDesc : MonoBehaviour
{
	public ECraftSize size;

	public int rowInUI;

	public int colInUI;

	public Pose pose;
}
