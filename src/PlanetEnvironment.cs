/*
 * Each LateUpdate pushes the local planet's lighting into global shader properties. Ambient and
 * water colors ease 1% per frame toward the planet's AmbientDesc targets, or toward black and the
 * *def water colors when there is no planet or description. After a game ends, the next running
 * frame snaps the colors instead of easing them. While debugMode is set the stored fields stop
 * updating, but the shader globals are still written from whatever they hold. White mode replaces
 * every output with fixed gray and default values.
 */
using UnityEngine;

public class PlanetEnvironment : MonoBehaviour
{
	public Color ambientColor0 = Color.black;

	public Color ambientColor1 = Color.black;

	public Color ambientColor2 = Color.black;

	public Color waterAmbientColor0 = Color.black;

	public Color waterAmbientColor1 = Color.black;

	public Color waterAmbientColor2 = Color.black;

	public Color biomoColor0 = Color.black;

	public Color biomoColor1 = Color.black;

	public Color biomoColor2 = Color.black;

    /// <summary>
    /// These defaults match AmbientDesc's customColor defaults and the values restored when there
    /// is no planet description.
    /// </summary>
    public Color themeCustomColor0 = Color.white;

    public Color themeCustomColor1 = Color.black;

    public Color themeCustomColor2 = Color.white;

    public Color themeCustomColor3 = Color.black;

	/// <summary>
	/// Targets the water ambient colors ease toward without a planet description; the land ambient
	/// colors ease toward black instead.
	/// </summary>
	public Color waterAmbientColor0def = Color.black;

	public Color waterAmbientColor1def = Color.black;

	public Color waterAmbientColor2def = Color.black;

	/// <summary>
	/// Recomputed every LateUpdate and always set back to 1 before the shader writes. The
	/// distance-based value survives only through the local num2.
	/// </summary>
	public float useAmbientColor;

	public bool debugMode;

	private void Start()
	{
		// Starting from black means the first eased frames fade in from black, whatever the
		// inspector held.
		this.ambientColor0 = Color.black;
		this.ambientColor1 = Color.black;
		this.ambientColor2 = Color.black;
		this.waterAmbientColor0 = Color.black;
		this.waterAmbientColor1 = Color.black;
		this.waterAmbientColor2 = Color.black;
		// Removed again in OnDestroy so the static event does not keep calling a destroyed
		// component.
		GameMain.onGameEnded += this.OnGameEnded;
	}

	private void OnDestroy()
	{
		GameMain.onGameEnded -= this.OnGameEnded;
	}

	private void OnGameEnded()
	{
		// Makes the next running LateUpdate snap colors to their targets instead of easing from
		// the previous game's values.
		this.initColors = true;
	}

	private void LateUpdate()
	{
		if (!this.debugMode)
		{
			// Blend factor per frame. Each frame closes 1% of the remaining gap, so after 100
			// frames about 63% (1 - 0.99^100) of a change has been applied.
			float num = 0.01f;
			// The camera light is on only in white mode.
			GameCamera.instance.camLight.enabled = FactoryModel.whiteMode0;
			GameData data = GameMain.data;
			// Null when there is no universe simulator; only element 0 is used below, and only
			// when the array is non-empty.
			Cubemap[] array = (!(GameMain.universeSimulator == null)) ? GameMain.universeSimulator.reflectionTexs : null;
			Quaternion quaternion = (data != null) ? data.relativeRot : Quaternion.identity;
			// The flag is cleared only on a running frame, so a snap waits until the game runs and
			// then happens exactly once.
			if (GameMain.isRunning && this.initColors)
			{
				num = 1f;
				this.initColors = false;
			}
			if (GameMain.localPlanet != null && GameMain.localPlanet.ambientDesc != null)
			{
				AmbientDesc ambientDesc = GameMain.localPlanet.ambientDesc;
				this.ambientColor0 = Color.Lerp(this.ambientColor0, ambientDesc.ambientColor0, num);
				this.ambientColor1 = Color.Lerp(this.ambientColor1, ambientDesc.ambientColor1, num);
				this.ambientColor2 = Color.Lerp(this.ambientColor2, ambientDesc.ambientColor2, num);
				this.waterAmbientColor0 = Color.Lerp(this.waterAmbientColor0, ambientDesc.waterAmbientColor0, num);
				this.waterAmbientColor1 = Color.Lerp(this.waterAmbientColor1, ambientDesc.waterAmbientColor1, num);
				this.waterAmbientColor2 = Color.Lerp(this.waterAmbientColor2, ambientDesc.waterAmbientColor2, num);
				this.biomoColor0 = ambientDesc.biomoColor0;
				this.biomoColor1 = ambientDesc.biomoColor1;
				this.biomoColor2 = ambientDesc.biomoColor2;
				// The planet reflection map is bound here and cleared to null in the no-planet
				// branch.
				UnityEngine.Shader.SetGlobalTexture("_Global_PGI", GameMain.localPlanet.ambientDesc.reflectionMap);
				if (array != null && array.Length != 0)
				{
					UnityEngine.Shader.SetGlobalTexture("_Global_UGI", array[0]);
				}
				// Identity rotation is used when there is no game data.
				UnityEngine.Shader.SetGlobalVector("_Global_UGI_Rotation", Maths.ConvertToVec4(quaternion));
                UnityEngine.Shader.SetGlobalColor("_Global_GroundScreenColor", GameMain.localPlanet.groundScreenColor);
                this.themeCustomColor0 = ambientDesc.customColor0;
                this.themeCustomColor1 = ambientDesc.customColor1;
                this.themeCustomColor2 = ambientDesc.customColor2;
                this.themeCustomColor3 = ambientDesc.customColor3;
			}
			else
			{
				this.ambientColor0 = Color.Lerp(this.ambientColor0, Color.black, num);
				this.ambientColor1 = Color.Lerp(this.ambientColor1, Color.black, num);
				this.ambientColor2 = Color.Lerp(this.ambientColor2, Color.black, num);
				this.waterAmbientColor0 = Color.Lerp(this.waterAmbientColor0, this.waterAmbientColor0def, num);
				this.waterAmbientColor1 = Color.Lerp(this.waterAmbientColor1, this.waterAmbientColor1def, num);
				this.waterAmbientColor2 = Color.Lerp(this.waterAmbientColor2, this.waterAmbientColor2def, num);
				// Reset to transparent white, the same as AmbientDesc's biomo defaults.
				this.biomoColor0 = new Color(1f, 1f, 1f, 0f);
				this.biomoColor1 = new Color(1f, 1f, 1f, 0f);
				this.biomoColor2 = new Color(1f, 1f, 1f, 0f);
				UnityEngine.Shader.SetGlobalTexture("_Global_PGI", null);
				if (array != null && array.Length != 0)
				{
					UnityEngine.Shader.SetGlobalTexture("_Global_UGI", array[0]);
				}
				UnityEngine.Shader.SetGlobalVector("_Global_UGI_Rotation", Maths.ConvertToVec4(quaternion));
                UnityEngine.Shader.SetGlobalColor("_Global_GroundScreenColor", Color.black);
                // Reset to AmbientDesc's customColor defaults.
                this.themeCustomColor0 = new Color(1f, 1f, 1f, 1f);
                this.themeCustomColor1 = new Color(0f, 0f, 0f, 1f);
                this.themeCustomColor2 = new Color(1f, 1f, 1f, 1f);
                this.themeCustomColor3 = new Color(0f, 0f, 0f, 1f);
			}
		}
		// num2 stays 1 without a local planet, leaving the third ambient and water colors
		// unscaled.
		float num2 = 1f;
		this.useAmbientColor = 0.3f;
		if (GameMain.localPlanet != null)
		{
            // Camera distance from the origin minus the planet's real radius.
            float d = (GameCamera.main.transform.position.magnitude - GameMain.localPlanet.realRadius);
			// (200 - d) / 150 is floored at 0, then 0.4 is added and the result clamped. At d = 50
			// that is 1.4, clamped to 1. At d = 125 it is 0.9. At d = 200 or more it is 0.4. So
			// num2 stays between 0.4 and 1.
			this.useAmbientColor = Mathf.Clamp01(Mathf.Max(0f, (200f - d) / 150f) + 0.4f);
			num2 = this.useAmbientColor;
			// Only set with a local planet; otherwise the global keeps whatever was last assigned.
			UnityEngine.Shader.SetGlobalTexture("_Global_LocalPlanetHeightmap", GameMain.localPlanet.heightmap);
		}
		// With this at 1, each Lerp from black returns the stored color unchanged. Only the
		// index-2 ambient and water colors are scaled, by num2.
		this.useAmbientColor = 1f;
		if (!FactoryModel.whiteMode0)
		{
            UnityEngine.Shader.SetGlobalColor("_Global_AmbientColor0", Color.Lerp(Color.black, this.ambientColor0, this.useAmbientColor));
            UnityEngine.Shader.SetGlobalColor("_Global_AmbientColor1", Color.Lerp(Color.black, this.ambientColor1, this.useAmbientColor));
            UnityEngine.Shader.SetGlobalColor("_Global_AmbientColor2", Color.Lerp(Color.black, this.ambientColor2, this.useAmbientColor * num2));
            UnityEngine.Shader.SetGlobalColor("_Global_WaterAmbientColor0", this.waterAmbientColor0 * this.useAmbientColor);
            UnityEngine.Shader.SetGlobalColor("_Global_WaterAmbientColor1", this.waterAmbientColor1 * this.useAmbientColor);
            UnityEngine.Shader.SetGlobalColor("_Global_WaterAmbientColor2", this.waterAmbientColor2 * this.useAmbientColor * num2);
            UnityEngine.Shader.SetGlobalColor("_Global_Biomo_Color0", this.biomoColor0);
            UnityEngine.Shader.SetGlobalColor("_Global_Biomo_Color1", this.biomoColor1);
            UnityEngine.Shader.SetGlobalColor("_Global_Biomo_Color2", this.biomoColor2);
            // 200 is the fallback radius when there is no local planet.
            UnityEngine.Shader.SetGlobalFloat("_Global_Planet_Radius", (GameMain.localPlanet != null) ? GameMain.localPlanet.realRadius : 200f);
            UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor0", this.themeCustomColor0);
            UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor1", this.themeCustomColor1);
            UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor2", this.themeCustomColor2);
            UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor3", this.themeCustomColor3);
			// Returning here skips the white-mode values below.
			return;
		}
		// White mode ignores the smoothed fields, but easing above still runs unless debugMode is
		// set. Leaving white mode therefore resumes from current values.
		UnityEngine.Shader.SetGlobalColor("_Global_AmbientColor0", new Color(0.2f, 0.2f, 0.2f));
		UnityEngine.Shader.SetGlobalColor("_Global_AmbientColor1", new Color(0.2f, 0.2f, 0.2f));
		UnityEngine.Shader.SetGlobalColor("_Global_AmbientColor2", new Color(0.2f, 0.2f, 0.2f));
		UnityEngine.Shader.SetGlobalColor("_Global_WaterAmbientColor0", new Color(0.2f, 0.2f, 0.2f));
		UnityEngine.Shader.SetGlobalColor("_Global_WaterAmbientColor1", new Color(0.2f, 0.2f, 0.2f));
		UnityEngine.Shader.SetGlobalColor("_Global_WaterAmbientColor2", new Color(0.2f, 0.2f, 0.2f));
		UnityEngine.Shader.SetGlobalColor("_Global_Biomo_Color0", new Color(0.7f, 0.7f, 0.7f));
		UnityEngine.Shader.SetGlobalColor("_Global_Biomo_Color1", new Color(0.7f, 0.7f, 0.7f));
		UnityEngine.Shader.SetGlobalColor("_Global_Biomo_Color2", new Color(0.7f, 0.7f, 0.7f));
		UnityEngine.Shader.SetGlobalFloat("_Global_Planet_Radius", (GameMain.localPlanet != null) ? GameMain.localPlanet.realRadius : 200f);
        UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor0", new Color(1f, 1f, 1f, 1f));
        UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor1", new Color(0f, 0f, 0f, 1f));
        UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor2", new Color(1f, 1f, 1f, 1f));
        UnityEngine.Shader.SetGlobalColor("_Global_ThemeCustomColor3", new Color(0f, 0f, 0f, 1f));
	}

	/// <summary>
	/// Starts true so the first running frame snaps instead of fading in.
	/// </summary>
	private bool initColors = true;
}
