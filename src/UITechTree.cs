/*
 * Runs a two-page tech tree panel with its own pan, zoom and selection. _OnInit creates one node
 * per tech prototype under one of two graph groups; _OnCreate must run first because it allocates
 * the dictionaries that step fills. Each frame _OnUpdate rebuilds a clamp box from the current
 * page's node positions, then applies wheel zoom, mouse drag and auto-centering to that page's
 * scroll position, and SetPanelTrans writes scroll and scale into the group transform. The page
 * and selected setters, together with OnPageChanged, handle page switches, highlighting and
 * per-page view restore. A side panel of upgrade statistics is rebuilt by RefreshDataValueText on
 * open, on unlock, on a sub-page click and every 100th frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITechTree : ManualBehaviour
{
	/// <summary>
	/// Sets the anchored position to scroll times scale, snapped so that position times scale is a
	/// whole number. Example: scrollPos0.x = 101.3 at scale 0.5 gives round(101.3*0.25) = 25, then
	/// 25 / 0.5 = 50. Both groups are written each time, including the hidden one.
	/// </summary>
	public void SetPanelTrans()
	{
		// _OnUpdate later reads the stored scroll back as anchoredPosition / viewScale, so 50 /
		// 0.5 = 100 becomes the remembered scroll in the example above.
		this.graphGroup0.anchoredPosition = new Vector2(Mathf.Round(this.scrollPos0.x * this.viewScale * this.viewScale) / this.viewScale, Mathf.Round(this.scrollPos0.y * this.viewScale * this.viewScale) / this.viewScale);
		this.graphGroup1.anchoredPosition = new Vector2(Mathf.Round(this.scrollPos1.x * this.viewScale * this.viewScale) / this.viewScale, Mathf.Round(this.scrollPos1.y * this.viewScale * this.viewScale) / this.viewScale);
		this.graphGroup0.localScale = new Vector3(this.viewScale, this.viewScale, this.viewScale);
		this.graphGroup1.localScale = new Vector3(this.viewScale, this.viewScale, this.viewScale);
	}

	/// <summary>
	/// Zoom-out fraction from 0 to 1: scale 1 or more gives 0, 0.75 gives 0.5, and 0.5 or less
	/// gives 1.
	/// </summary>
	public float zoomed
	{
		get
		{
			return Mathf.Clamp01((1f - this.viewScale) * 2f);
		}
	}

	/// <summary>
	/// Second zoom-out fraction: scale 0.5 or more gives 0, and the zoom step 0.3333333 gives
	/// (0.1666667*6) about 1.
	/// </summary>
	public float zoomed2
	{
		get
		{
			return Mathf.Clamp01((0.5f - this.viewScale) * 6f);
		}
	}

	/// <summary>
	/// Selecting a node also makes it the auto-center target and sets the zoom target to 1, so the
	/// view eases in on it. Setting null only un-highlights the old node and leaves the zoom target
	/// and centerViewNode as they are.
	/// </summary>
	public UITechNode selected
	{
		get
		{
			return this._selected;
		}
		set
		{
			// Assigning the node that is already selected does nothing, so the popup sound and
			// recentering do not repeat.
			if (value != this._selected)
			{
				if (this._selected != null)
				{
					this._selected.selected = false;
				}
				this._selected = value;
				if (this._selected != null)
				{
					this._selected.selected = true;
					// UpdateCenterView keeps easing toward this node every frame until a drag, a
					// zoom-out or a page change clears centerViewNode.
					this.centerViewNode = this._selected;
					this.viewScaleTarget = 1f;
					VFAudio.Create("common-popup-2", null, Vector3.zero, true, 2, -1, -1L);
				}
			}
		}
	}

	/// <summary>
	/// Unknown IDs are ignored. The page is taken from the node's parent group rather than from its
	/// ID.
	/// </summary>
	public void SelectTech(int techId)
	{
		if (this.nodes.ContainsKey(techId))
		{
			UITechNode uitechNode = this.nodes[techId];
			// The page must be set before the selection, because the page setter clears selected
			// and runs OnPageChanged; selecting first would lose the choice.
			if (uitechNode.transform.parent == this.graphGroup0)
			{
				this.page = 0;
				this.selected = uitechNode;
				return;
			}
			if (uitechNode.transform.parent == this.graphGroup1)
			{
				this.page = 1;
				this.selected = uitechNode;
			}
		}
	}

	/// <summary>
	/// Only a change of value has any effect. Values other than 0 and 1 are stored, but then
	/// neither group is shown or hidden.
	/// </summary>
	public int page
	{
		get
		{
			return this._page;
		}
		set
		{
			if (this._page != value)
			{
				this._page = value;
				// Reads the property after assigning the field, so the branch sees the new page.
				if (this.page == 0)
				{
					this.graphGroup0.gameObject.SetActive(true);
					this.graphGroup1.gameObject.SetActive(false);
				}
				else if (this.page == 1)
				{
					this.graphGroup0.gameObject.SetActive(false);
					this.graphGroup1.gameObject.SetActive(true);
				}
				// Clearing the selection before OnPageChanged lets that method choose a new
				// selection for the new page from scratch.
				this.selected = null;
				this.OnPageChanged();
			}
		}
	}

	/// <summary>
	/// Maps a grid coordinate to panel units with a 114 by 48 cell. Each squeeze recorded for a row
	/// more than two rows below this one lifts the result up by that amount. Example: coord (3, 5)
	/// with squeezes {8:20, 7:10} gives (342, 240); only row 8 passes 5+2 &lt; key, so y becomes
	/// 220. The row is truncated from coord.y.
	/// </summary>
	public Vector2 GetSqueezedPos(Vector2 coord)
	{
		int key = (int)coord.y;
		Vector2 result = new Vector2(coord.x * 114f, coord.y * 48f);
		// squeezes holds at most one entry per row (see SummingSqueeze), so each row is subtracted
		// once at most.
		foreach (KeyValuePair<int, int> keyValuePair in this.squeezes)
		{
			if (key + 2 < keyValuePair.Key)
			{
				result.y -= (float)keyValuePair.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Allocates the collections that _OnInit fills and _OnDestroy clears. The builders are reused
	/// by RefreshDataValueText so that each refresh does not need new ones.
	/// </summary>
	protected override void _OnCreate()
	{
		this.nodes = new Dictionary<int, UITechNode>();
		this.squeezes = new Dictionary<int, int>();
		this.resQueueUI._Create();
		this.randTip1._Create();
		this.randTip2._Create();
		// The builders start with preset text that StringBuilderUtility.WriteKMG writes over
		// before ToString is called.
		this.strbld_j = new StringBuilder("          J\r\n");
		this.strbld_j_1 = new StringBuilder("          J");
		this.strbld_w = new StringBuilder("          W\r\n");
		this.strbld_s = new StringBuilder("          s\r\n");
	}

	/// <summary>
	/// Drops the dictionaries entirely. The nodes must already have been torn down by _OnFree,
	/// which calls _Destroy on each of them.
	/// </summary>
	protected override void _OnDestroy()
	{
		this.nodes.Clear();
		this.nodes = null;
		this.squeezes.Clear();
		this.squeezes = null;
		this.resQueueUI._Destroy();
		this.randTip1._Destroy();
		this.randTip2._Destroy();
	}

	/// <summary>
	/// Creates and initializes one node per entry in LDB.techs.dataArray. Proto page 0 goes under
	/// graphGroup0 and any other page under graphGroup1. A duplicate ID overwrites the dictionary
	/// entry but leaves the earlier node in the hierarchy.
	/// </summary>
	protected override bool _OnInit()
	{
		foreach (TechProto techProto in LDB.techs.dataArray)
		{
			// Rotation and scale are reset after parenting so that each node inherits only the
			// group's transform, which SetPanelTrans drives.
			UITechNode uitechNode = UnityEngine.Object.Instantiate<UITechNode>(this.nodePrefab, (techProto.page == 0) ? this.graphGroup0 : this.graphGroup1);
			uitechNode.transform.localRotation = Quaternion.identity;
			uitechNode.transform.localScale = Vector3.one;
			uitechNode._Create();
			uitechNode._Init(techProto);
			this.nodes[techProto.ID] = uitechNode;
			// Only page-0 techs whose grid row is exactly 1 are flagged as trunk.
			if (uitechNode.techProto.Position.y == 1f && techProto.page == 0)
			{
				uitechNode.inTrunk = true;
			}
		}
		this.upgradePage = 1;
		this.dataValueLabel.gameObject.SetActive(true);
		this.dataValueLabel2.gameObject.SetActive(false);
		this.dataValueLabel3.gameObject.SetActive(false);
		// Builds one icon-count row per matrix ID, stacked 24 units apart from y = -10. Example:
		// row j = 2 sits at y = -58.
		int[] matrixIds = PropertySystem.matrixIds;
		this.propertyItems = new UIIconCount[matrixIds.Length];
		for (int j = 0; j < matrixIds.Length; j++)
		{
			int key = matrixIds[j];
			UIIconCount uiiconCount = UnityEngine.Object.Instantiate<UIIconCount>(this.propertyItemPrefab, this.propertyGroup);
			uiiconCount.SetPropertyIcon(key, 0, true);
			uiiconCount.y = -10 - j * 24;
			uiiconCount.gameObject.SetActive(true);
			this.propertyItems[j] = uiiconCount;
		}
		// The group height is 24 per row plus 66. With 6 matrix IDs, for example, that is 24*6+66
		// = 210.
		this.propertyGroup.sizeDelta = new Vector2(this.propertyGroup.sizeDelta.x, (float)(24 * this.propertyItems.Length + 66));
		this.resQueueUI._Init(this.data);
		this.randTip1._Init(this.data);
		this.randTip2._Init(this.data);
		// Both pages start at their configured scroll and at scale 0.5, and OnPageChanged restores
		// from these values.
		this.lastScrollPos0 = this.initScrollPos0;
		this.lastScrollPos1 = this.initScrollPos1;
		this.lastViewScale0 = 0.5f;
		this.lastViewScale1 = 0.5f;
		this.viewScale = 0.5f;
		this.viewScaleTarget = 0.5f;
		return true;
	}

	/// <summary>
	/// Reverses _OnInit. Node entries are removed after _Destroy, and property rows are destroyed
	/// as game objects.
	/// </summary>
	protected override void _OnFree()
	{
		foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
		{
			keyValuePair.Value._Destroy();
		}
		this.nodes.Clear();
		for (int i = 0; i < this.propertyItems.Length; i++)
		{
			UnityEngine.Object.Destroy(this.propertyItems[i].gameObject);
		}
		this.propertyItems = null;
		this.resQueueUI._Free();
		this.randTip1._Free();
		this.randTip2._Free();
		// If the page was 1, this assignment fires the setter and runs OnPageChanged over the
		// already emptied nodes dictionary.
		this.page = 0;
		this.upgradePage = 1;
		this.dataValueLabel.gameObject.SetActive(true);
		this.dataValueLabel2.gameObject.SetActive(false);
		this.dataValueLabel3.gameObject.SetActive(false);
	}

	/// <summary>
	/// Must stay paired with _OnUnregEvent handler for handler. All three sub-page buttons share
	/// OnPageBtnClicked, which takes the button's data as the sub-page number.
	/// </summary>
	protected override void _OnRegEvent()
	{
		this.pauseButton.onClick += this.OnPauseBtnClick;
		this.propertyButton.onClick += this.OnPropertyClick;
		this.showPropertyButton.onClick += this.OnShowPropertyClick;
		this.pageBtn1.onClick += this.OnPageBtnClicked;
		this.pageBtn2.onClick += this.OnPageBtnClicked;
		this.pageBtn3.onClick += this.OnPageBtnClicked;
	}

	protected override void _OnUnregEvent()
	{
		this.pauseButton.onClick -= this.OnPauseBtnClick;
		this.propertyButton.onClick -= this.OnPropertyClick;
		this.showPropertyButton.onClick -= this.OnShowPropertyClick;
		this.pageBtn1.onClick -= this.OnPageBtnClicked;
		this.pageBtn2.onClick -= this.OnPageBtnClicked;
		this.pageBtn3.onClick -= this.OnPageBtnClicked;
	}

	/// <summary>
	/// Resets zoom to 0.5 and jumps to the page of the tech in GameMain.history.currentTech. IDs
	/// below 2000 map to page 0 and all others to page 1.
	/// </summary>
	protected override void _OnOpen()
	{
		this.viewScale = 0.5f;
		this.viewScaleTarget = 0.5f;
		if (GameMain.history.currentTech > 0)
		{
			// The page setter fires only if the page actually changes, so OnPageChanged can run
			// twice on open.
			this.page = ((GameMain.history.currentTech < 2000) ? 0 : 1);
		}
		// Called directly so that the view is reset even when the page was already correct.
		this.OnPageChanged();
		this.RefreshDataValueText();
		// This subscription is removed again in _OnClose; without that, repeated opens would add
		// duplicate handlers.
		GameMain.history.onTechUnlocked += this.OnTechUnlocked;
		this.openedTime = 0f;
		this.resQueueUI._Open();
		VFInput.ResetAllAxes();
		this.sandbox1KeyUnlockButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restores the new page's saved scale and scroll. It then picks a selection only when the
	/// saved zoom target is 1 and the current research is on this page, and centers on that node
	/// with reset=true, so the jump is instant and not eased. After that it opens the visible
	/// nodes, sums the squeezes, refreshes each node's info, layout and connections in that order,
	/// and updates the tab styling.
	/// </summary>
	public void OnPageChanged()
	{
		this.squeezes.Clear();
		// Used only when the page is neither 0 nor 1: the view snaps to the current target, since
		// the branches below overwrite it otherwise.
		this.viewScale = this.viewScaleTarget;
		this.lastMouseWheelDir = 0;
		this.lastWorkedMouseWheelDir = 0;
		this.mouseWheelCd = 0f;
		if (this._page == 0)
		{
			this.viewScale = this.lastViewScale0;
			this.viewScaleTarget = this.lastViewScale0;
		}
		else if (this._page == 1)
		{
			this.viewScale = this.lastViewScale1;
			this.viewScaleTarget = this.lastViewScale1;
		}
		this.centerViewNode = null;
		// Example: currentTech 1203 on page 0 with lastViewScale0 = 1 selects that node. At a
		// saved scale of 0.5 nothing is selected and the view stays where it was.
		if (GameMain.history.currentTech > 0)
		{
			int playerTechPage = (GameMain.history.currentTech < 2000) ? 0 : 1;
			if (playerTechPage == this.page && this.viewScaleTarget == 1f)
			{
				if (this.nodes.ContainsKey(GameMain.history.currentTech))
				{
					this.selected = this.nodes[GameMain.history.currentTech];
				}
				else
				{
					this.selected = null;
				}
			}
			else
			{
				this.selected = null;
			}
		}
		else
		{
			this.selected = null;
		}
		this.tabButton0.interactable = (this._page != 0);
		this.tabButton1.interactable = (this._page != 1);
		this.tabButtonText0.raycastTarget = (this._page != 0);
		this.tabButtonText1.raycastTarget = (this._page != 1);
		this.tabButtonText0.color = ((this._page == 0) ? this.pageActiveColor : this.pageDeactiveColor);
		this.tabButtonText1.color = ((this._page == 1) ? this.pageActiveColor : this.pageDeactiveColor);
		// The active tab gets the larger font: 40 against 26 for CJK locales, 26 against 22 for
		// others.
		int num = Localization.isCJK ? 40 : 26;
		int num2 = Localization.isCJK ? 26 : 22;
		this.tabButtonText0.fontSize = this.tabButtonText0.resizeTextMaxSize = ((this._page == 0) ? num : num2);
		this.tabButtonText1.fontSize = this.tabButtonText1.resizeTextMaxSize = ((this._page == 1) ? num : num2);
		this.tabButtonBar0.color = ((this._page == 0) ? this.pageActiveColor1 : this.pageDeactiveColor1);
		this.tabButtonBar1.color = ((this._page == 1) ? this.pageActiveColor1 : this.pageDeactiveColor1);
		// The scroll is restored after the selection is made, so the UpdateCenterView call below
		// can replace it when there is a selected node.
		this.scrollPos0 = this.lastScrollPos0;
		this.scrollPos1 = this.lastScrollPos1;
		this.centerViewNode = this.selected;
		this.UpdateCenterView(true);
		// Only nodes that report themselves visible are opened here.
		foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
		{
			if (keyValuePair.Value.DetermineHiddenTechVisible())
			{
				keyValuePair.Value._Open();
			}
		}
		this.SummingSqueeze();
		foreach (KeyValuePair<int, UITechNode> keyValuePair2 in this.nodes)
		{
			keyValuePair2.Value.isPointerEntered = false;
			keyValuePair2.Value.UpdateInfoDynamic(true);
			keyValuePair2.Value.UpdateLayoutDynamic(true, true);
		}
		foreach (KeyValuePair<int, UITechNode> keyValuePair3 in this.nodes)
		{
			keyValuePair3.Value.UpdateConnDynamic();
		}
		// On page 1 the sub-page buttons are re-highlighted to match upgradePage, which persists
		// across page switches.
		if (this.page == 1)
		{
			this.pageBtn1.highlighted = (this.upgradePage == 1);
			this.pageBtn2.highlighted = (this.upgradePage == 2);
			this.pageBtn3.highlighted = (this.upgradePage == 3);
		}
		this.dataValueGroup.gameObject.SetActive(this.page == 1);
		this.propertyGroup.gameObject.SetActive(!GameMain.sandboxToolsEnabled);
		// On page 1 the property panel is shifted 350 units left, and the statistics group is
		// shown only on that page.
		this.propertyGroup.anchoredPosition = ((this.page == 0) ? new Vector2(0f, -26f) : new Vector2(-350f, -26f));
		this.showPropertyRect.anchoredPosition = ((this.page == 0) ? new Vector2(0f, 0f) : new Vector2(-350f, 0f));
		this.SetPanelTrans();
		VFAudio.Create("common-popup-4", null, Vector3.zero, true, 2, -1, -1L);
	}

	/// <summary>
	/// Closes every node and clears the drag and hover flags, so that a reopen does not resume a
	/// stale drag. It also lifts the fullscreen pause.
	/// </summary>
	protected override void _OnClose()
	{
		foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
		{
			keyValuePair.Value._Close();
		}
		this.isDragging = false;
		this.mouseInTechTree = false;
		this.mouseOpInTechTree = false;
		GameMain.history.onTechUnlocked -= this.OnTechUnlocked;
		this.squeezes.Clear();
		this.resQueueUI._Close();
		this.randTip1._Close();
		this.randTip2._Close();
		this.randTip2Shown = false;
		this.openedTime = 0f;
		GameMain.isFullscreenPaused = false;
	}

	/// <summary>
	/// This is a Unity focus message. Losing focus cancels any drag, and regaining it assumes the
	/// pointer is inside the tree exactly when the panel is active.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.isDragging = false;
			this.mouseInTechTree = false;
			return;
		}
		this.mouseInTechTree = this.active;
	}

	/// <summary>
	/// Starts a drag on any mouse button pressed over the tree and ends it on any button release.
	/// While dragging, the scroll follows the mouse movement divided by the scale and multiplied by
	/// 1.2, clamped to allNodeArea and rounded.
	/// </summary>
	private void UpdateDrag()
	{
		// The "pressed inside the tree" flag only follows hover while no button is held, so a
		// press that starts outside cannot turn into a drag when the pointer later enters.
		if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
		{
			this.mouseOpInTechTree = this.mouseInTechTree;
		}
		// The scroll at the start of the drag is captured, and later positions are computed from
		// it rather than added up frame by frame.
		if (this.mouseOpInTechTree && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)))
		{
			this.isDragging = true;
			this.beginDragMousePos = Input.mousePosition;
			if (this.page == 0)
			{
				this.beginDragPanelPos = this.scrollPos0;
			}
			else if (this.page == 1)
			{
				this.beginDragPanelPos = this.scrollPos1;
			}
			UIRoot.instance.uiGame.SendAllHindersToBack();
		}
		// Releasing any button ends the drag, even if a different button started it.
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
		{
			this.isDragging = false;
			this.mouseOpInTechTree = this.mouseInTechTree;
		}
		if (this.isDragging)
		{
			// Moves of 2 pixels or less (squared length 4 or less) do not scroll and do not cancel
			// auto-centering, so a click stays a click.
			Vector2 a = Input.mousePosition - this.beginDragMousePos;
			if (a.sqrMagnitude > 4f)
			{
				this.centerViewNode = null;
				// Example: moving the mouse 100 pixels right at scale 0.5 moves the scroll
				// 100/0.5*1.2 = 240 units right.
				Vector2 vector = this.beginDragPanelPos + a / this.viewScale * 1.2f;
				if (vector.x > this.allNodeArea.xMax)
				{
					vector.x = this.allNodeArea.xMax;
				}
				if (vector.x < this.allNodeArea.xMin)
				{
					vector.x = this.allNodeArea.xMin;
				}
				if (vector.y > this.allNodeArea.yMax)
				{
					vector.y = this.allNodeArea.yMax;
				}
				if (vector.y < this.allNodeArea.yMin)
				{
					vector.y = this.allNodeArea.yMin;
				}
				if (this.page == 0)
				{
					this.scrollPos0 = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
				}
				else if (this.page == 1)
				{
					this.scrollPos1 = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
				}
			}
			this.SetPanelTrans();
		}
	}

	/// <summary>
	/// Zooming works in fixed steps of 1, 0.5 and 0.3333333. A step happens only when the wheel
	/// direction differs from the previous frame's direction and the cooldown has run out.
	/// Continuous scrolling in one direction therefore gives a single step until the wheel goes
	/// idle for at least 0.16 s, the cooldown set on every frame with wheel input.
	/// </summary>
	private void UpdateScale()
	{
		int num = 0;
		// Wheel values between -0.08 and 0.08 count as no input.
		if (VFInput.mouseWheel < -0.08f)
		{
			num = -1;
		}
		else if (VFInput.mouseWheel > 0.08f)
		{
			num = 1;
		}
		if (this.mouseWheelCd <= 0f)
		{
			if (num != this.lastMouseWheelDir)
			{
				if (num < 0)
				{
					this.lastMouseWheelDir = -1;
					this.lastWorkedMouseWheelDir = -1;
					// Zooming out from about 1 first drops the selection; only the next step goes
					// to 0.5. Steps below 0.3333333 are ignored.
					if (this.viewScaleTarget > 0.9f)
					{
						if (this.selected != null)
						{
							this.selected = null;
						}
						else
						{
							this.viewScaleTarget = 0.5f;
							this.centerViewNode = null;
							this.selected = null;
						}
					}
					else if (this.viewScaleTarget > 0.4f)
					{
						this.viewScaleTarget = 0.3333333f;
						this.centerViewNode = null;
						this.selected = null;
					}
				}
				else if (num > 0)
				{
					this.lastMouseWheelDir = 1;
					this.lastWorkedMouseWheelDir = 1;
					// Zooming in from 0.5 to 1 keeps centerViewNode, so a node that is still
					// centered stays in view.
					if (this.viewScaleTarget < 0.4f)
					{
						this.viewScaleTarget = 0.5f;
						this.centerViewNode = null;
						this.selected = null;
					}
					else if (this.viewScaleTarget < 0.9f)
					{
						this.viewScaleTarget = 1f;
					}
				}
			}
			else
			{
				this.lastWorkedMouseWheelDir = 0;
			}
		}
		if ((float)num * (float)this.lastWorkedMouseWheelDir < 0f)
		{
			this.mouseWheelCd = 0f;
		}
		// The previous frame's direction is stored every frame, including zero, which is what lets
		// the next tick register as a change.
		this.lastMouseWheelDir = num;
		if (num != 0)
		{
			this.mouseWheelCd = 0.16f;
		}
		this.mouseWheelCd -= Time.deltaTime;
		// While the scale eases toward its target, the scroll is shifted so that the panel point
		// under the mouse stays fixed. With v as the mouse position in panel space, the scroll
		// changes by v/newScale - v/oldScale. Example: v.x = 200 going from 0.5 to 1 gives 200 -
		// 400 = -200.
		if (this.viewScaleTarget != this.viewScale)
		{
			Vector2 v = Vector2.zero;
			// The mouse is mapped into this panel's rect, and the offset of 0.5 is added before
			// scaling.
			UIRoot.ScreenPointIntoRect(Input.mousePosition, (RectTransform)base.transform, out v);
			v += new Vector2(0.5f, 0.5f);
			float num2 = this.viewScale;
			this.viewScale = Lerp.Tween(this.viewScale, this.viewScaleTarget, 30f);
			if (Mathf.Abs(this.viewScale - this.viewScaleTarget) < 0.0001f)
			{
				this.viewScale = this.viewScaleTarget;
			}
			// The snap at 0.0001 lets the scale land exactly on its target, so the equality test
			// above stops the tween.
			Vector2 a = v / num2;
			Vector2 vector = v / this.viewScale;
			if (this.page == 0)
			{
				this.scrollPos0 += vector - a;
				if (this.scrollPos0.x > this.allNodeArea.xMax)
				{
					this.scrollPos0.x = this.allNodeArea.xMax;
				}
				if (this.scrollPos0.x < this.allNodeArea.xMin)
				{
					this.scrollPos0.x = this.allNodeArea.xMin;
				}
				if (this.scrollPos0.y > this.allNodeArea.yMax)
				{
					this.scrollPos0.y = this.allNodeArea.yMax;
				}
				if (this.scrollPos0.y < this.allNodeArea.yMin)
				{
					this.scrollPos0.y = this.allNodeArea.yMin;
				}
			}
			if (this.page == 1)
			{
				this.scrollPos1 += vector - a;
				if (this.scrollPos1.x > this.allNodeArea.xMax)
				{
					this.scrollPos1.x = this.allNodeArea.xMax;
				}
				if (this.scrollPos1.x < this.allNodeArea.xMin)
				{
					this.scrollPos1.x = this.allNodeArea.xMin;
				}
				if (this.scrollPos1.y > this.allNodeArea.yMax)
				{
					this.scrollPos1.y = this.allNodeArea.yMax;
				}
				if (this.scrollPos1.y < this.allNodeArea.yMin)
				{
					this.scrollPos1.y = this.allNodeArea.yMin;
				}
			}
			this.SetPanelTrans();
		}
	}

	/// <summary>
	/// Places centerViewNode at a fixed screen anchor: half the canvas width divided by the scale,
	/// minus 250, across, and 140 down. The result is clamped to allNodeArea. With reset the scroll
	/// jumps there, rounded; otherwise it eases toward it with Lerp.Tween.
	/// </summary>
	private void UpdateCenterView(bool reset = false)
	{
		if (this.centerViewNode != null)
		{
			float x = UIRoot.instance.overlayCanvas.pixelRect.width / UIRoot.instance.overlayCanvas.scaleFactor;
			// Example: canvas 1920 px wide, scaleFactor 1, scale 1, node at (1000, -300): x =
			// 1920, so the target is (-1000+710, 300+140) = (-290, 440).
			Vector2 vector = -this.centerViewNode.panelRect.anchoredPosition + new Vector2(x * 0.5f / this.viewScale - 250f, 140f);
			if (vector.x > this.allNodeArea.xMax)
			{
				vector.x = this.allNodeArea.xMax;
			}
			if (vector.x < this.allNodeArea.xMin)
			{
				vector.x = this.allNodeArea.xMin;
			}
			if (vector.y > this.allNodeArea.yMax)
			{
				vector.y = this.allNodeArea.yMax;
			}
			if (vector.y < this.allNodeArea.yMin)
			{
				vector.y = this.allNodeArea.yMin;
			}
			if (reset)
			{
				if (this.page == 0)
				{
					this.scrollPos0 = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
				}
				else if (this.page == 1)
				{
					this.scrollPos1 = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
				}
			}
			else if (this.page == 0)
			{
				this.scrollPos0 = Lerp.Tween(this.scrollPos0, vector, 10f);
			}
			else if (this.page == 1)
			{
				this.scrollPos1 = Lerp.Tween(this.scrollPos1, vector, 10f);
			}
			this.SetPanelTrans();
		}
	}

	/// <summary>
	/// Mouse movement since the drag began, or zero when no drag is active. OnBlankUp uses it to
	/// tell a click from a drag.
	/// </summary>
	public Vector3 dragOffset
	{
		get
		{
			if (!this.isDragging)
			{
				return Vector3.zero;
			}
			return Input.mousePosition - this.beginDragMousePos;
		}
	}

	/// <summary>
	/// Per-frame order: rebuild the clamp box from node positions, then run zoom, drag and
	/// auto-centering (all three clamp against it), then update the nodes and rebuild squeezes,
	/// then save this page's scroll and scale for later page switches.
	/// </summary>
	protected override void _OnUpdate()
	{
		this.openedTime += Time.deltaTime;
		this.tipDelay += Time.deltaTime;
		int num = 0;
		// Counts the techs that Do1KeyUnlock would unlock; the button is shown only when there is
		// at least one. The two filters have to stay identical.
		if (GameMain.sandboxToolsEnabled)
		{
			for (int i = 0; i < LDB.techs.dataArray.Length; i++)
			{
				TechProto techProto = LDB.techs.dataArray[i];
				if (LDB.techs.dataArray[i].Published && !GameMain.history.TechUnlocked(techProto.ID) && (techProto.MaxLevel <= techProto.Level || techProto.MaxLevel <= 16) && (techProto.ID < 3301 || techProto.ID > 3309) && (techProto.ID < 3601 || techProto.ID > 3609) && (techProto.ID < 3901 || techProto.ID > 3909) && techProto.ID != 1508)
				{
					num++;
				}
			}
		}
		this.sandbox1KeyUnlockButton.gameObject.SetActive(num > 0 && GameMain.sandboxToolsEnabled && !GameMain.isFullscreenPaused);
		// The pause button background is sized to the pause text width plus 28.
		this.pauseContentRect.sizeDelta = new Vector2(this.pauseText.preferredWidth + 28f, 32f);
		// Rect(1000, 0, 0, 0) starts the box at the single point (1000, 0), so the bounds always
		// include it before they are widened by node positions.
		this.allNodeArea = new Rect(1000f, 0f, 0f, 0f);
		foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
		{
			int num2 = (keyValuePair.Key < 2000) ? 0 : 1;
			if (this.page == num2)
			{
				Vector2 anchoredPosition = keyValuePair.Value.panelRect.anchoredPosition;
				if (anchoredPosition.x < this.allNodeArea.xMin)
				{
					this.allNodeArea.xMin = anchoredPosition.x;
				}
				if (anchoredPosition.x > this.allNodeArea.xMax)
				{
					this.allNodeArea.xMax = anchoredPosition.x;
				}
				if (anchoredPosition.y < this.allNodeArea.yMin)
				{
					this.allNodeArea.yMin = anchoredPosition.y;
				}
				if (anchoredPosition.y > this.allNodeArea.yMax)
				{
					this.allNodeArea.yMax = anchoredPosition.y;
				}
			}
		}
		// The box is padded by amounts that depend on the screen size, using unscaled pixel width
		// and height divided by the view scale, and is then negated and its corners swapped. This
		// turns node positions into scroll values, since scrolling to a node means a scroll equal
		// to minus its position. Example: node x range [-500, 3000], width 1920, scale 0.5: xMin
		// becomes -3572 and xMax becomes 2432, so the scroll x is clamped to [-2432, 3572].
		Rect pixelRect = UIRoot.instance.overlayCanvas.pixelRect;
		this.allNodeArea.xMin -= pixelRect.width * 0.8f / this.viewScale;
		this.allNodeArea.xMax -= pixelRect.width * 0.2f / this.viewScale - 200f;
		this.allNodeArea.yMin -= pixelRect.height * 0.3f / this.viewScale + 120f;
		this.allNodeArea.yMax += pixelRect.height * 0.3f / this.viewScale;
		this.allNodeArea = Rect.MinMaxRect(-this.allNodeArea.xMax, -this.allNodeArea.yMax, -this.allNodeArea.xMin, -this.allNodeArea.yMin);
		// Zoom runs before drag in each frame, so a drag started this frame clamps against a
		// scroll that has already been zoom-corrected.
		this.UpdateScale();
		this.UpdateDrag();
		this.UpdateCenterView(false);
		// The squeeze table is empty while the nodes update and is refilled from their
		// squeezeAmount after the loop.
		this.squeezes.Clear();
		foreach (KeyValuePair<int, UITechNode> keyValuePair2 in this.nodes)
		{
			int num3 = (keyValuePair2.Key < 2000) ? 0 : 1;
			if (this.page == num3)
			{
				keyValuePair2.Value.DetermineHiddenTechVisible();
				keyValuePair2.Value._Update();
				Vector2 anchoredPosition2 = keyValuePair2.Value.panelRect.anchoredPosition;
				if (anchoredPosition2.x < this.allNodeArea.xMin)
				{
					this.allNodeArea.xMin = anchoredPosition2.x;
				}
				if (anchoredPosition2.x > this.allNodeArea.xMax)
				{
					this.allNodeArea.xMax = anchoredPosition2.x;
				}
				if (anchoredPosition2.y < this.allNodeArea.yMin)
				{
					this.allNodeArea.yMin = anchoredPosition2.y;
				}
				if (anchoredPosition2.y > this.allNodeArea.yMax)
				{
					this.allNodeArea.yMax = anchoredPosition2.y;
				}
			}
		}
		this.UpdatePropertyGroup();
		this.SummingSqueeze();
		// Saves the scroll as anchoredPosition / scale (the rounded value from SetPanelTrans) and
		// saves the target scale rather than the current one, so a zoom in progress is restored at
		// its end point.
		if (this.page == 0)
		{
			this.lastScrollPos0 = this.graphGroup0.anchoredPosition / this.viewScale;
			this.lastViewScale0 = this.viewScaleTarget;
		}
		else if (this.page == 1)
		{
			this.lastScrollPos1 = this.graphGroup1.anchoredPosition / this.viewScale;
			this.lastViewScale1 = this.viewScaleTarget;
		}
		// Shows the second tip at most once per open, on page 0, when tech 1001 is unlocked but
		// 2101 and 4101 are not, after at least 1.5 s since open and 3 s since the last unlock.
		if (!this.randTip2Shown && this.page == 0 && GameMain.history.TechUnlocked(1001) && !GameMain.history.TechUnlocked(2101) && !GameMain.history.TechUnlocked(4101) && this.openedTime > 1.5f && this.tipDelay > 3f)
		{
			this.ShowRandomTip2();
		}
		// Visiting page 1 marks the tip as shown, so it stays hidden for the rest of the session;
		// _OnClose clears the flag.
		if (this.page == 1)
		{
			this.randTip2Shown = true;
			this.randTip2._Close();
		}
	}

	/// <summary>
	/// Runs the late update of every node on the current page before any connection is redrawn, so
	/// connections use positions that are final for this frame. Statistics are refreshed when
	/// Time.frameCount is a multiple of 100.
	/// </summary>
	protected override void _OnLateUpdate()
	{
		foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
		{
			int num = (keyValuePair.Key < 2000) ? 0 : 1;
			if (this.page == num)
			{
				keyValuePair.Value._LateUpdate();
			}
		}
		foreach (KeyValuePair<int, UITechNode> keyValuePair2 in this.nodes)
		{
			int num2 = (keyValuePair2.Key < 2000) ? 0 : 1;
			if (this.page == num2)
			{
				keyValuePair2.Value.UpdateConnDynamic();
			}
		}
		if (Time.frameCount % 100 == 0)
		{
			this.RefreshDataValueText();
		}
		this.resQueueUI._LateUpdate();
		bool isFullscreenPaused = GameMain.isFullscreenPaused;
		this.pauseButton.highlighted = !isFullscreenPaused;
		this.pauseImg.sprite = (isFullscreenPaused ? this.pauseSprite : this.playSprite);
		this.pauseText.text = Localization.Translate(isFullscreenPaused ? this.pauseString : this.playString);
	}

	/// <summary>
	/// For each grid row, which is the tech position's y truncated to an int, keeps the largest
	/// positive squeezeAmount among all nodes on both pages. Example: nodes in row 4 with 10 and 30
	/// give squeezes[4] = 30. Zero and negative amounts are skipped, and the table is never cleared
	/// here.
	/// </summary>
	private void SummingSqueeze()
	{
		foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
		{
			int num = keyValuePair.Value.squeezeAmount;
			if (num > 0)
			{
				int num2 = (int)keyValuePair.Value.techProto.Position.y;
				if (!this.squeezes.ContainsKey(num2))
				{
					this.squeezes.Add(num2, num);
				}
				else if (this.squeezes[num2] < num)
				{
					this.squeezes[num2] = num;
				}
			}
		}
	}

	/// <summary>
	/// Only the unlocked node gets a layout refresh, but every node refreshes its completion info,
	/// since an unlock can change the state of other techs. The tip delay reset and the statistics
	/// refresh also run for IDs that have no node.
	/// </summary>
	private void OnTechUnlocked(int techId, int level, bool unlockedDirect)
	{
		if (this.nodes.ContainsKey(techId))
		{
			UITechNode uitechNode = this.nodes[techId];
			uitechNode.UpdateLayoutDynamic(true, false);
			uitechNode.UpdateInfoComplete();
			foreach (KeyValuePair<int, UITechNode> keyValuePair in this.nodes)
			{
				keyValuePair.Value.UpdateInfoComplete();
			}
		}
		this.ResetTipDelay();
		this.RefreshDataValueText();
	}

	public void OnBlankEnter()
	{
		this.mouseInTechTree = true;
	}

	public void OnBlankExit()
	{
		this.mouseInTechTree = false;
	}

	public void OnBlankDown(BaseEventData eventData)
	{
		PointerEventData pointerEventData = eventData as PointerEventData;
		if (pointerEventData != null)
		{
			_ = pointerEventData.button;
		}
	}

	/// <summary>
	/// A release after moving less than 1.4 pixels counts as a click. Left click zooms in one step,
	/// just as the wheel does. Right click first drops the selection and only zooms out on a later
	/// click. Both set the wheel direction fields, so the wheel's change test treats the click like
	/// a tick.
	/// </summary>
	public void OnBlankUp(BaseEventData eventData)
	{
		PointerEventData pointerEventData = eventData as PointerEventData;
		if (pointerEventData != null && this.dragOffset.magnitude < 1.4f)
		{
			if (pointerEventData.button == PointerEventData.InputButton.Left)
			{
				this.lastMouseWheelDir = 1;
				this.lastWorkedMouseWheelDir = 1;
				if (this.viewScaleTarget < 0.4f)
				{
					this.viewScaleTarget = 0.5f;
					this.centerViewNode = null;
					this.selected = null;
				}
				else if (this.viewScaleTarget < 0.9f)
				{
					this.viewScaleTarget = 1f;
				}
			}
			// Unlike the wheel, a right click at scale 1 with no selection goes straight to 0.5
			// without the extra selection-clearing step.
			if (pointerEventData.button == PointerEventData.InputButton.Right)
			{
				if (this.selected)
				{
					this.selected = null;
					return;
				}
				this.lastMouseWheelDir = -1;
				this.lastWorkedMouseWheelDir = -1;
				if (this.viewScaleTarget > 0.9f)
				{
					this.viewScaleTarget = 0.5f;
					this.centerViewNode = null;
					this.selected = null;
					return;
				}
				if (this.viewScaleTarget > 0.4f)
				{
					this.viewScaleTarget = 0.3333333f;
					this.centerViewNode = null;
					this.selected = null;
				}
			}
		}
	}

	public void OnTab0ButtonClick()
	{
		this.page = 0;
	}

	public void OnTab1ButtonClick()
	{
		this.page = 1;
	}

	/// <summary>
	/// Shows a confirmation box and passes Do1KeyUnlock as its response callback.
	/// </summary>
	public void OnSandbox1KeyUnlockButtonClick()
	{
		UIMessageBox.Show(Localization.Translate("一键解锁科技提示标题"), Localization.Translate("一键解锁科技提示文字"), Localization.Translate("取消"), Localization.Translate("确定"), 2, null, new UIMessageBox.Response(this.Do1KeyUnlock));
	}

	/// <summary>
	/// Empties the research queue from the front, for at most 10 removals, and then unlocks every
	/// tech that passes the same filter used in _OnUpdate.
	/// </summary>
	private void Do1KeyUnlock()
	{
		GameHistoryData history = GameMain.history;
		int num = 0;
		while (history.currentTech != 0 && num < 10)
		{
			history.RemoveTechInQueue(0);
			num++;
		}
		int num2 = 0;
		for (int i = 0; i < LDB.techs.dataArray.Length; i++)
		{
			TechProto techProto = LDB.techs.dataArray[i];
			// A tech qualifies if it is published and still locked, and either has MaxLevel no
			// higher than Level or MaxLevel of 16 or less. Three ID ranges and ID 1508 are
			// excluded.
			if (LDB.techs.dataArray[i].Published && !GameMain.history.TechUnlocked(techProto.ID) && (techProto.MaxLevel <= techProto.Level || techProto.MaxLevel <= 16) && (techProto.ID < 3301 || techProto.ID > 3309) && (techProto.ID < 3601 || techProto.ID > 3609) && (techProto.ID < 3901 || techProto.ID > 3909) && techProto.ID != 1508)
			{
				history.UnlockTechUnlimited(techProto.ID, true);
				num2++;
				num = 0;
				// The unlock call is repeated until the tech reports unlocked. num runs 0..9 in
				// the check, so there are at most 10 retries after the first call before the
				// assertion and break.
				while (!GameMain.history.TechUnlocked(techProto.ID))
				{
					history.UnlockTechUnlimited(techProto.ID, true);
					num2++;
					if (num++ > 8)
					{
						Assert.CannotBeReached();
						break;
					}
				}
			}
		}
		// num2 counts unlock calls including retries, not distinct techs.
		Debug.Log(string.Format("一键解锁了 {0} 个科技", num2));
	}

	/// <summary>
	/// Ignored while the player is fast travelling. When pausing, an open mecha window is closed.
	/// </summary>
	public void OnPauseBtnClick(int whatever)
	{
		if (GameMain.mainPlayer.fastTravelling)
		{
			return;
		}
		GameMain.isFullscreenPaused = !GameMain.isFullscreenPaused;
		if (GameMain.isFullscreenPaused && UIRoot.instance.uiGame.mechaWindow.active)
		{
			UIRoot.instance.uiGame.mechaWindow._Close();
		}
	}

	/// <summary>
	/// Opens the production window on tab 7, but only when the stat window is not already open.
	/// </summary>
	public void OnPropertyClick(int whatever)
	{
		if (!UIRoot.instance.uiGame.statWindow.active)
		{
			UIRoot.instance.uiGame.OpenProductionWindow();
			UIRoot.instance.uiGame.statWindow.OnTabButtonClick(7);
		}
	}

	/// <summary>
	/// btnData is the sub-page number 1 to 3. Any other value is stored, but it highlights nothing
	/// and leaves RefreshDataValueText with no sub-page to fill.
	/// </summary>
	private void OnPageBtnClicked(int btnData)
	{
		this.upgradePage = btnData;
		switch (this.upgradePage)
		{
		case 1:
			this.pageBtn1.highlighted = true;
			this.pageBtn2.highlighted = false;
			this.pageBtn3.highlighted = false;
			this.dataValueLabel.gameObject.SetActive(true);
			this.dataValueLabel2.gameObject.SetActive(false);
			this.dataValueLabel3.gameObject.SetActive(false);
			break;
		case 2:
			this.pageBtn1.highlighted = false;
			this.pageBtn2.highlighted = true;
			this.pageBtn3.highlighted = false;
			this.dataValueLabel.gameObject.SetActive(false);
			this.dataValueLabel2.gameObject.SetActive(true);
			this.dataValueLabel3.gameObject.SetActive(false);
			break;
		case 3:
			this.pageBtn1.highlighted = false;
			this.pageBtn2.highlighted = false;
			this.pageBtn3.highlighted = true;
			this.dataValueLabel.gameObject.SetActive(false);
			this.dataValueLabel2.gameObject.SetActive(false);
			this.dataValueLabel3.gameObject.SetActive(true);
			break;
		}
		this.RefreshDataValueText();
	}

	/// <summary>
	/// showProperty is static, so the toggle is shared by all instances and survives closing and
	/// reopening. UpdatePropertyGroup applies it every frame.
	/// </summary>
	public void OnShowPropertyClick(int whatever)
	{
		UITechTree.showProperty = !UITechTree.showProperty;
	}

	/// <summary>
	/// Opens the tip only while its shown flag is false, so repeated calls open it once.
	/// </summary>
	public void ShowRandomTip1()
	{
		if (!this.randTip1Shown)
		{
			this.randTip1._Open();
			this.randTip1Shown = true;
		}
	}

	public void ShowRandomTip2()
	{
		if (!this.randTip2Shown)
		{
			this.randTip2._Open();
			this.randTip2Shown = true;
		}
	}

	public void ResetTipDelay()
	{
		this.tipDelay = 0f;
	}

	/// <summary>
	/// Runs every frame from _OnUpdate, so it overrides the propertyGroup visibility set in
	/// OnPageChanged. When shown, all count texts are refreshed and every icon is moved left of the
	/// widest count.
	/// </summary>
	public void UpdatePropertyGroup()
	{
		// The toggle button sits left of its label, offset by the label's preferred width plus 10.
		this.showPropertyButtonRect.anchoredPosition = new Vector2(-this.showPropertyText.preferredWidth - 10f, 0f);
		if (!UITechTree.showProperty)
		{
			this.propertyGroup.gameObject.SetActive(false);
			this.showPropertyImage.gameObject.SetActive(false);
			return;
		}
		this.propertyGroup.gameObject.SetActive(true);
		this.showPropertyImage.gameObject.SetActive(true);
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		PropertySystem propertySystem = DSPGame.propertySystem;
		int[] matrixIds = PropertySystem.matrixIds;
		float num = 0f;
		for (int i = 0; i < matrixIds.Length; i++)
		{
			int itemAvaliableProperty = propertySystem.GetItemAvaliableProperty(clusterSeedKey, matrixIds[i]);
			this.propertyItems[i].SetCountTextN0(itemAvaliableProperty);
			num = ((this.propertyItems[i].countText.preferredWidth > num) ? this.propertyItems[i].countText.preferredWidth : num);
		}
		// Example: count widths 15 and 32 give iconX = -52; widths all under 20 give the minimum
		// of -40.
		int iconX = -(int)Mathf.Max(num + 20f, 40f);
		for (int j = 0; j < this.propertyItems.Length; j++)
		{
			this.propertyItems[j].iconX = iconX;
		}
	}

	/// <summary>
	/// Fills the visible sub-page's text fields. Rows are stacked top-down using num2 as a running
	/// offset: each row's top is placed at -num2, then num2 grows by the row height plus the 8-unit
	/// margin. Locked rows shrink to 34 and show their groupStat placeholder. Example with combat
	/// on: row 1_1 is 94 tall, so num2 = 102; row 1_2 at -102 is 34 tall, so num2 = 144; row 1_3
	/// goes at -144.
	/// </summary>
	public void RefreshDataValueText()
	{
		GameHistoryData history = GameMain.history;
		Player mainPlayer = GameMain.mainPlayer;
		Mecha mecha = mainPlayer.mecha;
		GameData data = GameMain.data;
		string text = "";
		double num = 0.0;
		float num2 = 0f;
		if (this.upgradePage == 1)
		{
			// Lines inside one value text are separated by CRLF, one per stat label.
			text = history.miningSpeedScale.ToString("0%") + "\r\n";
			// The precision grows as the rate falls. A value within 0.0001 of 1 prints as a whole
			// percent; above 0.1 with two decimals; above 0.01 with three; above 0.0001 with four;
			// otherwise five. Example: 0.05 prints as "5.000%".
			if (Mathf.Abs(history.miningCostRate - 1f) < 0.0001f)
			{
				text += history.miningCostRate.ToString("0%");
			}
			else if (history.miningCostRate > 0.1f)
			{
				text += history.miningCostRate.ToString("0.00%");
			}
			else if (history.miningCostRate > 0.01f)
			{
				text += history.miningCostRate.ToString("0.000%");
			}
			else if (history.miningCostRate > 0.0001f)
			{
				text += history.miningCostRate.ToString("0.0000%");
			}
			else
			{
				text += history.miningCostRate.ToString("0.00000%");
			}
			// Combat mode adds a third line and uses the 94-tall rect1_1 in place of the 74-tall
			// rect1_1_1; only one of the two is visible.
			if (data.gameDesc.isCombatMode)
			{
				text = text + "\r\n" + history.enemyDropScale.ToString("0%");
				this.rect1_1.sizeDelta = new Vector2(this.rect1_1.sizeDelta.x, 94f);
				this.rect1_1.gameObject.SetActive(true);
				this.rect1_1_1.gameObject.SetActive(false);
				num2 += this.rect1_1.sizeDelta.y + 8f;
				this.dataValue1_1.text = text;
			}
			else
			{
				this.rect1_1_1.sizeDelta = new Vector2(this.rect1_1.sizeDelta.x, 74f);
				this.rect1_1.gameObject.SetActive(false);
				this.rect1_1_1.gameObject.SetActive(true);
				num2 += this.rect1_1_1.sizeDelta.y + 8f;
				this.dataValue1_1_1.text = text;
			}
			// universeObserveLevel 0 or less shows the locked placeholder. Levels 1, 2 and 3 each
			// have their own text, and anything above 3 shares one.
			this.rect1_2.anchoredPosition = new Vector2(this.rect1_2.anchoredPosition.x, -num2);
			if (history.universeObserveLevel <= 0)
			{
				this.groupStat1_2.gameObject.SetActive(true);
				this.rect1_2.sizeDelta = new Vector2(this.rect1_2.sizeDelta.x, 34f);
				text = "";
			}
			else
			{
				this.groupStat1_2.gameObject.SetActive(false);
				this.rect1_2.sizeDelta = new Vector2(this.rect1_2.sizeDelta.x, 34f);
				if (history.universeObserveLevel == 1)
				{
					text = Localization.Translate("当前行星");
				}
				else if (history.universeObserveLevel == 2)
				{
					text = Localization.Translate("当前行星系");
				}
				else if (history.universeObserveLevel == 3)
				{
					text = Localization.Translate("10光年内行星系");
				}
				else
				{
					text = Localization.Translate("全宇宙");
				}
			}
			num2 += this.rect1_2.sizeDelta.y + 8f;
			this.dataValue1_2.text = text;
			this.rect1_3.anchoredPosition = new Vector2(this.rect1_3.anchoredPosition.x, -num2);
			// Rows 1_3 to 1_5 become 94 or 74 tall once their gating tech is unlocked in
			// techStates, and otherwise collapse to 34.
			if (history.techStates[1608].unlocked)
			{
				this.groupStat1_3.gameObject.SetActive(false);
				this.rect1_3.sizeDelta = new Vector2(this.rect1_3.sizeDelta.x, 94f);
				text = history.dispenserDeliveryMaxAngle.ToString() + "°\r\n";
				text = text + history.logisticCourierSpeedModified.ToString("0.0") + " m/s\r\n";
				text += history.logisticCourierCarries.ToString();
			}
			else
			{
				this.groupStat1_3.gameObject.SetActive(true);
				this.rect1_3.sizeDelta = new Vector2(this.rect1_3.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect1_3.sizeDelta.y + 8f;
			this.dataValue1_3.text = text;
			this.rect1_4.anchoredPosition = new Vector2(this.rect1_4.anchoredPosition.x, -num2);
			if (history.techStates[1604].unlocked)
			{
				this.groupStat1_4.gameObject.SetActive(false);
				this.rect1_4.sizeDelta = new Vector2(this.rect1_4.sizeDelta.x, 74f);
				text = history.logisticDroneSpeedModified.ToString("0.0") + " m/s\r\n";
				text += history.logisticDroneCarries.ToString();
			}
			else
			{
				this.groupStat1_4.gameObject.SetActive(true);
				this.rect1_4.sizeDelta = new Vector2(this.rect1_4.sizeDelta.x, 34f);
				text = "";
				text = (text ?? "");
			}
			num2 += this.rect1_4.sizeDelta.y + 8f;
			this.dataValue1_4.text = text;
			this.rect1_5.anchoredPosition = new Vector2(this.rect1_5.anchoredPosition.x, -num2);
			if (history.techStates[1605].unlocked)
			{
				this.groupStat1_5.gameObject.SetActive(false);
				this.rect1_5.sizeDelta = new Vector2(this.rect1_5.sizeDelta.x, 94f);
				text = history.logisticShipSailSpeedModified.ToString("0") + " m/s\r\n";
				if (history.logisticShipWarpDrive)
				{
					text = text + (history.logisticShipWarpSpeedModified / 2400000.0).ToString("0.00") + Localization.Translate("每秒光年") + "\r\n";
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
				text += history.logisticShipCarries.ToString();
			}
			else
			{
				this.groupStat1_5.gameObject.SetActive(true);
				this.rect1_5.sizeDelta = new Vector2(this.rect1_5.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect1_5.sizeDelta.y + 8f;
			this.dataValue1_5.text = text;
			this.rect1_6.anchoredPosition = new Vector2(this.rect1_6.anchoredPosition.x, -num2);
			if (history.verticalConstructUnlocked)
			{
				this.groupStat1_6.gameObject.SetActive(false);
				this.rect1_6.sizeDelta = new Vector2(this.rect1_6.sizeDelta.x, 112f);
				if (history.techStates[1601].unlocked)
				{
					// Example: buildMaxHeight 20 gives (int)(20/1.3333333 + 1) = 16.
					text = ((int)(history.buildMaxHeight / 1.3333333f + 1f)).ToString() + "\r\n";
				}
				else
				{
					text = Localization.Translate("尚未解锁") + "\r\n";
				}
				if (history.techStates[1601].unlocked)
				{
					text = text + history.storageLevel.ToString() + "\r\n";
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
				if (history.techStates[1002].unlocked)
				{
					text = text + history.labLevel.ToString() + "\r\n";
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
				if (history.techStates[1602].unlocked)
				{
					text += history.storageLevel.ToString();
				}
				else
				{
					text += Localization.Translate("尚未解锁");
				}
			}
			else
			{
				this.groupStat1_6.gameObject.SetActive(true);
				this.rect1_6.sizeDelta = new Vector2(this.rect1_6.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect1_6.sizeDelta.y + 8f;
			this.dataValue1_6.text = text;
			this.rect1_7.anchoredPosition = new Vector2(this.rect1_7.anchoredPosition.x, -num2);
			if (history.dysonSphereSystemUnlocked)
			{
				this.groupStat1_7.gameObject.SetActive(false);
				this.rect1_7.sizeDelta = new Vector2(this.rect1_7.sizeDelta.x, 112f);
				if (history.techStates[1503].unlocked)
				{
					StringBuilderUtility.WriteKMG(this.strbld_s, 9, (long)history.solarSailLife, true);
					text = this.strbld_s.ToString();
				}
				else
				{
					text = Localization.Translate("尚未解锁");
				}
				if (history.techStates[1503].unlocked)
				{
					text = text + history.solarEnergyLossRate.ToString("0.000%") + "\r\n";
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
				if (history.techStates[1522].unlocked)
				{
					text = text + history.dysonNodeLatitude.ToString("0") + "°\r\n";
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
				if (history.useIonLayer)
				{
					text = text + Localization.Translate("已解锁") + "\r\n";
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
			}
			else
			{
				this.groupStat1_7.gameObject.SetActive(true);
				this.rect1_7.sizeDelta = new Vector2(this.rect1_7.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect1_7.sizeDelta.y + 8f;
			this.dataValue1_7.text = text;
			this.rect1_8.anchoredPosition = new Vector2(this.rect1_8.anchoredPosition.x, -num2);
			// Below 150 counts as locked and above 3600 shows the unlimited text; the value is
			// printed as a number only in between.
			if (history.blueprintLimit < 150)
			{
				text = Localization.Translate("尚未解锁") + "\r\n";
			}
			else if (history.blueprintLimit > 3600)
			{
				text = Localization.Translate("蓝图批量建造无上限") + "\r\n";
			}
			else
			{
				text = history.blueprintLimit + "\r\n";
			}
			text = text + history.inserterStackCount.ToString() + "\r\n";
			text = text + history.techSpeed.ToString("0%") + "\r\n";
			if (history.techStates[1507].unlocked)
			{
				// The uploaded total is divided by 3600 and printed with thousands separators.
				// Example: 7,200,000 becomes "2,000".
				text += (history.universeMatrixPointUploaded / 3600.0).ToString("#,##0");
			}
			else
			{
				text += Localization.Translate("尚未解锁");
			}
			this.dataValue1_8.text = text;
			return;
		}
		// Rows 2_1 to 2_4 keep their layout positions and heights as they are; num2 still adds
		// their heights so that rows 2_5 to 2_7 are placed below them.
		if (this.upgradePage == 2)
		{
			// Thruster level selects the engine name, and each speed line after it unlocks at one
			// further level from 1 to 3.
			if (mecha.thrusterLevel <= 0)
			{
				text = Localization.Translate("尚未解锁") + "\r\n";
			}
			else if (mecha.thrusterLevel == 1)
			{
				text = Localization.Translate("低级飞行引擎") + "\r\n";
			}
			else if (mecha.thrusterLevel == 2)
			{
				text = Localization.Translate("中级航行引擎") + "\r\n";
			}
			else
			{
				text = Localization.Translate("高级曲速引擎") + "\r\n";
			}
			text = text + mecha.walkSpeed.ToString("0.0") + " m/s\r\n";
			if (mecha.thrusterLevel >= 1)
			{
				// The second speed line is the walk speed times 2.5. Example: 8.0 m/s gives 20.0
				// m/s.
				text = text + (mecha.walkSpeed * 2.5f).ToString("0.0") + " m/s\r\n";
			}
			else
			{
				text = text + Localization.Translate("尚未解锁") + "\r\n";
			}
			if (mecha.thrusterLevel >= 2)
			{
				text = text + mecha.maxSailSpeed.ToString("0") + " m/s\r\n";
			}
			else
			{
				text = text + Localization.Translate("尚未解锁") + "\r\n";
			}
			if (mecha.thrusterLevel >= 3)
			{
				text = text + (mecha.maxWarpSpeed / 2400000.0).ToString("0.00") + Localization.Translate("每秒光年") + "\r\n";
			}
			else
			{
				text = text + Localization.Translate("尚未解锁");
			}
			num2 += this.rect2_1.sizeDelta.y + 8f;
			this.dataValue2_1.text = text;
			text = mecha.coreLevel.ToString() + "\r\n";
			StringBuilderUtility.WriteKMG(this.strbld_j, 9, (long)mecha.coreEnergyCap, true);
			text += this.strbld_j.ToString();
			StringBuilderUtility.WriteKMG(this.strbld_w, 9, (long)mecha.reactorPowerGen, true);
			text += this.strbld_w.ToString();
			text = text + (mecha.laserLocalDamage / 100).ToString() + "\r\n";
			text = text + mecha.laserLocalAttackRange.ToString() + " m";
			num2 += this.rect2_2.sizeDelta.y + 8f;
			this.dataValue2_2.text = text;
			text = mainPlayer.package.size.ToString() + Localization.Translate("格子") + "\r\n";
			if (history.techStates[1608].unlocked)
			{
				text = text + mainPlayer.deliveryPackage.colCount.ToString() + Localization.Translate("列") + "\r\n";
				text = text + mainPlayer.deliveryPackage.stackSizeMultiplier.ToString() + Localization.Translate("倍");
			}
			else
			{
				text = text + Localization.Translate("尚未解锁") + "\r\n";
				text += Localization.Translate("尚未解锁");
			}
			num2 += this.rect2_3.sizeDelta.y + 8f;
			this.dataValue2_3.text = text;
			text = mecha.constructionModule.droneCount.ToString() + "\r\n";
			text = text + history.constructionDroneMovement.ToString() + "\r\n";
			text = text + history.constructionDroneSpeed.ToString("0.0") + " m/s\r\n";
			if (history.autoReconstructSpeed > 0 && history.autoReconstructSpeed < 999)
			{
				text = text + history.autoReconstructSpeed.ToString() + " /s\r\n";
			}
			else if (history.autoReconstructSpeed >= 999)
			{
				text = text + Localization.Translate("自动重建无上限") + "\r\n";
			}
			else
			{
				text = text + Localization.Translate("尚未解锁") + "\r\n";
			}
			num2 += this.rect2_4.sizeDelta.y + 8f;
			this.dataValue2_4.text = text;
			// The shield row grows to 94 and shows radius, block amount and capacity once the
			// shield is unlocked; otherwise it shows the 34-tall placeholder.
			this.rect2_5.anchoredPosition = new Vector2(this.rect2_5.anchoredPosition.x, -num2);
			if (!mecha.energyShieldUnlocked)
			{
				this.groupStat2_5.gameObject.SetActive(true);
				this.rect2_5.sizeDelta = new Vector2(this.rect2_5.sizeDelta.x, 34f);
				text = "";
			}
			else
			{
				this.groupStat2_5.gameObject.SetActive(false);
				this.rect2_5.sizeDelta = new Vector2(this.rect2_5.sizeDelta.x, 94f);
				text = mecha.energyShieldRadius.ToString("0.0") + " m\r\n";
				StringBuilderUtility.WriteKMG(this.strbld_j_1, 9, mecha.energyShieldEnergyRate * 100L, true);
				text = text + string.Format(Localization.Translate("机甲护盾抵挡量"), this.strbld_j_1.ToString()) + "\r\n";
				StringBuilderUtility.WriteKMG(this.strbld_j, 9, mecha.energyShieldCapacity, true);
				text += this.strbld_j;
			}
			num2 += this.rect2_5.sizeDelta.y + 8f;
			this.dataValue2_5.text = text;
			this.rect2_6.anchoredPosition = new Vector2(this.rect2_6.anchoredPosition.x, -num2);
			// When the applied maximum exceeds the base, the base is shown inside a rich-text
			// color tag followed by the bonus. Example: hpMax 100000 and hpMaxApplied 120000 show
			// 1000 + 200.
			int num3 = mecha.hpMaxApplied - mecha.hpMax;
			if (num3 > 0)
			{
				text = string.Format("<color=#FFFFFF24>{0:0.##}</color> + {1:0.##}", (double)mecha.hpMax / 100.0, num3 / 100);
			}
			else
			{
				text = string.Format("{0:0.##}", (double)mecha.hpMax / 100.0);
			}
			num2 += this.rect2_6.sizeDelta.y + 8f;
			this.dataValue2_6.text = text;
			this.rect2_7.anchoredPosition = new Vector2(this.rect2_7.anchoredPosition.x, -num2);
			// Shows replication speed as a percentage of the configured default, so a value equal
			// to the default prints as "100%".
			text = (mecha.replicateSpeed / Configs.freeMode.mechaReplicateSpeed).ToString("0%");
			this.dataValue2_7.text = text;
			return;
		}
		else if (this.upgradePage == 3)
		{
			// Combat sub-page. The drone and ship rows each record whether they are unlocked, and
			// the fleet row uses those two flags to decide which of its lines show values.
			text = history.kineticDamageScale.ToString("0%") + "\r\n";
			text = text + history.energyDamageScale.ToString("0%") + "\r\n";
			text += history.blastDamageScale.ToString("0%");
			num2 += this.rect3_1.sizeDelta.y + 8f;
			this.dataValue3_1.text = text;
			this.rect3_2.anchoredPosition = new Vector2(this.rect3_2.anchoredPosition.x, -num2);
			bool flag = false;
			bool flag2 = false;
			if (history.combatDroneUnlocked)
			{
				this.groupStat3_2.gameObject.SetActive(false);
				this.rect3_2.sizeDelta = new Vector2(this.rect3_2.sizeDelta.x, 94f);
				num = (double)history.combatDroneDamageRatio;
				// Each ratio is rounded to a whole percent before formatting. Example: 1.234 gives
				// (int)(123.4+0.5) = 123, then 1.23, which prints as "123%".
				num = (double)((int)(num * 100.0 + 0.5) / 100f);
				text = num.ToString("0%") + "\r\n";
				float num4 = history.combatDroneROFRatio;
				num4 = (int)(num4 * 100f + 0.5f) / 100f;
				text = text + num4.ToString("0%") + "\r\n";
				float num5 = history.combatDroneDurabilityRatio;
				num5 = (int)(num5 * 100f + 0.5f) / 100f;
				text += num5.ToString("0%");
				flag = true;
			}
			else
			{
				this.groupStat3_2.gameObject.SetActive(true);
				this.rect3_2.sizeDelta = new Vector2(this.rect3_2.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect3_2.sizeDelta.y + 8f;
			this.dataValue3_2.text = text;
			this.rect3_3.anchoredPosition = new Vector2(this.rect3_3.anchoredPosition.x, -num2);
			if (history.combatShipUnlocked)
			{
				this.groupStat3_3.gameObject.SetActive(false);
				this.rect3_3.sizeDelta = new Vector2(this.rect3_3.sizeDelta.x, 94f);
				num = (double)history.combatShipDamageRatio;
				num = (double)((int)(num * 100.0 + 0.5) / 100f);
				text = num.ToString("0%") + "\r\n";
				float num6 = history.combatShipROFRatio;
				num6 = (int)(num6 * 100f + 0.5f) / 100f;
				text = text + num6.ToString("0%") + "\r\n";
				float num7 = history.combatShipDurabilityRatio;
				num7 = (int)(num7 * 100f + 0.5f) / 100f;
				text = text + num7.ToString("0%") + "\r\n";
				flag2 = true;
			}
			else
			{
				this.groupStat3_3.gameObject.SetActive(true);
				this.rect3_3.sizeDelta = new Vector2(this.rect3_3.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect3_3.sizeDelta.y + 8f;
			this.dataValue3_3.text = text;
			this.rect3_4.anchoredPosition = new Vector2(this.rect3_4.anchoredPosition.x, -num2);
			// The fleet row shows as soon as either the drone or the ship row is unlocked. Each
			// half falls back to two locked lines on its own.
			if (flag || flag2)
			{
				this.groupStat3_4.gameObject.SetActive(false);
				this.rect3_4.sizeDelta = new Vector2(this.rect3_4.sizeDelta.x, 112f);
				if (flag)
				{
					text = mecha.groundCombatModule.fleetCount + "\r\n";
					text = text + history.groundFleetPortCount + "\r\n";
				}
				else
				{
					text = Localization.Translate("尚未解锁") + "\r\n";
					text = text + Localization.Translate("尚未解锁") + "\r\n";
				}
				if (flag2)
				{
					text = text + mecha.spaceCombatModule.fleetCount + "\r\n";
					text += history.spaceFleetPortCount;
				}
				else
				{
					text = text + Localization.Translate("尚未解锁") + "\r\n";
					text += Localization.Translate("尚未解锁");
				}
			}
			else
			{
				this.groupStat3_4.gameObject.SetActive(true);
				this.rect3_4.sizeDelta = new Vector2(this.rect3_4.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect3_4.sizeDelta.y + 8f;
			this.dataValue3_4.text = text;
			this.rect3_5.anchoredPosition = new Vector2(this.rect3_5.anchoredPosition.x, -num2);
			if (history.techStates[6001].unlocked)
			{
				this.groupStat3_5.gameObject.SetActive(false);
				this.rect3_5.sizeDelta = new Vector2(this.rect3_5.sizeDelta.x, 54f);
				float num8 = history.globalHpEnhancement;
				num8 = (int)(num8 * 100f + 0.5f) / 100f;
				text = "+ " + num8.ToString("0%");
			}
			else
			{
				this.groupStat3_5.gameObject.SetActive(true);
				this.rect3_5.sizeDelta = new Vector2(this.rect3_5.sizeDelta.x, 34f);
				text = "";
			}
			num2 += this.rect3_5.sizeDelta.y + 8f;
			this.dataValue3_5.text = text;
			this.rect3_6.anchoredPosition = new Vector2(this.rect3_6.anchoredPosition.x, -num2);
			if (history.techStates[1809].unlocked)
			{
				this.groupStat3_6.gameObject.SetActive(false);
				this.rect3_6.sizeDelta = new Vector2(this.rect3_6.sizeDelta.x, 54f);
				this.dataValue3_6.gameObject.transform.parent.gameObject.SetActive(true);
				// The displayed value is snapped: the ratio of configured to current rate is
				// rounded to two decimals, the configured rate is divided by that ratio and
				// rounded, and the result is multiplied by 100. Example: configured 1000 and
				// current 700 give a ratio of 1.43, then 699, then 69900, which goes to WriteKMG.
				num = (double)Configs.freeMode.planetaryATFieldEnergyRate / (double)history.planetaryATFieldEnergyRate;
				num = Math.Round(num, 2);
				num = (double)((long)((double)Configs.freeMode.planetaryATFieldEnergyRate / num + 0.5));
				num *= 100.0;
				StringBuilderUtility.WriteKMG(this.strbld_j, 9, (long)num, true);
				text = this.strbld_j.ToString();
				this.dataValue3_6.text = text;
				return;
			}
			// When locked, the value's parent object is hidden and the row collapses to the
			// placeholder. Nothing is placed after this row, so num2 is no longer needed.
			this.dataValue3_6.gameObject.transform.parent.gameObject.SetActive(false);
			this.groupStat3_6.gameObject.SetActive(true);
			this.rect3_6.sizeDelta = new Vector2(this.rect3_6.sizeDelta.x, 34f);
			text = "";
		}
	}

	/// <summary>
	/// Whether the property panel is shown. It is shared by all instances and toggled by
	/// OnShowPropertyClick.
	/// </summary>
	public static bool showProperty = true;

	[SerializeField]
	public UITechNode nodePrefab;

	[SerializeField]
	public RectTransform graphGroup0;

	[SerializeField]
	public RectTransform graphGroup1;

	[SerializeField]
	public UIRandomTip randTip1;

	[SerializeField]
	public UIRandomTip randTip2;

	[SerializeField]
	public UIResearchQueue resQueueUI;

	private float openedTime;

	private float tipDelay;

	private bool randTip1Shown;

	private bool randTip2Shown;

	/// <summary>
	/// Row heights used by RefreshDataValueText, which writes the same numbers as literals (34, 54,
	/// 74, 94, 112).
	/// </summary>
	private const int GRID_SIZE_0 = 34;

	private const int GRID_SIZE_1 = 54;

	private const int GRID_SIZE_2 = 74;

	private const int GRID_SIZE_3 = 94;

	private const int GRID_SIZE_4 = 112;

	private const int GRID_SIZE_5 = 130;

	/// <summary>
	/// Vertical gap between statistic rows, which RefreshDataValueText also writes as the literal
	/// 8.
	/// </summary>
	private const int MARGIN = 8;

	/// <summary>
	/// Statistics sub-page from 1 to 3. It is kept across page switches and reset to 1 by _OnInit
	/// and _OnFree.
	/// </summary>
	private int upgradePage = 1;

	/// <summary>
	/// Starting scroll for each page, copied into lastScrollPos* by _OnInit.
	/// </summary>
	public Vector2 initScrollPos0;

	public Vector2 initScrollPos1;

	/// <summary>
	/// Saved scroll of each page in unscaled units (anchoredPosition / viewScale), restored by
	/// OnPageChanged.
	/// </summary>
	private Vector2 lastScrollPos0;

	private Vector2 lastScrollPos1;

	/// <summary>
	/// Saved zoom target of each page, restored by OnPageChanged.
	/// </summary>
	private float lastViewScale0;

	private float lastViewScale1;

	/// <summary>
	/// Live scroll of each page. Drag, zoom and centering clamp it to allNodeArea, and
	/// SetPanelTrans applies it.
	/// </summary>
	private Vector2 scrollPos0;

	private Vector2 scrollPos1;

	private UITechNode _selected;

	private int _page;

	public Dictionary<int, UITechNode> nodes;

	/// <summary>
	/// Maps a grid row to the largest squeeze reported by nodes in that row; read by
	/// GetSqueezedPos.
	/// </summary>
	private Dictionary<int, int> squeezes;

	/// <summary>
	/// Node that UpdateCenterView keeps easing into view. Null turns auto-centering off.
	/// </summary>
	public UITechNode centerViewNode;

	/// <summary>
	/// Current and target zoom. The target takes only the values 1, 0.5 and 0.3333333 and the
	/// current value eases toward it in UpdateScale.
	/// </summary>
	private float viewScale = 0.5f;

	private float viewScaleTarget = 0.5f;

	/// <summary>
	/// Direction of the previous frame (-1, 0 or 1), against which UpdateScale detects a new wheel
	/// tick.
	/// </summary>
	private int lastMouseWheelDir;

	private int lastWorkedMouseWheelDir;

	/// <summary>
	/// Wheel cooldown in seconds. Set to 0.16 on every frame with wheel input, so a step needs the
	/// wheel to be idle for that long first.
	/// </summary>
	private float mouseWheelCd;

	public bool isDragging;

	private Vector3 beginDragMousePos;

	private Vector2 beginDragPanelPos;

	/// <summary>
	/// Set by the blank-area enter and exit handlers, and by focus changes.
	/// </summary>
	public bool mouseInTechTree;

	/// <summary>
	/// Hover state latched while no mouse button is held; only this value can start a drag.
	/// </summary>
	public bool mouseOpInTechTree;

	/// <summary>
	/// Allowed scroll range in scroll space (negated node bounds plus padding), recomputed at the
	/// start of each _OnUpdate.
	/// </summary>
	public Rect allNodeArea = new Rect(0f, 0f, 0f, 0f);

	/// <summary>
	/// RefreshDataValueText indexes techStates with the same literal numbers as these constants, so
	/// changing a constant alone does not change what it checks.
	/// </summary>
	private const int kDistributorTechId = 1608;

	private const int kPlanetaryTransTechId = 1604;

	private const int kStellarTransTechId = 1605;

	private const int kBasicLogisticsTechId = 1601;

	private const int kEmMatrixTechId = 1002;

	private const int kUpgradedLogisticsTechId = 1602;

	private const int kDysonSphereSystemKeyTechId = 1503;

	private const int kEjectorTechId = 1522;

	private const int kHighEfficencyTechId = 1603;

	private const int kUniverMatrixTechId = 1507;

	private const int kPlanetaryShieldTechId = 1809;

	private const int kAllDurabilityTechId = 6001;

	[SerializeField]
	public Button tabButton0;

	[SerializeField]
	public Button tabButton1;

	[SerializeField]
	public Button sandbox1KeyUnlockButton;

	[SerializeField]
	public UIButton pauseButton;

	[SerializeField]
	public RectTransform pauseBtnRect;

	[SerializeField]
	public RectTransform pauseContentRect;

	[SerializeField]
	public Image pauseImg;

	[SerializeField]
	public Text pauseText;

	[SerializeField]
	public Sprite playSprite;

	[SerializeField]
	public Sprite pauseSprite;

	[SerializeField]
	public string playString;

	[SerializeField]
	public string pauseString;

	[SerializeField]
	public UIButton propertyButton;

	[SerializeField]
	public UIButton pageBtn1;

	[SerializeField]
	public UIButton pageBtn2;

	[SerializeField]
	public UIButton pageBtn3;

	[SerializeField]
	public Text tabButtonText0;

	[SerializeField]
	public Text tabButtonText1;

	[SerializeField]
	public Image tabButtonBar0;

	[SerializeField]
	public Image tabButtonBar1;

	[SerializeField]
	public Color pageActiveColor;

	[SerializeField]
	public Color pageDeactiveColor;

	[SerializeField]
	public Color pageActiveColor1;

	[SerializeField]
	public Color pageDeactiveColor1;

	[SerializeField]
	public RectTransform dataValueLabel;

	[SerializeField]
	public RectTransform dataValueLabel2;

	[SerializeField]
	public RectTransform dataValueLabel3;

	[SerializeField]
	public RectTransform dataValueGroup;

	[SerializeField]
	public UIButton showPropertyButton;

	[SerializeField]
	public RectTransform showPropertyButtonRect;

	[SerializeField]
	public RectTransform showPropertyRect;

	[SerializeField]
	public Text showPropertyText;

	[SerializeField]
	public Image showPropertyImage;

	[SerializeField]
	public RectTransform propertyGroup;

	[SerializeField]
	public UIIconCount propertyItemPrefab;

	[SerializeField]
	public UIIconCount[] propertyItems;

	/// <summary>
	/// Reused buffers for WriteKMG output. strbld_j serves both the core energy line and the
	/// planetary shield line, and each caller calls ToString right after writing.
	/// </summary>
	private StringBuilder strbld_j = new StringBuilder();

	private StringBuilder strbld_j_1 = new StringBuilder();

	private StringBuilder strbld_w = new StringBuilder();

	private StringBuilder strbld_s = new StringBuilder();

	[Header("自动化")]
	public Text dataValue1_1;

	public Text dataValue1_1_1;

	public Text dataValue1_2;

	public Text dataValue1_3;

	public Text dataValue1_4;

	public Text dataValue1_5;

	public Text dataValue1_6;

	public Text dataValue1_7;

	public Text dataValue1_8;

	public RectTransform rect1_1;

	public RectTransform rect1_1_1;

	public RectTransform rect1_2;

	public RectTransform rect1_3;

	public RectTransform rect1_4;

	public RectTransform rect1_5;

	public RectTransform rect1_6;

	public RectTransform rect1_7;

	public RectTransform rect1_8;

	public Text groupStat1_1;

	public Text groupStat1_2;

	public Text groupStat1_3;

	public Text groupStat1_4;

	public Text groupStat1_5;

	public Text groupStat1_6;

	public Text groupStat1_7;

	public Text groupStat1_8;

	[Header("机甲")]
	public Text dataValue2_1;

	public Text dataValue2_2;

	public Text dataValue2_3;

	public Text dataValue2_4;

	public Text dataValue2_5;

	public Text dataValue2_6;

	public Text dataValue2_7;

	public Text groupStat2_1;

	public Text groupStat2_2;

	public Text groupStat2_3;

	public Text groupStat2_4;

	public Text groupStat2_5;

	public Text groupStat2_6;

	public Text groupStat2_7;

	public RectTransform rect2_1;

	public RectTransform rect2_2;

	public RectTransform rect2_3;

	public RectTransform rect2_4;

	public RectTransform rect2_5;

	public RectTransform rect2_6;

	public RectTransform rect2_7;

	[Header("战斗")]
	public Text dataValue3_1;

	public Text dataValue3_2;

	public Text dataValue3_3;

	public Text dataValue3_4;

	public Text dataValue3_5;

	public Text dataValue3_6;

	public Text groupStat3_1;

	public Text groupStat3_2;

	public Text groupStat3_3;

	public Text groupStat3_4;

	public Text groupStat3_5;

	public Text groupStat3_6;

	public RectTransform rect3_1;

	public RectTransform rect3_2;

	public RectTransform rect3_3;

	public RectTransform rect3_4;

	public RectTransform rect3_5;

	public RectTransform rect3_6;
}
