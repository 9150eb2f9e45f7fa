/*
 * Drives the UI for one storage slot of a logistics station. It shows the slot's item, count,
 * pending orders as bars, max-count slider, local and remote supply/demand state, and for orbital
 * collectors the collection rate. It also handles input: depositing the held item, taking items
 * out through the grid-split dialog, picking or clearing the slot item, cycling keep mode, and
 * changing logistics through small popups. Most changes go through
 * stationWindow.transport.SetStationStorage, while hand transfers and keep mode write
 * station.storage directly. The fields station and index choose the slot, insplit links a
 * right-click to the following mouse-up, and poppedRemote tells the option buttons whether to
 * change local or remote logic.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIStationStorage : ManualBehaviour
{
    /// <summary>
    /// Provides the factory, whose entityPool gives the station's prototype id, and the transport
    /// that applies slot changes.
    /// </summary>
    public UIStationWindow stationWindow;
    
	/// <summary>
	/// The slot shown is station.storage[index]; when index is past the end, RefreshValues falls
	/// back to a default, empty store.
	/// </summary>
	public StationComponent station;
	public int index;
	
    [SerializeField]
    public UIButton selectItemButton;
    [SerializeField]
    public UIButton itemButton;
    [SerializeField]
    public UIButton takeBackButton;
    [SerializeField]
    public UIButton keepModeButton;
	[SerializeField]
	public Image itemImage;
	[SerializeField]
	public Text countValueText;
	[SerializeField]
	public Text orderLabelText;
	[SerializeField]
	public Text orderValueText;
	[SerializeField]
	public Text maxValueText;
	[SerializeField]
	public Image countBar;
	[SerializeField]
	public Image orderBar;
	[SerializeField]
	public Slider maxSlider;
	[SerializeField]
	public Button localSdButton;
	[SerializeField]
	public Button remoteSdButton;
	[SerializeField]
	public Image localSdImage;
	[SerializeField]
	public Image remoteSdImage;
	[SerializeField]
	public Text localSdText;
	[SerializeField]
	public Text remoteSdText;
	[SerializeField]
	public RectTransform popupBoxRect;
	[SerializeField]
	public RectTransform collectionPopupRect;
	[SerializeField]
	public Button optionButton0;
	[SerializeField]
	public Button optionButton1;
	[SerializeField]
	public Button optionButton2;
	[SerializeField]
	public Image optionImage0;
	[SerializeField]
	public Image optionImage1;
	[SerializeField]
	public Image optionImage2;
	[SerializeField]
	public Text optionText0;
	[SerializeField]
	public Text optionText1;
	[SerializeField]
	public Text optionText2;
	[SerializeField]
	public Text speedText;
	[SerializeField]
	public Image leftBar;
	[SerializeField]
	public GameObject[] itemRelatedGos;
	[SerializeField]
	public GameObject[] emptyRelatedGos;
	[SerializeField]
	public Image[] itemIncs;
	[SerializeField]
	[Header("Colors & Settings")]
	public Color supplyColor = default;
	[SerializeField]
	public Color demandColor = default;
	[SerializeField]
	public Color noneSpColor = default;
	[SerializeField]
	public Color noneItemColor = default;
	[SerializeField]
	public Color orderInColor = default;
	[SerializeField]
	public Color orderOutColor = default;
	[SerializeField]
	public Color orderInTextColor = default;
	[SerializeField]
	public Color orderOutTextColor = default;
	[SerializeField]
	public Color orderNoneTextColor = default;

	/// <summary>
	/// Set by OnIconEnter and OnIconExit; _OnUpdate shows the take-back button only while this is
	/// true.
	/// </summary>
	private bool pointerInIcon = false;
	/// <summary>
	/// Records which button opened the popup, so the option handlers write the choice into
	/// remoteLogic (true) or localLogic (false).
	/// </summary>
	private bool poppedRemote = false;
    /// <summary>
    /// True from a right-click that opened the grid split on this slot until OnItemIconMouseUp,
    /// close or focus loss consumes it; without it, a mouse-up elsewhere could pull items from this
    /// slot.
    /// </summary>
    private bool insplit = false;

    protected override void _OnOpen()
    {
        // Refreshing before subscribing means the first frame already shows current values.
        this.RefreshValues();
        // UIButton exposes a C# event taking an int, so it uses +=, while the Unity Button and
        // Slider events use AddListener.
        this.selectItemButton.onClick += this.OnSelectItemButtonClick;
        this.takeBackButton.onClick += this.OnTakeBackButtonClick;
        this.keepModeButton.onClick += this.OnKeepModeButtonClick;
        this.maxSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnMaxSliderValueChange));
        this.localSdButton.onClick.AddListener(new UnityAction(this.OnLocalSdButtonClick));
        this.remoteSdButton.onClick.AddListener(new UnityAction(this.OnRemoteSdButtonClick));
        this.optionButton0.onClick.AddListener(new UnityAction(this.OnOptionButton0Click));
        this.optionButton1.onClick.AddListener(new UnityAction(this.OnOptionButton1Click));
        this.optionButton2.onClick.AddListener(new UnityAction(this.OnOptionButton2Click));
    }

    protected override void _OnClose()
    {
        this.selectItemButton.onClick -= this.OnSelectItemButtonClick;
        this.takeBackButton.onClick -= this.OnTakeBackButtonClick;
        this.keepModeButton.onClick -= this.OnKeepModeButtonClick;
        // A new UnityAction built from the same target and method compares equal, so this removes
        // the listener added in _OnOpen.
        this.maxSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnMaxSliderValueChange));
        this.localSdButton.onClick.RemoveListener(new UnityAction(this.OnLocalSdButtonClick));
        this.remoteSdButton.onClick.RemoveListener(new UnityAction(this.OnRemoteSdButtonClick));
        this.optionButton0.onClick.RemoveListener(new UnityAction(this.OnOptionButton0Click));
        this.optionButton1.onClick.RemoveListener(new UnityAction(this.OnOptionButton1Click));
        this.optionButton2.onClick.RemoveListener(new UnityAction(this.OnOptionButton2Click));
        
        // Clearing insplit before closing the split stops a pending split from turning into a hand
        // transfer after the window is gone.
        this.insplit = false;
        if (UIRoot.instance != null)
        {
            UIRoot.instance.uiGame.CloseGridSplit();
        }
        // Resets hover state and hides both popups, so reopening starts with nothing open.
        this.OnIconExit();
        this.ClosePopMenu();
    }

    protected override void _OnUpdate()
    {
        // Values are redrawn every frame, so changes made by the simulation or other windows
        // appear without explicit notification.
        RefreshValues();

        // Both collector kinds hide the take-back button even while hovered.
        this.takeBackButton.gameObject.SetActive(this.pointerInIcon && !this.station.isCollector && !this.station.isVeinCollector);

        // Enter confirms an open split started here, the same as releasing the mouse; null is safe
        // to pass because OnItemIconMouseUp never reads its argument.
        if (UIRoot.instance.uiGame.gridSplit.active && this.insplit)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnItemIconMouseUp(null);
            }
        }
    }

	public void ClosePopMenu()
	{
		this.popupBoxRect.gameObject.SetActive(false);
		this.collectionPopupRect.gameObject.SetActive(false);
    }

    public int GetAdditionStorage()
    {
        // Returns the tech-history bonus capacity added to the prototype's station capacity.
        if(this.station == null)
        {
            return 0;
        }

        int addStorage = 0;
        // Checks run in order, so a station flagged as a collector gets the local bonus even if it
        // is also stellar; only non-collector stellar stations get the remote bonus.
        if(this.station.isCollector)
        {
            addStorage = GameMain.history.localStationExtraStorage;
        }
        else if (this.station.isVeinCollector)
        {
            addStorage = GameMain.history.localStationExtraStorage;
        }
        else if (this.station.isStellar)
        {
            addStorage = GameMain.history.remoteStationExtraStorage;
        }
        else
        {
            addStorage = GameMain.history.localStationExtraStorage;
        }

        return addStorage;
    }

	private void RefreshValues()
	{
        StationStore sp = default(StationStore);
		if (this.station != null && this.index < this.station.storage.Length)
		{
			sp = this.station.storage[this.index];
		}	

        ItemProto itemProto = LDB.items.Select((int)sp.itemId);
        ItemProto stationProto = LDB.items.Select((int)this.stationWindow.factory.entityPool[this.station.entityId].protoId);

        // An empty slot or an unknown station prototype hides item widgets, popups and keep mode,
        // then returns before the bar math, so max is never used as a divisor here.
        if(itemProto == null || stationProto == null)
        {
            OnIconExit();
            foreach (GameObject go in this.itemRelatedGos)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in this.emptyRelatedGos)
            {
                go.SetActive(true);
            }
            this.remoteSdButton.gameObject.SetActive(false);
            this.popupBoxRect.gameObject.SetActive(false);
            this.leftBar.color = this.noneSpColor;
            this.keepModeButton.gameObject.SetActive(false);
            return;
        }

        // Keep mode is offered only with sandbox tools; it is highlighted for either nonzero mode
        // (1 or 2).
        this.keepModeButton.gameObject.SetActive(GameMain.sandboxToolsEnabled);
        this.keepModeButton.highlighted = sp.keepMode > 0;

        foreach(GameObject go in this.emptyRelatedGos)
        {
            go.SetActive(false);
        }

        this.itemButton.tips.itemId = sp.itemId;
        this.itemButton.tips.itemInc = sp.inc;
        this.itemButton.tips.itemCount = sp.count;
        this.itemButton.tips.type = UIButton.ItemTipType.Item;
        this.itemImage.sprite = itemProto.iconSprite;

        // Average proliferation per item, inc / count, is 0 when either is not positive and is
        // capped at 10 to index fastIncArrowTable; e.g. count 50 and inc 100 give 2. Only table
        // values 1 to 3 light an arrow icon.
        int num2 = ((sp.count <= 0) || (sp.inc <= 0)) ? 0 : (sp.inc / sp.count);
        int num3 = Cargo.fastIncArrowTable[(num2 > 10) ? 10 : num2];
        this.itemIncs[0].enabled = (num3 == 1);
        this.itemIncs[1].enabled = (num3 == 2);
        this.itemIncs[2].enabled = (num3 == 3);
        this.countValueText.text = sp.count.ToString();

        // The sign of totalOrdered picks the text and colour: positive is incoming, shown with
        // "+", negative is outgoing, shown as "-" plus its magnitude.
        if (sp.totalOrdered > 0)
        {
            this.orderValueText.text = "+" + sp.totalOrdered.ToString();
            this.orderValueText.color = this.orderInTextColor;
        }
        else if (sp.totalOrdered < 0)
        {
            this.orderValueText.text = "-" + (-sp.totalOrdered).ToString();
            this.orderValueText.color = this.orderOutTextColor;
        }
        else
        {
            this.orderValueText.text = "0";
            this.orderValueText.color = this.orderNoneTextColor;
        }
       
        this.maxValueText.text = sp.max.ToString();

        int additionStorage = GetAdditionStorage();

        // Capacity is prototype capacity plus bonus; the slider works in units of 100 items, so
        // num = max / 100.
        int max = stationProto.prefabDesc.stationMaxItemCount + additionStorage;
        int num = max / 100;
        // Bars share a 200-unit width. Example: max 5000, count 2500, totalOrdered 1000 gives num4
        // 0.5, num5 0.2, num6 (int)(100 + 0.49) = 100, num7 (int)(140 + 0.49) - 100 = 40, so the
        // incoming bar sits at x 100 with width 40.
        float num4 = ((float)sp.count / (float)max);
        float num5 = ((float)sp.totalOrdered / (float)max);
        int num6 = (int)((200f * num4) + 0.49f);
        int num7 = (int)((200f * (Mathf.Abs(num5) + num4)) + 0.49f) - num6;
        // The count bar is capped at the full width when count exceeds the current capacity.
        if (num6 > 200)
        {
            num6 = 200;
        }
        if (num5 > 0f)
        {
            // Incoming orders are trimmed so count plus order never passes the right edge.
            if ((num6 + num7) > 200)
            {
                num7 = 200 - num6;
            }
        }
        else if ((num5 < 0f) && ((num6 - num7) < 0))
        {
            num7 = num6;
        }
        this.countBar.rectTransform.sizeDelta = new Vector2((float)num6, 0f);
        this.orderBar.rectTransform.sizeDelta = new Vector2((float)num7, 0f);
        if (num5 > 0f)
        {
            this.orderBar.rectTransform.anchoredPosition = new Vector2((float)num6, 0f);
            this.orderBar.color = this.orderInColor;
        }
        else
        {
            this.orderBar.rectTransform.anchoredPosition = new Vector2((float)(num6 - num7), 0f);
            this.orderBar.color = this.orderOutColor;
        }

        this.maxSlider.minValue = 0f;
        this.maxSlider.maxValue = num;
        // Integer division floors the stored max to whole hundreds, e.g. 2550 shows as 25.
        this.maxSlider.value = (float)(sp.max / 100);

		// Stellar stations stack two 26-high logic buttons at y +14 and -14, and the left bar
		// follows remote logic; other stations use one 50-high centred button and the left bar
		// follows local logic.
		if (this.station.isStellar)
		{
			this.remoteSdButton.gameObject.SetActive(true);
			this.localSdImage.color = GetLogisticColor(sp.localLogic);
			this.remoteSdImage.color = GetLogisticColor(sp.remoteLogic);
            this.localSdText.text = GetLogisticText(sp.localLogic, false, true);
            this.remoteSdText.text = GetLogisticText(sp.remoteLogic, true, true);
            this.leftBar.color = GetLogisticColor(sp.remoteLogic);
            this.localSdImage.rectTransform.anchoredPosition = new Vector2(-12f, 14f);
            this.remoteSdImage.rectTransform.anchoredPosition = new Vector2(-12f, -14f);
            this.localSdImage.rectTransform.sizeDelta = new Vector2(80f, 26f);
            this.remoteSdImage.rectTransform.sizeDelta = new Vector2(80f, 26f);
        }
		else
		{
			this.remoteSdButton.gameObject.SetActive(false);
			this.localSdImage.color = GetLogisticColor(sp.localLogic);
            this.localSdText.text = GetLogisticText(sp.localLogic, false, false);
            this.leftBar.color = GetLogisticColor(sp.localLogic);
            this.localSdImage.rectTransform.anchoredPosition = new Vector2(-12f, 0f);
            this.localSdImage.rectTransform.sizeDelta = new Vector2(80f, 50f);
        }

        foreach (GameObject go in this.itemRelatedGos)
        {
            go.SetActive(true);
        }

        // Only orbital collectors show a rate.
        this.speedText.gameObject.SetActive(this.station.isCollector);

        if (this.station.isCollector)
        {
            PrefabDesc preDesc = LDB.items.Select(ItemProto.stationCollectorId).prefabDesc;
            // Energy per collected unit is work energy per tick times 60 divided by the
            // prototype's collect speed.
            double collectEnergy = preDesc.workEnergyPerTick * 60.0 / preDesc.stationCollectSpeed;
            double miningSpeedScale = (double)GameMain.history.miningSpeedScale;
            double num20 = collectEnergy;
            double gasTotalHeat = (double)GameMain.localPlanet.gasTotalHeat;
            // Mining speed scales only the heat left after that cost: (scale * heat - cost) /
            // (heat - cost), and 1 when heat does not exceed cost. E.g. heat 10, cost 2, scale 1.5
            // give (15 - 2) / 8 = 1.625.
            double num22 = (gasTotalHeat - num20) <= 0.0 ? 1f : ((float)((miningSpeedScale * gasTotalHeat - num20) / (gasTotalHeat - num20)));
            // Per-tick collection for this slot is scaled, then multiplied by 3600 for the
            // per-minute figure shown.
            double num23 = this.station.collectionPerTick[this.index] * num22;
            double num24 = 3600.0 * num23;
            this.speedText.text = string.Format("{0:0.00}/min", num24);
        }
    }

    //供转换用
    private Color GetLogisticColor(ELogisticStorage logic)
	{
		// Supply and Demand get their own colours; any other value, None included, gets the
		// neutral colour.
		if (logic == ELogisticStorage.Supply)
		{
			return this.supplyColor;
		}
		else if (logic == ELogisticStorage.Demand)
		{
			return this.demandColor;
		}
		else
		{
			return this.noneSpColor;
		}
	}

	private ELogisticStorage GetSuggestLogistic0(ELogisticStorage logic)
	{
		// Options 0 and 1 together always offer the two states other than the current one: Supply
		// gives None and Demand, Demand gives None and Supply, None gives Demand and Supply.
		if (logic == ELogisticStorage.Supply)
		{
			return ELogisticStorage.None;
		}
		else if (logic == ELogisticStorage.Demand)
		{
			return ELogisticStorage.None;
		}
		else
		{
			return ELogisticStorage.Demand;
		}
	}

	private ELogisticStorage GetSuggestLogistic1(ELogisticStorage logic)
	{
		if (logic == ELogisticStorage.Supply)
		{
			return ELogisticStorage.Demand;
		}
		else
		{
			return ELogisticStorage.Supply;
		}
	}

	private ELogisticStorage GetSuggestLogistic2(ELogisticStorage logic)
	{
		// Option 2, used by the single-choice collector popup, turns Supply into None and anything
		// else into Supply.
		if (logic == ELogisticStorage.Supply)
		{
			return ELogisticStorage.None;
		}
		else
		{
			return ELogisticStorage.Supply;
		}
	}

	private string GetLogisticText(ELogisticStorage logic, bool isStellar, bool careStellar)
	{
        // careStellar picks the labels prefixed with local or interstellar according to isStellar;
        // without it the plain supply, demand and storage labels are returned.
        if (careStellar && !isStellar)
        {
			if (logic == ELogisticStorage.Supply)
			{
				return "本地供应".Translate();
            }
			else if (logic == ELogisticStorage.Demand)
			{
                return "本地需求".Translate();
            }
			else
			{
                return "本地仓储".Translate();
            }
        }
        else if(careStellar && isStellar)
        {
            if (logic == ELogisticStorage.Supply)
            {
                return "星际供应".Translate();
            }                   
            else if(logic == ELogisticStorage.Demand)
            {
                return "星际需求".Translate();
            }                  
            else
			{
                return "星际仓储".Translate();
            }
        }
        else
		{
			if (logic == ELogisticStorage.Supply)
			{
				return "供应".Translate();
			}
			else if (logic == ELogisticStorage.Demand)
			{
				return "需求".Translate();
			}
			else
			{
				return "仓储".Translate();
			}
		}
	}

    public void OnIconEnter()
    {
        // The only writers of pointerInIcon besides the reset in _OnClose and the empty-slot
        // branch of RefreshValues.
        this.pointerInIcon = true;
    }

    public void OnIconExit()
    {
        this.pointerInIcon = false;
    }

    // 选择物品
    private void OnSelectItemButtonClick(int obj)
	{
        // Clicking toggles the picker, opened 300 units left of the station window; the chosen
        // item arrives in OnItemPickerReturn.
        if(UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup((stationWindow.transform as RectTransform).anchoredPosition + new Vector2(-300, 0), new Action<ItemProto>(this.OnItemPickerReturn));
        }
    }

	public void OnItemIconMouseDown(BaseEventData evt)
    {
        // Events that are not pointer events are ignored.
        PointerEventData pointerEventData = evt as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        //左键放入右键提取
        Player mainPlayer = GameMain.mainPlayer;

        // With an empty hand only a right-click does anything: it opens the split dialog for the
        // whole slot count and marks insplit so the mouse-up can take the chosen amount.
        if (mainPlayer.inhandItemId == 0)
        {
            //右键提取物品
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                int num15 = this.station.storage[this.index].count;
                if (num15 > 0)
                {
                    UIRoot.instance.uiGame.OpenGridSplit(this.station.storage[this.index].itemId, num15, Input.mousePosition);
                    this.insplit = true;
                }
            }
        }
        else if (mainPlayer.inhandItemId == this.station.storage[this.index].itemId && pointerEventData.button == PointerEventData.InputButton.Left)
        {
            int addStorage = GetAdditionStorage();

            int num16 = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
            ItemProto stationItemProto = LDB.items.Select(num16);
            // Room is capacity (prototype max plus bonus, or the slot's max when the prototype is
            // missing) minus count; e.g. capacity 5000, count 4800 and 300 in hand move 200.
            int num17 = (stationItemProto != null ? stationItemProto.prefabDesc.stationMaxItemCount + addStorage : this.station.storage[this.index].max) - this.station.storage[this.index].count;
            int num18 = (num17 < mainPlayer.inhandItemCount) ? num17 : mainPlayer.inhandItemCount;
            // Room goes negative when count already exceeds capacity; nothing is moved then.
            if (num18 < 0)
            {
                num18 = 0;
                if (mainPlayer.inhandItemCount <= 0)
                {
                    mainPlayer.SetHandItems(0, 0, 0);
                }
            }
            else
            {
                // split_inc runs on copies, so the hand is changed only by the explicit calls
                // below; it yields the proliferation share for the items moved.
                int num19 = mainPlayer.inhandItemCount;
                int num20 = mainPlayer.inhandItemInc;
                int num21 = num18;
                int num22 = this.split_inc(ref num19, ref num20, num21);
                this.station.storage[this.index].count += num21;
                this.station.storage[this.index].inc += num22;
                mainPlayer.AddHandItemCount_Unsafe(-num21);
                mainPlayer.SetHandItemInc_Unsafe(mainPlayer.inhandItemInc - num22);
                // Once the hand is empty its item id and inc are cleared too.
                if (mainPlayer.inhandItemCount <= 0)
                {
                    mainPlayer.SetHandItems(0, 0, 0);
                }
            }
        }
    }

	public void OnItemIconMouseUp(BaseEventData evt)
    {
        // Acts only after a split opened on this slot; CloseGridSplit returns the amount chosen in
        // the dialog.
        if (this.insplit)
        {
            int num11 = UIRoot.instance.uiGame.CloseGridSplit();
            Player mainPlayer = GameMain.mainPlayer;
            // Items are taken only into an empty hand.
            if (mainPlayer.inhandItemId == 0 && mainPlayer.inhandItemCount == 0)
            {
                // The amount is capped at the slot count, and split_inc then lowers the slot's
                // count and inc directly by the taken items and their share.
                int num12 = (num11 < this.station.storage[this.index].count) ? num11 : this.station.storage[this.index].count;
                int num13 = this.split_inc(ref this.station.storage[this.index].count, ref this.station.storage[this.index].inc, num12);
                mainPlayer.SetHandItemId_Unsafe(this.station.storage[this.index].itemId);
                mainPlayer.SetHandItemCount_Unsafe(num12);
                mainPlayer.SetHandItemInc_Unsafe(num13);
            }
            this.insplit = false;
        }
    }

	private void OnItemPickerReturn(ItemProto itemProto)
	{
		// A cancelled pick arrives as null and is ignored.
		if (itemProto == null)
		{
			return;
		}
		if (this.station == null || this.index >= this.station.storage.Length)
		{
			return;
		}

		int protoID = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
		ItemProto stationItemProto = LDB.items.Select(protoID);

		if (stationItemProto == null)
		{
			return;
		}

        //防止重复选择物品
        for (int i = 0; i < this.station.storage.Length; i++)
        {
            if (this.station.storage[i].itemId == itemProto.ID)
            {
                UIRealtimeTip.Popup("不选择重复物品".Translate(), true, 0);
                return;
            }
        }

        int addStorage = GetAdditionStorage();

        // A new item starts with max at full capacity and local Supply; remote logic is Supply on
        // stellar stations and None otherwise.
        this.stationWindow.transport.SetStationStorage(this.station.id, this.index, itemProto.ID, stationItemProto.prefabDesc.stationMaxItemCount + addStorage, ELogisticStorage.Supply, this.station.isStellar ? ELogisticStorage.Supply : ELogisticStorage.None, GameMain.mainPlayer);
	}

	//叉掉物品
	private void OnTakeBackButtonClick(int obj)
	{
        if(this.station == null || this.index >= this.station.storage.Length)
        {
            return;
        }

        int protoID = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
        ItemProto stationItemProto = LDB.items.Select(protoID);

        if (stationItemProto == null)
        {
            return;
        }

        // Clearing sets item 0, max 0 and None for both logic values through transport.
        this.stationWindow.transport.SetStationStorage(this.station.id, this.index, 0, 0, ELogisticStorage.None, ELogisticStorage.None, GameMain.mainPlayer);
    }

    //保持生产
    private void OnKeepModeButtonClick(int obj)
    {
        if (this.station == null || this.index >= this.station.storage.Length)
        {
            return;
        }

        // Cycles 0 to 1 to 2 and back to 0; any other value resets to 0. This writes the slot
        // directly rather than through transport.
        if (this.station.storage[this.index].keepMode == 0)
            this.station.storage[this.index].keepMode = 1;
        else if (this.station.storage[this.index].keepMode == 1)
            this.station.storage[this.index].keepMode = 2;
        else
            this.station.storage[this.index].keepMode = 0;
    }

    //滑条值变化
    private void OnMaxSliderValueChange(float val)
	{
        // The slider reports hundreds, so 25 gives max (int)(2500 + 0.5) = 2500; item and both
        // logic values are kept.
        if (this.station == null || this.index >= this.station.storage.Length)
        {
            return;
        }

        int protoID = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
        ItemProto stationItemProto = LDB.items.Select(protoID);

        if (stationItemProto == null)
        {
            return;
        }

        this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, (int)(val * 100f + 0.5f), this.station.storage[this.index].localLogic, this.station.storage[this.index].remoteLogic, GameMain.mainPlayer);
    }

    //本地需求-供需变更
    private void OnLocalSdButtonClick()
	{
        // Orbital collectors ignore the local button.
        if (this.station.isCollector)
        {
            return;
        }

        StationStore sp = default(StationStore);
		if (this.station != null && this.index < this.station.storage.Length)
		{
			sp = this.station.storage[this.index];
		}
		ItemProto itemProto = LDB.items.Select((int)sp.itemId);
		int num = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
		ItemProto stationProto = LDB.items.Select(num);
		if (itemProto == null || stationProto == null)
		{
			return;
		}

		// Clears poppedRemote so the option handlers write localLogic.
		this.poppedRemote = false;
		// Vein collectors get the single-option popup; other stations get the two-option popup. A
		// second click toggles the popup closed.
		if (this.station.isVeinCollector)
		{
			this.optionImage2.color = GetLogisticColor(GetSuggestLogistic2(sp.localLogic));
			this.optionText2.text = GetLogisticText(GetSuggestLogistic2(sp.localLogic), false, false);
			this.collectionPopupRect.gameObject.SetActive(!this.collectionPopupRect.gameObject.activeSelf);
		}
		else
		{
			this.optionImage0.color = GetLogisticColor(GetSuggestLogistic0(sp.localLogic));
			this.optionImage1.color = GetLogisticColor(GetSuggestLogistic1(sp.localLogic));
			// On stellar stations the options use the local-prefixed labels; otherwise they use
			// the plain ones.
			this.optionText0.text = GetLogisticText(GetSuggestLogistic0(sp.localLogic), false, this.station.isStellar);
			this.optionText1.text = GetLogisticText(GetSuggestLogistic1(sp.localLogic), false, this.station.isStellar);
			this.popupBoxRect.gameObject.SetActive(!this.popupBoxRect.gameObject.activeSelf);
		}
	}

    //星际需求-供需变更
    private void OnRemoteSdButtonClick()
	{
		StationStore sp = default(StationStore);
		if (this.station != null && this.index < this.station.storage.Length)
		{
			sp = this.station.storage[this.index];
		}
		ItemProto itemProto = LDB.items.Select(sp.itemId);
        int num = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
		ItemProto stationProto = LDB.items.Select(num);
		if (itemProto == null || stationProto == null)
		{
			return;
		}

		// Marks the popup as remote so the option handlers write remoteLogic.
		this.poppedRemote = true;
		// Orbital collectors get the single-option popup for remote logic; other stations get the
		// two options.
		if (!this.station.isCollector)
		{
			this.optionImage0.color = GetLogisticColor(GetSuggestLogistic0(sp.remoteLogic));
			this.optionImage1.color = GetLogisticColor(GetSuggestLogistic1(sp.remoteLogic));
            this.optionText0.text = GetLogisticText(GetSuggestLogistic0(sp.remoteLogic), true, true);
            this.optionText1.text = GetLogisticText(GetSuggestLogistic1(sp.remoteLogic), true, true);
            this.popupBoxRect.gameObject.SetActive(!this.popupBoxRect.gameObject.activeSelf);
		}
		else
		{
			this.optionImage2.color = GetLogisticColor(GetSuggestLogistic2(sp.remoteLogic));
            this.optionText2.text = GetLogisticText(GetSuggestLogistic2(sp.remoteLogic), true, true);
            this.collectionPopupRect.gameObject.SetActive(!this.collectionPopupRect.gameObject.activeSelf);
		}
	}

	private void OnOptionButton0Click()
	{
		StationStore sp = default(StationStore);
		if (this.station != null && this.index < this.station.storage.Length)
		{
			sp = this.station.storage[this.index];
		}
		ItemProto itemProto = LDB.items.Select(sp.itemId);
		int num = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
		ItemProto stationProto = LDB.items.Select(num);
		if (itemProto == null || stationProto == null)
		{
			return;
		}

		// The option is recomputed from the stored logic, so it matches the label set when the
		// popup opened as long as that logic has not changed meanwhile. Item, max and the other
		// logic value are passed back unchanged.
		if (this.poppedRemote)
		{
			ELogisticStorage eLogisticStorage = this.GetSuggestLogistic0(sp.remoteLogic);
			this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, this.station.storage[this.index].max, this.station.storage[this.index].localLogic, eLogisticStorage, GameMain.mainPlayer);
		}
		else
		{
			ELogisticStorage eLogisticStorage = this.GetSuggestLogistic0(sp.localLogic);
			this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, this.station.storage[this.index].max, eLogisticStorage, this.station.storage[this.index].remoteLogic, GameMain.mainPlayer);
		}
		// Closes the two-option popup after applying the choice.
		this.popupBoxRect.gameObject.SetActive(false);
	}

	private void OnOptionButton1Click()
	{
		StationStore sp = default(StationStore);
		if (this.station != null && this.index < this.station.storage.Length)
		{
			sp = this.station.storage[this.index];
		}
		ItemProto itemProto = LDB.items.Select(sp.itemId);
		int num = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
		ItemProto stationProto = LDB.items.Select(num);
		if (itemProto == null || stationProto == null)
		{
			return;
		}

		if (this.poppedRemote)
		{
			ELogisticStorage eLogisticStorage = this.GetSuggestLogistic1(sp.remoteLogic);
			this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, this.station.storage[this.index].max, this.station.storage[this.index].localLogic, eLogisticStorage, GameMain.mainPlayer);
		}
		else
		{
			ELogisticStorage eLogisticStorage = this.GetSuggestLogistic1(sp.localLogic);
			this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, this.station.storage[this.index].max, eLogisticStorage, this.station.storage[this.index].remoteLogic, GameMain.mainPlayer);
		}
		this.popupBoxRect.gameObject.SetActive(false);
	}

	private void OnOptionButton2Click()
	{
		StationStore sp = default(StationStore);
		if (this.station != null && this.index < this.station.storage.Length)
		{
			sp = this.station.storage[this.index];
		}
		ItemProto itemProto = LDB.items.Select(sp.itemId);
		int num = this.stationWindow.factory.entityPool[this.station.entityId].protoId;
		ItemProto stationProto = LDB.items.Select(num);
		if (itemProto == null || stationProto == null)
		{
			return;
		}

		if (this.poppedRemote)
		{
			ELogisticStorage eLogisticStorage = this.GetSuggestLogistic2(sp.remoteLogic);
			this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, this.station.storage[this.index].max, this.station.storage[this.index].localLogic, eLogisticStorage, GameMain.mainPlayer);
		}
		else
		{
			ELogisticStorage eLogisticStorage = this.GetSuggestLogistic2(sp.localLogic);
			this.stationWindow.transport.SetStationStorage(this.station.id, this.index, this.station.storage[this.index].itemId, this.station.storage[this.index].max, eLogisticStorage, this.station.storage[this.index].remoteLogic, GameMain.mainPlayer);
		}
		// Option 2 belongs to the collector popup, so that popup is the one closed.
		this.collectionPopupRect.gameObject.SetActive(false);
	}

	private void OnApplicationFocus(bool focus)
    {
        // Losing application focus cancels an open split with no transfer, as mouse-up would
        // otherwise never arrive.
        if (!focus)
        {
            this.insplit = false;
            if (UIRoot.instance != null)
            {
                UIRoot.instance.uiGame.CloseGridSplit();
            }
        }
    }

	private int split_inc(ref int n, ref int m, int p)
    {
        // n is the item count, m the total inc, p the items taken (callers keep p at most n). With
        // n 0, m is reset and nothing is returned.
        if (n == 0)
        {
            m = 0;
            return 0;
        }
        // Average inc per item and the remainder left after spreading it evenly.
        int num = m / n;
        int num2 = m - num * n;
        n -= p;
        // After n drops to the items kept, the remainder first covers one extra for each kept
        // item, and only what is left goes to the taken items. E.g. n 10, m 29, p 4: average 2,
        // remainder 9, n 6, remainder 3, returns 11 and leaves m 18 (3 for each of 6 kept).
        num2 -= n;
        num = ((num2 > 0) ? (num * p + num2) : (num * p));
        // Removes the taken share from the total, so kept and taken inc still add up to the
        // original m.
        m -= num;
        return num;
    }    
};
