/*
 * Drives the swarm page of the Dyson editor. It holds a row of orbit buttons, an add button, a
 * remove/restore button, blueprint copy and paste, and two rows of display toggles. Orbit ids are
 * 1-based: orbit button i carries data i + 1 and maps to swarm.orbits[i + 1]. Each update first
 * animates the toggle group, so the first row fades in and pushes the second row down while any
 * orbit is selected. It then repaints the orbit buttons and the toggle sprites from the swarm and
 * editor state. Toggle clicks and the remove button act on editor.selection.selectedSwarmOrbitIds.
 * Paste shows a confirmation box whose callback, ApplyBlueprint, reads the clipboard.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDESwarmPanel : ManualBehaviour
{
	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public UIDEControlPanel controlPanel;

	[SerializeField]
	public UIDEHierarchy hierarchy;

	[SerializeField]
	public UIDEInspector inspector;

	[SerializeField]
	public RectTransform displayGroupRectTrans;

	[SerializeField]
	public CanvasGroup display1CanvasGroup;

	[SerializeField]
	public RectTransform displayToggleRectTrans1;

	[SerializeField]
	public RectTransform displayToggleRectTrans2;

	[SerializeField]
	public UIButton displayToggleE1;

	[SerializeField]
	public UIButton displayToggleG1;

	[SerializeField]
	public Image displayToggleImgE1;

	[SerializeField]
	public Image displayToggleImgG1;

	[SerializeField]
	public UIButton displayToggleE2;

	[SerializeField]
	public UIButton displayToggleG2;

	[SerializeField]
	public Image displayToggleImgE2;

	[SerializeField]
	public Image displayToggleImgG2;

	[SerializeField]
	public Sprite check_off_sprite;

	[SerializeField]
	public Sprite check_on_sprite;

	[SerializeField]
	public Sprite check_mix_sprite;

	[SerializeField]
	public UIButton orbitAddButton;

	[SerializeField]
	public UIButton orbitRmvButton;

	[SerializeField]
	public Text orbitRmvText;

	[SerializeField]
	public UIButton[] orbitButtons;

	[SerializeField]
	public Image[] orbitButtonsImg;

	[SerializeField]
	public RectTransform bpGroupRectTrans;

	[SerializeField]
	public UIButton bpCopyButton;

	[SerializeField]
	public UIButton bpPasteButton;

	[SerializeField]
	public Sprite buttonDefaultSprite;

	[SerializeField]
	public Sprite buttonHollowSprite;

	[SerializeField]
	public Color enableColor;

	[SerializeField]
	public Color disableColor;

	private StringBuilder sbw;

	/// <summary>
	/// The backing fields of the layout properties below; each property setter also moves its
	/// RectTransform.
	/// </summary>
	private float _displayGroupHeight;

	private float _display1PosY;

	private float _display2PosY;

	private float _bpGroupPosY;

	/// <summary>
	/// Seconds the group has stayed expanded; it drives the fade-in of the first toggle row.
	/// </summary>
	private float display_opened_time;

	/// <summary>
	/// Fraction of selected orbits rendered for the E1 and G1 toggles. It is cached because the
	/// click handlers read the last computed value.
	/// </summary>
	private float displayStateE1;

	private float displayStateG1;

	/// <summary>
	/// True only when every slot from 1 to orbitButtons.Length holds a live orbit below both
	/// orbitCursor and orbitCapacity. For example, with 5 buttons this needs orbitCursor of at
	/// least 6 and nonzero ids in orbits[1..5]. Any gap makes it false.
	/// </summary>
	public bool orbitFull
	{
		get
		{
			bool result = true;
			DysonSwarm swarm = editor.selection.viewDysonSphere.swarm;
			for (int i = 1; i <= orbitButtons.Length; i++)
			{
				if (i >= swarm.orbitCursor || i >= swarm.orbitCapacity || swarm.orbits[i].id == 0)
				{
					result = false;
					break;
				}
			}
			return result;
		}
	}

	private bool displayGroupExpand => editor.selection.selectedSwarmOrbitIds.Count > 0;

	public float displayGroupHeight
	{
		get
		{
			return _displayGroupHeight;
		}
		set
		{
			_displayGroupHeight = value;
			// The applied size is rounded to the nearest whole unit; for example, 51.6 becomes 52.
			// The three position setters below round the same way.
			displayGroupRectTrans.sizeDelta = new Vector2(displayGroupRectTrans.sizeDelta.x, (int)(_displayGroupHeight + 0.5f));
		}
	}

	private float display1PosY
	{
		get
		{
			return _display1PosY;
		}
		set
		{
			_display1PosY = value;
			displayToggleRectTrans1.anchoredPosition = new Vector2(0f, (int)(_display1PosY + 0.5f));
		}
	}

	private float display2PosY
	{
		get
		{
			return _display2PosY;
		}
		set
		{
			_display2PosY = value;
			displayToggleRectTrans2.anchoredPosition = new Vector2(0f, (int)(_display2PosY + 0.5f));
		}
	}

	private float bpGroupPosY
	{
		get
		{
			return _bpGroupPosY;
		}
		set
		{
			_bpGroupPosY = value;
			bpGroupRectTrans.anchoredPosition = new Vector2(6f, (int)(_bpGroupPosY + 0.5f));
		}
	}

	protected override void _OnCreate()
	{
		sbw = new StringBuilder("          W", 16);
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		orbitAddButton.onClick += OnSwarmOrbitAddClick;
		orbitRmvButton.onClick += OnSwarmOrbitRemoveClick;
		bpCopyButton.onClick += OnCopyClick;
		bpPasteButton.onClick += OnPasteClick;
		editor.selection.onSelectionChange += OnSelectionChange;
		editor.selection.onViewStarChange += OnSelectionChange;
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (!(orbitButtons[i] == null))
			{
				// A 1-based orbit id matches the swarm's orbit indices; empty slots in the array
				// are skipped.
				orbitButtons[i].data = i + 1;
				orbitButtons[i].onClick += OnSwarmOrbitButtonClick;
				orbitButtons[i].onRightClick += OnSwarmOrbitButtonRightClick;
			}
		}
		displayToggleE1.onClick += OnDisplayEButtonClick1;
		displayToggleG1.onClick += OnDisplayGButtonClick1;
		displayToggleE2.onClick += OnDisplayEButtonClick2;
		displayToggleG2.onClick += OnDisplayGButtonClick2;
	}

	protected override void _OnUnregEvent()
	{
		orbitAddButton.onClick -= OnSwarmOrbitAddClick;
		orbitRmvButton.onClick -= OnSwarmOrbitRemoveClick;
		bpCopyButton.onClick -= OnCopyClick;
		bpPasteButton.onClick -= OnPasteClick;
		editor.selection.onSelectionChange -= OnSelectionChange;
		editor.selection.onViewStarChange -= OnSelectionChange;
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (!(orbitButtons[i] == null))
			{
				orbitButtons[i].data = i + 1;
				orbitButtons[i].onClick -= OnSwarmOrbitButtonClick;
				orbitButtons[i].onRightClick -= OnSwarmOrbitButtonRightClick;
			}
		}
		displayToggleE1.onClick -= OnDisplayEButtonClick1;
		displayToggleG1.onClick -= OnDisplayGButtonClick1;
		displayToggleE2.onClick -= OnDisplayEButtonClick2;
		displayToggleG2.onClick -= OnDisplayGButtonClick2;
	}

	protected override void _OnOpen()
	{
		// Paste is enabled only if the clipboard holds a valid swarm-orbit blueprint. This check
		// runs only when the panel opens, not on each update.
		bpPasteButton.button.interactable = editor.blueprint.CheckValid(GUIUtility.systemCopyBuffer, EDysonBlueprintType.SwarmOrbits);
		ResetRects();
		UpdateIndexButtons();
		UpdateDisplayToggleSprite();
	}

	protected override void _OnClose()
	{
		ResetRects();
	}

	protected override void _OnUpdate()
	{
		UpdateRects();
		UpdateIndexButtons();
		UpdateDisplayToggleSprite();
	}

	protected override void _OnLateUpdate()
	{
	}

	public void OnSelectionChange()
	{
	}

	public void ResetRects()
	{
		// Collapsed layout: row 1 is hidden and transparent, row 2 sits at -24, the group is 52
		// tall, and the blueprint group starts just below it.
		display_opened_time = 0f;
		display1CanvasGroup.alpha = 0f;
		displayToggleRectTrans1.gameObject.SetActive(value: false);
		display1PosY = 0f;
		display2PosY = -24f;
		displayGroupHeight = 52f;
		bpGroupPosY = displayGroupRectTrans.anchoredPosition.y - displayGroupHeight;
	}

	public void UpdateRects()
	{
		if (displayGroupExpand)
		{
			display_opened_time += Time.deltaTime;
		}
		else
		{
			display_opened_time = 0f;
		}
		// Alpha stays 0 for the first 0.1 s and reaches 1 at 0.3 s; for example, t = 0.2 gives
		// 0.5. Clicks are accepted only after 0.2 s.
		display1CanvasGroup.alpha = Mathf.Clamp01((display_opened_time - 0.1f) * 5f);
		display1CanvasGroup.interactable = display_opened_time > 0.2f;
		displayToggleRectTrans1.gameObject.SetActive(displayGroupExpand);
		// Halves the remaining distance on each update. Expanding from 0 goes to -12, then -18,
		// then -21, and so on toward -24.
		display1PosY = Mathf.Lerp(display1PosY, displayGroupExpand ? (-24) : 0, 0.5f);
		// Row 2 follows row 1 with a 28-unit gap when expanded and a 24-unit gap when collapsed.
		display2PosY = (displayGroupExpand ? (display1PosY - 28f) : (display1PosY - 24f));
		// Example: fully expanded, display2PosY is -52, so the height is 80; collapsed, it is 24 +
		// 28 = 52.
		displayGroupHeight = (0f - display2PosY) + 28f;
		bpGroupPosY = displayGroupRectTrans.anchoredPosition.y - displayGroupHeight;
	}

	public void UpdateIndexButtons()
	{
		DysonSphere viewDysonSphere = editor.selection.viewDysonSphere;
		if (viewDysonSphere == null)
		{
			return;
		}
		DysonSwarm swarm = viewDysonSphere.swarm;
		int orbitCursor = swarm.orbitCursor;
		SailOrbit[] orbits = swarm.orbits;
		List<int> selectedSwarmOrbitIds = editor.selection.selectedSwarmOrbitIds;
		for (int i = 0; i < orbitButtons.Length; i++)
		{
			if (!(orbitButtons[i] == null))
			{
				// A button is usable only when its orbit index is below orbitCursor and the slot's
				// id equals that index; empty or removed slots fail the id check.
				bool orbitValid = i + 1 < orbitCursor && orbits != null && orbits[i + 1].id == i + 1;
				orbitButtons[i].button.interactable = orbitValid;
				orbitButtons[i].highlighted = editor.selection.IsSwarmOrbitSelected(i + 1);
				// The hollow sprite marks an orbit that is not rendered in the mode used by the E
				// toggles, which pass true as the last IsRender argument.
				orbitButtonsImg[i].sprite = (editor.IsRender(i + 1, true, true) ? buttonDefaultSprite : buttonHollowSprite);
				if (orbitValid)
				{
					// Colour reflects whether the orbit is enabled; invalid buttons keep their
					// previous tint.
					orbitButtons[i].transitions[0].normalColor = (orbits[i + 1].enabled ? enableColor : disableColor);
				}
			}
		}
		orbitRmvText.text = "删除轨道".Translate();
		if (selectedSwarmOrbitIds.Count > 0)
		{
			// Share of the selection that is enabled. If all selected orbits are disabled, the
			// button becomes Restore. A mixed selection, such as 2 of 4 enabled (0.5), or one that
			// includes orbit 1 disables the button. Because the ratio is checked first, an
			// all-disabled selection that includes orbit 1 can still be restored.
			float enabledRatio = 0f;
			foreach (int orbitId in selectedSwarmOrbitIds)
			{
				if (swarm.OrbitEnabled(orbitId))
				{
					enabledRatio += 1f;
				}
			}
			enabledRatio /= (float)selectedSwarmOrbitIds.Count;
			if (enabledRatio == 0f)
			{
				orbitRmvButton.button.interactable = true;
				orbitRmvText.text = "恢复".Translate();
			}
			else if ((enabledRatio > 0f && enabledRatio < 1f) || selectedSwarmOrbitIds.Contains(1))
			{
				orbitRmvButton.button.interactable = false;
			}
			else
			{
				orbitRmvButton.button.interactable = true;
			}
		}
		else
		{
			orbitRmvButton.button.interactable = false;
		}
		orbitAddButton.button.interactable = !orbitFull;
	}

	public void OnSwarmOrbitButtonClick(int obj)
	{
		editor.selection.OnSwarmOrbitButtonClick(obj);
	}

	public void OnSwarmOrbitButtonRightClick(int obj)
	{
		// Right-click flips the E-mode render flag only for existing orbits; the sprites are
		// refreshed either way.
		if (editor.selection.viewDysonSphere.swarm.OrbitExist(obj))
		{
			editor.SwitchRenderState(obj, true, true);
		}
		UpdateDisplayToggleSprite();
	}

	public void OnSwarmOrbitAddClick(int obj)
	{
		// The selection is cleared before the add-orbit dialogue opens.
		editor.selection.ClearAllSelection();
		controlPanel.addSwarmOrbitDialogue._Open();
	}

	public void OnSwarmOrbitRemoveClick(int obj)
	{
		GameMain.UnlockFullscreenPauseOneFrame();
		DysonSphere viewDysonSphere = editor.selection.viewDysonSphere;
		if (viewDysonSphere != null)
		{
			bool anyRemoved = false;
			foreach (int orbitId in editor.selection.selectedSwarmOrbitIds)
			{
				// Ids that no longer exist in the swarm are skipped.
				if (viewDysonSphere.swarm.OrbitExist(orbitId))
				{
					// An orbit that still carries sails is only toggled between enabled and
					// disabled. An empty orbit is removed, and both of its render flags are set
					// back to shown.
					if (viewDysonSphere.swarm.SailCountOnOrbit(orbitId) > 0)
					{
						bool enable = viewDysonSphere.swarm.OrbitEnabled(orbitId);
						viewDysonSphere.swarm.SetOrbitEnable(orbitId, !enable);
					}
					else
					{
						viewDysonSphere.swarm.RemoveOrbit(orbitId);
						if (!editor.IsRender(orbitId, true, true))
						{
							editor.SwitchRenderState(orbitId, true, true);
						}
						if (!editor.IsRender(orbitId, true, false))
						{
							editor.SwitchRenderState(orbitId, true, false);
						}
					}
					// Only a real removal sets the flag; an enable toggle keeps the selection.
					if (!viewDysonSphere.swarm.OrbitExist(orbitId))
					{
						anyRemoved = true;
					}
				}
			}
			if (anyRemoved)
			{
				// Clearing runs after the loop has finished enumerating selectedSwarmOrbitIds, not
				// during it.
				editor.selection.ClearAllSelection();
			}
		}
	}

	public void OnCopyClick(int obj)
	{
		// Generates the code first, then copies it to the clipboard only when it is valid. The
		// copy-board check runs whether or not the copy succeeded.
		editor.GenerateBlueprintCode(EDysonBlueprintType.SwarmOrbits);
		if (editor.blueprint.isValid(EDysonBlueprintType.SwarmOrbits))
		{
			GUIUtility.systemCopyBuffer = editor.blueprint.dataString;
			UIMessageBox.Show("戴森球蓝图复制成功标题".Translate(), "戴森云蓝图复制成功描述".Translate(), "确定".Translate(), 0);
			VFAudio.Create("ui-click-1");
		}
		else
		{
			VFAudio.Create("ui-error");
		}
		editor.CheckCopyBoard();
	}

	private void OnPasteClick(int obj)
	{
		// The box's callback, ApplyBlueprint, is what actually applies the blueprint.
		UIMessageBox.Show("使用戴森球蓝图确认标题".Translate(), "粘贴戴森云蓝图代码描述".Translate(), "取消".Translate(), "确定".Translate(), 2, null, ApplyBlueprint);
	}

	public void ApplyBlueprint()
	{
		string systemCopyBuffer = GUIUtility.systemCopyBuffer;
		// An empty clipboard returns early and keeps the current selection; every other path ends
		// by clearing it.
		if (string.IsNullOrEmpty(systemCopyBuffer))
		{
			return;
		}
		DysonBlueprintData dysonBlueprintData = new DysonBlueprintData();
		// Parses the clipboard as a swarm-orbit blueprint against the viewed sphere and reports
		// the outcome as an error code.
		DysonBlueprintDataIOError error = dysonBlueprintData.FromBase64String(systemCopyBuffer, EDysonBlueprintType.SwarmOrbits, editor.selection.viewDysonSphere);
		switch (error)
		{
		case DysonBlueprintDataIOError.Success:
			VFAudio.Create("ui-click-1");
			OnBlueprintSuccess();
			break;
		// The two type-mismatch codes name the blueprint's own type in the message, set against
		// the swarm type this panel expects. All other failures show a generic error.
		case DysonBlueprintDataIOError.TypeMismatchLayers:
		case DysonBlueprintDataIOError.TypeMismatchSingleLayer:
		{
			string typeName = "";
			switch (error)
			{
			case DysonBlueprintDataIOError.TypeMismatchLayers:
				typeName = "戴森壳".Translate();
				break;
			case DysonBlueprintDataIOError.TypeMismatchSingleLayer:
				typeName = "戴森层级".Translate();
				break;
			}
			string message = string.Empty;
			message = string.Format("戴森球蓝图类型不匹配描述".Translate(), typeName, "戴森云".Translate());
			UIMessageBox.Show("戴森球蓝图类型不匹配标题".Translate(), message, "确定".Translate(), 3);
			VFAudio.Create("ui-error");
			break;
		}
		default:
			UIMessageBox.Show("戴森球蓝图错误标题".Translate(), "戴森球蓝图错误描述".Translate(), "确定".Translate(), 3);
			VFAudio.Create("ui-error");
			break;
		}
		editor.selection.ClearAllSelection();
	}

	public void OnBlueprintSuccess()
	{
	}

	public void UpdateDisplayToggleSprite()
	{
		DysonSwarm swarm = editor.selection.viewDysonSphere.swarm;
		// Fractions are recomputed only while orbits are selected; otherwise the last values are
		// kept for the click handlers.
		if (displayGroupExpand)
		{
			displayStateE1 = 0f;
			displayStateG1 = 0f;
			foreach (int selectedSwarmOrbitId in editor.selection.selectedSwarmOrbitIds)
			{
				if (swarm.OrbitExist(selectedSwarmOrbitId))
				{
					if (editor.IsRender(selectedSwarmOrbitId, true, true))
					{
						displayStateE1 += 1f;
					}
					if (editor.IsRender(selectedSwarmOrbitId, true, false))
					{
						displayStateG1 += 1f;
					}
				}
			}
			// The divisor includes selected ids that no longer exist. For example, 3 selected with
			// 2 rendered gives about 0.67, which shows the mixed sprite.
			displayStateE1 /= (float)editor.selection.selectedSwarmOrbitIds.Count;
			displayStateG1 /= (float)editor.selection.selectedSwarmOrbitIds.Count;
			if (displayStateG1 == 0f)
			{
				displayToggleImgG1.sprite = check_off_sprite;
			}
			else if (displayStateG1 > 0f && displayStateG1 < 1f)
			{
				displayToggleImgG1.sprite = check_mix_sprite;
			}
			else
			{
				displayToggleImgG1.sprite = check_on_sprite;
			}
			if (displayStateE1 == 0f)
			{
				displayToggleImgE1.sprite = check_off_sprite;
			}
			else if (displayStateE1 > 0f && displayStateE1 < 1f)
			{
				displayToggleImgE1.sprite = check_mix_sprite;
			}
			else
			{
				displayToggleImgE1.sprite = check_on_sprite;
			}
		}
		// A mask of -1 shows the on sprite and 0 shows off; any other value shows the mixed
		// sprite.
		if (editor.currentSphereEditorMaskS == -1)
		{
			displayToggleImgE2.sprite = check_on_sprite;
		}
		else if (editor.currentSphereEditorMaskS == 0)
		{
			displayToggleImgE2.sprite = check_off_sprite;
		}
		else
		{
			displayToggleImgE2.sprite = check_mix_sprite;
		}
		if (editor.currentSphereGameMaskS == -1)
		{
			displayToggleImgG2.sprite = check_on_sprite;
		}
		else if (editor.currentSphereGameMaskS == 0)
		{
			displayToggleImgG2.sprite = check_off_sprite;
		}
		else
		{
			displayToggleImgG2.sprite = check_mix_sprite;
		}
	}

	public void OnDisplayEButtonClick1(int obj)
	{
		// Below 1 means some orbits are hidden, so the click shows them all. Only when every orbit
		// is shown does the click switch each one, which hides them all. For example, at 0.5 the
		// first click shows all and a second click hides all.
		if (displayStateE1 < 1f)
		{
			foreach (int selectedSwarmOrbitId in editor.selection.selectedSwarmOrbitIds)
			{
				editor.SetDisplayTrue(selectedSwarmOrbitId, true, true);
			}
		}
		else
		{
			foreach (int orbitId in editor.selection.selectedSwarmOrbitIds)
			{
				editor.SwitchRenderState(orbitId, true, true);
			}
		}
		UpdateDisplayToggleSprite();
	}

	public void OnDisplayGButtonClick1(int obj)
	{
		if (displayStateG1 < 1f)
		{
			foreach (int selectedSwarmOrbitId in editor.selection.selectedSwarmOrbitIds)
			{
				editor.SetDisplayTrue(selectedSwarmOrbitId, true, false);
			}
		}
		else
		{
			foreach (int orbitId in editor.selection.selectedSwarmOrbitIds)
			{
				editor.SwitchRenderState(orbitId, true, false);
			}
		}
		UpdateDisplayToggleSprite();
	}

	public void OnDisplayEButtonClick2(int obj)
	{
		// Any mask other than -1, including a mixed one, becomes -1; -1 becomes 0. The G2 toggle
		// below works the same way.
		editor.currentSphereEditorMaskS = ((editor.currentSphereEditorMaskS != -1) ? (-1) : 0);
		UpdateDisplayToggleSprite();
	}

	public void OnDisplayGButtonClick2(int obj)
	{
		editor.currentSphereGameMaskS = ((editor.currentSphereGameMaskS != -1) ? (-1) : 0);
		UpdateDisplayToggleSprite();
	}
}
