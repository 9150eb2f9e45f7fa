/*
 * Drives the inspection panel for one lab in the local planet's factory. Each frame it reads the
 * lab's LabComponent by ref from the factory system's lab pool and writes power, state, speed,
 * slot contents and increment (inc) info into serialized UI elements. Setting labId while the
 * window is open, or opening it with an id already set, validates the lab and fills the title;
 * _OnUpdate then checks the lab again every frame and closes the window when the id is zero, the
 * factory is gone or the pool slot no longer carries that id. The display follows one of three
 * branches: matrix mode, research mode, or neither, in which slot buttons pick a recipe and the
 * product button selects research. Click handlers and the player's transfer event move items
 * between the hand or package and the lab's served arrays, using split_inc to share inc points
 * proportionally, then ask the factory system to sync the lab's settings.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UILabWindow : ManualBehaviour
{
	/// <summary>
	/// Backing field for labId; zero means no lab is bound. Writing it directly, as _OnClose does,
	/// skips OnLabIdChange.
	/// </summary>
	private int _labId;

	[SerializeField]
	public RectTransform windowTrans;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Image powerIcon;

	[SerializeField]
	public Text powerText;

	[SerializeField]
	public Text stateText;

	[SerializeField]
	public UIButton alarmSwitchButton;

	[SerializeField]
	public Text alarmSwitchText;

	[SerializeField]
	public RectTransform tipsGroup;

	[SerializeField]
	public RectTransform speedGroup;

	/// <summary>
	/// Shown or hidden each update depending on whether the recipe at index 5 of matrixRecipes is
	/// unlocked.
	/// </summary>
	[SerializeField]
	public GameObject[] centerObjs;

	[SerializeField]
	public Image[] speedArrows;

	[SerializeField]
	public Text speedText;

	[SerializeField]
	public UIButton[] itemButtons;

	[SerializeField]
	public Image[] itemIcons;

	/// <summary>
	/// Three arrow images per slot: slot j uses indices j*3, j*3+1 and j*3+2. At most one is
	/// enabled, chosen by an arrow level of 1, 2 or 3.
	/// </summary>
	[SerializeField]
	public Image[] itemIncs;

	[SerializeField]
	public Image[] itemPercents;

	[SerializeField]
	public Text[] itemCountTexts;

	[SerializeField]
	public Image[] itemLocks;

	[SerializeField]
	public UIButton backButton;

	[SerializeField]
	public UIButton productButton;

	[SerializeField]
	public Image productIcon;

	[SerializeField]
	public Image productPercent;

	[SerializeField]
	public Image extraProductPercent;

	[SerializeField]
	public Text productCountText;

	[SerializeField]
	public Text productLevelText;

	[SerializeField]
	public Text[] noTechTips;

	[SerializeField]
	public Text lackOfItemTip;

	[SerializeField]
	public Text labShareText;

	[Header("Colors & Settings")]
	[SerializeField]
	public Color powerNormalColor;

	[SerializeField]
	public Color powerLowColor;

	[SerializeField]
	public Color powerNormalIconColor;

	[SerializeField]
	public Color powerLowIconColor;

	[SerializeField]
	public Color powerOffColor;

	[SerializeField]
	public Color idleColor;

	[SerializeField]
	public Color workNormalColor;

	[SerializeField]
	public Color workStoppedColor;

	[SerializeField]
	public Color marqueeOnColor;

	[SerializeField]
	public Color marqueeOffColor;

	[SerializeField]
	public Sprite defaultTechIcon;

	[Header("Inc Settings")]
	[SerializeField]
	public RectTransform incInfoGroup;

	[SerializeField]
	public Text incEffectValueText;

	[SerializeField]
	public Text incEffectValueText2;

	[SerializeField]
	public Text incEffectTypeText;

	[SerializeField]
	public Image incSwitchButtonImage;

	[SerializeField]
	public Image incSwitchButtonThumb;

	[SerializeField]
	public Button incSwitchButton;

	[SerializeField]
	public Color incButtonColor1;

	[SerializeField]
	public Color incButtonColor2;

	[SerializeField]
	public Color incTextColor1;

	[SerializeField]
	public Color incTextColor2;

	/// <summary>
	/// Bound in _OnOpen only when the local planet has a factory, and cleared in _OnClose. Every
	/// handler checks factory for null before touching the pools.
	/// </summary>
	private PlanetFactory factory;

	private FactorySystem factorySystem;

	private PowerSystem powerSystem;

	private Player player;

	private GameHistoryData history;

	/// <summary>
	/// Parallel to LabComponent.matrixIds: index i holds the item for matrixIds[i] and that item's
	/// main recipe. A null recipe is treated as locked.
	/// </summary>
	private ItemProto[] matrixProtos;

	private RecipeProto[] matrixRecipes;

	private UIGame uiGame;

	/// <summary>
	/// Reused text buffer for the power line, so the per-frame readout writes digits in place
	/// instead of building a new string each frame.
	/// </summary>
	private StringBuilder powerServedSB;

	/// <summary>
	/// Seconds left before the product button can be clicked again. It is set to 0.6 after
	/// switching to research and counted down in _OnUpdate.
	/// </summary>
	private float productButtonCdTime;

	/// <summary>
	/// Accumulates research progress for the arrow marquee in research mode. It only grows, by hash
	/// speed times frame time.
	/// </summary>
	private float researchMarqTime;

	/// <summary>
	/// Setting this calls OnLabIdChange, which does nothing while the window is inactive, so an id
	/// set before opening is picked up by _OnOpen instead.
	/// </summary>
	public int labId
	{
		get
		{
			return this._labId;
		}
		set
		{
			this._labId = value;
			this.OnLabIdChange();
		}
	}

	protected override void _OnCreate()
	{
		// The blanks are overwritten in place by the WriteKMG and WriteUInt calls in _OnUpdate at
		// offsets 8 and 12, so the W and % characters stay put.
		this.powerServedSB = new StringBuilder("         W     %", 20);
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		// Resolves each matrix id once. matrixProtos[i].maincraft is read without a null check, so
		// every id in LabComponent.matrixIds must exist in LDB.items.
		this.history = GameMain.history;
		int[] matrixIds = LabComponent.matrixIds;
		this.matrixProtos = new ItemProto[matrixIds.Length];
		this.matrixRecipes = new RecipeProto[matrixIds.Length];
		for (int i = 0; i < matrixIds.Length; i++)
		{
			this.matrixProtos[i] = LDB.items.Select(matrixIds[i]);
			this.matrixRecipes[i] = this.matrixProtos[i].maincraft;
		}
		this.uiGame = UIRoot.instance.uiGame;
		return true;
	}

	protected override void _OnFree()
	{
		this.history = null;
		this.matrixProtos = null;
		this.matrixRecipes = null;
		this.uiGame = null;
	}

	protected override void _OnRegEvent()
	{
		// Each button's data carries its slot index, which OnItemButtonClick receives as its
		// argument. _OnUnregEvent resets data to 0 and removes the handlers.
		for (int i = 0; i < this.itemButtons.Length; i++)
		{
			this.itemButtons[i].data = i;
			this.itemButtons[i].onClick += this.OnItemButtonClick;
		}
		this.backButton.button.onClick.AddListener(new UnityAction(this.OnBackButtonClick));
		this.productButton.button.onClick.AddListener(new UnityAction(this.OnProductButtonClick));
		this.alarmSwitchButton.onClick += this.OnAlarmSwitchButtonClick;
		this.incSwitchButton.onClick.AddListener(new UnityAction(this.OnIncSwitchClick));
	}

	protected override void _OnUnregEvent()
	{
		for (int i = 0; i < this.itemButtons.Length; i++)
		{
			this.itemButtons[i].data = 0;
			this.itemButtons[i].onClick -= this.OnItemButtonClick;
		}
		this.backButton.button.onClick.RemoveAllListeners();
		this.productButton.button.onClick.RemoveAllListeners();
		this.alarmSwitchButton.onClick -= this.OnAlarmSwitchButtonClick;
		this.incSwitchButton.onClick.RemoveListener(new UnityAction(this.OnIncSwitchClick));
	}

	protected override void _OnOpen()
	{
		// Without a local factory, factory stays null and the first _OnUpdate closes the window.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.factorySystem = this.factory.factorySystem;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			// Empties the hand before the panel works with it. OnLabIdChange is called after
			// factory is set, so its null check passes.
			this.player.SetHandItems(0, 0, 0);
			this.OnLabIdChange();
			this.player.onIntendToTransferItems += this.OnPlayerIntendToTransferItems;
		}
		// Moves the window to the end of its sibling list, so Unity UI draws it above its
		// siblings.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (this.player != null)
		{
			this.player.onIntendToTransferItems -= this.OnPlayerIntendToTransferItems;
		}
		// If the player's inspect target is this lab's entity, the inspection is released together
		// with the window. The block reads player, which _OnOpen only sets together with factory.
		if (this.labId != 0 && this.factory != null)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].labId == this.labId)
			{
				actionInspect.InspectNothing();
			}
		}
		// Writes the backing field rather than the property, so closing does not re-enter
		// OnLabIdChange and _Close.
		this._labId = 0;
		this.factory = null;
		this.factorySystem = null;
		this.powerSystem = null;
		this.player = null;
	}

	private void OnLabIdChange()
	{
		if (!base.active)
		{
			return;
		}
		if (this.labId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		// A mismatch between lab.id and labId means the pool slot no longer holds this lab, so the
		// window closes instead of showing another entry.
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			this._Close();
			return;
		}
		ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[lab.entityId].protoId);
		this.titleText.text = itemProto.name;
		// Passing lerp false snaps the inc widgets to their final colors and thumb position,
		// instead of easing from the previous lab's values.
		this.RefreshIncUIs(ref lab, false);
	}

	protected override void _OnUpdate()
	{
		if (this.labId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			this._Close();
			return;
		}
		// Refreshed with lerp on, so colors and the switch thumb move part of the way toward their
		// targets each frame.
		this.RefreshIncUIs(ref lab, true);
		bool alarmOn = this.factory.entityPool[lab.entityId].warningId > 0;
		this.alarmSwitchButton.highlighted = alarmOn;
		this.alarmSwitchText.text = (alarmOn ? "警报开".Translate() : "警报关".Translate());
		// The center objects follow the unlock state of the recipe at index 5. They are left
		// untouched when there are six or fewer matrix ids… more precisely, when matrixRecipes has
		// fewer than six entries.
		if (this.matrixRecipes.Length > 5)
		{
			RecipeProto recipeProto = this.matrixRecipes[5];
			foreach (GameObject centerObj in this.centerObjs)
			{
				centerObj.gameObject.SetActive(recipeProto != null && this.history.RecipeUnlocked(recipeProto.ID));
			}
		}
		this.backButton.gameObject.SetActive(lab.researchMode || lab.matrixMode);
		// The counter is compared to exactly zero, which the clamp below guarantees once it runs
		// out. For example, 0.6 at 60 fps reaches zero after about 36 frames.
		this.productButton.button.interactable = (this.productButtonCdTime == 0f);
		if (this.productButtonCdTime > 0f)
		{
			this.productButtonCdTime -= Time.deltaTime;
		}
		if (this.productButtonCdTime < 0f)
		{
			this.productButtonCdTime = 0f;
		}
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[lab.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// A consumer with network id 0, or with no network in the pool, counts as unpowered (ratio
		// 0).
		float powerRatio = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		// Example: requiredEnergy 5000 and ratio 0.5 give 5000 × 60 × 0.5 = 150000 for WriteKMG,
		// and the percent field gets 50.
		long powerServed = (long)((double)(powerConsumerComponent.requiredEnergy * 60L) * (double)powerRatio);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, powerServed, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(powerRatio * 100f), 1, ' ');
		// These three power tiers are used throughout the file: exactly 1 is normal, above 0.1 is
		// low, and 0.1 or below is treated as unpowered, which hides the icon.
		if (powerRatio == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerNormalIconColor;
			this.powerText.color = this.powerNormalColor;
		}
		else if (powerRatio > 0.1f)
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
		// Matrix mode: the slots show the lab's required items with their served counts, and the
		// product button shows produced[0].
		if (lab.matrixMode)
		{
			this.speedGroup.gameObject.SetActive(true);
			this.tipsGroup.gameObject.SetActive(false);
			foreach (Text text in this.noTechTips)
			{
				text.gameObject.SetActive(false);
			}
			if (lab.products == null)
			{
				// On a null array the update stops here for this frame, before any slot UI is
				// touched.
				Assert.NotNull(lab.products);
				return;
			}
			if (lab.requires == null)
			{
				Assert.NotNull(lab.requires);
				return;
			}
			ItemProto itemProto = LDB.items.Select((int)lab.products[0]);
			this.productButton.tips.tipText = "";
			this.productButton.tips.tipTitle = "";
			this.productButton.tips.itemId = lab.products[0];
			this.productButton.tips.itemInc = 0;
			this.productButton.tips.itemCount = 0;
			this.productButton.tips.type = UIButton.ItemTipType.Item;
			this.productIcon.sprite = ((itemProto == null) ? null : itemProto.iconSprite);
			this.productIcon.enabled = true;
			this.productCountText.text = lab.produced[0].ToString();
			this.productLevelText.text = "";
			// Slots below served.Length show required items; the remaining buttons are blanked and
			// made non-interactable. requires and incServed are indexed with the same j, so they
			// must be at least as long as served.
			int servedCount = lab.served.Length;
			for (int j = 0; j < this.itemButtons.Length; j++)
			{
				if (j < servedCount)
				{
					this.itemButtons[j].tips.itemId = lab.requires[j];
					this.itemButtons[j].tips.itemInc = lab.incServed[j];
					this.itemButtons[j].tips.itemCount = lab.served[j];
					this.itemButtons[j].tips.type = UIButton.ItemTipType.Item;
					this.itemButtons[j].button.interactable = true;
					ItemProto requireProto = LDB.items.Select((int)lab.requires[j]);
					this.itemIcons[j].sprite = ((requireProto == null) ? null : requireProto.iconSprite);
					this.itemIcons[j].enabled = true;
					this.itemIcons[j].rectTransform.sizeDelta = new Vector2(40f, 40f);
					this.itemPercents[j].fillAmount = 0f;
					this.itemCountTexts[j].text = lab.served[j].ToString();
					this.itemLocks[j].enabled = false;
					// Average inc points per item, clamped to 10 for the arrow table. For example,
					// 20 items with 45 inc points give level 2. An empty slot (served 0) gives
					// level 0 without dividing.
					int incLevel = (lab.served[j] == 0) ? 0 : (lab.incServed[j] / lab.served[j]);
					int arrowLevel = Cargo.fastIncArrowTable[(incLevel > 10) ? 10 : incLevel];
					this.itemIncs[j * 3].enabled = (arrowLevel == 1);
					this.itemIncs[j * 3 + 1].enabled = (arrowLevel == 2);
					this.itemIncs[j * 3 + 2].enabled = (arrowLevel == 3);
				}
				else
				{
					this.itemButtons[j].tips.itemId = 0;
					this.itemButtons[j].tips.itemInc = 0;
					this.itemButtons[j].tips.itemCount = 0;
					this.itemButtons[j].tips.type = UIButton.ItemTipType.Item;
					this.itemButtons[j].button.interactable = false;
					this.itemIcons[j].sprite = null;
					this.itemIcons[j].enabled = false;
					this.itemIcons[j].rectTransform.sizeDelta = new Vector2(40f, 40f);
					this.itemPercents[j].fillAmount = 0f;
					this.itemCountTexts[j].text = "";
					this.itemLocks[j].enabled = false;
					this.itemIncs[j * 3].enabled = false;
					this.itemIncs[j * 3 + 1].enabled = false;
					this.itemIncs[j * 3 + 2].enabled = false;
				}
			}
			// timeSpend / 600000 is the cycle length in seconds, so 60 / cycle is items per minute
			// at base speed. For example, timeSpend 1,800,000 gives 3 s and 20 per minute.
			float cycleSeconds = (float)((double)lab.timeSpend / 600000.0);
			float productSpeed = 60f / cycleSeconds;
			// speedOverride is scaled by 0.0001, so 10000 means 1× speed, and the result is then
			// multiplied by the power ratio.
			float workSpeed = (float)(0.0001 * (double)lab.speedOverride * (double)powerRatio);
			if (!lab.replicating)
			{
				workSpeed = 0f;
			}
			// Below 1e-5 the speed shows as 0, and the ternary skips the division, so a
			// speedOverride of 0 never divides. Otherwise extraSpeed adds a bonus factor. Example:
			// 20 per minute, workSpeed 1, extraSpeed 2500 and speedOverride 10000 give 20 × 1.025
			// = 20.5.
			productSpeed *= ((workSpeed < 1E-05f) ? 0f : (workSpeed * (1f + (float)lab.extraSpeed * 0.1f / (float)lab.speedOverride)));
			this.speedText.text = productSpeed.ToString("0.0") + "每分钟".Translate();
			// Clamped so a cycle whose time has passed timeSpend shows a full bar. The
			// extra-product bar is clamped the same way.
			float progress = Mathf.Clamp01((float)((double)lab.time / (double)lab.timeSpend));
			this.productPercent.fillAmount = progress;
			float fillAmount = Mathf.Clamp01((float)((double)lab.extraTime / (double)lab.extraTimeSpend));
			this.extraProductPercent.fillAmount = fillAmount;
			// The 0.999 factor keeps progress 1 from landing on Length. With 5 arrows, progress 1
			// gives index 4 and progress 0.5 gives index 2. No arrow lights when the lab is not
			// replicating or power is 0.1 or below.
			int marqueeIndex = (int)(progress * 0.999f * (float)this.speedArrows.Length) % this.speedArrows.Length;
			for (int k = 0; k < this.speedArrows.Length; k++)
			{
				this.speedArrows[k].color = ((k == marqueeIndex && lab.replicating && powerRatio > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
			}
			if (lab.replicating)
			{
				if (powerRatio == 1f)
				{
					this.stateText.text = "正常运转".Translate();
					this.stateText.color = this.workNormalColor;
				}
				else if (powerRatio > 0.1f)
				{
					this.stateText.text = "电力不足".Translate();
					this.stateText.color = this.powerLowColor;
				}
				else
				{
					this.stateText.text = "停止运转".Translate();
					this.stateText.color = this.powerOffColor;
				}
			}
			else if (lab.time >= lab.timeSpend)
			{
				this.stateText.text = "产物堆积".Translate();
				this.stateText.color = this.workStoppedColor;
			}
			else
			{
				bool lackOfMaterial = false;
				// Indexes served with the same l as requireCounts, so served must be at least as
				// long.
				for (int l = 0; l < lab.requireCounts.Length; l++)
				{
					if (lab.served[l] < lab.requireCounts[l])
					{
						lackOfMaterial = true;
						break;
					}
				}
				if (lackOfMaterial)
				{
					this.stateText.text = "缺少原材料".Translate();
					this.stateText.color = this.workStoppedColor;
				}
				else if (powerRatio == 1f)
				{
					this.stateText.text = "待机".Translate();
					this.stateText.color = this.idleColor;
				}
				else if (powerRatio > 0.1f)
				{
					this.stateText.text = "电力不足".Translate();
					this.stateText.color = this.powerLowColor;
				}
				else
				{
					this.stateText.text = "停止运转".Translate();
					this.stateText.color = this.powerOffColor;
				}
			}
			this.productPercent.gameObject.SetActive(true);
			this.extraProductPercent.gameObject.SetActive(true);
			this.lackOfItemTip.gameObject.SetActive(false);
			Color color = this.productIcon.color;
			this.productIcon.color = new Color(color.r, color.g, color.b, 1f);
			this.labShareText.gameObject.SetActive(false);
			return;
		}
		else
		{
			// Research mode: slots show matrixServed, which is stored in points where 3600 make
			// one item.
			if (lab.researchMode)
			{
				this.speedGroup.gameObject.SetActive(true);
				this.tipsGroup.gameObject.SetActive(false);
				for (int m = 0; m < this.itemButtons.Length; m++)
				{
					bool unlocked = this.matrixRecipes[m] != null && this.history.RecipeUnlocked(this.matrixRecipes[m].ID);
					int servedPoints = lab.matrixServed[m];
					int incPoints = lab.matrixIncServed[m];
					// split_inc removes the partial item's points and their share of inc, leaving
					// whole items only. Example: 7300 points with 7300 inc gives a remainder of
					// 100 and leaves 7200 and 7200, which is 2 items with 2 inc.
					int remainder = lab.matrixServed[m] % 3600;
					this.split_inc(ref servedPoints, ref incPoints, remainder);
					int servedCount = servedPoints / 3600;
					int incCount = incPoints / 3600;
					this.itemButtons[m].tips.itemId = this.matrixProtos[m].ID;
					this.itemButtons[m].tips.itemInc = incCount;
					this.itemButtons[m].tips.itemCount = servedCount;
					this.itemButtons[m].tips.type = UIButton.ItemTipType.Item;
					this.itemButtons[m].button.interactable = unlocked;
					this.itemIcons[m].sprite = this.matrixProtos[m].iconSprite;
					this.itemIcons[m].enabled = unlocked;
					this.itemIcons[m].rectTransform.sizeDelta = new Vector2(40f, 40f);
					// The bar shows the partial item. 0.00027777778 is 1/3600, so 1800 leftover
					// points fill half the bar.
					this.itemPercents[m].fillAmount = 0.00027777778f * (float)(lab.matrixServed[m] % 3600);
					// A locked slot with nothing in it shows no count, but a locked slot that
					// still holds items shows them.
					this.itemCountTexts[m].text = (((servedCount == 0) && !unlocked) ? "" : servedCount.ToString());
					this.itemLocks[m].enabled = !unlocked;
					int incLevel = (lab.matrixServed[m] == 0) ? 0 : (lab.matrixIncServed[m] / lab.matrixServed[m]);
					int arrowLevel = Cargo.fastIncArrowTable[(incLevel > 10) ? 10 : incLevel];
					this.itemIncs[m * 3].enabled = (arrowLevel == 1);
					this.itemIncs[m * 3 + 1].enabled = (arrowLevel == 2);
					this.itemIncs[m * 3 + 2].enabled = (arrowLevel == 3);
				}
				// techSpeed is scaled by the power ratio, by 1 + extraSpeed × 0.00001, and by 60.
				// For example, techSpeed 1, ratio 1 and extraSpeed 0 give 60.0.
				float hashSpeed = powerRatio * ((float)this.history.techSpeed * (1f + (float)lab.extraSpeed * 0.1f * 0.0001f)) * 60f;
				if (!lab.replicating)
				{
					hashSpeed = 0f;
				}
				this.speedText.text = hashSpeed.ToString("0.0") + "哈希每秒".Translate();
				// The marquee advances by hashSpeed / 60 per second, so at 60 it steps through all
				// arrows once per second. The modulo on the index handles the wrap.
				this.researchMarqTime += hashSpeed / 60f * Time.deltaTime;
				int marqueeIndex = (int)(this.researchMarqTime * (float)this.speedArrows.Length) % this.speedArrows.Length;
				for (int n = 0; n < this.speedArrows.Length; n++)
				{
					this.speedArrows[n].color = ((n == marqueeIndex && lab.replicating && powerRatio > 0.1f) ? this.marqueeOnColor : this.marqueeOffColor);
				}
				// working means replication backed by power. It drives the progress bars, the
				// share text and the product icon's opacity, which is 0.05 when not working.
				bool working = false;
				bool showLackTip = false;
				if (lab.replicating)
				{
					if (powerRatio == 1f)
					{
						this.stateText.text = "正常运转".Translate();
						this.stateText.color = this.workNormalColor;
						working = true;
					}
					else if (powerRatio > 0.1f)
					{
						this.stateText.text = "电力不足".Translate();
						this.stateText.color = this.powerLowColor;
						working = true;
					}
					else
					{
						this.stateText.text = "停止运转".Translate();
						this.stateText.color = this.powerOffColor;
					}
				}
				else
				{
					bool lackOfMatrix = false;
					// Any matrix whose served points are below its matrixPoints entry stops the
					// lab and shows the lack tip.
					for (int t = 0; t < lab.matrixServed.Length; t++)
					{
						if (lab.matrixServed[t] < lab.matrixPoints[t])
						{
							lackOfMatrix = true;
							break;
						}
					}
					if (lackOfMatrix)
					{
						this.stateText.text = "矩阵不足".Translate();
						this.stateText.color = this.workStoppedColor;
						showLackTip = true;
					}
					else if (powerRatio == 1f)
					{
						// When techId is 0, a different idle key replaces the standby text.
						this.stateText.text = ((lab.techId == 0) ? "等待科技".Translate() : "待机".Translate());
						this.stateText.color = this.idleColor;
					}
					else if (powerRatio > 0.1f)
					{
						this.stateText.text = "电力不足".Translate();
						this.stateText.color = this.powerLowColor;
					}
					else
					{
						this.stateText.text = "停止运转".Translate();
						this.stateText.color = this.powerOffColor;
					}
				}
				this.productPercent.gameObject.SetActive(working);
				this.extraProductPercent.gameObject.SetActive(working);
				this.lackOfItemTip.gameObject.SetActive(showLackTip);
				this.labShareText.gameObject.SetActive(working);
				if (lab.extraSpeed > 0)
				{
					// The second line shows extraSpeed × 0.001; for example, extraSpeed 2500 shows
					// 2.5.
					this.labShareText.text = string.Format("研究站贡献值".Translate(), hashSpeed) + "\r\n" + string.Format("研究站贡献值增产".Translate(), (float)lab.extraSpeed * 0.1f * 0.01f);
				}
				else
				{
					this.labShareText.text = string.Format("研究站贡献值".Translate(), hashSpeed);
				}
				Color color2 = this.productIcon.color;
				this.productIcon.color = new Color(color2.r, color2.g, color2.b, working ? 1f : 0.05f);
				// When the game's current tech is a lab tech, the product button shows its icon,
				// name, description and upload fraction. Otherwise the no-tech tips appear, and a
				// click reaches On_T_Switch through OnProductButtonClick.
				TechProto techProto = LDB.techs.Select(this.history.currentTech);
				if (techProto != null && techProto.IsLabTech)
				{
					foreach (Text text2 in this.noTechTips)
					{
						text2.gameObject.SetActive(false);
					}
					TechState techState = this.history.TechState(this.history.currentTech);
					this.productButton.tips.itemId = 0;
					this.productButton.tips.itemInc = 0;
					this.productButton.tips.itemCount = 0;
					this.productButton.tips.type = UIButton.ItemTipType.Item;
					this.productButton.tips.tipTitle = techProto.name;
					this.productButton.tips.tipText = techProto.description;
					this.productIcon.sprite = techProto.iconSprite;
					this.productIcon.enabled = true;
					// The fraction hashUploaded / hashNeeded feeds the bar directly and is not
					// clamped here.
					this.productPercent.fillAmount = (float)((double)techState.hashUploaded / (double)techState.hashNeeded);
					this.extraProductPercent.fillAmount = 0f;
					this.productCountText.text = "";
					if (techState.curLevel > 0)
					{
						this.productLevelText.text = "等级".Translate() + techState.curLevel.ToString();
						return;
					}
					this.productLevelText.text = "";
					return;
				}
				else
				{
					foreach (Text text3 in this.noTechTips)
					{
						text3.gameObject.SetActive(true);
					}
					this.productButton.tips.itemId = 0;
					this.productButton.tips.itemInc = 0;
					this.productButton.tips.itemCount = 0;
					this.productButton.tips.type = UIButton.ItemTipType.Item;
					this.productButton.tips.tipTitle = "科技树".Translate();
					this.productButton.tips.tipText = "点击打开科技树".Translate();
					this.productIcon.sprite = this.defaultTechIcon;
					this.productIcon.enabled = false;
					this.productPercent.fillAmount = 0f;
					this.extraProductPercent.fillAmount = 0f;
					this.productCountText.text = "";
					this.productLevelText.text = "";
					return;
				}
			}
			else
			{
				foreach (Text text4 in this.noTechTips)
				{
					text4.gameObject.SetActive(false);
				}
				for (int i = 0; i < this.itemButtons.Length; i++)
				{
					bool unlocked = this.matrixRecipes[i] != null && this.history.RecipeUnlocked(this.matrixRecipes[i].ID);
					this.itemButtons[i].tips.itemId = ((this.matrixProtos[i] != null) ? this.matrixProtos[i].ID : 0);
					this.itemButtons[i].tips.itemInc = 0;
					this.itemButtons[i].tips.itemCount = 0;
					this.itemButtons[i].tips.type = UIButton.ItemTipType.Item;
					this.itemButtons[i].button.interactable = unlocked;
					this.itemIcons[i].sprite = ((this.matrixProtos[i] != null) ? this.matrixProtos[i].iconSprite : null);
					this.itemIcons[i].enabled = unlocked;
					this.itemIcons[i].rectTransform.sizeDelta = new Vector2(80f, 80f);
					this.itemPercents[i].fillAmount = 0f;
					this.itemCountTexts[i].text = (unlocked ? "制造".Translate() : "");
					this.itemLocks[i].enabled = !unlocked;
					this.itemIncs[i * 3].enabled = false;
					this.itemIncs[i * 3 + 1].enabled = false;
					this.itemIncs[i * 3 + 2].enabled = false;
				}
				this.stateText.text = "待机".Translate();
				this.stateText.color = this.idleColor;
				this.productButton.tips.itemId = 0;
				this.productButton.tips.itemInc = 0;
				this.productButton.tips.itemCount = 0;
				this.productButton.tips.type = UIButton.ItemTipType.Item;
				this.productButton.tips.tipTitle = "选择科研模式".Translate();
				this.productButton.tips.tipText = "自动研究当前科技".Translate();
				this.productIcon.sprite = this.defaultTechIcon;
				this.productIcon.enabled = true;
				this.productPercent.fillAmount = 0f;
				this.extraProductPercent.fillAmount = 0f;
				this.productCountText.text = "";
				this.productLevelText.text = "";
				this.speedGroup.gameObject.SetActive(false);
				this.tipsGroup.gameObject.SetActive(true);
				this.productPercent.gameObject.SetActive(false);
				this.extraProductPercent.gameObject.SetActive(false);
				this.lackOfItemTip.gameObject.SetActive(false);
				this.labShareText.gameObject.SetActive(false);
				Color color3 = this.productIcon.color;
				this.productIcon.color = new Color(color3.r, color3.g, color3.b, 1f);
			}
			return;
		}
	}

	public void RefreshIncUIs(ref LabComponent lab, bool lerp)
	{
		// The inc widgets appear only when tech 1151 is unlocked and the lab is in matrix mode.
		// Otherwise only the group is hidden and no other field is touched.
		bool visible = GameMain.history.TechUnlocked(1151) && lab.matrixMode;
		if (visible)
		{
			bool productive = lab.productive;
			// A non-productive lab always shows the acceleration side, and its switch is made
			// non-interactable below.
			bool extraMode = lab.productive && !lab.forceAccMode;
			Color buttonColor = extraMode ? this.incButtonColor1 : this.incButtonColor2;
			Color textColor = extraMode ? this.incTextColor1 : this.incTextColor2;
			// Extra mode shows extraSpeed × 10 / speed percent; acceleration mode shows how far
			// speedOverride exceeds speed. Example: speed 10000 with speedOverride 12500 gives
			// +25.0 %, and extraSpeed 2500 gives +2.5 %.
			this.incEffectValueText.text = "+" + (extraMode ? ((double)lab.extraSpeed * 10.0 / (double)lab.speed) : ((double)lab.speedOverride * 100.0 / (double)lab.speed - 100.0)).ToString("0.0") + " %";
			this.incEffectValueText2.text = "+" + ((double)lab.extraPowerRatio * 0.1).ToString("0.0") + " %";
			this.incEffectTypeText.text = (extraMode ? "额外产出".Translate() : "加速生产".Translate());
			// With lerp, each call moves 25% of the remaining distance (30% for the thumb), so
			// repeated per-frame calls converge over a few frames.
			this.incEffectValueText.color = (lerp ? Color.Lerp(this.incEffectValueText.color, textColor, 0.25f) : textColor);
			this.incEffectTypeText.color = (lerp ? Color.Lerp(this.incEffectTypeText.color, textColor, 0.25f) : textColor);
			Vector2 thumbPos = new Vector2((float)(extraMode ? -10 : 10), 0f);
			this.incSwitchButtonImage.color = (lerp ? Color.Lerp(this.incSwitchButtonImage.color, buttonColor, 0.25f) : buttonColor);
			// The switch image's x position depends only on Localization.isZHCN: 207 when it is
			// true, 250 otherwise.
			this.incSwitchButtonImage.rectTransform.anchoredPosition = (Localization.isZHCN ? new Vector2(207f, 0f) : new Vector2(250f, 0f));
			this.incSwitchButtonThumb.rectTransform.anchoredPosition = (lerp ? Vector2.Lerp(this.incSwitchButtonThumb.rectTransform.anchoredPosition, thumbPos, 0.3f) : thumbPos);
			this.incSwitchButton.interactable = productive;
		}
		this.incInfoGroup.gameObject.SetActive(visible);
	}

	private void OnProductButtonClick()
	{
		if (this.labId == 0 || this.factory == null)
		{
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			return;
		}
		// Any item in hand blocks every product-button action and shows a popup.
		if (this.player.inhandItemId > 0)
		{
			UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
			return;
		}
		// In research mode the button toggles the tech tree through UIGame.
		if (lab.researchMode)
		{
			this.uiGame.On_T_Switch();
			return;
		}
		if (lab.matrixMode)
		{
			if (lab.products == null)
			{
				Assert.NotNull(lab.products);
				return;
			}
			if (lab.products.Length == 0)
			{
				return;
			}
			if (lab.produced[0] <= 0)
			{
				return;
			}
			// The whole produced count is offered to the package, and produced[0] is then set to
			// 0. The pickup animation plays only for the amount actually added.
			int producedCount = (int)lab.produced[0];
			int added = this.player.TryAddItemToPackage(lab.products[0], producedCount, 0, false, 0, false);
			this.factorySystem.labPool[this.labId].produced[0] = 0;
			if (added > 0)
			{
				UIItemup.Up(lab.products[0], added);
				return;
			}
		}
		else
		{
			// Switches the lab to research on the current tech, syncs both settings for the
			// player, and starts the 0.6 s cooldown that _OnUpdate counts down.
			this.factorySystem.labPool[this.labId].SetFunction(true, 0, GameMain.history.currentTech, this.factory.entitySignPool);
			this.factorySystem.SyncLabFunctions(this.player, this.labId);
			this.factorySystem.SyncLabForceAccMode(this.player, this.labId);
			this.productButtonCdTime = 0.6f;
		}
	}

	private void OnBackButtonClick()
	{
		if (this.labId == 0 || this.factory == null)
		{
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			return;
		}
		// Items are taken back before the function and force-acc settings are synced.
		this.factorySystem.TakeBackItems_Lab(this.player, this.labId);
		this.factorySystem.SyncLabFunctions(this.player, this.labId);
		this.factorySystem.SyncLabForceAccMode(this.player, this.labId);
	}

	private void OnItemButtonClick(int index)
	{
		// Indices come from button data set in _OnRegEvent and from OnPlayerIntendToTransferItems,
		// both bounded by the button or prototype arrays.
		if (index < 0 || index >= this.matrixProtos.Length)
		{
			Assert.CannotBeReached();
			return;
		}
		if (this.labId == 0 || this.factory == null)
		{
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			return;
		}
		if (lab.researchMode)
		{
			if (lab.matrixServed == null)
			{
				Assert.NotNull(lab.matrixServed);
				return;
			}
			if (lab.matrixServed.Length <= index)
			{
				Assert.NotNull(lab.matrixServed);
				return;
			}
			// A hand with an item id but zero count is cleared, and the click ends there.
			if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
			{
				this.player.SetHandItems(0, 0, 0);
				return;
			}
			if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
			{
				int protoId = this.matrixProtos[index].ID;
				if (this.player.inhandItemId != protoId)
				{
					UIRealtimeTip.Popup("只能放入".Translate() + this.matrixProtos[index].name, true, 0);
					return;
				}
				// Each slot holds at most 100 items. For example, with 97 served and 10 in hand, 3
				// are moved and the rest stay in hand.
				int servedCount = lab.matrixServed[index] / 3600;
				int space = (int)(100L - (long)servedCount);
				if (space < 0)
				{
					space = 0;
				}
				int putCount = (this.player.inhandItemCount < space) ? this.player.inhandItemCount : space;
				if (putCount <= 0)
				{
					UIRealtimeTip.Popup("栏位已满".Translate(), true, 0);
					return;
				}
				int handCount = this.player.inhandItemCount;
				int handInc = this.player.inhandItemInc;
				int moveCount = putCount;
				// split_inc gives the moved items their share of the hand's inc points. handCount
				// and handInc are scratch copies; the hand itself is updated through the Unsafe
				// setters. Both values are stored in points, hence × 3600.
				int moveInc = this.split_inc(ref handCount, ref handInc, moveCount);
				this.factorySystem.labPool[this.labId].matrixServed[index] += moveCount * 3600;
				this.factorySystem.labPool[this.labId].matrixIncServed[index] += moveInc * 3600;
				this.player.AddHandItemCount_Unsafe(-moveCount);
				this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc - moveInc);
				// When the hand empties, id, count and inc are all reset so no inc is left on an
				// empty hand.
				if (this.player.inhandItemCount <= 0)
				{
					this.player.SetHandItemId_Unsafe(0);
					this.player.SetHandItemCount_Unsafe(0);
					this.player.SetHandItemInc_Unsafe(0);
					return;
				}
			}
			else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
			{
				// Only whole items are taken. split_inc separates the partial item's points and
				// their inc share (remainderInc), and both stay in the slot.
				int servedPoints = lab.matrixServed[index];
				int incPoints = lab.matrixIncServed[index];
				int remainder = lab.matrixServed[index] % 3600;
				int remainderInc = this.split_inc(ref servedPoints, ref incPoints, remainder);
				int takeCount = servedPoints / 3600;
				int takeInc = incPoints / 3600;
				if (takeCount <= 0)
				{
					return;
				}
				// Shift or control sends the items to the package; otherwise they go into the
				// hand. In either case the slot is then set to the partial remainder.
				if (VFInput.shift || VFInput.control)
				{
					int added = this.player.TryAddItemToPackage(this.matrixProtos[index].ID, takeCount, takeInc, false, 0, false);
					if (added > 0)
					{
						UIItemup.Up(this.matrixProtos[index].ID, added);
					}
				}
				else
				{
					this.player.SetHandItemId_Unsafe(this.matrixProtos[index].ID);
					this.player.SetHandItemCount_Unsafe(takeCount);
					this.player.SetHandItemInc_Unsafe(takeInc);
				}
				this.factorySystem.labPool[this.labId].matrixServed[index] = remainder;
				this.factorySystem.labPool[this.labId].matrixIncServed[index] = remainderInc;
				return;
			}
		}
		else
		{
			if (lab.matrixMode)
			{
				if (lab.requires == null)
				{
					Assert.NotNull(lab.requires);
					return;
				}
				// Indices past the end of requires are ignored without an assert.
				if (lab.requires.Length <= index)
				{
					return;
				}
				if (this.player.inhandItemId > 0 && this.player.inhandItemCount == 0)
				{
					this.player.SetHandItems(0, 0, 0);
					return;
				}
				if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
				{
					int requireId = (int)lab.requires[index];
					ItemProto itemProto = LDB.items.Select(requireId);
					if (itemProto == null)
					{
						return;
					}
					if (this.player.inhandItemId != requireId)
					{
						UIRealtimeTip.Popup("只能放入".Translate() + itemProto.name, true, 0);
						return;
					}
					// Matrix-mode slots count plain items with no 3600 scaling, under the same
					// 100-item cap.
					int servedCount = (int)lab.served[index];
					int space = (int)(100L - (long)servedCount);
					if (space < 0)
					{
						space = 0;
					}
					int putCount = (this.player.inhandItemCount < space) ? this.player.inhandItemCount : space;
					if (putCount <= 0)
					{
						UIRealtimeTip.Popup("栏位已满".Translate(), true, 0);
						return;
					}
					int handCount = this.player.inhandItemCount;
					int handInc = this.player.inhandItemInc;
					int moveCount = putCount;
					int moveInc = this.split_inc(ref handCount, ref handInc, moveCount);
					this.factorySystem.labPool[this.labId].served[index] += moveCount;
					this.factorySystem.labPool[this.labId].incServed[index] += moveInc;
					this.player.AddHandItemCount_Unsafe(-moveCount);
					this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc - moveInc);
					if (this.player.inhandItemCount <= 0)
					{
						this.player.SetHandItemId_Unsafe(0);
						this.player.SetHandItemCount_Unsafe(0);
						this.player.SetHandItemInc_Unsafe(0);
						return;
					}
				}
				else if (this.player.inhandItemId == 0 && this.player.inhandItemCount == 0)
				{
					if (lab.served[index] <= 0)
					{
						return;
					}
					// Takes the whole slot. served and incServed are zeroed after the hand-off,
					// whichever target was chosen.
					int takeCount = (int)lab.served[index];
					int takeInc = (int)lab.incServed[index];
					if (VFInput.shift || VFInput.control)
					{
						int added = this.player.TryAddItemToPackage(lab.requires[index], takeCount, takeInc, false, 0, false);
						if (added > 0)
						{
							UIItemup.Up(lab.requires[index], added);
						}
					}
					else
					{
						this.player.SetHandItemId_Unsafe(lab.requires[index]);
						this.player.SetHandItemCount_Unsafe(takeCount);
						this.player.SetHandItemInc_Unsafe(takeInc);
					}
					this.factorySystem.labPool[this.labId].served[index] = 0;
					this.factorySystem.labPool[this.labId].incServed[index] = 0;
					return;
				}
			}
			else
			{
				// Neither mode: a slot click sets the lab to that matrix's recipe, passing 0 when
				// the recipe is null.
				if (this.player.inhandItemId > 0)
				{
					UIRealtimeTip.Popup("不能手动放入物品".Translate(), true, 0);
					return;
				}
				RecipeProto recipeProto = this.matrixRecipes[index];
				this.factorySystem.labPool[this.labId].SetFunction(false, (recipeProto != null) ? recipeProto.ID : 0, 0, this.factory.entitySignPool);
				this.factorySystem.SyncLabFunctions(this.player, this.labId);
				this.factorySystem.SyncLabForceAccMode(this.player, this.labId);
			}
		}
	}

	private void OnPlayerIntendToTransferItems(int _itemId, int _itemCount, int _itemInc)
	{
		if (this.labId == 0 || this.factory == null)
		{
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			return;
		}
		if (lab.researchMode)
		{
			// Routes the offered item to the first matrix slot with that id, and only if its
			// button is interactable. The count and inc arguments are not read; the click handler
			// works from the player's hand.
			for (int i = 0; i < this.matrixProtos.Length; i++)
			{
				if (_itemId == this.matrixProtos[i].ID)
				{
					if (!this.itemButtons[i].button.interactable)
					{
						return;
					}
					this.OnItemButtonClick(i);
					return;
				}
			}
			return;
		}
		else if (lab.matrixMode)
		{
			// requires is read without a null check here, so matrix mode needs it set.
			for (int j = 0; j < lab.requires.Length; j++)
			{
				if (_itemId == lab.requires[j])
				{
					if (!this.itemButtons[j].button.interactable)
					{
						break;
					}
					this.OnItemButtonClick(j);
					return;
				}
			}
		}
	}

	private void OnAlarmSwitchButtonClick(int obj)
	{
		if (this.labId == 0 || this.factory == null)
		{
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		if (lab.id != this.labId)
		{
			return;
		}
		// An existing warning (warningId above 0) is disabled, otherwise one is enabled. _OnUpdate
		// shows the new state on the next frame.
		if (this.factory.entityPool[lab.entityId].warningId > 0)
		{
			this.factory.DisableEntityWarning(lab.entityId);
			return;
		}
		this.factory.EnableEntityWarning(lab.entityId);
	}

	private void OnIncSwitchClick()
	{
		if (this.labId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		ref LabComponent lab = ref this.factorySystem.labPool[this.labId];
		// Only productive labs can flip forceAccMode, matching the interactable state set in
		// RefreshIncUIs.
		if (!lab.productive)
		{
			return;
		}
		this.factorySystem.labPool[this.labId].forceAccMode = !lab.forceAccMode;
		this.factorySystem.SyncLabForceAccMode(this.player, this.labId);
	}

	/// <summary>
	/// Removes p units from a count n carrying m inc points, returns the inc points given to the
	/// removed part, and leaves n and m holding what stays. m / n is shared evenly; the leftover m
	/// % n stays with the remaining units first, and the removed part gets only the excess. When n
	/// is 0 it returns 0 and changes nothing.
	/// </summary>
	private int split_inc(ref int n, ref int m, int p)
	{
		if (n == 0)
		{
			return 0;
		}
		int incPerItem = m / n;
		int incRemainder = m - incPerItem * n;
		n -= p;
		incRemainder -= n;
		// Example: n 10, m 29, p 4 gives 2 per unit and a leftover of 9. Six units remain, 9 − 6 =
		// 3 extra, so 11 is returned and m becomes 18. With m 25 the leftover 5 does not exceed 6,
		// so 8 is returned and m is 17.
		int result = (incRemainder > 0) ? (incPerItem * p + incRemainder) : (incPerItem * p);
		m -= result;
		return result;
	}
}
