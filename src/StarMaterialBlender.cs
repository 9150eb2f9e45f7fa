using UnityEngine;

/// <summary>
/// Makes a star's own material from template materials laid out evenly along the star color
/// scale (0 to 1): the star gets a copy of the template nearest its color.
/// </summary>
public class StarMaterialBlender : MonoBehaviour
{
	public Material[] materials;

	/// <summary>
	/// Returns a new material the caller owns and destroys; null when there are no templates.
	/// </summary>
	public Material GetInstMaterial(StarData star)
	{
		if (this.materials == null || this.materials.Length == 0)
		{
			return null;
		}
		int index = Mathf.RoundToInt(Mathf.Clamp01(star.color) * (float)(this.materials.Length - 1));
		return new Material(this.materials[index]);
	}
}
