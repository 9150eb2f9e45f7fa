/*
 * Turns sustained zoom-wheel input at a view's limit into a view change: from the globe at maximum
 * distance it opens the starmap, and from the starmap at distance 45000 it switches to the milky
 * way. Wheel input fills progress, and reaching 1 calls DoZoomed, which disarms the watcher and
 * shows a full bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZoomWatcher : ManualBehaviour
{
	[SerializeField]
	public UIGame uiGame;

	[SerializeField]
	public GameObject contentGroup;

	[SerializeField]
	public Image progressBar;

	public float progress;

	public float duringWheel;

	public float duringProgress;

	public bool canZoom;

	public int showFrame;

	private int zoomPurpose;

	protected override void _OnOpen()
    {
    }

	protected override void _OnClose()
    {
    }

	protected override void _OnUpdate()
	{
		// Only input that sums to a negative value counts; num is its size scaled by zoom
		// sensitivity.
		float num = Mathf.Max(0f, (0f - (VFInput._cameraZoomIn + VFInput._cameraZoomOut)) * GameCamera.camZoomSens);
		bool num2 = num > 0.001f;
		if (!canZoom)
		{
			duringProgress = 0f;
			progress = 0f;
			RefreshUI();
		}
		if (canZoom)
		{
			canZoom = CheckZoomCondition();
		}
		else if (duringWheel == 0f && duringProgress == 0f)
		{
			// Once disarmed, the condition is checked again only after both timers have run out.
			canZoom = CheckZoomCondition();
		}
		if (canZoom)
		{
			if (num2 && duringWheel == 0f && duringProgress == 0f)
			{
				duringProgress = 0.7f;
			}
			if(num2 && duringProgress > 0f)
            {
				duringProgress = 0.7f;
            }
			if (duringProgress > 0f)
			{
				// Each frame adds num × 0.625, e.g. num 0.4 adds 0.25 and reaches 1 after four
				// frames; if no input comes for 0.7 s, progress resets.
				progress += num * 250f * 0.0025f;
			}
			else
			{
				progress = 0f;
			}
			if (progress >= 1f)
			{
				DoZoomed();
			}
		}
		if (num2 && duringWheel < 0.14f)
		{
			// Ongoing scrolling holds duringWheel at 0.14 or more, so after DoZoomed's 1 s the
			// watcher re-arms only 0.14 s after scrolling stops.
			duringWheel = 0.14f;
		}
		duringWheel -= Time.deltaTime;
		if (duringWheel < 0f)
		{
			duringWheel = 0f;
		}
		duringProgress -= Time.deltaTime;
		if (duringProgress < 0f)
		{
			duringProgress = 0f;
		}
		RefreshUI();
	}

	private bool CheckZoomCondition()
	{
		bool flag = UIGame.viewMode == EViewMode.Globe && UIGame.viewModeReady && GameCamera.instance.planetPoser.maxDistanceReached && !VFInput.inFullscreenGUI;
		bool flag2 = UIGame.viewMode == EViewMode.Starmap && DSPGame.milkyWayActivated && UIGame.viewModeReady && uiGame.starmap.screenCameraController.distWanted == 45000.0 && !UIStarmap.isChangingToMilkyWay && !uiGame.dysonEditor.active && !GameMain.mainPlayer.respawning;
		zoomPurpose = ((flag || flag2) ? 1 : 0);
		return flag || flag2;
	}

	public void DoZoomed()
	{
		if (zoomPurpose == 1)
		{
			if (UIGame.viewMode == EViewMode.Globe)
			{
				uiGame.OpenStarmapWithCurrentLocation();
			}
			else if (UIGame.viewMode == EViewMode.Starmap)
			{
				uiGame.StarmapChangingToMilkyWay();
			}
		}
		canZoom = false;
		duringWheel = 1f;
		duringProgress = 0f;
		progress = 0f;
		showFrame = 5;
		RefreshUI();
	}

	private void RefreshUI()
	{
		contentGroup.SetActive(showFrame > 0 || progress > 0.001f);
		progressBar.fillAmount = ((showFrame > 0) ? 1f : progress);
		// Counts down on every call, which happens twice per update while disarmed, so DoZoomed's
		// 5 keeps the full bar up for three updates.
		showFrame--;
		if (showFrame < 0)
		{
			showFrame = 0;
		}
	}
}
