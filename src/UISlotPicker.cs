/*
 * Shows a small screen-space picker over an output port of a station entity under the cursor, and
 * lets the user choose which storage index that port's slot uses. Determine raycasts from the
 * mouse and finds the nearest connected output port. It then opens the picker, calls
 * SetOutputEntity, and stores a world position three units above the port. SetOutputEntity
 * rebuilds filterItems (a leading 0 entry, then one entry per station storage) and lays out pooled
 * icon widgets. _OnUpdate projects the stored position onto the parent canvas each frame and
 * closes the picker when that point is off screen or unset. Clicking an icon stores selectedIndex
 * and writes it back to the station slot through SetFilterToEntity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISlotPicker : ManualBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		this.gameData = (base.data as GameData);
		this.cam = GameCamera.main;
		// Only the camera and history are cached here; localPlanet is read from gameData on every
		// call because it can change while the picker exists.
		this.history = this.gameData.history;
		return true;
	}

	protected override void _OnFree()
	{
		this.cam = null;
		this.history = null;
		this.gameData = null;
	}

	protected override void _OnRegEvent()
	{
		this.expandButton.onClick += this.OnExpandClick;
	}

	protected override void _OnUnregEvent()
	{
		this.expandButton.onClick -= this.OnExpandClick;
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
		// Brings the picker back to its empty state: one leading entry, selection 0, collapsed
		// 50x50 background, and a zero position that makes _OnUpdate treat the picker as unset.
		this.expand = false;
		this.itemGroup.SetActive(false);
		this.outputEntityId = 0;
		this.outputSlotId = -1;
		this.desc = null;
		if (this.filterItems != null)
		{
			this.filterItems.Clear();
			this.filterItems.Add(0);
		}
		this.selectedIndex = 0;
		this.position = Vector3.zero;
		this.bgTrans.sizeDelta = this.GetBGSize(this.filterItems.Count);
		this.isPointEnter = false;
	}

	protected override void _OnUpdate()
	{
		// A squared length of at most 1 counts as "no target". _OnClose zeroes position, so a
		// closed or cleared picker closes again here instead of drawing at the world origin.
		if (this.position.sqrMagnitude > 1f)
		{
			Vector3 screenPos = this.cam.WorldToScreenPoint(this.position);
			bool visible = true;
			// A depth below 0.1 means the port is behind or almost at the camera plane, so its
			// screen coordinates are not usable.
			if (screenPos.z < 0.1f)
			{
				visible = false;
			}
			// A 10-pixel margin lets the picker stay open while its anchor is just past the screen
			// edge.
			if (screenPos.x < -10f || screenPos.y < -10f || screenPos.x > (float)(Screen.width + 10) || screenPos.y > (float)(Screen.height + 10))
			{
				visible = false;
			}
			if (visible)
			{
				Rect rect = (base.transform.parent as RectTransform).rect;
				// Converts screen pixels into the parent rect's units. For example, with a
				// 1920-pixel-wide screen and a 1280-wide parent rect, x = 960 becomes 640.
				screenPos.x *= rect.width / (float)Screen.width;
				screenPos.y *= rect.height / (float)Screen.height;
				this.rectTrans.anchoredPosition = new Vector2(Mathf.Round(screenPos.x), Mathf.Round(screenPos.y));
				// The background eases toward its target size. The icons show only once the width
				// passes 150 (expanded width is 158, collapsed is 50), so they do not appear over
				// a background that is still growing.
				this.bgTrans.sizeDelta = Lerp.Tween(this.bgTrans.sizeDelta, this.GetBGSize(this.filterItems.Count), 20f);
				this.itemGroup.SetActive(this.bgTrans.sizeDelta.x > 150f && this.expand);
			}
			else
			{
				this._Close();
				return;
			}
		}
		else
		{
			this._Close();
			return;
		}
		// Both branches place the highlight the same way; only its colour shows whether the
		// leading "none" entry (index 0) or a real entry is selected.
		if (this.selectedIndex == 0)
		{
			this.selectTrans.anchoredPosition = this.GetItemPos(this.selectedIndex, this.filterItems.Count);
			this.selectImage.color = this.noneFilterColor;
		}
		else
		{
			this.selectTrans.anchoredPosition = this.GetItemPos(this.selectedIndex, this.filterItems.Count);
			this.selectImage.color = this.selectedFilterColor;
		}
		// This check runs after the position update, so leaving the build-ready input state closes
		// the picker on the same frame.
		if (!VFInput.readyToBuild)
		{
			this._Close();
		}
	}

	protected override void _OnLateUpdate()
	{
		// Collapses the picker when the left button is released away from it, when the right
		// button is released, or when E is pressed. The entity and slot target stay set.
		if (!this.isPointEnter && Input.GetMouseButtonUp(0))
		{
			this.expand = false;
		}
		if (Input.GetMouseButtonUp(1))
		{
			this.expand = false;
		}
		if (Input.GetKeyDown(KeyCode.E))
		{
			this.expand = false;
		}
	}

	/// <summary>
	/// Expanded size is 158 wide. The height is 108 for up to 4 entries (the leading entry plus at
	/// most 3 storages in one row) and 158 otherwise. For example, a station with 5 storages has 6
	/// entries, giving 158x158.
	/// </summary>
	private Vector2 GetBGSize(int itemCount)
	{
		if (this.expand)
		{
			return new Vector2(158f, (float)((itemCount <= 4) ? 108 : 158));
		}
		return new Vector2(50f, 50f);
	}

	/// <summary>
	/// Index 0 is the "none" cell. It sits at (55,45) beside a single row, or drops to (55,-5) once
	/// there are more than 3 entries. Other indices shift down by one. With more than 4 entries
	/// they fill a 3-column grid in 50-unit steps: with 7 entries, index 5 becomes 4, which is
	/// column 1, row 1, giving (5,45). Otherwise they form one row at y 45.
	/// </summary>
	private Vector2 GetItemPos(int idx, int itemCount)
	{
		if (idx == 0)
		{
			if (itemCount > 3)
			{
				return new Vector2(55f, -5f);
			}
			return new Vector2(55f, 45f);
		}
		else
		{
			idx--;
			if (itemCount > 4)
			{
				return new Vector2((float)(idx % 3 * 50 - 45), (float)(idx / 3 * -50 + 95));
			}
			return new Vector2((float)(idx * 50 - 45), 45f);
		}
	}

	public void SetOutputEntity(int entityId, int slot)
	{
		// The entry list and the three widget pools are created on the first call. The pools grow
		// together and stay the same length.
		if (this.filterItems == null)
		{
			this.filterItems = new List<int>();
			this.iconButtons = new List<UIButton>();
			this.iconImages = new List<Image>();
			this.iconNumbers = new List<Text>();
		}
		// With no local factory the target is cleared and the picker closes. The widgets are left
		// as they are.
		if (this.gameData.localPlanet == null || this.gameData.localPlanet.factory == null)
		{
			entityId = 0;
			slot = -1;
			this.outputEntityId = entityId;
			this.outputSlotId = slot;
			this.filterItems.Clear();
			this.filterItems.Add(0);
			this._Close();
			return;
		}
		// The list and widgets are rebuilt only when the entity or slot changes. A rebuild also
		// collapses the picker, so repeat calls for the same target change nothing.
		if (this.outputEntityId != entityId || slot != this.outputSlotId)
		{
			PlanetFactory factory = this.gameData.localPlanet.factory;
			this.outputEntityId = entityId;
			this.outputSlotId = slot;
			this.filterItems.Clear();
			this.filterItems.Add(0);
			// Both invalid cases leave just the leading entry and mark the slot as -1.
			if (entityId <= 0)
			{
				this.outputSlotId = -1;
				this._Close();
				return;
			}
			if (this.outputSlotId < 0)
			{
				this.outputSlotId = -1;
				this._Close();
				return;
			}
			if (factory != null)
			{
				EntityData entityData = factory.entityPool[entityId];
				if (entityData.stationId > 0)
				{
					StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
					Assert.NotNull(stationComponent);
					if (stationComponent != null)
					{
						StationStore[] storage = stationComponent.storage;
						for (int i = 0; i < storage.Length; i++)
						{
							// Storage i lands at filterItems[i + 1], so a slot's storageIdx can be
							// used directly as selectedIndex, and a storageIdx of 0 selects the
							// leading entry.
							this.filterItems.Add(storage[i].itemId);
						}
						if (stationComponent.isStellar && this.history.logisticShipWarpDrive)
						{
							// Item id 1210 is appended after the storages only for stellar
							// stations when history.logisticShipWarpDrive is set.
							this.filterItems.Add(1210);
						}
						this.selectedIndex = 0;
						if (slot >= 0 && slot < stationComponent.slots.Length)
						{
							this.selectedIndex = stationComponent.slots[slot].storageIdx;
						}
						else
						{
							// An out-of-range slot leaves selectedIndex at 0.
							Assert.CannotBeReached();
						}
					}
				}
			}
			// Clamps a stored storageIdx into the list. For example, a storageIdx of 7 with 6
			// entries becomes 5.
			if (this.selectedIndex < 0)
			{
				this.selectedIndex = 0;
			}
			else if (this.selectedIndex >= this.filterItems.Count)
			{
				this.selectedIndex = this.filterItems.Count - 1;
			}
			// Each entry reuses the pooled widgets at index j, or clones the button, image and
			// number prototypes under their parents. Cloned buttons are hooked to
			// OnIconButtonClick, which receives uibutton.data = j.
			for (int j = 0; j < this.filterItems.Count; j++)
			{
				ItemProto itemProto = LDB.items.Select(this.filterItems[j]);
				Sprite sprite = (itemProto == null) ? null : itemProto.iconSprite;
				UIButton uibutton = null;
				Image image = null;
				Text text = null;
				if (j < this.iconImages.Count)
				{
					uibutton = this.iconButtons[j];
					image = this.iconImages[j];
					text = this.iconNumbers[j];
				}
				else
				{
					uibutton = UnityEngine.Object.Instantiate<UIButton>(this.iconButtonProto, this.iconButtonProto.transform.parent);
					uibutton.onClick += this.OnIconButtonClick;
					this.iconButtons.Add(uibutton);
					image = UnityEngine.Object.Instantiate<Image>(this.iconImageProto, this.iconImageProto.transform.parent);
					this.iconImages.Add(image);
					text = UnityEngine.Object.Instantiate<Text>(this.iconNumberProto, this.iconNumberProto.transform.parent);
					this.iconNumbers.Add(text);
				}
				Vector2 itemPos = this.GetItemPos(j, this.filterItems.Count);
				uibutton.gameObject.SetActive(true);
				uibutton.data = j;
				(uibutton.transform as RectTransform).anchoredPosition = itemPos;
				image.gameObject.SetActive(true);
				image.enabled = (itemProto != null);
				image.sprite = sprite;
				image.rectTransform.anchoredPosition = itemPos;
				text.gameObject.SetActive(true);
				// The leading entry shows no "#j" label. When the item lookup returns null the
				// label is centred at size 25; otherwise it is a small corner number over the
				// icon.
				text.enabled = (j > 0);
				text.alignment = ((itemProto != null) ? TextAnchor.UpperRight : TextAnchor.MiddleCenter);
				text.fontSize = ((itemProto != null) ? 12 : 25);
				text.text = "#" + j;
				text.rectTransform.anchoredPosition = itemPos;
				if (j == 0)
				{
					this.noneText.rectTransform.anchoredPosition = itemPos;
				}
			}
			// Pooled widgets beyond the current entry count are hidden rather than destroyed, so a
			// later target with more storages can reuse them.
			for (int k = this.filterItems.Count; k < this.iconButtons.Count; k++)
			{
				this.iconButtons[k].gameObject.SetActive(false);
			}
			for (int l = this.filterItems.Count; l < this.iconImages.Count; l++)
			{
				this.iconImages[l].gameObject.SetActive(false);
			}
			for (int m = this.filterItems.Count; m < this.iconNumbers.Count; m++)
			{
				this.iconNumbers[m].gameObject.SetActive(false);
			}
			// A new target always starts collapsed, with the background reset at once instead of
			// tweened.
			this.expand = false;
			this.itemGroup.SetActive(false);
			this.bgTrans.sizeDelta = this.GetBGSize(this.filterItems.Count);
		}
	}

	/// <summary>
	/// Writes selectedIndex into the storageIdx of the current slot. It returns without changes
	/// when there is no entity, slot, planet, factory or station, or when the slot index is past
	/// the station's slot array.
	/// </summary>
	public void SetFilterToEntity()
	{
		if (this.outputEntityId <= 0)
		{
			return;
		}
		if (this.outputSlotId < 0)
		{
			return;
		}
		if (this.gameData.localPlanet == null)
		{
			return;
		}
		PlanetFactory factory = this.gameData.localPlanet.factory;
		if (factory != null)
		{
			EntityData entityData = factory.entityPool[this.outputEntityId];
			if (entityData.stationId > 0)
			{
				StationComponent stationComponent = factory.transport.stationPool[entityData.stationId];
				Assert.NotNull(stationComponent);
				if (stationComponent != null)
				{
					if (this.outputSlotId < stationComponent.slots.Length)
					{
						stationComponent.slots[this.outputSlotId].storageIdx = this.selectedIndex;
					}
				}
			}
		}
	}

	/// <summary>
	/// Collapsing hides the icons immediately. Showing them is left to _OnUpdate, which waits for
	/// the background to grow.
	/// </summary>
	public void OnExpandClick(int obj)
	{
		this.expand = !this.expand;
		if (!this.expand)
		{
			this.itemGroup.SetActive(false);
		}
	}

	/// <summary>
	/// The clicked index is clamped into the entry list, stored on the station, and the picker
	/// closes.
	/// </summary>
	public void OnIconButtonClick(int idx)
	{
		if (idx < 0)
		{
			idx = 0;
		}
		else if (idx >= this.filterItems.Count)
		{
			idx = this.filterItems.Count - 1;
		}
		this.selectedIndex = idx;
		this.SetFilterToEntity();
		this._Close();
	}

	public void Determine()
	{
		PlanetData localPlanet = this.gameData.localPlanet;
		if (!VFInput.readyToBuild || localPlanet == null)
		{
			this.SetOutputEntity(0, -1);
			this._Close();
			return;
		}
		Player mainPlayer = this.gameData.mainPlayer;
		PlayerController controller = mainPlayer.controller;
		// While an item is held, a non-zero build mode is active, or shift is down, the picker
		// closes but keeps its target, because SetOutputEntity is not called.
		if (mainPlayer.inhandItemId != 0 || (controller.cmd.type == ECommand.Build && controller.cmd.mode != 0) || VFInput.shift)
		{
			this._Close();
			return;
		}
		PlanetFactory factory = localPlanet.factory;
		// An open picker whose entity is more than 70 units from the camera is cleared.
		if (this.active && this.outputEntityId != 0 && (this.cam.transform.position - factory.entityPool[this.outputEntityId].pos).magnitude > 70f)
		{
			this.SetOutputEntity(0, -1);
			this._Close();
			return;
		}
		// Retargeting happens only while collapsed, so moving the mouse across the expanded icons
		// does not switch to another port.
		if (!this.expand)
		{
			bool found = false;
			// Over GUI, picking is still allowed when the pointer is on this picker itself.
			if (localPlanet != null && localPlanet.factoryLoaded && VFInput.readyToBuild && (!VFInput.onGUI || this.isPointEnter) && mainPlayer.inhandItemId == 0 && (controller.cmd.type != ECommand.Build || controller.cmd.mode == 0) && !VFInput.shift)
			{
				RaycastLogic raycastLogic = localPlanet.physics.raycastLogic;
				if (raycastLogic.castAllCount > 0)
				{
					RaycastData raycastData = raycastLogic.castAll[0];
					// Only the first raycast hit is considered, and it must be an entity within 60
					// units.
					if (raycastData.objType == EObjectType.Entity && raycastData.rch.dist < 60f)
					{
						int stationId = factory.entityPool[raycastData.objId].stationId;
						if (stationId > 0)
						{
							ModelProto modelProto = LDB.models.Select(factory.entityPool[raycastData.objId].modelIndex);
							if (modelProto != null)
							{
								PrefabDesc prefabDesc = modelProto.prefabDesc;
								if (prefabDesc.portPoses != null && prefabDesc.portPoses.Length != 0)
								{
									Vector3 pos = factory.entityPool[raycastData.objId].pos;
									Quaternion rot = factory.entityPool[raycastData.objId].rot;
									Pose[] portPoses = prefabDesc.portPoses;
									int slotIndex = -1;
									// The best port starts with an 80-unit ray limit. Each box hit
									// narrows the limit to its distance, so the closest port along
									// the mouse ray wins.
									float nearestDist = 80f;
									for (int i = 0; i < portPoses.Length; i++)
									{
										factory.ReadObjectConn(raycastData.objId, i, out bool isOutput, out int otherObjId, out int otherSlot);
										// Only output connections that lead to another object are
										// candidates.
										if (isOutput && otherObjId > 0)
										{
											Vector3 portPos = pos + rot * (prefabDesc.portPoses[i].position + new Vector3(0f, 2.4f, 0f));
											Vector3 portForward = rot * portPoses[i].forward;
											// The port must face along the hit surface's normal
											// (dot above 0.5) and lie within 40 degrees of the
											// horizontal direction from the entity to the camera.
											if (Vector3.Dot(portForward, raycastData.rch.normal) > 0.5 && Vector3.Angle(portForward, Maths.HorzVector(this.cam.transform.position - pos, pos.normalized)) < 40f)
											{
												Ray ray = this.cam.ScreenPointToRay(Input.mousePosition);
												// Tests the mouse ray against a box of (0.625, 2.5,
												// 0.2) placed at the port, lifted 2.4 units and
												// turned by the port's rotation.
												if (Phys.RayCastOBB(ray.origin, ray.direction, nearestDist, new Vector3(0.625f, 2.5f, 0.2f), portPos, rot * portPoses[i].rotation, out RCHCPU rchcpu))
												{
													slotIndex = i;
													nearestDist = rchcpu.dist;
												}
											}
										}
									}
									// Vein-collector models never open the picker, even when a
									// port matches.
									if (slotIndex >= 0 && stationId > 0 && !prefabDesc.isVeinCollector)
									{
										found = true;
										this._Open();
										this.SetOutputEntity(raycastData.objId, slotIndex);
									}
								}
							}
						}
					}
				}
			}
			// With no qualifying port, the target is cleared and the picker closes.
			if (!found)
			{
				this.SetOutputEntity(0, -1);
				this._Close();
			}
		}
		// While open, the anchor is recomputed every call as a point 3 units above the slot's port
		// in the entity's frame. A missing model or an out-of-range slot closes the picker
		// instead.
		if (this.active)
		{
			Vector3 pos2 = factory.entityPool[this.outputEntityId].pos;
			Quaternion rot2 = factory.entityPool[this.outputEntityId].rot;
			ModelProto modelProto2 = LDB.models.Select(factory.entityPool[this.outputEntityId].modelIndex);
			if (modelProto2 == null)
			{
				this._Close();
				return;
			}
			PrefabDesc prefabDesc2 = modelProto2.prefabDesc;
			if (prefabDesc2.portPoses == null || this.outputSlotId >= prefabDesc2.portPoses.Length)
			{
				this._Close();
				return;
			}
			this.position = pos2 + rot2 * (prefabDesc2.portPoses[this.outputSlotId].position + new Vector3(0f, 3f, 0f));
		}
	}

	public void OnPointerEnter(PointerEventData _eventData)
	{
		this.isPointEnter = true;
	}

	public void OnPointerExit(PointerEventData _eventData)
	{
		this.isPointEnter = false;
	}

	/// <summary>
	/// Hover state is dropped on focus loss, because a missed pointer-exit would otherwise stop the
	/// left-click collapse in _OnLateUpdate.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.isPointEnter = false;
		}
	}

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public RectTransform bgTrans;

	[SerializeField]
	public GameObject itemGroup;

	[SerializeField]
	public RectTransform selectTrans;

	[SerializeField]
	public Image selectImage;

	[SerializeField]
	public Text noneText;

	[SerializeField]
	public UIButton iconButtonProto;

	[SerializeField]
	public Image iconImageProto;

	[SerializeField]
	public Text iconNumberProto;

	[SerializeField]
	public UIButton expandButton;

	[SerializeField]
	public Color noneFilterColor;

	[SerializeField]
	public Color selectedFilterColor;

	private Camera cam;

	private GameData gameData;

	private GameHistoryData history;

	/// <summary>
	/// Index into filterItems, not an item id; 0 is the leading entry.
	/// </summary>
	public int selectedIndex;

	/// <summary>
	/// World-space anchor; a zero vector means no target.
	/// </summary>
	public Vector3 position;

	public int outputEntityId;

	/// <summary>
	/// -1 means no slot.
	/// </summary>
	public int outputSlotId = -1;

	public PrefabDesc desc;

	public bool expand;

	/// <summary>
	/// Entry 0 is always the 0 id; then come station storage item ids, and optionally 1210.
	/// </summary>
	private List<int> filterItems;

	/// <summary>
	/// The button, image and number pools are parallel: index j in each belongs to entry j.
	/// </summary>
	private List<UIButton> iconButtons;

	private List<Image> iconImages;

	private List<Text> iconNumbers;

	[HideInInspector]
	public bool isPointEnter;
}
