using UnityEngine;

/// <summary>
/// The combat screen (Z): mecha stat bars, tool, weapon and fleet panels and the radar map, plus
/// the aiming cursor that follows the mouse while the screen is open and the fixed target cursor
/// that marks the forward direction.
/// </summary>
public class UIZScreen : ManualBehaviour
{
	public RectTransform cursorTrans;

	public RectTransform targetCursor;

	public UIZS_MechaStatBars mechaStatBars;

	public UIZS_ToolPanel toolPanel;

	public UIZS_WeaponPanel weaponPanel;

	public UIZS_FleetPanel fleetPanel;

	public UIZS_RadarMap radarMap;

	/// <summary>Whether the cursor is on the space command grid; set by the grid each frame.</summary>
	public bool onCommandGrid;

	/// <summary>Distance from the player to the point under the cursor on the command grid.</summary>
	public float commandDist;

	private ManualBehaviour[] panels;

	protected override void _OnCreate()
	{
		this.panels = new ManualBehaviour[] { this.mechaStatBars, this.toolPanel, this.weaponPanel, this.fleetPanel, this.radarMap };
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._Create();
			}
		}
	}

	protected override void _OnDestroy()
	{
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._Destroy();
			}
		}
		this.panels = null;
	}

	protected override bool _OnInit()
	{
		GameData gameData = base.data as GameData;
		if (gameData == null)
		{
			return false;
		}
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				// The stat bars show the mecha; the other panels read the game data.
				panel._Init((panel == this.mechaStatBars) ? (object)gameData.mainPlayer.mecha : gameData);
			}
		}
		return true;
	}

	protected override void _OnFree()
	{
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._Free();
			}
		}
	}

	protected override void _OnOpen()
	{
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._Open();
			}
		}
		this.UpdateCursor();
	}

	protected override void _OnClose()
	{
		this.onCommandGrid = false;
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._Close();
			}
		}
	}

	protected override void _OnUpdate()
	{
		this.UpdateCursor();
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._Update();
			}
		}
	}

	protected override void _OnLateUpdate()
	{
		foreach (ManualBehaviour panel in this.panels)
		{
			if (panel != null)
			{
				panel._LateUpdate();
			}
		}
	}

	/// <summary>
	/// Puts the aiming cursor under the mouse, in its parent's rect space.
	/// </summary>
	private void UpdateCursor()
	{
		if (this.cursorTrans == null)
		{
			return;
		}
		RectTransform parent = this.cursorTrans.parent as RectTransform;
		if (parent != null && UIRoot.ScreenPointIntoRect(Input.mousePosition, parent, out Vector2 rectPoint))
		{
			this.cursorTrans.anchoredPosition = rectPoint;
		}
	}
}
