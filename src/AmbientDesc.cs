/*
 * Holds one planet's lighting colors and textures as inspector fields. PlanetEnvironment reads it
 * through the local planet's ambientDesc each frame. It eases toward the ambient and water colors,
 * and it copies the biomo colors, custom colors and reflection map straight into shader globals.
 */
using UnityEngine;

public class AmbientDesc : MonoBehaviour
{
	public Color ambientColor0 = Color.black;

	public Color ambientColor1 = Color.black;

	public Color ambientColor2 = Color.black;

	public Color waterAmbientColor0 = Color.black;

	public Color waterAmbientColor1 = Color.black;

	public Color waterAmbientColor2 = Color.black;

	/// <summary>
	/// Defaults are white with zero alpha. PlanetEnvironment sets the same value for the biomo
	/// colors when there is no local planet description.
	/// </summary>
	public Color biomoColor0 = new Color(1f, 1f, 1f, 0f);

	public Color biomoColor1 = new Color(1f, 1f, 1f, 0f);

	public Color biomoColor2 = new Color(1f, 1f, 1f, 0f);

	public Color biomoDustColor0 = new Color(1f, 1f, 1f, 0f);

	public Color biomoDustColor1 = new Color(1f, 1f, 1f, 0f);

	public Color biomoDustColor2 = new Color(1f, 1f, 1f, 0f);

	public float biomoDustStrength0 = 1f;

	public float biomoDustStrength1 = 1f;

	public float biomoDustStrength2 = 1f;

    [Header("该星球的自定义颜色 -- 通常用于不同星球区分植被")]
    public Color customColor0 = new Color(1f, 1f, 1f, 1f);

    public Color customColor1 = new Color(0f, 0f, 0f, 1f);

    public Color customColor2 = new Color(1f, 1f, 1f, 1f);

    public Color customColor3 = new Color(0f, 0f, 0f, 1f);

	public int biomoSound0 = 0;

	public int biomoSound1 = 0;

	public int biomoSound2 = 0;

	public float lutContribution;

	public Cubemap reflectionMap;

	public Texture2D lutTexture;
}
