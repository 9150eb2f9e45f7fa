/*
 * Drives the panel shown after the main player dies. Determine opens it once the player has been
 * dead for more than 1.5 seconds and is not already respawning, and closes it otherwise. On each
 * open, the panel writes the location and elapsed game time and refreshes per-item property
 * counts. Outside sandbox mode, it also builds two respawn buttons per cost row from the death
 * action: redeploy at the listed cost, and immediate revive at double cost. The selected option is
 * stored on the death action, so _OnInit must run before any open, update or click handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NGPT;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIDeathPanel : ManualBehaviour
{
	protected override void _OnCreate()
	{
		// Template reused by _OnOpen, which overwrites the hour field at index 0 (four
		// characters), minutes at index 5 and seconds at index 8.
		this.timeText = new StringBuilder("0000:00:00", 12);
		int[] array = PropertySystem.itemIds;
		// One icon row and one cost tip per property item id; UpdatePropertyGroup indexes both
		// arrays with the same loop index.
		this.propertyItems = new UIIconCount[array.Length];
		this.propertyTips = new Text[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			UIIconCount uiiconCount = UnityEngine.Object.Instantiate<UIIconCount>(this.propertyItemPrefab, this.propertyRect);
			// Rows stack downward 30 units apart starting at -48: row 0 sits at -48, row 2 at
			// -108.
			uiiconCount.y = (float)(-48 - 30 * i);
			uiiconCount.gameObject.SetActive(true);
			this.propertyItems[i] = uiiconCount;
			// Each instantiated row must have a child named tip with a Text component, which
			// UpdatePropertyGroup fills with the selected option's cost.
			this.propertyTips[i] = uiiconCount.transform.Find("tip").GetComponent<Text>();
		}
		this.propertyRect.sizeDelta = new Vector2(this.propertyRect.sizeDelta.x, 220f);
		this.propertyRect.anchoredPosition = new Vector2(50f, 0f);
	}

	protected override void _OnDestroy()
	{
		// Destroys only the rows made in _OnCreate; the respawn option buttons are torn down in
		// _OnClose instead.
		for (int i = 0; i < this.propertyItems.Length; i++)
		{
			UnityEngine.Object.Destroy(this.propertyItems[i].gameObject);
		}
		this.propertyItems = null;
	}

	protected override bool _OnInit()
	{
		// The death action stores the selected respawn option (see seletedOption) and performs
		// Respawn, so every later member depends on this reference.
		this.actionDeath = GameMain.mainPlayer.controller.actionDeath;
		this.saveGameButton.Init();
		this.loadGameButton.Init();
		return true;
	}

	protected override void _OnFree()
	{
		// After this, seletedOption can no longer be read or written until the next _OnInit.
		this.actionDeath = null;
		// Restarts the 1.5 second delay in Determine from zero for the next session.
		this.timeSinceKilledF = 0f;
	}

	protected override void _OnRegEvent()
	{
		this.sandboxButton.onClick += this.OnSandboxButtonClick;
		this.saveGameButton.onClick += this.OnSaveGameButtonClick;
		this.loadGameButton.onClick += this.OnLoadGameButtonClick;
		this.propertyDetailButton.onClick += this.OnPropertyDetailButtonClick;
		this.redeployButton.onClick += this.OnRedeployButtonClick;
		this.reassembleButton.onClick += this.OnReassembleButtonClick;
		this.respawnConfirmButton.onClick += this.OnRespawnConfirmButtonClick;
		this.respawnCancelButton.onClick += this.OnRespawnCancelButtonClick;
		// Clicking the empty background area cancels any selected respawn option.
		this.blankPlace.onClick.AddListener(new UnityAction(this.ClearSelection));
	}

	protected override void _OnUnregEvent()
	{
		this.sandboxButton.onClick -= this.OnSandboxButtonClick;
		this.saveGameButton.onClick -= this.OnSaveGameButtonClick;
		this.loadGameButton.onClick -= this.OnLoadGameButtonClick;
		this.propertyDetailButton.onClick -= this.OnPropertyDetailButtonClick;
		this.redeployButton.onClick -= this.OnRedeployButtonClick;
		this.reassembleButton.onClick -= this.OnReassembleButtonClick;
		this.respawnConfirmButton.onClick -= this.OnRespawnConfirmButtonClick;
		this.respawnCancelButton.onClick -= this.OnRespawnCancelButtonClick;
		// RemoveAllListeners drops every listener on blankPlace, not only ClearSelection.
		this.blankPlace.onClick.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		// Zero marks the first update after opening, when _OnUpdate rewinds both tweeners.
		this.openedTime = 0f;
		this.seletedOption = -1;
		// The location text falls back from local planet, to local star, to the translated default
		// key when neither exists.
		string text = Localization.Translate("外太空");
		if (GameMain.localPlanet != null)
		{
			text = GameMain.localPlanet.displayName;
		}
		else if (GameMain.localStar != null)
		{
			text = GameMain.localStar.displayName;
		}
		// gameTime is truncated to whole seconds and split into hours, minutes and seconds; for
		// example 3725 gives 1 hour, 2 minutes and 5 seconds.
		uint num = (uint)GameMain.gameTime;
		uint num2 = num / 3600U;
		uint num3 = num / 60U % 60U;
		uint num4 = num % 60U;
		StringBuilderUtility.WriteUInt(this.timeText, 0, 4, num2, 2, ' ');
		StringBuilderUtility.WriteUInt(this.timeText, 5, 2, num3, 2, ' ');
		StringBuilderUtility.WriteUInt(this.timeText, 8, 2, num4, 2, ' ');
		// Trim strips leading and trailing whitespace from the filled template before it is shown.
		string text2 = this.timeText.ToString().Trim();
		this.stateText.text = Localization.Translate("星区") + GameMain.data.gameDesc.clusterString + "\r\n" + text + " " + text2;
		int[] array = PropertySystem.itemIds;
		for (int i = 0; i < array.Length; i++)
		{
			int itemId = array[i];
			// Icons are set once per open; the counts beside them are refreshed every frame by
			// UpdatePropertyGroup.
			this.propertyItems[i].SetPropertyIcon(itemId, 0, true);
		}
		bool isSandboxMode = GameMain.data.gameDesc.isSandboxMode;
		// The switch-to-sandbox button appears only outside sandbox mode, while the direct
		// redeploy and reassemble buttons appear only inside it.
		this.sandboxButton.gameObject.SetActive(!GameMain.data.gameDesc.isSandboxMode);
		this.redeployButton.gameObject.SetActive(isSandboxMode);
		this.reassembleButton.gameObject.SetActive(isSandboxMode);
		this.UpdatePropertyGroup();
		// Builds fresh option buttons on every open; _OnClose destroys them, so opens and closes
		// must stay paired or buttons pile up under respawnRect.
		this.CalculateRespawnOptionsGroup();
		// Moving the panel to the end of its parent's children makes it draw above its siblings.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		this.openedTime = 0f;
		// The buttons are recreated on the next open, so they are destroyed here and the list is
		// dropped.
		if (this.respawnOptionButtons != null)
		{
			for (int i = 0; i < this.respawnOptionButtons.Count; i++)
			{
				UnityEngine.Object.Destroy(this.respawnOptionButtons[i].gameObject);
			}
			this.respawnOptionButtons.Clear();
			this.respawnOptionButtons = null;
		}
		// The cost and zero text lists refer to labels inside the destroyed buttons, so they are
		// emptied together and rebuilt by CalculateRespawnOptionsGroup.
		if (this.costTexts != null)
		{
			this.costTexts.Clear();
			this.costTexts = null;
		}
		if (this.zeroTexts != null)
		{
			this.zeroTexts.Clear();
			this.zeroTexts = null;
		}
	}

	protected override void _OnUpdate()
	{
		// Keeps the cursor forced visible on every frame while the panel is open.
		UICursor.forceShowCursor = true;
		// On the first frame after opening, both animations are rewound so they play from the
		// start.
		if (this.openedTime == 0f)
		{
			this.bgTweener.normalizedTime = 0f;
			this.contentTweener.normalizedTime = 0f;
		}
		this.openedTime += Time.deltaTime;
		if (this.bgTweener.normalizedTime < 1f)
		{
			this.bgTweener.Play0To1Continuing();
		}
		// Content starts animating only once the background passes 70 percent; until then it is
		// held at zero.
		if (this.bgTweener.normalizedTime > 0.7f)
		{
			if (this.contentTweener.normalizedTime < 1f)
			{
				this.contentTweener.Play0To1Continuing();
			}
		}
		else
		{
			this.contentTweener.normalizedTime = 0f;
		}
		float a;
		float b;
		float num;
		// Hovering save or load clears any selection and swaps the cost view: cost values fade to
		// 0, zero labels fade in to 0.6 alpha, and the or text targets 0. Otherwise costs target
		// 0.6, zero labels 0, and the or text 0.75.
		if (this.saveGameButton._isPointerEnter || this.loadGameButton._isPointerEnter)
		{
			this.ClearSelection();
			a = 0f;
			b = 0f;
			num = 0.6f;
		}
		else
		{
			a = 0.75f;
			b = 0.6f;
			num = 0f;
		}
		if (this.costTexts != null)
		{
			foreach (Text text in this.costTexts)
			{
				// Lerping by deltaTime * 8 moves alpha by a fraction of the remaining gap each
				// frame, about 13 percent per frame at 60 fps.
				text.color = Color.Lerp(text.color, new Color(text.color.r, text.color.g, text.color.b, b), Time.deltaTime * 8f);
			}
		}
		if (this.zeroTexts != null)
		{
			foreach (Text text2 in this.zeroTexts)
			{
				text2.color = Color.Lerp(text2.color, new Color(text2.color.r, text2.color.g, text2.color.b, num), Time.deltaTime * 8f);
			}
		}
		// While an option is selected, the main button group fades out, save and load are
		// disabled, and the or text fades out whatever is hovered.
		bool flag = this.seletedOption >= 0;
		this.buttonGroupCanvas.alpha = Lerp.Tween(this.buttonGroupCanvas.alpha, (float)(flag ? 0 : 1), 8f);
		this.saveGameButton.button.interactable = !flag;
		this.loadGameButton.button.interactable = !flag;
		this.orText.color = Color.Lerp(this.orText.color, new Color(this.orText.color.r, this.orText.color.g, this.orText.color.b, flag ? 0f : a), Time.deltaTime * 8f);
		this.UpdatePropertyGroup();
		this.UpdateRespawnOptionsGroup();
	}

	protected override void _OnLateUpdate()
	{
	}

	/// <summary>
	/// Adds Time.deltaTime while the player is dead, so the 1.5 second delay holds only if this
	/// runs once per frame; any frame alive resets it.
	/// </summary>
	public void Determine()
	{
		if (GameMain.mainPlayer.isAlive)
		{
			this.timeSinceKilledF = 0f;
		}
		else
		{
			this.timeSinceKilledF += Time.deltaTime;
		}
		// Once respawning starts, the panel closes even if the player is still dead.
		if (this.timeSinceKilledF > 1.5f && !GameMain.mainPlayer.respawning)
		{
			this._Open();
			return;
		}
		this._Close();
	}

	public void SwitchToSandboxModeAndRespawnNow()
	{
		// Marks the game as sandbox and enables sandbox tools before respawning with the same
		// argument the sandbox reassemble path uses.
		GameMain.data.gameDesc.isSandboxMode = true;
		GameMain.sandboxToolsEnabled = true;
		this.actionDeath.Respawn(2);
	}

	public void UpdatePropertyGroup()
	{
		// In sandbox mode the property group is hidden, and the respawn handlers skip their cost
		// checks.
		if (GameMain.data.gameDesc.isSandboxMode)
		{
			this.propertyRect.gameObject.SetActive(false);
			return;
		}
		this.propertyRect.gameObject.SetActive(true);
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		PropertySystem propertySystem = DSPGame.propertySystem;
		int[] array = PropertySystem.matrixIds;
		for (int i = 0; i < array.Length; i++)
		{
			// Shows how much of each matrix item is available for respawn under the current
			// cluster seed key.
			int itemAvaliablePropertyForRespawn = propertySystem.GetItemAvaliablePropertyForRespawn(clusterSeedKey, array[i]);
			this.propertyItems[i].SetCountTextN0(itemAvaliablePropertyForRespawn);
		}
		for (int j = 0; j < this.propertyTips.Length; j++)
		{
			// Every tip is hidden first; only items with a positive cost in the selected row are
			// shown again.
			this.propertyTips[j].gameObject.SetActive(false);
			if (this.seletedOption >= 0)
			{
				// Maps the selection back to its cost row. Values below kRespawnCostsCount are
				// redeploy rows; higher values are immediate-revive rows offset by
				// kRespawnCostsCount, with doubled costs. A cost of 5 shows " - 5" for redeploy
				// and " - 10" for revive.
				int num = (this.seletedOption < PlayerAction_Death.kRespawnCostsCount) ? this.seletedOption : (this.seletedOption - PlayerAction_Death.kRespawnCostsCount);
				int[] array2 = this.GetCurrentOptions()[num];
				if (array2[j] > 0)
				{
					this.propertyTips[j].text = " - " + array2[j] * ((this.seletedOption < PlayerAction_Death.kRespawnCostsCount) ? 1 : 2);
					this.propertyTips[j].gameObject.SetActive(true);
				}
			}
		}
	}

	public void UpdateRespawnOptionsGroup()
	{
		if (GameMain.data.gameDesc.isSandboxMode)
		{
			return;
		}
		// Target height is 320 with a selection and 240 without. The detail area fades in slowly
		// (rate 3) and out quickly (rate 25).
		float num = (this.seletedOption >= 0) ? 320f : 240f;
		float target = (float)((this.seletedOption < 0) ? 0 : 1);
		foreach (UIButton uibutton in this.respawnOptionButtons)
		{
			uibutton.highlighted = (uibutton.data == this.seletedOption);
		}
		this.respawnRect.sizeDelta = Vector2.Lerp(this.respawnRect.sizeDelta, new Vector2(this.respawnRect.sizeDelta.x, num), Time.deltaTime * 8f);
		this.respawnDetailCanvas.alpha = Mathf.Lerp(this.respawnDetailCanvas.alpha, target, Time.deltaTime * ((this.seletedOption >= 0) ? 3f : 25f));
		// Deactivating the nearly transparent detail canvas stops it drawing and receiving clicks.
		this.respawnDetailCanvas.gameObject.SetActive(this.respawnDetailCanvas.alpha > 0.01f);
		// The or text fills the span above the respawn area, 75 units short of the content height.
		// For example, content 600, respawn y -100 and height 240 give 600 - 100 - 240 - 75 = 185.
		float num2 = this.contentRect.rect.height + this.respawnRect.anchoredPosition.y - this.respawnRect.sizeDelta.y - 75f;
		this.orTextRect.anchoredPosition = new Vector2(0f, -this.contentRect.rect.height + 75f - this.respawnRect.anchoredPosition.y);
		this.orTextRect.sizeDelta = Vector2.Lerp(this.orTextRect.sizeDelta, new Vector2(this.orTextRect.sizeDelta.x, num2), Time.deltaTime * 12f);
	}

	public void CalculateRespawnOptionsGroup()
	{
		// In sandbox mode no buttons are built and the lists stay null, which is why _OnClose
		// null-checks them.
		if (GameMain.data.gameDesc.isSandboxMode)
		{
			this.respawnRect.gameObject.SetActive(false);
			return;
		}
		if (this.respawnOptionButtons == null)
		{
			this.respawnOptionButtons = new List<UIButton>();
		}
		if (this.costTexts == null)
		{
			this.costTexts = new List<Text>();
		}
		if (this.zeroTexts == null)
		{
			this.zeroTexts = new List<Text>();
		}
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		int[] array = PropertySystem.matrixIds;
		// Each row of currentOptions is one cost level, indexed per property in the same order as
		// PropertySystem.matrixIds.
		int[][] currentOptions = this.GetCurrentOptions();
		this.GetNextOptions();
		int num = currentOptions.Length;
		for (int i = 0; i < num; i++)
		{
			// Each cost row gets two buttons: the first redeploys at the listed cost, the second
			// revives immediately at double cost.
			RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(this.respawnOptionPrefab, this.respawnRect);
			RectTransform rectTransform2 = UnityEngine.Object.Instantiate<RectTransform>(this.respawnOptionPrefab, this.respawnRect);
			UIButton component = rectTransform.GetComponent<UIButton>();
			UIButton component2 = rectTransform2.GetComponent<UIButton>();
			component.tips.tipTitle = Localization.Translate("重新部署");
			component.tips.tipText = Localization.Translate("重新部署描述");
			component2.tips.tipTitle = Localization.Translate("立刻复活");
			component2.tips.tipText = Localization.Translate("立刻复活描述");
			component.gameObject.GetComponentInChildren<Text>().text = Localization.Translate("重新部署");
			component2.gameObject.GetComponentInChildren<Text>().text = Localization.Translate("立刻复活");
			// Button data encodes the option: i for redeploy, i + kRespawnCostsCount for immediate
			// revive. Every handler decodes this split.
			component.data = i;
			component2.data = i + PlayerAction_Death.kRespawnCostsCount;
			component.onClick += this.OnOptionButtonClick;
			component2.onClick += this.OnOptionButtonClick;
			UIIconCount uiiconCount = null;
			UIIconCount uiiconCount2 = null;
			UIIconCount uiiconCount3 = null;
			UIIconCount uiiconCount4 = null;
			// Only items with a positive cost get an icon. The first is kept in uiiconCount and
			// uiiconCount3, a later one in uiiconCount2 and uiiconCount4, for layout below.
			for (int j = 0; j < currentOptions[i].Length; j++)
			{
				if (currentOptions[i][j] > 0)
				{
					UIIconCount uiiconCount5 = UnityEngine.Object.Instantiate<UIIconCount>(this.propertyItemRespawnPrefab, rectTransform);
					UIIconCount uiiconCount6 = UnityEngine.Object.Instantiate<UIIconCount>(this.propertyItemRespawnPrefab, rectTransform2);
					uiiconCount5.gameObject.SetActive(true);
					uiiconCount6.gameObject.SetActive(true);
					this.costTexts.Add(uiiconCount5.transform.Find("value").GetComponent<Text>());
					this.costTexts.Add(uiiconCount6.transform.Find("value").GetComponent<Text>());
					this.zeroTexts.Add(uiiconCount5.transform.Find("zero").GetComponent<Text>());
					this.zeroTexts.Add(uiiconCount6.transform.Find("zero").GetComponent<Text>());
					int itemId = array[j];
					int num2 = currentOptions[i][j];
					int itemAvaliablePropertyForRespawn = DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(clusterSeedKey, itemId);
					uiiconCount5.SetPropertyIcon(itemId, 0, true);
					uiiconCount6.SetPropertyIcon(itemId, 0, true);
					// A cost is drawn white when the available amount covers it and in textColor0
					// otherwise; the revive copy compares against twice the cost.
					uiiconCount5.SetCountTextN0(num2, (itemAvaliablePropertyForRespawn >= num2) ? Color.white : this.textColor0);
					uiiconCount6.SetCountTextN0(num2 * 2, (itemAvaliablePropertyForRespawn >= num2 * 2) ? Color.white : this.textColor0);
					if (uiiconCount == null)
					{
						uiiconCount = uiiconCount5;
						uiiconCount3 = uiiconCount6;
					}
					else
					{
						uiiconCount2 = uiiconCount5;
						uiiconCount4 = uiiconCount6;
					}
				}
			}
			// A single cost icon is centered; two icons sit 30 units either side of center.
			if (uiiconCount2 == null)
			{
				uiiconCount.rectTrans.anchoredPosition = new Vector2(0f, 0f);
				uiiconCount3.rectTrans.anchoredPosition = new Vector2(0f, 0f);
			}
			else
			{
				uiiconCount.rectTrans.anchoredPosition = new Vector2(-30f, 0f);
				uiiconCount3.rectTrans.anchoredPosition = new Vector2(-30f, 0f);
				uiiconCount2.rectTrans.anchoredPosition = new Vector2(30f, 0f);
				uiiconCount4.rectTrans.anchoredPosition = new Vector2(30f, 0f);
			}
			this.respawnOptionButtons.Add(component);
			this.respawnOptionButtons.Add(component2);
		}
		// Buttons are in creation order: redeploy then revive for each row, all at y -60. With two
		// rows their x values are -300, 100, -100 and 300; with one row they are -100 and 100.
		for (int k = 0; k < this.respawnOptionButtons.Count; k++)
		{
			if (k == 0)
			{
				this.respawnOptionButtons[k].GetComponent<RectTransform>().anchoredPosition = new Vector2((float)((num == 2) ? -300 : -100), -60f);
			}
			else if (k == 1)
			{
				this.respawnOptionButtons[k].GetComponent<RectTransform>().anchoredPosition = new Vector2(100f, -60f);
			}
			else if (k == 2)
			{
				this.respawnOptionButtons[k].GetComponent<RectTransform>().anchoredPosition = new Vector2(-100f, -60f);
			}
			else if (k == 3)
			{
				this.respawnOptionButtons[k].GetComponent<RectTransform>().anchoredPosition = new Vector2(300f, -60f);
			}
			// The or separator shows on every button except the last; with four buttons, on
			// buttons 0 to 2.
			this.respawnOptionButtons[k].transform.Find("or")?.gameObject.SetActive(k < num * 2 - 1);
			this.respawnOptionButtons[k].gameObject.SetActive(true);
		}
		// Width is 780 for two cost rows and 600 otherwise. Height starts at 240, the unselected
		// target in UpdateRespawnOptionsGroup.
		this.respawnRect.sizeDelta = new Vector2((float)((num == 2) ? 780 : 600), 240f);
		this.respawnRect.gameObject.SetActive(true);
	}

	private void ClearSelection()
	{
		this.seletedOption = -1;
	}

	private int[][] GetCurrentOptions()
	{
		return this.actionDeath.GetCurrentOptions();
	}

	private int[][] GetNextOptions()
	{
		return this.actionDeath.GetNextOptions();
	}

	public void OnRespawnConfirmButtonClick(int data)
	{
		// Without a selection confirm does nothing; otherwise the selection's range picks redeploy
		// or immediate revive.
		if (this.seletedOption < 0)
		{
			return;
		}
		if (this.seletedOption < PlayerAction_Death.kRespawnCostsCount)
		{
			this.OnRedeployButtonClick(0);
			return;
		}
		this.OnReassembleButtonClick(0);
	}

	public void OnRespawnCancelButtonClick(int data)
	{
		this.ClearSelection();
	}

	public void OnRedeployButtonClick(int data)
	{
		// Ignored while UIStarmap.isChangingToMilkyWay is set.
		if (UIStarmap.isChangingToMilkyWay)
		{
			return;
		}
		// The direct redeploy button is visible only in sandbox mode (see _OnOpen), where respawn
		// happens with no cost check; confirm reaches the checked path below.
		if (GameMain.data.gameDesc.isSandboxMode)
		{
			this.actionDeath.Respawn(3);
			return;
		}
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		int[] array = PropertySystem.matrixIds;
		// seletedOption must be a valid redeploy row here. The check stops at the first item whose
		// available amount is below its cost and shows a message box instead of respawning.
		int[] array2 = this.GetCurrentOptions()[this.seletedOption];
		bool flag = true;
		for (int i = 0; i < array2.Length; i++)
		{
			if (array2[i] > 0)
			{
				int itemId = array[i];
				int num = array2[i];
				int itemAvaliablePropertyForRespawn = DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(clusterSeedKey, itemId);
				if (itemAvaliablePropertyForRespawn < num)
				{
					flag = false;
					break;
				}
			}
		}
		if (!flag)
		{
			UIMessageBox.Show(Localization.Translate("复活元数据不足提示标题"), Localization.Translate("复活元数据不足提示"), Localization.Translate("确定"), 1, null);
			return;
		}
		this.actionDeath.Respawn(3);
	}

	public void OnReassembleButtonClick(int data)
	{
		if (UIStarmap.isChangingToMilkyWay)
		{
			return;
		}
		if (GameMain.data.gameDesc.isSandboxMode)
		{
			this.actionDeath.Respawn(2);
			return;
		}
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		int[] array = PropertySystem.matrixIds;
		// The revive row is found by subtracting kRespawnCostsCount, and each cost is doubled
		// before comparing, matching the numbers on its button.
		int[] array2 = this.GetCurrentOptions()[this.seletedOption - PlayerAction_Death.kRespawnCostsCount];
		bool flag = true;
		for (int i = 0; i < array2.Length; i++)
		{
			if (array2[i] > 0)
			{
				int itemId = array[i];
				int num = array2[i] * 2;
				int itemAvaliablePropertyForRespawn = DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(clusterSeedKey, itemId);
				if (itemAvaliablePropertyForRespawn < num)
				{
					flag = false;
					break;
				}
			}
		}
		if (!flag)
		{
			UIMessageBox.Show(Localization.Translate("复活元数据不足提示标题"), Localization.Translate("复活元数据不足提示"), Localization.Translate("确定"), 1, null);
			return;
		}
		this.actionDeath.Respawn(2);
	}

	public void OnSandboxButtonClick(int data)
	{
		// Asks for confirmation, passing SwitchToSandboxModeAndRespawnNow as the response
		// callback.
		UIMessageBox.Show(Localization.Translate("死亡后转沙盒模式提示标题"), Localization.Translate("死亡后转沙盒模式提示"), Localization.Translate("否"), Localization.Translate("是"), 1, null, new UIMessageBox.Response(this.SwitchToSandboxModeAndRespawnNow));
	}

	public void OnSaveGameButtonClick(int data)
	{
		UIRoot.instance.OpenSaveGameWindow();
	}

	public void OnLoadGameButtonClick(int data)
	{
		UIRoot.instance.OpenLoadGameWindow();
	}

	public void OnPropertyDetailButtonClick(int data)
	{
		UIRoot.instance.uiGame.OpenProductionWindow();
		// Opens the production window, then switches its stats window to tab 7.
		UIRoot.instance.uiGame.statWindow.OnTabButtonClick(7);
	}

	public void OnOptionButtonClick(int data)
	{
		// Stores the choice on the death action, then fills the detail texts and up to two
		// next-cost icons for the same kind of respawn.
		this.seletedOption = data;
		int num = data;
		int num2 = 1;
		if (data < PlayerAction_Death.kRespawnCostsCount)
		{
			this.respawnDetailText.text = Localization.Translate("使用元数据重新部署描述");
			this.respawnNextText.text = Localization.Translate("下次重新部署");
		}
		else
		{
			num -= PlayerAction_Death.kRespawnCostsCount;
			this.respawnDetailText.text = Localization.Translate("使用元数据立刻复活描述");
			this.respawnNextText.text = Localization.Translate("下次立刻复活");
			num2 = 2;
		}
		this.respawnNextIcon0.gameObject.SetActive(false);
		this.respawnNextIcon1.gameObject.SetActive(false);
		int[] array = PropertySystem.matrixIds;
		int[][] nextOptions = this.GetNextOptions();
		// The row index is clamped to the last next-options row, so choosing a row past the end
		// previews the last one.
		if (num > nextOptions.Length - 1)
		{
			num = nextOptions.Length - 1;
		}
		for (int i = 0; i < nextOptions[num].Length; i++)
		{
			if (nextOptions[num][i] > 0)
			{
				// Both icons are hidden above, so an inactive icon0 means it is still free. Later
				// positive entries overwrite icon1, and amounts are doubled for immediate revive.
				if (!this.respawnNextIcon0.gameObject.activeSelf)
				{
					this.respawnNextIcon0.SetPropertyIcon(array[i], nextOptions[num][i] * num2, true);
					this.respawnNextIcon0.gameObject.SetActive(true);
				}
				else
				{
					this.respawnNextIcon1.SetPropertyIcon(array[i], nextOptions[num][i] * num2, true);
					this.respawnNextIcon1.gameObject.SetActive(true);
				}
			}
		}
	}

	[SerializeField]
	public Tweener bgTweener;

	[SerializeField]
	public Tweener contentTweener;

	[SerializeField]
	public Text stateText;

	[SerializeField]
	public RectTransform propertyRect;

	[SerializeField]
	public UIIconCount propertyItemPrefab;

	[SerializeField]
	public UIIconCount[] propertyItems;

	[SerializeField]
	public Text[] propertyTips;

	[SerializeField]
	public UIButton propertyDetailButton;

	[SerializeField]
	public Button blankPlace;

	[SerializeField]
	public Text orText;

	[SerializeField]
	public RectTransform orTextRect;

	[SerializeField]
	public RectTransform contentRect;

	[SerializeField]
	public RectTransform respawnRect;

	[SerializeField]
	public RectTransform respawnOptionPrefab;

	[SerializeField]
	public UIIconCount propertyItemRespawnPrefab;

	[SerializeField]
	public UIIconCount propertyItemRespawnNextPrefab;

	[SerializeField]
	public CanvasGroup buttonGroupCanvas;

	[SerializeField]
	public UIButton sandboxButton;

	[SerializeField]
	public UIButton redeployButton;

	[SerializeField]
	public UIButton reassembleButton;

	[SerializeField]
	public UIButton loadGameButton;

	[SerializeField]
	public UIButton saveGameButton;

	[SerializeField]
	public UIButton respawnConfirmButton;

	[SerializeField]
	public UIButton respawnCancelButton;

	[SerializeField]
	public CanvasGroup respawnDetailCanvas;

	[SerializeField]
	public Text respawnDetailText;

	[SerializeField]
	public Text respawnNextText;

	[SerializeField]
	public UIIconCount respawnNextIcon0;

	[SerializeField]
	public UIIconCount respawnNextIcon1;

	/// <summary>
	/// Color for costs that the available amount cannot cover.
	/// </summary>
	[SerializeField]
	public Color textColor0;

	/// <summary>
	/// Seconds since the panel opened; zero tells _OnUpdate to rewind the tweeners.
	/// </summary>
	public float openedTime;

	private StringBuilder timeText;

	private PlayerAction_Death actionDeath;

	/// <summary>
	/// Seconds the player has been continuously dead, accumulated by Determine.
	/// </summary>
	private float timeSinceKilledF;

	/// <summary>
	/// Two buttons per cost row, in the order redeploy then immediate revive; null while closed or
	/// in sandbox mode.
	/// </summary>
	private List<UIButton> respawnOptionButtons;

	/// <summary>
	/// Value labels of the cost icons, faded out while save or load is hovered.
	/// </summary>
	private List<Text> costTexts;

	/// <summary>
	/// Zero labels of the cost icons, faded in while save or load is hovered.
	/// </summary>
	private List<Text> zeroTexts;

	/// <summary>
	/// Selection is stored on the death action, with -1 meaning none; reading or writing needs
	/// actionDeath set by _OnInit.
	/// </summary>
	private int seletedOption
	{
		get
		{
			return this.actionDeath.selectedRespawnOption;
		}
		set
		{
			this.actionDeath.selectedRespawnOption = value;
		}
	}
}
