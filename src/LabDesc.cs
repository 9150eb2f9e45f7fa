using UnityEngine;

/// <summary>
/// Marks a lab prefab; speedf is how fast it crafts matrices (1 = normal).
/// </summary>
public class LabDesc : MonoBehaviour
{
	public float speedf = 1f;
}
