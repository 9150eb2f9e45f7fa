/*
 * Drives the inspection panel for one spraycoater on the local planet's factory, showing its
 * additive tank, the cargo under its nozzle, power supply and a work-state line, and letting the
 * player move items by clicking. _OnOpen binds the factory, cargo traffic and player, and _OnClose
 * clears them along with every pointer flag. Each _OnUpdate first validates spraycoaterId against
 * traffic.spraycoaterPool, then applies any pending click to the belt or tank, and finally calls
 * RefreshSpraycoaterWindow. The pointer event handlers only set flags that _OnUpdate consumes, so
 * all transfers happen inside the update loop.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UISpraycoaterWindow : ManualBehaviour
{
	[SerializeField] public Color incColor0;
	[SerializeField] public Color incColor1;
	[SerializeField] public Color incColor2;
	[SerializeField] public Color incColor3;
	[SerializeField] public Image tankFillBgImage;
	[SerializeField] public Image tankFillOutlineImage;
	[SerializeField] public RectTransform tankFillRectMask;
	[SerializeField] public Image tankFillMaskImage;
	[SerializeField] public Image tankFillIconImage;
	[SerializeField] public Text tankCountText;
	[SerializeField] public UIButton tankBtn;
	[SerializeField] public Text incInfoText1;
	[SerializeField] public Text incInfoText2;
	[SerializeField] public Text incInfoText3;
	[SerializeField] public Image itemIconImage;
	[SerializeField] public Image inc1Image;
	[SerializeField] public Image inc2Image;
	[SerializeField] public Image inc3Image;
	[SerializeField] public Image[] speedArrows;
	[SerializeField] [Header("Power")] public Image powerIconImage;
	[SerializeField] public Text powerText;
	[SerializeField] public Text stateText;
	[SerializeField] public Color powerNormalColor;
	[SerializeField] public Color powerLowColor;
	[SerializeField] public Color powerNormalIconColor;
	[SerializeField] public Color powerLowIconColor;
	[SerializeField] public Color powerOffColor;
	[SerializeField] public Color idleColor;
	[SerializeField] public Color workNormalColor;
	[SerializeField] public Color workStoppedColor;
	[SerializeField] public Color marqueeOnColor;
	[SerializeField] public Color marqueeOffColor;
	public PlanetFactory factory;
	public CargoTraffic traffic;
	public Player player;
	private int _spraycoaterId;
	/// <summary>
	/// Assigning a new id triggers an immediate refresh, but assigning the current value again does
	/// nothing.
	/// </summary>
	public int spraycoaterId
	{
		get
		{
			return this._spraycoaterId;
		}
		set
		{
			if (this._spraycoaterId != value)
			{
				this._spraycoaterId = value;
				this.OnSpraycoaterChange();
			}
		}
	}
	protected override void _OnCreate()
	{
	}
	protected override void _OnDestroy()
	{
	}
	protected override bool _OnInit()
	{
		// Template whose character positions are overwritten in place each refresh: the power
		// figure at offset 8 and a three-wide percentage at offset 12.
		this.powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}
	protected override void _OnFree()
	{
	}
	protected override void _OnOpen()
	{
		// The window works only while a local planet with a factory exists; otherwise it closes
		// itself at once.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.traffic = this.factory.cargoTraffic;
			this.player = GameMain.mainPlayer;
			this.OnSpraycoaterChange();
		}
		else
		{
			base._Close();
			return;
		}
		// Moving the transform to last sibling makes Unity draw this panel above its sibling UI.
		base.transform.SetAsLastSibling();
	}
	protected override void _OnClose()
	{
		// Stops inspecting the entity only when the inspected entity's spraycoaterId is this
		// window's coater, so an inspection of some other object is left alone.
		if (this.spraycoaterId != 0 && this.factory != null)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0 && this.factory.entityPool[actionInspect.inspectId].spraycoaterId == this.spraycoaterId)
			{
				actionInspect.InspectNothing();
			}
		}
		this.spraycoaterId = 0;
		this.factory = null;
		this.traffic = null;
		this.player = null;
		// Every pointer flag is reset so that reopening the window cannot replay a press left over
		// from the last session.
		this.itemPointerPress = false;
		this.itemPointerPut = false;
		this.pointerPress = false;
		this.pointerPut = false;
		this.pointerIn = false;
		this.pointerInterval = 0;
	}
	/// <summary>
	/// Rewrites every widget from the given component, in four parts: the tank, the cargo icon,
	/// power, and the state text.
	/// </summary>
	private void RefreshSpraycoaterWindow(SpraycoaterComponent spraycoater)
	{
		if (spraycoater.incItemId != 0 && spraycoater.incCount > 0)
		{
			this.tankFillIconImage.enabled = true;
			ItemProto itemProto = LDB.items.Select(spraycoater.incItemId);
			this.tankFillIconImage.sprite = itemProto.iconSprite;
			// Tank fill is (incCount + extraIncCount) / incCapacity, clamped to 0..1. For example,
			// 1 unit in a capacity of 200 gives 0.005, which the next line raises to 0.01 so that
			// a nearly empty tank still shows an outline.
			float num = Mathf.Clamp01((float)(spraycoater.incCount + spraycoater.extraIncCount) / (float)spraycoater.incCapacity);
			this.tankFillOutlineImage.fillAmount = ((num > 0f && num < 0.01f) ? 0.01f : num);
			// The mask offset is -158 + ceil(159 × fill). A half-full tank gives -158 + 80 = -78.
			this.tankFillRectMask.anchoredPosition = new Vector2(0f, -158f + Mathf.Ceil(159f * num));
			this.tankCountText.text = Localization.Translate("增产剂储量提示") + " " + (spraycoater.incCount + spraycoater.extraIncCount);
			// Tables indexed by incAbility appear to hold tenths of a percent, since each value is
			// multiplied by 0.1 before being printed with one decimal.
			this.incInfoText1.text = Localization.Translate("喷涂增产效果") + ": " + (Cargo.incTable[spraycoater.incAbility] * 0.1f).ToString("0.0") + "%";
			this.incInfoText2.text = Localization.Translate("喷涂加速效果") + ": " + (Cargo.accTable[spraycoater.incAbility] * 0.1f).ToString("0.0") + "%";
			this.incInfoText3.text = Localization.Translate("额外电力消耗") + ": " + (Cargo.powerTable[spraycoater.incAbility] * 0.1f).ToString("0.0") + "%";
			this.tankBtn.tips.itemId = spraycoater.incItemId;
			// Ability 1, 2 and 4 select incColor1, incColor2 and incColor3; any other ability
			// keeps incColor0. The outline and texts use the same colour with four times its
			// alpha, while the mask image keeps the base alpha.
			Color color = this.incColor0;
			if (itemProto.Ability == 1)
			{
				color = this.incColor1;
			}
			if (itemProto.Ability == 2)
			{
				color = this.incColor2;
			}
			if (itemProto.Ability == 4)
			{
				color = this.incColor3;
			}
			this.tankFillOutlineImage.color = new Color(color.r, color.g, color.b, color.a * 4f);
			this.tankCountText.color = new Color(color.r, color.g, color.b, color.a * 4f);
			this.tankFillMaskImage.color = color;
			this.incInfoText1.color = new Color(color.r, color.g, color.b, color.a * 4f);
			this.incInfoText2.color = new Color(color.r, color.g, color.b, color.a * 4f);
			this.incInfoText3.color = new Color(color.r, color.g, color.b, color.a * 4f);
		}
		else
		{
			this.tankFillIconImage.enabled = false;
			this.tankFillOutlineImage.fillAmount = 0f;
			this.tankFillRectMask.anchoredPosition = new Vector3(0f, -158f);
			this.tankCountText.text = Localization.Translate("增产剂储量提示") + " 0";
			this.tankBtn.tips.itemId = 0;
			this.incInfoText1.text = Localization.Translate("喷涂增产效果") + ": 0.0%";
			this.incInfoText2.text = Localization.Translate("喷涂加速效果") + ": 0.0%";
			this.incInfoText3.text = Localization.Translate("额外电力消耗") + ": 0.0%";
			this.tankFillOutlineImage.color = new Color(this.incColor0.r, this.incColor0.g, this.incColor0.b, this.incColor0.a * 4f);
			this.tankCountText.color = new Color(this.incColor0.r, this.incColor0.g, this.incColor0.b, this.incColor0.a * 4f);
			this.tankFillMaskImage.color = this.incColor0;
			this.incInfoText1.color = new Color(this.incColor0.r, this.incColor0.g, this.incColor0.b, this.incColor0.a * 4f);
			this.incInfoText2.color = new Color(this.incColor0.r, this.incColor0.g, this.incColor0.b, this.incColor0.a * 4f);
			this.incInfoText3.color = new Color(this.incColor0.r, this.incColor0.g, this.incColor0.b, this.incColor0.a * 4f);
		}
		if (spraycoater.cargoBeltId > 0)
		{
			BeltComponent beltComponent = this.traffic.beltPool[spraycoater.cargoBeltId];
			CargoPath cargoPath = this.traffic.GetCargoPath(beltComponent.segPathId);
			if (cargoPath != null)
			{
				// The belt slot at segIndex + segPivotOffset is the position under the coater that
				// the icon reports.
				int num2 = beltComponent.segIndex + beltComponent.segPivotOffset;
				int num3 = -1;
				int num4 = -1;
				Cargo cargo;
				if (cargoPath.GetCargoAtIndex(num2, out cargo, out num3, out num4))
				{
					// Average inc per item is inc / stack, capped at 10 and used to index
					// fastIncArrowTable. Only a result of 1, 2 or 3 lights one of the inc images;
					// any other value hides all three.
					int num5 = (cargo.inc > 0 && cargo.stack > 0) ? (cargo.inc / cargo.stack) : 0;
					int num6 = Cargo.fastIncArrowTable[(num5 > 10) ? 10 : num5];
					this.inc1Image.enabled = (num6 == 1);
					this.inc2Image.enabled = (num6 == 2);
					this.inc3Image.enabled = (num6 == 3);
					this.itemIconImage.enabled = true;
					ItemProto itemProto2 = LDB.items.Select(cargo.item);
					this.itemIconImage.sprite = itemProto2.iconSprite;
				}
				else
				{
					this.itemIconImage.enabled = false;
					this.inc1Image.enabled = false;
					this.inc2Image.enabled = false;
					this.inc3Image.enabled = false;
				}
			}
			else
			{
				this.itemIconImage.enabled = false;
				this.inc1Image.enabled = false;
				this.inc2Image.enabled = false;
				this.inc3Image.enabled = false;
			}
		}
		else
		{
			this.itemIconImage.enabled = false;
			this.inc1Image.enabled = false;
			this.inc2Image.enabled = false;
			this.inc3Image.enabled = false;
		}
		PowerConsumerComponent powerConsumerComponent = this.factory.powerSystem.consumerPool[spraycoater.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.factory.powerSystem.netPool[networkId];
		// The served ratio falls back to 0 when the consumer has no network (id 0) or the network
		// slot is null, which makes that case count as unpowered below.
		float num7 = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		// Picks which arrow lights up from the time since start, wrapping over the arrow count.
		// With 5 arrows at time 2.3 this gives (int)(2.3 × 0.999 × 5) = 11, and 11 % 5 = 1.
		int num8 = (int)(GlobalObject.timeSinceStart * 0.999 * (double)this.speedArrows.Length) % this.speedArrows.Length;
		for (int i = 0; i < this.speedArrows.Length; i++)
		{
			// The moving arrow shows only when the tank is not empty, a cargo item is present, the
			// ratio exceeds 0.1 and sprayTime is below 10000; otherwise every arrow stays in the
			// off colour.
			this.speedArrows[i].color = ((i == num8 && spraycoater.incCount != 0 && spraycoater.cargoBeltItemId != 0 && (double)num7 > 0.1f && spraycoater.sprayTime < 10000) ? this.marqueeOnColor : this.marqueeOffColor);
		}
		// Displayed power is requiredEnergy × 60 × ratio. For example, 1000 at a ratio of 0.5
		// gives 30000.
		long num9 = (long)((double)powerConsumerComponent.requiredEnergy * 60.0 * (double)num7);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num9, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num7 * 100f), 1, ' ');
		// An exact ratio of 1 counts as normal; anything above 0.1 is shown as low power; at or
		// below 0.1 the template is replaced by the unpowered text and the icon is hidden.
		if (num7 == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIconImage.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (num7 > 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIconImage.color = this.powerLowIconColor;
			this.powerText.color = this.powerLowColor;
		}
		else
		{
			this.powerText.text = Localization.Translate("未供电");
			this.powerIconImage.color = Color.clear;
			this.powerText.color = this.powerOffColor;
		}
		// State messages are checked in priority order: a missing incBeltId, then a missing
		// cargoBeltId, then power. Each of these early returns ends the refresh.
		if (spraycoater.incBeltId == 0)
		{
			this.stateText.text = Localization.Translate("缺失增产剂输入");
			this.stateText.color = this.powerOffColor;
			return;
		}
		if (spraycoater.cargoBeltId == 0)
		{
			this.stateText.text = Localization.Translate("缺失增产剂输出");
			this.stateText.color = this.powerOffColor;
			return;
		}
		if (num7 == 1f)
		{
			// With full power, the coater is idle when sprayTime has reached 10000 or no cargo
			// item is recorded; otherwise it shows normal running.
			if (spraycoater.sprayTime >= 10000 || spraycoater.cargoBeltItemId == 0)
			{
				this.stateText.text = Localization.Translate("待机");
				this.stateText.color = this.idleColor;
				return;
			}
			this.stateText.text = Localization.Translate("正常运转");
			this.stateText.color = this.workNormalColor;
			return;
		}
		else
		{
			if (num7 > 0.1f)
			{
				this.stateText.text = Localization.Translate("电力不足");
				this.stateText.color = this.powerLowColor;
				return;
			}
			this.stateText.text = Localization.Translate("停止运转");
			this.stateText.color = this.powerOffColor;
			return;
		}
	}
	protected override void _OnUpdate()
	{
		if (this.spraycoaterId == 0 || this.factory == null)
		{
			base._Close();
			return;
		}
		SpraycoaterComponent spraycoaterComponent = this.traffic.spraycoaterPool[this.spraycoaterId];
		// If the pool slot at this id now holds a different id, the component is treated as gone
		// and the window closes.
		if (spraycoaterComponent.id != this.spraycoaterId)
		{
			base._Close();
			return;
		}
		// While the belt-item slot is held, the action chosen at press time runs on every update:
		// put one hand item onto the belt, or pick the item up from it.
		if (spraycoaterComponent.cargoBeltId > 0 && this.itemPointerPress)
		{
			BeltComponent beltComponent = this.traffic.beltPool[spraycoaterComponent.cargoBeltId];
			CargoPath cargoPath = this.traffic.GetCargoPath(beltComponent.segPathId);
			if (cargoPath != null)
			{
				if (this.itemPointerPut)
				{
					if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
					{
						// Per-item inc for the inserted cargo is inhandItemInc / inhandItemCount,
						// capped at 10. For example, 24 inc over 6 items gives 4.
						int num = (this.player.inhandItemInc > 0) ? (this.player.inhandItemInc / this.player.inhandItemCount) : 0;
						num = ((num > 10) ? 10 : num);
						// Insertion targets 20 slots before the coater's position, but never an
						// index below 4. A position of 30 gives 10, and 15 gives max(4, -5) = 4.
						int num2 = Mathf.Max(4, beltComponent.segIndex + beltComponent.segPivotOffset - 20);
						if (cargoPath.TryInsertItem(num2, this.player.inhandItemId, 1, (byte)num))
						{
							int num3;
							this.player.UseHandItems(1, out num3);
							if (this.player.inhandItemCount == 0)
							{
								this.player.SetHandItems(0, 0, 0);
							}
						}
					}
				}
				else
				{
					int num4 = beltComponent.segIndex + beltComponent.segPivotOffset;
					int num5 = -1;
					int num6 = -1;
					Cargo cargo;
					// Picks up only when the cargo under the coater matches cargoBeltItemId.
					// Afterwards that field is cleared in the pool so the coater no longer reports
					// a cargo item.
					if (cargoPath.GetCargoAtIndex(num4, out cargo, out num5, out num6) && cargo.item == spraycoaterComponent.cargoBeltItemId)
					{
						this.traffic.PickupBeltItems(this.player, spraycoaterComponent.cargoBeltId, false);
						this.traffic.spraycoaterPool[this.spraycoaterId].cargoBeltItemId = 0;
					}
				}
			}
		}
		// Throttle for the tank button. The counter stops at 4 and each transfer resets it to 0,
		// so holding the button repeats a transfer about every fourth update.
		if (this.pointerInterval <= 3)
		{
			this.pointerInterval++;
		}
		if (this.pointerIn && this.pointerPress && this.pointerInterval > 3)
		{
			if (this.pointerPut)
			{
				if (this.player.inhandItemId > 0 && this.player.inhandItemCount >= 1 && spraycoaterComponent.incCount + spraycoaterComponent.extraIncCount < spraycoaterComponent.incCapacity)
				{
					ModelProto modelProto = LDB.models.Select(this.factory.entityPool[spraycoaterComponent.entityId].modelIndex);
					PrefabDesc prefabDesc = modelProto.prefabDesc;
					bool flag = false;
					int num7 = 0;
					int num8 = 0;
					// Only item ids listed in the model's prefabDesc.incItemId can fill the tank.
					// The matching item's Ability and HpMax are recorded for the new fill.
					for (int i = 0; i < prefabDesc.incItemId.Length; i++)
					{
						if (this.player.inhandItemId == prefabDesc.incItemId[i])
						{
							ItemProto itemProto = LDB.items.Select(prefabDesc.incItemId[i]);
							num7 = itemProto.Ability;
							num8 = itemProto.HpMax;
							flag = true;
							break;
						}
					}
					// Filling is allowed only with the item already in the tank or into an empty
					// tank, and only while the combined count is below capacity, checked above.
					// One hand item adds HpMax to incCount, so the tank can end above capacity.
					if (flag && (this.player.inhandItemId == spraycoaterComponent.incItemId || spraycoaterComponent.incItemId == 0))
					{
						int num9;
						this.player.UseHandItems(1, out num9);
						num9 = ((num9 > 10) ? 10 : num9);
						this.traffic.spraycoaterPool[this.spraycoaterId].incCount += num8;
						// The extra count grows by HpMax × incTable[level] × 0.001, where level is
						// the out value from UseHandItems capped at 10.
						this.traffic.spraycoaterPool[this.spraycoaterId].extraIncCount += (int)((double)num8 * (Cargo.incTable[num9] * 0.001));
						// Item id, ability and incSprayTimes are only set when filling an empty
						// tank, so later fills keep the first item's values.
						if (spraycoaterComponent.incItemId == 0)
						{
							this.traffic.spraycoaterPool[this.spraycoaterId].incItemId = this.player.inhandItemId;
							this.traffic.spraycoaterPool[this.spraycoaterId].incAbility = num7;
							this.traffic.spraycoaterPool[this.spraycoaterId].incSprayTimes = num8;
						}
						if (this.player.inhandItemCount <= 0)
						{
							this.player.SetHandItems(0, 0, 0);
						}
						this.pointerInterval = 0;
					}
				}
			}
			else if ((this.player.inhandItemId == 0 || this.player.inhandItemId == spraycoaterComponent.incItemId) && spraycoaterComponent.incItemId > 0 && spraycoaterComponent.incCount > 0)
			{
				if (spraycoaterComponent.incCount >= spraycoaterComponent.incSprayTimes)
				{
					// Removes the extra count in proportion to the share being returned, rounded
					// to nearest. For example, extra 30, incCount 120 and incSprayTimes 60 give 30
					// / 120 × 60 + 0.5 = 15.5, which truncates to 15.
					int num10 = (int)((double)this.traffic.spraycoaterPool[this.spraycoaterId].extraIncCount / (double)this.traffic.spraycoaterPool[this.spraycoaterId].incCount * (double)this.traffic.spraycoaterPool[this.spraycoaterId].incSprayTimes + 0.5);
					this.player.SetHandItemId_Unsafe(this.traffic.spraycoaterPool[this.spraycoaterId].incItemId);
					this.player.AddHandItemCount_Unsafe(1);
					this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc);
					this.traffic.spraycoaterPool[this.spraycoaterId].incCount -= this.traffic.spraycoaterPool[this.spraycoaterId].incSprayTimes;
					this.traffic.spraycoaterPool[this.spraycoaterId].extraIncCount -= num10;
					// Once the count reaches exactly 0, the item, ability and extra count are
					// cleared so the tank can take a different additive.
					if (this.traffic.spraycoaterPool[this.spraycoaterId].incCount == 0)
					{
						this.traffic.spraycoaterPool[this.spraycoaterId].incItemId = 0;
						this.traffic.spraycoaterPool[this.spraycoaterId].incAbility = 0;
						this.traffic.spraycoaterPool[this.spraycoaterId].extraIncCount = 0;
					}
				}
				else
				{
					this.traffic.spraycoaterPool[this.spraycoaterId].incItemId = 0;
					this.traffic.spraycoaterPool[this.spraycoaterId].incAbility = 0;
					this.traffic.spraycoaterPool[this.spraycoaterId].incCount = 0;
					this.traffic.spraycoaterPool[this.spraycoaterId].extraIncCount = 0;
				}
				this.pointerInterval = 0;
			}
		}
		this.RefreshSpraycoaterWindow(spraycoaterComponent);
	}
	/// <summary>
	/// Does nothing while the window is inactive. When active, it closes the window for an id of 0,
	/// a missing factory or a stale pool slot, and otherwise refreshes.
	/// </summary>
	public void OnSpraycoaterChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.spraycoaterId == 0 || this.factory == null)
		{
			base._Close();
			return;
		}
		SpraycoaterComponent spraycoaterComponent = this.traffic.spraycoaterPool[this.spraycoaterId];
		if (spraycoaterComponent.id != this.spraycoaterId)
		{
			base._Close();
			return;
		}
		this.RefreshSpraycoaterWindow(spraycoaterComponent);
	}
	/// <summary>
	/// Put versus take for the belt slot is fixed at press time by whether the hand holds any
	/// items, and stays so until release.
	/// </summary>
	public void OnTakeBackItemPointerDown()
	{
		this.itemPointerPress = true;
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
		{
			this.itemPointerPut = true;
			return;
		}
		this.itemPointerPut = false;
	}
	public void OnTakeBackItemPointerUp()
	{
		this.itemPointerPress = false;
		this.itemPointerPut = false;
	}
	public void OnTakeBackPointerEnter()
	{
		this.pointerIn = true;
	}
	public void OnTakeBackPointerExit()
	{
		this.pointerIn = false;
	}
	public void OnTakeBackPointerDown()
	{
		this.pointerPress = true;
		// Shift or control forces take mode even while holding items.
		if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0 && !VFInput.shift && !VFInput.control)
		{
			this.pointerPut = true;
			return;
		}
		this.pointerPut = false;
	}
	public void OnTakeBackPointerUp()
	{
		this.pointerPress = false;
		this.pointerPut = false;
	}
	/// <summary>
	/// Losing focus clears the press and hover flags so that a press cannot stay latched while the
	/// window is unfocused; pointerInterval is left as it is.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (focus)
		{
			return;
		}
		this.itemPointerPress = false;
		this.itemPointerPut = false;
		this.pointerPress = false;
		this.pointerPut = false;
		this.pointerIn = false;
	}
	private StringBuilder powerServedSB;
	private bool itemPointerPress;
	private bool itemPointerPut;
	private bool pointerIn;
	private bool pointerPut;
	private bool pointerPress;
	/// <summary>
	/// Counts updates since the last tank transfer; _OnUpdate reads it as the repeat throttle.
	/// </summary>
	private int pointerInterval;
}
