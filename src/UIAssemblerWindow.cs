/*
 * Shows and edits one assembler of the local planet's factory. The assembler id picks a slot in
 * the factory system's assembler pool, and nearly every handler first checks that the slot's id
 * still equals it before reading or writing. While open, a private StorageComponent mirrors the
 * assembler's served ingredients so the storage grid widget can show and edit them. Each update
 * copies assembler counts into the mirror, and the mirror's change event writes manual edits back.
 * The update loop also rebuilds the mirror when the recipe changes, resizes the window, and
 * redraws power, speed, progress and state. Factory, systems and player are cached on open and
 * cleared on close.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIAssemblerWindow : ManualBehaviour
{
	/// <summary>
	/// Setting the id refreshes the window at once. While the window is inactive that refresh
	/// returns early, and _OnOpen runs it again after caching the factory.
	/// </summary>
	public int assemblerId
	{
		get
		{
			return this._assemblerId;
		}
		set
		{
			this._assemblerId = value;
			this.OnAssemblerIdChange();
		}
	}

	protected override void _OnCreate()
	{
		// The two child grids are created and destroyed together with this window.
		this.playerInventory._Create();
		this.servingBox._Create();
	}

	protected override void _OnDestroy()
	{
		this.playerInventory._Destroy();
		this.servingBox._Destroy();
	}

	protected override bool _OnInit()
	{
		// Template of 16 characters that _OnUpdate overwrites in place: the power value from index
		// 8 and a three-digit percentage from index 12.
		this.powerServedSB = new StringBuilder("         W     %", 20);
		return true;
	}

	protected override void _OnFree()
	{
		// The serving box is closed before it is freed.
		this.servingBox._Close();
		this.servingBox._Free();
	}

	protected override void _OnRegEvent()
	{
		this.recipeButton.button.onClick.AddListener(new UnityAction(this.OnSelectRecipeClick));
		this.productButton0.button.onClick.AddListener(new UnityAction(this.OnProductIcon0Click));
		this.productButton1.button.onClick.AddListener(new UnityAction(this.OnProductIcon1Click));
		this.resetButton.button.onClick.AddListener(new UnityAction(this.OnRecipeResetClick));
		this.copyButton.button.onClick.AddListener(new UnityAction(this.OnCopyClick));
		this.pasteButton.button.onClick.AddListener(new UnityAction(this.OnPasteClick));
		this.alarmSwitchButton.onClick += this.OnAlarmSwitchButtonClick;
		this.servingBox.beforeManualChange += this.BeforeServingBoxManualChange;
		this.incSwitchButton.onClick.AddListener(new UnityAction(this.OnIncSwitchClick));
	}

	protected override void _OnUnregEvent()
	{
		// A new UnityAction over the same method and target compares equal to the one added in
		// _OnRegEvent, so RemoveListener finds it.
		this.recipeButton.button.onClick.RemoveListener(new UnityAction(this.OnSelectRecipeClick));
		this.productButton0.button.onClick.RemoveListener(new UnityAction(this.OnProductIcon0Click));
		this.productButton1.button.onClick.RemoveListener(new UnityAction(this.OnProductIcon1Click));
		this.resetButton.button.onClick.RemoveListener(new UnityAction(this.OnRecipeResetClick));
		this.copyButton.button.onClick.RemoveListener(new UnityAction(this.OnCopyClick));
		this.pasteButton.button.onClick.RemoveListener(new UnityAction(this.OnPasteClick));
		this.alarmSwitchButton.onClick -= this.OnAlarmSwitchButtonClick;
		this.servingBox.beforeManualChange -= this.BeforeServingBoxManualChange;
		this.incSwitchButton.onClick.RemoveListener(new UnityAction(this.OnIncSwitchClick));
	}

	protected override void _OnOpen()
	{
		// Without a local factory nothing is cached, and the first update closes the window
		// because factory is still null.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.factorySystem = this.factory.factorySystem;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			// 270 is the base height used whenever the player inventory is hidden.
			this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, 270f);
			if (this.player != null)
			{
				// Empties the player's hand so no held item carries over into manual transfers
				// here.
				this.player.SetHandItems(0, 0, 0);
				this.player.controller.actionInspect.onFastFillIn += this.OnPlayerInspectFastFillIn;
			}
			// The id may have been set while the window was inactive, so the refresh runs again
			// now that factory and systems are cached.
			this.OnAssemblerIdChange();
		}
		// Moves the window to the last sibling so it renders above its siblings.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (UIRecipePicker.isOpened)
		{
			UIRecipePicker.Close();
		}
		if (this.player != null)
		{
			this.player.controller.actionInspect.onFastFillIn -= this.OnPlayerInspectFastFillIn;
		}
		// If the player is inspecting the very entity this window shows, the inspection is dropped
		// along with the window.
		if (this.assemblerId != 0 && this.factory != null)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].assemblerId == this.assemblerId)
			{
				actionInspect.InspectNothing();
			}
		}
		this.playerInventory._Free();
		this.FreeServingBox();
		this.resetButton.button.interactable = false;
		this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, 270f);
		// Writes the backing field directly; the property setter would call OnAssemblerIdChange
		// and close again.
		this._assemblerId = 0;
		this.factory = null;
		this.factorySystem = null;
		this.powerSystem = null;
		this.player = null;
	}

	/// <summary>
	/// The player inventory is shown only while a recipe is set, because products and ingredients
	/// are moved against it.
	/// </summary>
	private void DeterminePlayerPackageVisible(int recipeId)
	{
		if (recipeId > 0)
		{
			this.OpenPlayerPackage();
			return;
		}
		this.ClosePlayerPackage();
	}

	private void OpenPlayerPackage()
	{
		if (!this.playerInventory.inited)
		{
			this.playerInventory._Init(this.player.package);
			this.playerInventory._Open();
			// Height grows 50 per inventory row from a base of 220; for example 3 rows give 3 * 50
			// + 220 = 370.
			this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, (float)(this.playerInventory.rowCount * 50 + 220));
		}
	}

	private void ClosePlayerPackage()
	{
		if (this.playerInventory.inited)
		{
			this.playerInventory._Free();
			this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, 270f);
		}
	}

	/// <summary>
	/// Validates the id, closing on 0, on a missing factory or on a pool slot whose id no longer
	/// matches. It then sets package visibility, closes any open recipe picker, titles the window
	/// from the entity's item proto, snaps the inc controls without lerp and rebuilds the serving
	/// box.
	/// </summary>
	private void OnAssemblerIdChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.assemblerId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			this._Close();
			return;
		}
		this.DeterminePlayerPackageVisible(ptr.recipeId);
		if (UIRecipePicker.isOpened)
		{
			UIRecipePicker.Close();
		}
		ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[ptr.entityId].protoId);
		this.titleText.text = itemProto.name;
		this.RefreshIncUIs(ref ptr, false);
		this.OnServingBoxChange();
	}

	/// <summary>
	/// Unsubscribes before freeing so the discarded mirror no longer writes into the assembler.
	/// Resetting servingBoxRecipeId to 0 means _OnUpdate sees a mismatch as soon as a recipe is
	/// set.
	/// </summary>
	private void FreeServingBox()
	{
		if (this.servingStorage != null)
		{
			this.servingStorage.onStorageChange -= this.OnManualServingContentChange;
			this.servingStorage.Free();
			this.servingStorage = null;
		}
		this.servingBox._Free();
		this.servingBoxRecipeId = 0;
	}

	/// <summary>
	/// Public entry point that performs the same validity checks as the handlers and skips
	/// assemblers with no recipe before copying assembler state into the mirror.
	/// </summary>
	public void SyncServingStorage()
	{
		if (!this.active)
		{
			return;
		}
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		if (ptr.recipeId == 0)
		{
			return;
		}
		this.SyncServingStorage(ref ptr);
	}

	/// <summary>
	/// Copies the assembler's served state into the mirror storage (assembler to UI), once per
	/// ingredient slot. It returns without change when there is no ingredient or no mirror.
	/// </summary>
	public void SyncServingStorage(ref AssemblerComponent assembler)
	{
		int num = assembler.served.Length;
		if (num <= 0 || this.servingStorage == null)
		{
			return;
		}
		// Slot capacity is requireCounts times 50 for smelting recipes and times 20 for others;
		// for example a requirement of 2 gives 100 or 40.
		int num2 = ((assembler.recipeType == ERecipeType.Smelt) ? 50 : 20);
		for (int i = 0; i < num; i++)
		{
			this.servingStorage.grids[i].filter = assembler.requires[i];
			this.servingStorage.grids[i].itemId = assembler.requires[i];
			this.servingStorage.grids[i].stackSize = assembler.requireCounts[i] * num2;
			this.servingStorage.grids[i].count = assembler.served[i];
			this.servingStorage.grids[i].inc = assembler.incServed[i];
		}
		// The same multiplier is passed to the grid as lackParam.
		this.servingBox.lackParam = num2;
		this.servingBox.OnStorageContentChanged();
	}

	/// <summary>
	/// Runs on the mirror's onStorageChange event and copies each slot's count and inc back into
	/// the assembler (UI to assembler). It writes through the pool index rather than ptr, which
	/// refers to the same slot.
	/// </summary>
	public void OnManualServingContentChange()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		if (ptr.recipeId == 0)
		{
			return;
		}
		int num = ptr.served.Length;
		if (num == 0)
		{
			return;
		}
		if (this.servingStorage == null)
		{
			return;
		}
		for (int i = 0; i < num; i++)
		{
			this.factorySystem.assemblerPool[this.assemblerId].served[i] = this.servingStorage.grids[i].count;
			this.factorySystem.assemblerPool[this.assemblerId].incServed[i] = this.servingStorage.grids[i].inc;
		}
	}

	/// <summary>
	/// Always discards the old mirror first, then builds a new one only for a valid assembler with
	/// a recipe and at least one ingredient. Otherwise the serving box stays freed.
	/// </summary>
	private void OnServingBoxChange()
	{
		this.FreeServingBox();
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		this.resetButton.button.interactable = false;
		if (ptr.recipeId > 0)
		{
			int num = ptr.served.Length;
			if (num > 0)
			{
				this.servingStorage = new StorageComponent(num);
				this.servingStorage.onStorageChange += this.OnManualServingContentChange;
				// The storage is filtered, and each slot's filter is set to its ingredient with
				// the same capacity formula as SyncServingStorage.
				this.servingStorage.type = EStorageType.Filtered;
				for (int i = 0; i < num; i++)
				{
					this.servingStorage.SetFilterDirect(i, ptr.requires[i], ptr.requireCounts[i] * ((ptr.recipeType == ERecipeType.Smelt) ? 50 : 20));
					this.servingStorage.grids[i].count = ptr.served[i];
					this.servingStorage.grids[i].inc = ptr.incServed[i];
				}
				// One grid column per ingredient.
				this.servingBox.colCount = num;
				this.servingBox._Init(this.servingStorage);
				this.servingBox._Open();
				this.servingBox.OnStorageContentChanged();
				// Records which recipe this mirror was built for so _OnUpdate can detect a recipe
				// change made by any other path.
				this.servingBoxRecipeId = ptr.recipeId;
			}
		}
	}

	protected override void _OnUpdate()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			this._Close();
			return;
		}
		// A recipe change made elsewhere is noticed here, and the inventory and serving box are
		// rebuilt to match it.
		if (ptr.recipeId != this.servingBoxRecipeId)
		{
			Debug.Log("serving box change");
			this.DeterminePlayerPackageVisible(ptr.recipeId);
			this.OnServingBoxChange();
		}
		this.playerInventory._Update();
		this.servingBox._Update();
		// lerp is true here, so colours and the switch thumb ease toward their targets over
		// successive updates.
		this.RefreshIncUIs(ref ptr, true);
		bool flag = this.factory.entityPool[ptr.entityId].warningId > 0;
		this.alarmSwitchButton.highlighted = flag;
		this.alarmSwitchText.text = (flag ? "警报开".Translate() : "警报关".Translate());
		this.pasteButton.gameObject.SetActive(BuildingParameters.clipboard.CanPasteToFactoryObject(ptr.entityId, this.factory));
		// Height is 50 per inventory row plus 220, or 270 without inventory, plus 40 while the inc
		// info group is shown; for example 3 rows with inc give 370 + 40 = 410.
		this.windowTrans.sizeDelta = new Vector2(this.windowTrans.sizeDelta.x, (float)((this.playerInventory.active ? (this.playerInventory.rowCount * 50 + 220) : 270) + (this.incInfoGroup.gameObject.activeSelf ? 40 : 0)));
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[ptr.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// The ratio is 0 when the consumer has no network (id 0 or less) or the network slot is
		// null.
		float num = ((powerNetwork == null || networkId <= 0) ? 0f : ((float)powerNetwork.consumerRatio));
		// Shown power is requiredEnergy * 60 scaled by the ratio; for example 1000 at ratio 0.5
		// gives 30000.
		long num2 = (long)((double)(powerConsumerComponent.requiredEnergy * 60L) * (double)num);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num2, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num * 100f), 1, ' ');
		// Exactly 1 uses the normal colours, above 0.1 the low colours, and 0.1 or below hides the
		// icon and shows the unpowered text instead of the numbers.
		if (num == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (num > 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerLowIconColor;
			this.powerText.color = this.powerLowColor;
		}
		else
		{
			this.powerText.text = "未供电".Translate();
			this.powerIcon.color = Color.clear;
			this.powerText.color = this.powerOffColor;
		}
		// With no recipe the recipe selection group is shown, product tips are cleared, and the
		// method returns before serving sync, speed and progress.
		if (ptr.recipeId == 0)
		{
			this.recipeGroup.gameObject.SetActive(true);
			this.produceGroup.gameObject.SetActive(false);
			this.stateText.text = "待机".Translate();
			this.stateText.color = this.idleColor;
			this.productButton0.tips.itemId = 0;
			this.productButton1.tips.itemId = 0;
			this.productButton0.tips.itemInc = 0;
			this.productButton1.tips.itemInc = 0;
			this.productButton0.tips.itemCount = 0;
			this.productButton1.tips.itemCount = 0;
			this.productButton0.tips.type = UIButton.ItemTipType.Item;
			this.productButton1.tips.type = UIButton.ItemTipType.Item;
			return;
		}
		this.recipeGroup.gameObject.SetActive(false);
		this.produceGroup.gameObject.SetActive(true);
		// With one product the second product's widgets are hidden and the speed and serving
		// groups sit 64 further left than with two products (80/160 versus 144/224), matching the
		// product group's width of 64 or 128.
		if (ptr.products.Length == 1)
		{
			ItemProto itemProto = LDB.items.Select(ptr.products[0]);
			this.productIcon0.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
			this.productCountText0.text = ptr.produced[0].ToString();
			this.productButton0.tips.itemId = ptr.products[0];
			this.productButton0.tips.itemInc = 0;
			this.productButton0.tips.itemCount = 0;
			this.productButton0.tips.type = UIButton.ItemTipType.Item;
			this.productButton0.tips.corner = 2;
			this.productButton0.tips.delay = 0.2f;
			this.productGroup.sizeDelta = new Vector2(64f, 64f);
			this.speedGroup.anchoredPosition = new Vector2(80f, this.speedGroup.anchoredPosition.y);
			this.servingGroup.anchoredPosition = new Vector2(160f, this.speedGroup.anchoredPosition.y);
			// A product button is clickable only while that product has a produced count above
			// zero.
			this.productButton0.button.interactable = ptr.produced[0] > 0;
			this.productProgress1.gameObject.SetActive(false);
			this.extraProductProgress1.gameObject.SetActive(false);
			this.productIcon1.gameObject.SetActive(false);
			this.productCountText1.gameObject.SetActive(false);
		}
		else if (ptr.products.Length > 1)
		{
			ItemProto itemProto2 = LDB.items.Select(ptr.products[0]);
			ItemProto itemProto3 = LDB.items.Select(ptr.products[1]);
			this.productIcon0.sprite = ((itemProto2 == null) ? null : itemProto2.iconSprite);
			this.productIcon1.sprite = ((itemProto3 == null) ? null : itemProto3.iconSprite);
			this.productButton0.tips.itemId = ptr.products[0];
			this.productButton0.tips.itemInc = 0;
			this.productButton0.tips.itemCount = 0;
			this.productButton0.tips.type = UIButton.ItemTipType.Item;
			this.productButton0.tips.corner = 2;
			this.productButton0.tips.delay = 0.2f;
			this.productButton1.tips.itemId = ptr.products[1];
			this.productButton1.tips.itemInc = 0;
			this.productButton1.tips.itemCount = 0;
			this.productButton1.tips.type = UIButton.ItemTipType.Item;
			this.productButton1.tips.corner = 2;
			this.productButton1.tips.delay = 0.2f;
			this.productCountText0.text = ptr.produced[0].ToString();
			this.productCountText1.text = ptr.produced[1].ToString();
			this.productGroup.sizeDelta = new Vector2(128f, 64f);
			this.speedGroup.anchoredPosition = new Vector2(144f, this.speedGroup.anchoredPosition.y);
			this.servingGroup.anchoredPosition = new Vector2(224f, this.speedGroup.anchoredPosition.y);
			this.productButton0.button.interactable = ptr.produced[0] > 0;
			this.productButton1.button.interactable = ptr.produced[1] > 0;
			this.productProgress1.gameObject.SetActive(true);
			this.extraProductProgress1.gameObject.SetActive(true);
			this.productIcon1.gameObject.SetActive(true);
			this.productCountText1.gameObject.SetActive(true);
		}
		// Refreshes the mirror from the assembler each frame so the grid follows consumption.
		this.SyncServingStorage(ref ptr);
		// The rate is 60 divided by timeSpend / 600000; for example timeSpend 1200000 gives 2 and
		// a base rate of 30.
		float num3 = (float)((double)ptr.timeSpend / 600000.0);
		float num4 = 60f / num3;
		// Effective factor is 0.0001 * speedOverride * power ratio; speedOverride 10000 at ratio 1
		// gives 1. It is forced to 0 when not replicating.
		float num5 = (float)(0.0001 * (double)ptr.speedOverride * (double)num);
		if (!ptr.replicating)
		{
			num5 = 0f;
		}
		// A factor below 1E-05 shows a rate of 0. Otherwise the factor is multiplied by 1 +
		// extraSpeed * 0.1 / speedOverride; extraSpeed 2500 with speedOverride 10000 gives 1.025.
		num4 *= ((num5 < 1E-05f) ? 0f : (num5 * (1f + (float)ptr.extraSpeed * 0.1f / (float)ptr.speedOverride)));
		this.speedText.text = num4.ToString("0.0") + "每分钟".Translate();
		// Both progress values are clamped to 0..1. Both product bars share one fill, and both
		// extra-product bars share the other.
		float num6 = Mathf.Clamp01((float)((double)ptr.time / (double)ptr.timeSpend));
		float num7 = Mathf.Clamp01((float)((double)ptr.extraTime / (double)ptr.extraTimeSpend));
		this.productProgress0.fillAmount = num6;
		this.productProgress1.fillAmount = num6;
		this.extraProductProgress0.fillAmount = num7;
		this.extraProductProgress1.fillAmount = num7;
		// Index of the lit arrow follows progress. The 0.999 keeps full progress on the last arrow
		// (1.0 with 4 arrows gives 3.996, index 3), and the modulo also keeps it in range. An
		// arrow is lit only while replicating with a ratio above 0.1.
		int num8 = (int)(num6 * 0.999f * (float)this.speedArrows.Length) % this.speedArrows.Length;
		for (int i = 0; i < this.speedArrows.Length; i++)
		{
			this.speedArrows[i].color = ((i == num8 && ptr.replicating && num > 0.1f) ? ((this.marqueeOnColor)) : ((this.marqueeOffColor)));
		}
		// While replicating, the state depends only on the power ratio, with the same thresholds
		// as the power display.
		if (ptr.replicating)
		{
			if (num == 1f)
			{
				this.stateText.text = "正常运转".Translate();
				this.stateText.color = this.workNormalColor;
				return;
			}
			if (num > 0.1f)
			{
				this.stateText.text = "电力不足".Translate();
				this.stateText.color = this.powerLowColor;
				return;
			}
			this.stateText.text = "停止运转".Translate();
			this.stateText.color = this.powerOffColor;
			return;
		}
		else
		{
			int i;
			// When not replicating, checks run in order: time reaching timeSpend, then any
			// ingredient whose served count is below its required count, then the power ratio.
			if (ptr.time >= ptr.timeSpend)
			{
				this.stateText.text = "产物堆积".Translate();
				this.stateText.color = this.workStoppedColor;
				return;
			}
			bool flag2 = false;
			for (i = 0; i < ptr.requireCounts.Length; i++)
			{
				if (ptr.served[i] < ptr.requireCounts[i])
				{
					flag2 = true;
					break;
				}
			}
			if (flag2)
			{
				this.stateText.text = "缺少原材料".Translate();
				this.stateText.color = this.workStoppedColor;
				return;
			}
			if (num == 1f)
			{
				this.stateText.text = "待机".Translate();
				this.stateText.color = this.idleColor;
				return;
			}
			if (num > 0.1f)
			{
				this.stateText.text = "电力不足".Translate();
				this.stateText.color = this.powerLowColor;
				return;
			}
			this.stateText.text = "停止运转".Translate();
			this.stateText.color = this.powerOffColor;
			return;
		}
	}

	/// <summary>
	/// Lays out the inc controls. When tech 1151 is unlocked the info group is shown and the
	/// inventory sits 40 lower (-220 instead of -180), matching the extra 40 of window height.
	/// Without lerp, colours and thumb position snap to their targets.
	/// </summary>
	public void RefreshIncUIs(ref AssemblerComponent assembler, bool lerp)
	{
		bool flag = GameMain.history.TechUnlocked(1151);
		this.playerInventoryGroup.anchoredPosition = new Vector2(0f, (float)(flag ? -220 : -180));
		if (flag)
		{
			// Extra-product mode means productive and not forced into acceleration; otherwise
			// acceleration figures are shown.
			bool flag2 = assembler.productive && !assembler.forceAccMode;
			Color color = (flag2 ? this.incButtonColor1 : this.incButtonColor2);
			Color color2 = (flag2 ? this.incTextColor1 : this.incTextColor2);
			// Extra products show extraSpeed * 10 / speed. Acceleration shows speedOverride * 100
			// / speed - 100, so speed 10000 with override 12500 gives +25.0 %.
			this.incEffectValueText.text = "+" + (flag2 ? ((double)assembler.extraSpeed * 10.0 / (double)assembler.speed) : ((double)assembler.speedOverride * 100.0 / (double)assembler.speed - 100.0)).ToString("0.0") + " %";
			// Second value is extraPowerRatio * 0.1; for example 300 shows +30.0 %.
			this.incEffectValueText2.text = "+" + ((double)assembler.extraPowerRatio * 0.1).ToString("0.0") + " %";
			this.incEffectTypeText.text = (flag2 ? "额外产出" : "加速生产").Translate();
			this.incEffectValueText.color = (lerp ? Color.Lerp(this.incEffectValueText.color, color2, 0.25f) : color2);
			this.incEffectTypeText.color = (lerp ? Color.Lerp(this.incEffectTypeText.color, color2, 0.25f) : color2);
			// Thumb targets x = -10 in extra-product mode and x = 10 otherwise. Lerp moves 30% of
			// the remaining distance per call and the colours 25%.
			Vector2 vector = new Vector2(flag2 ? (-10) : 10, 0f);
			this.incSwitchButtonImage.color = (lerp ? Color.Lerp(this.incSwitchButtonImage.color, color, 0.25f) : color);
			// The switch is placed at x 207 when Localization.isZHCN is set and at 250 otherwise.
			this.incSwitchButtonImage.rectTransform.anchoredPosition = (Localization.isZHCN ? new Vector2(207f, 0f) : new Vector2(250f, 0f));
			this.incSwitchButtonThumb.rectTransform.anchoredPosition = (lerp ? Vector2.Lerp(this.incSwitchButtonThumb.rectTransform.anchoredPosition, vector, 0.3f) : vector);
			// The switch responds only on productive assemblers, matching the guard in
			// OnIncSwitchClick.
			this.incSwitchButton.interactable = assembler.productive;
		}
		this.incInfoGroup.gameObject.SetActive(flag);
		this.transferTipText.alignment = (flag ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
	}

	private void OnPlayerInspectFastFillIn()
	{
		this.SyncServingStorage();
	}

	/// <summary>
	/// Pulls current assembler counts into the mirror just before a manual grid edit, so the edit
	/// starts from live values rather than those of the last frame.
	/// </summary>
	private void BeforeServingBoxManualChange()
	{
		this.SyncServingStorage();
	}

	/// <summary>
	/// Moves all of product 0 into the player's package, refusing while the player holds an item.
	/// num is the amount the package accepted; the produced count is then set to 0, and a pickup
	/// popup shows num when positive.
	/// </summary>
	private void OnProductIcon0Click()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		if (ptr.recipeId == 0)
		{
			return;
		}
		if (ptr.products.Length == 0)
		{
			return;
		}
		if (ptr.produced[0] <= 0)
		{
			return;
		}
		if (this.player.inhandItemId > 0)
		{
			UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
			return;
		}
		int num = this.player.TryAddItemToPackage(ptr.products[0], ptr.produced[0], 0, false, 0, false);
		this.factorySystem.assemblerPool[this.assemblerId].produced[0] = 0;
		if (num > 0)
		{
			UIItemup.Up(ptr.products[0], num);
		}
	}

	/// <summary>
	/// Same as OnProductIcon0Click for product 1, requiring at least two products.
	/// </summary>
	private void OnProductIcon1Click()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		if (ptr.recipeId == 0)
		{
			return;
		}
		if (ptr.products.Length < 2)
		{
			return;
		}
		if (ptr.produced[1] <= 0)
		{
			return;
		}
		if (this.player.inhandItemId > 0)
		{
			UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
			return;
		}
		int num = this.player.TryAddItemToPackage(ptr.products[1], ptr.produced[1], 0, false, 0, false);
		this.factorySystem.assemblerPool[this.assemblerId].produced[1] = 0;
		if (num > 0)
		{
			UIItemup.Up(ptr.products[1], num);
		}
	}

	/// <summary>
	/// Calls the factory system's take-back for this assembler with the player, then reads recipeId
	/// again after that call so the package and serving box match the resulting recipe.
	/// </summary>
	private void OnRecipeResetClick()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		if (this.factorySystem.assemblerPool[this.assemblerId].id != this.assemblerId)
		{
			return;
		}
		this.factorySystem.TakeBackItems_Assembler(this.player, this.assemblerId);
		this.DeterminePlayerPackageVisible(this.factorySystem.assemblerPool[this.assemblerId].recipeId);
		this.OnServingBoxChange();
	}

	/// <summary>
	/// Works as a toggle: when the picker is already open the click closes it. Otherwise the picker
	/// opens offset (-300, -135) from the window with the building prefab's assembler recipe type
	/// and returns its choice to OnRecipePickerReturn.
	/// </summary>
	private void OnSelectRecipeClick()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		if (this.factorySystem.assemblerPool[this.assemblerId].id != this.assemblerId)
		{
			return;
		}
		int entityId = this.factorySystem.assemblerPool[this.assemblerId].entityId;
		if (entityId != 0)
		{
			ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[entityId].protoId);
			if (itemProto != null)
			{
				ERecipeType assemblerRecipeType = itemProto.prefabDesc.assemblerRecipeType;
				if (UIRecipePicker.isOpened)
				{
					UIRecipePicker.Close();
					return;
				}
				UIRecipePicker.Popup(this.windowTrans.anchoredPosition + new Vector2(-300f, -135f), new Action<RecipeProto>(this.OnRecipePickerReturn), assemblerRecipeType);
			}
		}
	}

	/// <summary>
	/// A null recipe sets recipe 0. After SetRecipe the scenario is notified with the assembler's
	/// new recipe data, and the package and serving box are rebuilt for the new recipe.
	/// </summary>
	private void OnRecipePickerReturn(RecipeProto recipe)
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		if (this.factorySystem.assemblerPool[this.assemblerId].id != this.assemblerId)
		{
			return;
		}
		this.factorySystem.assemblerPool[this.assemblerId].SetRecipe((recipe != null) ? recipe.ID : 0, this.factory.entitySignPool);
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.NotifyOnAssemblerRecipePick(this.factory.index, this.factorySystem.assemblerPool[this.assemblerId].id, this.factorySystem.assemblerPool[this.assemblerId].recipeId, this.factorySystem.assemblerPool[this.assemblerId].requires, this.factorySystem.assemblerPool[this.assemblerId].requireCounts, this.factorySystem.assemblerPool[this.assemblerId].products, this.factorySystem.assemblerPool[this.assemblerId].productCounts);
		}
		this.DeterminePlayerPackageVisible(this.factorySystem.assemblerPool[this.assemblerId].recipeId);
		this.OnServingBoxChange();
		if (recipe != null)
		{
			GameMain.history.RegFeatureKey(1000109);
			GameMain.gameScenario.tutorialLogic.NotifyOnRecipeCopyTip();
		}
	}

	private void OnCopyClick()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		// Copying is allowed without a recipe, but the tutorial is notified only when one is set.
		this.factory.CopyBuildingSetting(ptr.entityId);
		if (ptr.recipeId > 0)
		{
			GameMain.gameScenario.tutorialLogic.NotifyOnRecipeCopyTip();
		}
	}

	private void OnPasteClick()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		// The paste button is only visible when _OnUpdate found the clipboard pasteable onto this
		// entity.
		this.factory.PasteBuildingSetting(ptr.entityId);
	}

	private void OnAlarmSwitchButtonClick(int obj)
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		if (ptr.id != this.assemblerId)
		{
			return;
		}
		// A warningId above 0 counts as the alarm being on, the same test _OnUpdate uses to
		// highlight the button.
		if (this.factory.entityPool[ptr.entityId].warningId > 0)
		{
			this.factory.DisableEntityWarning(ptr.entityId);
			return;
		}
		this.factory.EnableEntityWarning(ptr.entityId);
	}

	private void OnIncSwitchClick()
	{
		if (this.assemblerId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		ref AssemblerComponent ptr = ref this.factorySystem.assemblerPool[this.assemblerId];
		// Toggles forceAccMode only on productive assemblers.
		if (ptr.productive)
		{
			this.factorySystem.assemblerPool[this.assemblerId].forceAccMode = !ptr.forceAccMode;
		}
	}

	public RectTransform windowTrans;

	public Text titleText;

	public Image powerIcon;

	public Text powerText;

	public Text stateText;

	public Text transferTipText;

	public UIButton alarmSwitchButton;

	public Text alarmSwitchText;

	public UIStorageGrid playerInventory;

	public RectTransform playerInventoryGroup;

	public RectTransform recipeGroup;

	public RectTransform produceGroup;

	public UIButton recipeButton;

	public UIButton productButton0;

	public UIButton productButton1;

	public UIButton resetButton;

	public UIButton copyButton;

	public UIButton pasteButton;

	public Image productProgress0;

	public Image productProgress1;

	public Image extraProductProgress0;

	public Image extraProductProgress1;

	public Image productIcon0;

	public Image productIcon1;

	public Text productCountText0;

	public Text productCountText1;

	public RectTransform productGroup;

	public RectTransform speedGroup;

	public RectTransform servingGroup;

	public UIStorageGrid servingBox;

	public Image[] speedArrows;

	public Text speedText;

	[Header("Colors & Settings")]
	public Color powerNormalColor;

	public Color powerLowColor;

	public Color powerNormalIconColor;

	public Color powerLowIconColor;

	public Color powerOffColor;

	public Color idleColor;

	public Color workNormalColor;

	public Color workStoppedColor;

	public Color marqueeOnColor;

	public Color marqueeOffColor;

	[Header("Inc Settings")]
	public RectTransform incInfoGroup;

	public Text incEffectValueText;

	public Text incEffectValueText2;

	public Text incEffectTypeText;

	public Image incSwitchButtonImage;

	public Image incSwitchButtonThumb;

	public Button incSwitchButton;

	public Color incButtonColor1;

	public Color incButtonColor2;

	public Color incTextColor1;

	public Color incTextColor2;

	/// <summary>
	/// Backing field for assemblerId. 0 means no assembler, and _OnClose resets it to 0 without
	/// triggering a refresh.
	/// </summary>
	private int _assemblerId;

	/// <summary>
	/// Recipe id the current serving mirror was built for. It is 0 while no mirror exists.
	/// </summary>
	private int servingBoxRecipeId;

	/// <summary>
	/// factory, factorySystem, powerSystem and player are set in _OnOpen and nulled in _OnClose.
	/// Handlers treat a null factory as having nothing to act on.
	/// </summary>
	public PlanetFactory factory;

	public FactorySystem factorySystem;

	public PowerSystem powerSystem;

	public Player player;

	/// <summary>
	/// Mirror of the assembler's served ingredients shown by servingBox. It is owned by this window
	/// and released in FreeServingBox.
	/// </summary>
	private StorageComponent servingStorage;

	private StringBuilder powerServedSB;
}
