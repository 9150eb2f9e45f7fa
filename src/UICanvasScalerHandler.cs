/*
 * Copies the static uiLayoutHeight into the canvas scaler as a square reference resolution,
 * matched fully to screen height. appliedHeight makes it write only when the value changes. In the
 * editor it writes only if refreshInEditor is set.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UICanvasScalerHandler : MonoBehaviour
{
	private void Start()
	{
		this.SetCanvas();
	}

	private void Update()
	{
		this.SetCanvas();
	}

	private void SetCanvas()
	{
		if ((this.refreshInEditor || Application.isPlaying) && UICanvasScalerHandler.uiLayoutHeight != this.appliedHeight)
		{
			this.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			this.canvasScaler.referenceResolution = new Vector2((float)UICanvasScalerHandler.uiLayoutHeight, (float)UICanvasScalerHandler.uiLayoutHeight);
			this.canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			this.canvasScaler.matchWidthOrHeight = 1f;
			this.canvasScaler.referencePixelsPerUnit = 100f;
			this.appliedHeight = UICanvasScalerHandler.uiLayoutHeight;
		}
	}

	public CanvasScaler canvasScaler;

	public bool refreshInEditor;

	public int minHeight = 900;

	public int maxHeight = 1280;

	public static int uiLayoutHeight = 900;

	private int appliedHeight;
}
