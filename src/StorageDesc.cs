using UnityEngine;

/// <summary>
/// Marks a storage box prefab; its grid has colCount × rowCount slots.
/// </summary>
public class StorageDesc : MonoBehaviour
{
	public int colCount = 10;

	public int rowCount = 3;
}
