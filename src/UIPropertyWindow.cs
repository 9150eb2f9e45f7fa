/*
 * Creates one property entry for each id in PropertySystem.itemIds and updates all of them each
 * frame while the window is open. LoadData, run from OnGameBegin, must therefore complete before
 * the window opens or updates. On opening, the window closes every entry's slider group and may
 * show a notice in place of the title. It also holds the glow scales and per-frame rotation steps
 * that every entry reads in UpdateGlow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPropertyWindow : ManualBehaviour
{
	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
		this.entries = null;
	}

	protected override bool _OnInit()
	{
		this.gameData = (this.data as GameData);
		return true;
	}

	protected override void _OnFree()
	{
		for (int i = 0; i < this.entries.Length; i++)
		{
			this.entries[i]._Free();
			this.entries[i]._Destroy();
		}
	}

	protected override void _OnRegEvent()
	{
	}

	protected override void _OnUnregEvent()
	{
	}

	protected override void _OnOpen()
	{
		this.tipText.gameObject.SetActive(false);
        this.titleText.gameObject.SetActive(true);
		// The checks run in order and the first match wins: not the player's own formal game, then
		// sandbox mode, then recorded abnormal data. If none matches, the title stays shown.
		if (!GameMain.gameScenario.achievementLogic.isSelfFormalGame)
		{
			this.tipText.gameObject.SetActive(true);
			this.titleText.gameObject.SetActive(false);
			this.tipText.text = Localization.Translate("元数据系统用户不一致提示");
		}
        else if (GameMain.data.gameDesc.isSandboxMode)
        {
            this.tipText.gameObject.SetActive(true);
            this.titleText.gameObject.SetActive(false);
            this.tipText.text = Localization.Translate("沙盒模式元数据系统提示");
        }
        else if (!GameMain.data.abnormalData.NothingAbnormal())
		{
            this.tipText.gameObject.SetActive(true);
            this.titleText.gameObject.SetActive(false);
            this.tipText.text = Localization.Translate("元数据系统作弊提示");
        }
		this.CloseAllEntriesExchangeGroup();
		this.UpdateEntries();
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnUpdate()
	{
		this.UpdateEntries();
	}

	protected override void _OnLateUpdate()
	{
	}

	public void OnGameBegin()
	{
		this.LoadData();
	}

	public void LoadData()
	{
		int[] array = PropertySystem.itemIds;
		this.entries = new UIPropertyEntry[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			int num = array[i];
			UIPropertyEntry uipropertyEntry = UnityEngine.Object.Instantiate<UIPropertyEntry>(this.entryPrefab, this.contentRect);
			uipropertyEntry._Create();
			// SetData runs before _Init, so the item, the index and is6006 are already set when
			// the entry initialises and opens.
			uipropertyEntry.SetData(num, i);
			uipropertyEntry._Init(this.gameData);
			this.entries[i] = uipropertyEntry;
			uipropertyEntry._Open();
		}
	}

	public void CloseAllEntriesExchangeGroup()
	{
		for (int i = 0; i < this.entries.Length; i++)
		{
			this.entries[i].showSliderGroup = false;
			this.entries[i].ResetRealizeMode();
		}
	}

	public void UpdateEntries()
	{
		for (int i = 0; i < this.entries.Length; i++)
		{
			this.entries[i]._Update();
		}
	}

    [SerializeField]
    public UIPropertyEntry entryPrefab;
    [SerializeField]
    public RectTransform contentRect;
    [SerializeField]
    public Text titleText;
    [SerializeField]
    public Text tipText;
    public UIPropertyEntry[] entries;
    public float scale0;
    public float scale1;
    public float rot0;
    public float rot1;
    private GameData gameData;
}
