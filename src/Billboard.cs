using UnityEngine;

/// <summary>
/// Keeps its object turned the way the main camera looks, so a flat effect always faces the view.
/// </summary>
public class Billboard : MonoBehaviour
{
	private void LateUpdate()
	{
		Camera cam = Camera.main;
		if (cam != null)
		{
			this.transform.rotation = cam.transform.rotation;
		}
	}
}
