using UnityEngine;

// Sets the render layer of a game object, and of all its children when asked.
public static class LayerOperation
{
	public static void SetLayer(GameObject gameObject, int layer, bool recursive)
	{
		if (gameObject == null)
		{
			return;
		}
		gameObject.layer = layer;
		if (recursive)
		{
			Transform transform = gameObject.transform;
			for (int i = 0; i < transform.childCount; i++)
			{
				LayerOperation.SetLayer(transform.GetChild(i).gameObject, layer, true);
			}
		}
	}
}
