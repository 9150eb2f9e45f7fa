/*
 * Shows a screen-space tip next to a belt being built from a station output slot, with a grid of
 * the station's storage items to pick from as that slot's filter. SetOutputEntity rebuilds the
 * icon grid when the entity or slot changes. _OnUpdate places the tip beside the world position,
 * handles cycling and number-key selection, and closes the tip when build mode ends.
 * SetFilterToEntity writes the selection back to the station slot. Index 0 of filterItems holds
 * item 0 as the empty choice, and opening and closing adjust a shared fast-transfer lock counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class UIBeltBuildTip : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		this.cam = GameCamera.main;
		this.history = GameMain.history;
		return true;
	}

	protected override void _OnFree()
	{
		this.cam = null;
		this.history = null;
	}

	protected override void _OnOpen()
	{
		// Paired with the decrement in _OnClose; the counter stays balanced only if each open is
		// matched by a close.
		VFInput.fastTransferLock++;
	}

	protected override void _OnClose()
	{
		this.outputEntityId = 0;
		this.outputSlotId = -1;
		this.desc = null;
		if (this.filterItems != null)
		{
			this.filterItems.Clear();
			// Keeps the empty entry so the list is not left empty between uses.
			this.filterItems.Add(0);
		}
		this.filterGroup.SetActive(false);
		this.selectedIndex = 0;
		this.position = Vector3.zero;
		VFInput.fastTransferLock--;
	}

	protected override void _OnUpdate()
	{
		// A zero position, as set on close, means there is no target: the top group is hidden and
		// selection handling is skipped.
		if (this.position.sqrMagnitude > 1f)
		{
			Vector3 v = this.cam.WorldToScreenPoint(this.position);
			bool flag = true;
			// Points behind the camera (z under 0.1) or more than 10 pixels off screen hide the
			// tip.
			if (v.z < 0.1f)
			{
				flag = false;
			}
			if (v.x < -10f || v.y < -10f || v.x > (float)(Screen.width + 10) || v.y > (float)(Screen.height + 10))
			{
				flag = false;
			}
			bool b = false;
			if (flag)
			{
				RectTransform rectTransform = this.transform.parent as RectTransform;
				Rect rect = rectTransform.rect;
				// Screen pixels are scaled into the parent rect so the anchored position matches
				// the UI's own size.
				v.x *= rect.width / (float)Screen.width;
				v.y *= rect.height / (float)Screen.height;
				// The tip sits 150 units right of the point unless it is within 375 of the right
				// edge, where it flips to the left; the filter panel flips with it.
				if (v.x > rect.width - 375f)
				{
					b = false;
				}
				else
				{
					b = true;
				}
				// The vertical offset pulls the tip toward 60% of the rect height. At height 1080,
				// a point at y 540 gives 540 + 30 = 570, and one at 1080 gives 1080 - 120 = 960.
				this.rectTrans.anchoredPosition = new Vector2((float)Mathf.RoundToInt(v.x + (float)(b ? 150 : -150)), (float)Mathf.RoundToInt(v.y - (v.y / rect.height - 0.6f) * 300f));
				if (this.filterItems != null && this.filterItems.Count > 1)
				{
					// The grid is at most 3 columns wide, with rows rounded up. Five entries give
					// 3 columns and 2 rows, for a size of 166 by 164.
					int num = this.filterItems.Count > 3 ? 3 : this.filterItems.Count;
					int num2 = (this.filterItems.Count - 1) / 3 + 1;
					this.filterTrans.sizeDelta = new Vector2((float)(50 * num + 16), (float)(50 * num2 + 64));
					// The panel's x is 25 plus 25 per column, on the same side as the tip; 3
					// columns give 100.
					this.filterTrans.anchoredPosition = new Vector2((float)(25 + 25 * num) * (b ? 1f : -1f), 0f);
				}
			}
			this.topGroup.SetActive(flag);
		}
		else
		{
			this.topGroup.SetActive(false);
			return;
		}
		if (!this.filterGroup.activeSelf || this.filterItems == null || this.filterItems.Count <= 1)
		{
			// With no grid to choose from, the selection is forced to the empty entry.
			this.selectedIndex = 0;
		}
		else
		{
			if (VFInput._switchRightSorter)
			{
				// The sorter keys cycle with wrap-around. With 4 entries, right from 3 goes to 0
				// and left from 0 goes to 3.
				this.selectedIndex++;
				if (this.selectedIndex >= this.filterItems.Count)
				{
					this.selectedIndex -= this.filterItems.Count;
				}
			}
			if (VFInput._switchLeftSorter)
			{
				this.selectedIndex--;
				if (this.selectedIndex < 0)
				{
					this.selectedIndex += this.filterItems.Count;
				}
			}
			// Keypad digits 0 to 6 jump to that entry if it exists; entry 0 always exists.
			if (Input.GetKeyDown(KeyCode.Keypad0))
			{
				this.selectedIndex = 0;
			}
			if (Input.GetKeyDown(KeyCode.Keypad1) && 1 < this.filterItems.Count)
			{
				this.selectedIndex = 1;
			}
			if (Input.GetKeyDown(KeyCode.Keypad2) && 2 < this.filterItems.Count)
			{
				this.selectedIndex = 2;
			}
			if (Input.GetKeyDown(KeyCode.Keypad3) && 3 < this.filterItems.Count)
			{
				this.selectedIndex = 3;
			}
			if (Input.GetKeyDown(KeyCode.Keypad4) && 4 < this.filterItems.Count)
			{
				this.selectedIndex = 4;
			}
			if (Input.GetKeyDown(KeyCode.Keypad5) && 5 < this.filterItems.Count)
			{
				this.selectedIndex = 5;
			}
			if (Input.GetKeyDown(KeyCode.Keypad6) && 6 < this.filterItems.Count)
			{
				this.selectedIndex = 6;
			}
		}
		// The highlight uses the same 3-column cell layout as the icons. Index 4 is column 1, row
		// 1, which is (63, -87).
		this.selectTrans.anchoredPosition = new Vector2((float)(this.selectedIndex % 3 * 50 + 13), (float)(this.selectedIndex / 3 * -50 - 37));
		this.selectImage.color = ((this.selectedIndex > 0) ? this.selectedFilterColor : this.noneFilterColor);
		// Leaving build-ready input closes the tip from inside its own update.
		if (!VFInput.readyToBuild)
		{
			this._Close();
		}
	}

	public void SetOutputEntity(int entityId, int slot)
	{
		// Rebuilds only when the entity or slot changes; repeated calls with the same pair do
		// nothing.
		if (this.outputEntityId != entityId || slot != this.outputSlotId)
		{
			this.outputEntityId = entityId;
			this.outputSlotId = slot;
			// The three lists are created together on first use and then reused; the image and
			// text lists stay index-aligned.
			if (this.filterItems == null)
			{
				this.filterItems = new List<int>();
				this.iconImages = new List<Image>();
				this.iconNumbers = new List<Text>();
			}
			this.filterItems.Clear();
			this.filterItems.Add(0);
			// An entity id of 0 or less, or a negative slot, clears the target and hides the grid.
			if (entityId <= 0)
			{
				this.outputSlotId = -1;
				this.filterGroup.SetActive(false);
				return;
			}
			if (this.outputSlotId < 0)
			{
				this.outputSlotId = -1;
				this.filterGroup.SetActive(false);
				return;
			}
			PlanetFactory factory = GameMain.mainPlayer.factory;
			if (factory != null)
			{
				EntityData entityData = factory.entityPool[entityId];
				// Only stations add entries, and vein collectors add none, which leaves just the
				// empty entry.
				if (entityData.stationId > 0)
				{
					StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
					Assert.NotNull(stationComponent);
					if (stationComponent != null && !stationComponent.isVeinCollector)
					{
						// Entry i+1 is storage i, so the slot's storageIdx is read and written as
						// a grid index with no offset.
						foreach (StationStore stationStore in stationComponent.storage)
						{
							this.filterItems.Add(stationStore.itemId);
						}
						if (stationComponent.isStellar && this.history.logisticShipWarpDrive)
						{
							// Item 1210 is added as an extra choice for stellar stations when
							// history.logisticShipWarpDrive is set.
							this.filterItems.Add(1210);
						}
						this.selectedIndex = 0;
						if (slot >= 0 && slot < stationComponent.slots.Length)
						{
							this.selectedIndex = stationComponent.slots[slot].storageIdx;
						}
						else
						{
							Assert.CannotBeReached();
						}
					}
				}
			}
			// Clamps a stored storageIdx that falls outside the list; for example, 7 with 5
			// entries becomes 4.
			if (this.selectedIndex < 0)
			{
				this.selectedIndex = 0;
			}
			else if (this.selectedIndex >= this.filterItems.Count)
			{
				this.selectedIndex = this.filterItems.Count - 1;
			}
			for (int i = 0; i < this.filterItems.Count; i++)
			{
				// Entries with no item prototype show no icon and a large centred '#i' label
				// instead of a small corner one; the label for entry 0 is always hidden.
				ItemProto itemProto = LDB.items.Select(this.filterItems[i]);
				Sprite sprite = (itemProto == null) ? null : itemProto.iconSprite;
				Image image = null;
				Text text = null;
				if (i < this.iconImages.Count)
				{
					image = this.iconImages[i];
					text = this.iconNumbers[i];
				}
				else
				{
					// Icons and labels are cloned from the prototypes under their parent only when
					// the pool is too short, and are kept for reuse.
					image = UnityEngine.Object.Instantiate<Image>(this.iconImageProto, this.iconImageProto.transform.parent);
					this.iconImages.Add(image);
					text = UnityEngine.Object.Instantiate<Text>(this.iconNumberProto, this.iconNumberProto.transform.parent);
					this.iconNumbers.Add(text);
				}
				image.gameObject.SetActive(true);
				image.enabled = (itemProto != null);
				image.sprite = sprite;
				image.rectTransform.anchoredPosition = new Vector2((float)(i % 3 * 50 + 13), (float)(i / 3 * -50 - 37));
				text.gameObject.SetActive(true);
				text.enabled = (i > 0);
				text.alignment = ((itemProto != null) ? TextAnchor.UpperRight : TextAnchor.MiddleCenter);
				text.fontSize = ((itemProto != null) ? 12 : 25);
				text.text = "#" + i;
				text.rectTransform.anchoredPosition = new Vector2((float)(i % 3 * 50 + 13), (float)(i / 3 * -50 - 37));
			}
			// Pooled widgets past the current count are hidden rather than destroyed.
			for (int j = this.filterItems.Count; j < this.iconImages.Count; j++)
			{
				this.iconImages[j].gameObject.SetActive(false);
			}
			for (int k = this.filterItems.Count; k < this.iconNumbers.Count; k++)
			{
				this.iconNumbers[k].gameObject.SetActive(false);
			}
			// The grid appears only when there is at least one choice besides the empty entry.
			this.filterGroup.SetActive(this.filterItems.Count > 1);
			int num = (this.filterItems.Count > 3) ? 3 : this.filterItems.Count;
			int num2 = (this.filterItems.Count - 1) / 3 + 1;
			this.filterTrans.sizeDelta = new Vector2((float)(50 * num + 16), (float)(50 * num2 + 64));
		}
	}

	public void SetFilterToEntity()
	{
		// Without a valid entity and slot there is nothing to write.
		if (this.outputEntityId <= 0)
		{
			return;
		}
		if (this.outputSlotId < 0)
		{
			return;
		}
		PlanetFactory factory = GameMain.mainPlayer.factory;
		if (factory != null)
		{
			EntityData entityData = factory.entityPool[this.outputEntityId];
			if (entityData.stationId > 0)
			{
				StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
				Assert.NotNull(stationComponent);
				if (stationComponent != null && this.outputSlotId < stationComponent.slots.Length)
				{
					// Vein collectors get storage index 1 whatever is selected.
					if (stationComponent.isVeinCollector)
					{
						stationComponent.slots[this.outputSlotId].storageIdx = 1;
						return;
					}
					// Writes the grid index straight into the slot, matching the layout built in
					// SetOutputEntity.
					stationComponent.slots[this.outputSlotId].storageIdx = this.selectedIndex;
				}
			}
		}
	}

	[SerializeField]
	public GameObject topGroup;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public GameObject filterGroup;

	[SerializeField]
	public RectTransform filterTrans;

	[SerializeField]
	public RectTransform selectTrans;

	[SerializeField]
	public Image selectImage;

	[SerializeField]
	public Text noneText;

	[SerializeField]
	public Image iconImageProto;

	[SerializeField]
	public Text iconNumberProto;

	[SerializeField]
	public Color noneFilterColor;

	[SerializeField]
	public Color selectedFilterColor;

	private Camera cam;

	private GameHistoryData history;

	public int selectedIndex;

	/// <summary>
	/// The world position the tip follows; zero hides it.
	/// </summary>
	public Vector3 position;

	public int outputEntityId;

	/// <summary>
	/// -1 means there is no slot.
	/// </summary>
	public int outputSlotId = -1;

	public PrefabDesc desc;

	private List<int> filterItems;

	private List<Image> iconImages;

	private List<Text> iconNumbers;
}
