/*
 * Weapon display that mirrors the mecha's ammo, bomb and laser state. Init stores the mecha and
 * history. Opening and every update call RefreshPanelCompletely, which reads the current ammo, its
 * inc arrows, each ammo storage grid, the bomb storage and the laser energy. It then writes icons,
 * counts, fill amounts, colours and button highlights. The click handlers only change mecha
 * fields, so their effect appears on the next refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZS_WeaponPanel : ManualBehaviour
{
	[SerializeField]
	public RectTransform currentAmmoTrans;

	[SerializeField]
	public Image currentAmmoIcon;

	[SerializeField]
	public Image ammoProgress;

	[SerializeField]
	public Text currentAmmoCountText;

	[SerializeField]
	public Image[] ammoSlotIcons;

	[SerializeField]
	public Text[] ammoSlotTexts;

	[SerializeField]
	public Image[] currentAmmoIncImages;

	[SerializeField]
	public Image[] ammoSlotIncImages;

	[SerializeField]
	public Image bombIcon;

	[SerializeField]
	public Image laserIcon;

	[SerializeField]
	public Image laserProgress;

	[SerializeField]
	public UIButton autoReplenishAmmoButton;

	[SerializeField]
	public UIButton ammoActiveButton1;

	[SerializeField]
	public UIButton ammoActiveButton2;

	[SerializeField]
	public UIButton ammoActiveButton3;

	[SerializeField]
	public UIButton laserActiveButton;

	[SerializeField]
	public Color ammoProgressNormalColor;

	[SerializeField]
	public Color ammoProgressDisableColor;

	[SerializeField]
	public Color laserIconOnColor;

	[SerializeField]
	public Color laserIconOffColor;

	[SerializeField]
	public Color laserProgressNormalColor;

	[SerializeField]
	public Color laserProgressRechargeColor;

	[SerializeField]
	public Color laserProgressDisableColor;

	[SerializeField]
	public Sprite speed1;

	[SerializeField]
	public Sprite speed2;

	[SerializeField]
	public Sprite speed3;

	private int frame;

	private int hoverAmmoIndex;

	private float ammoTipDelayTime;

	private float laserTipDelayTime;

	private bool hoverLaserIcon;

	private bool hoverCurrentAmmoIcon;

	private UIItemTip ammoItemTip;

	public GameData gameData => data as GameData;
	
	private Mecha mecha;
	private GameHistoryData history;


	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		mecha = gameData.mainPlayer.mecha;
		history = gameData.history;
		
		return true;
	}

	protected override void _OnFree()
	{
		mecha = null;
		history = null;
	}

	protected override void _OnOpen()
	{
		frame = 0;
		RefreshPanelCompletely();
	}

	protected override void _OnClose()
	{
		frame = 0;
	}


	protected override void _OnRegEvent()
	{
		autoReplenishAmmoButton.onClick += OnAutoReplenishButtonClick;
		ammoActiveButton1.onClick += OnAmmoActiveButton1Click;
		ammoActiveButton2.onClick += OnAmmoActiveButton2Click;
		ammoActiveButton3.onClick += OnAmmoActiveButton3Click;
		laserActiveButton.onClick += OnLaserActiveButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		autoReplenishAmmoButton.onClick -= OnAutoReplenishButtonClick;
		ammoActiveButton1.onClick -= OnAmmoActiveButton1Click;
		ammoActiveButton2.onClick -= OnAmmoActiveButton2Click;
		ammoActiveButton3.onClick -= OnAmmoActiveButton3Click;
		laserActiveButton.onClick -= OnLaserActiveButtonClick;
	}

	protected override void _OnUpdate()
	{
		frame++;
		RefreshPanelCompletely();
	}

	protected override void _OnLateUpdate()
	{
		
	}

	private void RefreshPanelCompletely()
	{
		ItemProto proto = LDB.items.Select(mecha.ammoItemId);
		Sprite icon;
		int hpMax,maxHpWithInc,ammoInc,fastIncValue;
		int num;
		Image currentIncImage;

		//currentAmmo
		//icon
		if(proto != null)
		{
			currentAmmoTrans.gameObject.SetActive(true);
			currentAmmoIcon.sprite = proto.iconSprite;

			//count
			hpMax = proto.HpMax;
			// The bullet capacity is raised by the inc table value. For example, hpMax 100 with a
			// table value of 250 gives 100*250*0.001 = 25, plus 0.1, truncated to 25, for a
			// capacity of 125. The 0.1 keeps a product that lands just below a whole number from
			// being cut one short.
			maxHpWithInc = hpMax + (int)((double)hpMax * (double)Cargo.incTable[mecha.ammoInc] * 0.001 + 0.1);
			// Fill is the bullet count divided by that raised capacity, and it is 0 when no
			// bullets remain.
			ammoProgress.fillAmount = (mecha.ammoBulletCount > 0 ? mecha.ammoBulletCount/(float)(maxHpWithInc) : 0);
			currentAmmoCountText.text = (mecha.ammoBulletCount > 0 ? mecha.ammoBulletCount.ToString() : "");
		}
		else
		{
			currentAmmoTrans.gameObject.SetActive(false);
			currentAmmoIcon.sprite = null;
			ammoProgress.fillAmount = 0;
		}
		
		
		// Alpha 0.2 dims the icon when no bullets remain or when ammoSelectSlot is 0, the value
		// the slot buttons set when deselecting.
		currentAmmoIcon.color = (mecha.ammoBulletCount == 0 || mecha.ammoSelectSlot == 0 ? new Color(1,1,1,0.2f) : Color.white);
		currentAmmoIcon.enabled = currentAmmoIcon.sprite != null;
		ammoProgress.color = (mecha.ammoSelectSlot == 0 ? ammoProgressDisableColor : ammoProgressNormalColor);
		
		//currentInc
		ammoInc = mecha.ammoInc;
		// The arrow image at index n is enabled when fastIncValue is at least n+1. A value of 2
		// lights the first two arrows, and 3 or more lights all three.
		fastIncValue = Cargo.fastIncArrowTable[ammoInc];
		
		currentIncImage = currentAmmoIncImages[0];
		if(fastIncValue < 1)
			num = 0;
		else
			num = 1;
		currentIncImage.enabled = num != 0;
		currentIncImage = currentAmmoIncImages[1];
		if(fastIncValue < 2)
			num = 0;
		else
			num = 1;
		currentIncImage.enabled = num != 0;
		currentIncImage = currentAmmoIncImages[2];
		if(fastIncValue < 3)
			num = 0;
		else
			num = 1;
		currentIncImage.enabled = num != 0;
		
		//ammoSlots
		for(int i=0;i<mecha.ammoStorage.grids.Length;i++)
		{
			// ammoSlotIcons and ammoSlotTexts are indexed by grid, and ammoSlotIncImages holds
			// three images per grid at 3*i to 3*i+2. These arrays must therefore cover every grid.
			ref StorageComponent.GRID grid = ref mecha.ammoStorage.grids[i];
			proto = LDB.items.Select(grid.itemId);
			//Icon
			if(proto != null)
			{
				ammoSlotIcons[i].sprite = proto.iconSprite;
				ammoSlotTexts[i].text = (grid.count > 0 ? grid.count.ToString() : "");
			}
			else
			{
				ammoSlotIcons[i].sprite = null;
				ammoSlotTexts[i].text = "";
			}
			
			ammoSlotIcons[i].color = (grid.count == 0 ? new Color(1,1,1,0.2f) : Color.white);
			ammoSlotIcons[i].enabled = ammoSlotIcons[i].sprite != null;
			
			//incs
			if(grid.count > 0)
			{
				// Average inc per item uses integer division and is capped at 10 before the
				// lookup. For example, 25 over 10 items gives 2, and 120 over 10 gives 12, which
				// is capped to 10. Empty grids skip this branch, which avoids dividing by zero,
				// and hide their arrows.
				ammoInc = grid.inc/grid.count;
				fastIncValue = Cargo.fastIncArrowTable[(ammoInc > 10 ? 10 : ammoInc)];
				currentIncImage = ammoSlotIncImages[3*i];
				if(fastIncValue < 1)
					num = 0;
				else
					num = 1;
				currentIncImage.enabled = num != 0;
				currentIncImage = ammoSlotIncImages[3*i+1];
				if(fastIncValue < 2)
					num = 0;
				else
					num = 1;
				currentIncImage.enabled = num != 0;
				currentIncImage = ammoSlotIncImages[3*i+2];
				if(fastIncValue < 3)
					num = 0;
				else
					num = 1;
				currentIncImage.enabled = num != 0;
			}
			else
			{
				ammoSlotIncImages[3*i].enabled = false;
				ammoSlotIncImages[3*i+1].enabled = false;
				ammoSlotIncImages[3*i+2].enabled = false;
			}
		}
		
		//bomb
		if(mecha.bombStorage.isEmpty)
			bombIcon.enabled = true;
		else
			bombIcon.enabled = false;
		
		// The laser icon takes the on colour only while the laser is active and not recharging.
		// The bar separates three states: active, active but recharging, and inactive.
		laserProgress.fillAmount = (float)mecha.laserEnergy/(float)mecha.laserEnergyCapacity;
		
		//laser_Icon_Color
		if(mecha.laserActive && !mecha.laserRecharging)
			laserIcon.color = laserIconOnColor;
		else
			laserIcon.color = laserIconOffColor;
		//laser_Progress_Color
		if(mecha.laserActive && !mecha.laserRecharging)
			laserProgress.color = laserProgressNormalColor;
		else if(mecha.laserActive)
			laserProgress.color = laserProgressRechargeColor;
		else
			laserProgress.color = laserProgressDisableColor;
		
		
		// Highlights are rewritten on every refresh, so they always follow the mecha fields rather
		// than the last click.
		autoReplenishAmmoButton.highlighted = mecha.autoReplenishAmmo;
		ammoActiveButton1.highlighted = (mecha.ammoSelectSlot == 1);
		ammoActiveButton2.highlighted = (mecha.ammoSelectSlot == 2);
		ammoActiveButton3.highlighted = (mecha.ammoSelectSlot == 3);
		laserActiveButton.highlighted = mecha.laserActive;

	}

	public void OnAutoReplenishButtonClick(int obj) {
		mecha.autoReplenishAmmo = !mecha.autoReplenishAmmo;
	}

	/// <summary>
	/// Clicking the slot that is already selected sets ammoSelectSlot to 0, deselecting it. Buttons
	/// 2 and 3 work the same way for their own slots.
	/// </summary>
	public void OnAmmoActiveButton1Click(int obj) {
		if(mecha.ammoSelectSlot == 1)
			mecha.ammoSelectSlot = 0;
		else
			mecha.ammoSelectSlot = 1;
	}

	public void OnAmmoActiveButton2Click(int obj) {
		if(mecha.ammoSelectSlot == 2)
			mecha.ammoSelectSlot = 0;
		else
			mecha.ammoSelectSlot = 2;
	}

	public void OnAmmoActiveButton3Click(int obj) {
		if(mecha.ammoSelectSlot == 3)
			mecha.ammoSelectSlot = 0;
		else
			mecha.ammoSelectSlot = 3;
	}

	public void OnLaserActiveButtonClick(int obj) {
		mecha.laserActive = !mecha.laserActive;
	}

	public void OnCurrentAmmoIconMouseEnter() {
		hoverCurrentAmmoIcon = true;
	}

	public void OnCurrentAmmoIconMouseExit() {
		hoverCurrentAmmoIcon = false;
	}

	public void OnLaserIconMouseEnter() {
		hoverLaserIcon = true;
	}

	public void OnLaserIconMouseExit() {
		hoverLaserIcon = false;
	}
}
