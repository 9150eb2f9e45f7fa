/*
 * Lays out one chip per armored bone in wrapping rows, places an add button after the last chip,
 * and hosts the bone inspector below them. RefreshBoneEntries rebuilds the entries array,
 * computing each chip's row and x position and the content height; while the group is open it
 * reruns whenever the armor's bone array changes. Each update recolors the chips, tracks their
 * visibility and hover, moves the selection highlight, and eases the group's height toward a
 * target set by expand and by whether the inspector is active. Selection changes are forwarded to
 * the inspector, and the hide-all, show-all and per-entry toggle handlers flip BoneArmor.hide and
 * notify the data change.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaBoneGroup : ManualBehaviour
{
	protected override void _OnCreate()
	{
		// Starting from the laid-out rect height gives the per-frame Lerp in _OnUpdate a real
		// value to ease from.
		this._height = this.rectTrans.sizeDelta.y;
		this.disableAllButtonTrans = this.disableAllButton.transform as RectTransform;
		this.enableAllButtonTrans = this.enableAllButton.transform as RectTransform;
		this.foldButtonTrans = this.foldButton.transform as RectTransform;
		this.expandButtonTrans = this.expandButton.transform as RectTransform;
		this.inspector._Create();
	}

	protected override void _OnDestroy()
	{
		this.inspector._Destroy();
	}

	protected override bool _OnInit()
	{
		this.mechaModel = this.mechaEditor.mechaArmorModel;
		this.boneModels = this.mechaModel.boneModels;
		this.boneArmors = this.mechaEditor.mechaArmor.boneArmors;
		// Entries are indexed by bone id, with the same length as boneArmors. A slot stays null
		// when its bone has no model or no armor, which is why every loop over entries checks for
		// null.
		this.entries = new UIMechaBoneEntry[this.boneArmors.Length];
		this.inspector._Init(this.data);
		return true;
	}

	protected override void _OnFree()
	{
		this.inspector._Free();
		for (int i = 0; i < this.entries.Length; i++)
		{
			if (this.entries[i] != null)
			{
				this.entries[i]._Destroy();
				this.entries[i] = null;
			}
		}
		this.entries = null;
		this.boneModels = null;
		this.boneArmors = null;
		this.mechaModel = null;
	}

	protected override void _OnRegEvent()
	{
		this.mechaEditor.selection.onArmorSelectionChange += this.OnSelectedBoneChange;
		this.addButton.onClick.AddListener(new UnityAction(this.OnAddButtonClick));
		this.disableAllButton.onClick.AddListener(new UnityAction(this.OnDisableAllButtonClick));
		this.enableAllButton.onClick.AddListener(new UnityAction(this.OnEnableAllButtonClick));
		this.foldButton.onClick.AddListener(new UnityAction(this.OnFoldButtonClick));
		this.expandButton.onClick.AddListener(new UnityAction(this.OnExpandButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.mechaEditor.selection.onArmorSelectionChange -= this.OnSelectedBoneChange;
		this.addButton.onClick.RemoveAllListeners();
		this.disableAllButton.onClick.RemoveAllListeners();
		this.enableAllButton.onClick.RemoveAllListeners();
		this.foldButton.onClick.RemoveAllListeners();
		this.expandButton.onClick.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		// Opening always starts expanded. RefreshBoneEntries must run before the height is
		// assigned, because it is what computes _contentHeight.
		this.expand = true;
		this.RefreshBoneEntries();
		this.height = this._contentHeight;
		// This is subscribed here and removed in _OnClose, so the chips are only rebuilt while the
		// group is open.
		this.mechaEditor.mechaArmor.onBoneArmorArrayChange += this.RefreshBoneEntries;
	}

	protected override void _OnClose()
	{
		this.mechaEditor.mechaArmor.onBoneArmorArrayChange -= this.RefreshBoneEntries;
		this.inspector._Close();
		for (int i = 0; i < this.entries.Length; i++)
		{
			if (this.entries[i] != null)
			{
				this.entries[i]._Close();
			}
		}
	}

	protected override void _OnUpdate()
	{
		// The add button shows only when some model slot has no armor, no brush is active, and the
		// group is fully expanded.
		this.addButtonTrans.gameObject.SetActive(this.addButtonActive && this.mechaEditor.brushMode == UIMechaEditor.EBrushMode.None && this.fullExpanded);
		this.inspector._Update();
		MechaEditorSelection selection = this.mechaEditor.selection;
		// flag: the selected bone has a chip; flag2: no brush is active; flag3: some chip is
		// hidden; flag4: some chip is visible.
		bool flag = false;
		bool flag2 = this.mechaEditor.brushMode == UIMechaEditor.EBrushMode.None;
		bool flag3 = false;
		bool flag4 = false;
		for (int i = 0; i < this.entries.Length; i++)
		{
			if (this.entries[i] != null)
			{
				int num = this.entries[i].boneId;
				Color thumbColor = this.boneModels[num].thumbColor;
				this.entries[i].SetColor(thumbColor, false);
				// The slot index i equals the entry's boneId, as set in RefreshBoneEntries, so
				// boneArmors[i] is this entry's armor.
				this.entries[i].visible = (this.boneArmors[i] != null && !this.boneArmors[i].hide);
				if (this.entries[i].visible)
				{
					flag4 = true;
				}
				else
				{
					flag3 = true;
				}
				if (selection.boneId == num)
				{
					flag = true;
					// The highlight frames the chip: it is offset by (-4, 3), grown by (7, 6), and
					// tinted with the chip's second image color at twice the alpha.
					this.selectBgImage.rectTransform.anchoredPosition = this.entries[i].rectTrans.anchoredPosition + new Vector2(-4f, 3f);
					this.selectBgImage.rectTransform.sizeDelta = this.entries[i].rectTrans.sizeDelta + new Vector2(7f, 6f);
					Color color = this.entries[i].images[1].color;
					color.a *= 2f;
					this.selectBgImage.color = color;
				}
				// Hover is written only while no brush is active and the pointer is over a label.
				// It is not cleared here when the pointer leaves.
				if (flag2 && this.entries[i].labelButton._isPointerEnter)
				{
					selection.hoverBoneId = num;
				}
			}
		}
		this.selectBgImage.gameObject.SetActive(flag);
		// A factor of 1 snaps the height at once. The 0.25 factor eases it while the inspector is
		// still non-interactable during its fade-in; for example, a height of 100 with a target of
		// 200 becomes 125 the next frame.
		float num2 = (this.inspector.canvasGroup.interactable ? 1f : 0.25f);
		// Expanded target: the content height, plus the inspector height and 2 when the inspector
		// is active. Folded target: 34, or the inspector height plus 36.
		this.height = Mathf.Lerp(this.height, this.expand ? (this.inspector.active ? ((float)this._contentHeight + this.inspector.height + 2f) : ((float)this._contentHeight)) : (this.inspector.active ? (this.inspector.height + 36f) : 34f), num2);
		// Because fullExpanded needs the height within 30 of the content height, chips reopen only
		// near the end of an expand, and they close on the first frame after folding.
		if (this.fullExpanded)
		{
			for (int j = 0; j < this.entries.Length; j++)
			{
				if (this.entries[j] != null)
				{
					this.entries[j]._Open();
				}
			}
		}
		else
		{
			this.selectBgImage.gameObject.SetActive(false);
			for (int k = 0; k < this.entries.Length; k++)
			{
				if (this.entries[k] != null)
				{
					this.entries[k]._Close();
				}
			}
		}
		this.UpdateTopButtons(flag3, flag4);
	}

	protected override void _OnLateUpdate()
	{
		this.inspector._LateUpdate();
	}

	private void UpdateTopButtons(bool hasDisable, bool hasEnable)
	{
		// Hide-all shows when any chip is visible and show-all when any is hidden. When both show,
		// hide-all moves from x -73 to x -143.
		this.disableAllButton.gameObject.SetActive(hasEnable);
		this.enableAllButton.gameObject.SetActive(hasDisable);
		this.foldButton.gameObject.SetActive(this.expand && this.fullExpanded);
		// The expand button appears only after the folded height has eased below 50 plus the
		// active inspector's height.
		this.expandButton.gameObject.SetActive(!this.expand && this.height < 50f + (this.inspector.active ? this.inspector.height : 0f));
		this.disableAllButtonTrans.anchoredPosition = (hasDisable ? new Vector2(-143f, -1f) : new Vector2(-73f, -1f));
	}

	public void RefreshBoneEntries()
	{
		this.mechaEditor.CalcDIYProperty();
		// num is the x cursor, starting at 20, and num2 is the row. flag records a model slot
		// without armor, and flag2 stays true only if no chip is laid out.
		int num = 20;
		int num2 = 0;
		bool flag = false;
		bool flag2 = true;
		for (int i = 0; i < this.boneArmors.Length; i++)
		{
			if (this.boneModels[i] != null && this.boneArmors[i] == null)
			{
				flag = true;
			}
			if (this.boneModels[i] != null && this.boneArmors[i] != null)
			{
				if (this.entries[i] == null)
				{
					UIMechaBoneEntry uimechaBoneEntry = UnityEngine.Object.Instantiate<UIMechaBoneEntry>(this.entryPrefab, this.entryPrefab.transform.parent);
					CommonUtils.SetTransformIdentity(uimechaBoneEntry);
					uimechaBoneEntry.boneId = i;
					uimechaBoneEntry._Create();
					uimechaBoneEntry._Init(this.data);
					this.entries[i] = uimechaBoneEntry;
				}
				this.entries[i].SetNameText(this.mechaModel.boneModels[i].boneName, (int)this.mechaModel.boneModels[i].subIdx, "");
				// A chip wraps when the chip plus its 8-pixel gap would reach 388. For example,
				// with the cursor at 300 and a width of 90, 398 ≥ 388, so the chip goes to the
				// next row at x 20 and the cursor becomes 118.
				if (num + this.entries[i].width + 8 >= 388)
				{
					num = 20;
					num2++;
				}
				this.entries[i].row = num2;
				this.entries[i].posx = num;
				num += this.entries[i].width + 8;
				if (this.fullExpanded)
				{
					this.entries[i]._Open();
				}
				flag2 = false;
			}
			else if (this.entries[i] != null)
			{
				this.entries[i]._Destroy();
				this.entries[i] = null;
			}
		}
		// If the cursor ends at or past 330, the add button gets its own next row.
		if (num >= 330)
		{
			num = 20;
			num2++;
		}
		if (flag2)
		{
			// With no chips, the add button sits at x 30 and its tip text is shown.
			num = 30;
		}
		this.addButtonActive = flag;
		// y is -25 per row minus 33, so row 1 gives -58.
		this.addButtonTrans.anchoredPosition = new Vector2((float)num, (float)(num2 * -25 - 33));
		this.addButtonTrans.gameObject.SetActive(flag);
		this.addButtonTip.gameObject.SetActive(flag2);
		this.addButtonTip.rectTransform.sizeDelta = new Vector2(this.addButtonTip.preferredWidth, 24f);
		if (flag2)
		{
			this._contentHeight = 68f;
			return;
		}
		// Content height is 25 per extra row plus 65, so two rows (num2 = 1) give 90.
		this._contentHeight = (float)(num2 * 25 + 65);
	}

	private void OnSelectedBoneChange()
	{
		// The inspector may replace the id with 0 when that bone has no model.
		this.inspector.SetSelectedBoneId(this.mechaEditor.selection.boneId);
		this.RefreshSelectionUI();
	}

	private void RefreshSelectionUI()
	{
		int boneId = this.mechaEditor.selection.boneId;
		// Bone id 0 means no selection, so the highlight is hidden.
		this.selectBgImage.gameObject.SetActive(boneId > 0);
		if (boneId > 0)
		{
			this.selectBgImage.rectTransform.anchoredPosition = this.entries[boneId].rectTrans.anchoredPosition + new Vector2(-4f, 3f);
			this.selectBgImage.rectTransform.sizeDelta = this.entries[boneId].rectTrans.sizeDelta + new Vector2(7f, 6f);
			Color color = this.entries[boneId].images[1].color;
			color.a *= 2f;
			this.selectBgImage.color = color;
		}
	}

	public void OnAddButtonClick()
	{
		this.mechaEditor.MarkUsedInHistory();
		// After MarkUsedInHistory, the editor enters CreateBone brush mode, in which a new bone is
		// placed.
		this.mechaEditor.SetBrushMode(UIMechaEditor.EBrushMode.CreateBone);
	}

	private void OnDisableAllButtonClick()
	{
		// Each non-null armor is hidden and notified one by one.
		for (int i = 0; i < this.boneArmors.Length; i++)
		{
			if (this.boneArmors[i] != null)
			{
				this.boneArmors[i].hide = true;
				this.boneArmors[i].NotifyDataChanged();
			}
		}
		// The inspector title is refreshed so its disabled marker matches the new hide state.
		if (this.inspector.active)
		{
			this.inspector.RefreshTitle();
		}
	}

	private void OnEnableAllButtonClick()
	{
		for (int i = 0; i < this.boneArmors.Length; i++)
		{
			if (this.boneArmors[i] != null)
			{
				this.boneArmors[i].hide = false;
				this.boneArmors[i].NotifyDataChanged();
			}
		}
		if (this.inspector.active)
		{
			this.inspector.RefreshTitle();
		}
	}

	private void OnFoldButtonClick()
	{
		this.expand = false;
	}

	private void OnExpandButtonClick()
	{
		this.expand = true;
	}

	public void OnEntryToggleClick(int boneId)
	{
		BoneArmor boneArmor = this.mechaEditor.mechaArmor.boneArmors[boneId];
		// The flag is toggled on the editor's live armor array, which is the same element that is
		// then notified.
		boneArmor.hide = !boneArmor.hide;
		this.mechaEditor.mechaArmor.boneArmors[boneId].NotifyDataChanged();
		if (this.inspector.active)
		{
			this.inspector.RefreshTitle();
		}
	}

	public void OnEntryClick(int boneId)
	{
		// Clicking the chip that is already selected clears the selection to 0.
		if (this.mechaEditor.selection.boneId == boneId)
		{
			this.mechaEditor.selection.boneId = 0;
			return;
		}
		this.mechaEditor.selection.boneId = boneId;
	}

	public UIMechaEditor mechaEditor;

	public RectTransform rectTrans;

	[SerializeField]
	public Button disableAllButton;

	[SerializeField]
	public Button enableAllButton;

	[SerializeField]
	public Button foldButton;

	[SerializeField]
	public Button expandButton;

	private RectTransform disableAllButtonTrans;

	private RectTransform enableAllButtonTrans;

	private RectTransform foldButtonTrans;

	private RectTransform expandButtonTrans;

	public Image selectBgImage;

	public UIMechaBoneInspector inspector;

	public RectTransform addButtonTrans;

	public Button addButton;

	public Text addButtonTip;

	public UIMechaBoneEntry entryPrefab;

	private bool addButtonActive = true;

	public bool expand = true;

	private UIMechaBoneEntry[] entries;

	private MechaArmorModel mechaModel;

	private BoneArmorModel[] boneModels;

	private BoneArmor[] boneArmors;

	private float _height;

	private float _contentHeight;

	private float _posY;

	/// <summary>
	/// The setter rounds to the nearest whole pixel; for example, 90.6 gives 91.
	/// </summary>
	public float height
	{
		get
		{
			return this._height;
		}
		set
		{
			this._height = value;
			this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, (float)((int)(this._height + 0.5f)));
		}
	}

	public float posY
	{
		get
		{
			return this._posY;
		}
		set
		{
			this._posY = value;
			this.rectTrans.anchoredPosition = new Vector2(0f, (float)((int)(this._posY + 0.5f)));
		}
	}

	/// <summary>
	/// True only when the group is expanded and has eased to within 30 of the content height.
	/// </summary>
	public bool fullExpanded
	{
		get
		{
			return this.expand && this.height > this._contentHeight - 30f;
		}
	}
}
