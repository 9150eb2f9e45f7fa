/*
 * Holds one planet model's renderer and the material copy made for it, and destroys that copy
 * along with the model.
 */
using System;
using UnityEngine;
public class UIMinimapPlanetOrbit : MonoBehaviour
{
	private void OnDestroy()
	{
		if (this.planetMat != null)
		{
			UnityEngine.Object.Destroy(this.planetMat);
			this.planetMat = null;
		}
	}

	public Renderer planetBodyRenderer;

	[NonSerialized]
	public Material planetMat;
}
