using UnityEngine;

/// <summary>
/// Marks a belt prefab; speed is how many path units its cargo moves a tick.
/// </summary>
public class BeltDesc : MonoBehaviour
{
	public int speed = 1;
}
