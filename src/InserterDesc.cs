using UnityEngine;

/// <summary>
/// Marks an inserter prefab: its one-way swing time (sttf, in seconds), the pause it waits to fill
/// a stack (delayf, seconds), and how many items it carries at once.
/// </summary>
public class InserterDesc : MonoBehaviour
{
	public float sttf = 1f;

	public float delayf;

	public bool canStack;

	public int stackSize = 1;
}
