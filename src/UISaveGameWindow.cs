/*
 * Lets the player save the current game under a name, with existing manual saves listed beside a
 * details panel. RefreshList builds one entry per save file in the save folder, skipping the
 * autosave and last-exit names. Selecting an entry, by click or by typing its exact name, runs
 * OnSelectedChange, which copies the name into the input and reads the file's header for a
 * screenshot, stats and per-product production. Name changes go through
 * CheckAndSetSaveButtonEnable, and inputEventLock mutes the input's callbacks while code writes
 * the text itself. SaveGameAs sanitises the name and asks before overwriting a different save;
 * DoSaveGame then writes the file and closes the window on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class UISaveGameWindow : ManualBehaviour
{
	[SerializeField]
	public UIGameSaveEntry entryPrefab;

	[SerializeField]
	public InputField nameInput;

	[SerializeField]
	public UIButton cancelButton;

	[SerializeField]
	public UIButton saveButton;

	[SerializeField]
	public UIButton showButton;

	[SerializeField]
	public Text saveButtonText;

	[SerializeField]
	public Button blankPlace;

	[SerializeField]
	public RectTransform scrollContentRect;

	[SerializeField]
	public RectTransform scrollVbarRect;

	[SerializeField]
	public RectTransform scrollViewportRect;

	[SerializeField]
	public GameObject emptyTipText;

	[SerializeField]
	public RectTransform detailContent;

	[SerializeField]
	public RawImage screenShotImage;

	[SerializeField]
	public Text corruptText;

	[SerializeField]
	public Text prop1Text;

	[SerializeField]
	public Text prop2Text;

	[SerializeField]
	public Text prop3Text;

	[SerializeField]
	public Text prop4Text;

	[SerializeField]
	public Text prop5Text;

	[SerializeField]
	public Text prop6Text;

	[SerializeField]
	public Text prop7Text;

	[SerializeField]
	public Text prop8Text;

	[SerializeField]
	public Camera uiCamera;

	[SerializeField]
	public RectTransform propertyContentRect;

	[SerializeField]
	public UIIconCount propertyItemPrefab;

	[SerializeField]
	public UIIconCount[] propertyItems;

	/// <summary>
	/// Backing value for propertyPosY. The panel slides between 0 when shown and minus its own
	/// height when hidden.
	/// </summary>
	public float _propertyPosY;

	private List<UIGameSaveEntry> entries;

	private Texture2D screenShotTex;

	private UIGameSaveEntry _selected;

	/// <summary>
	/// Set while code assigns nameInput.text, so the programmatic change does not re-enter
	/// OnInputChange or OnInputEndEdit.
	/// </summary>
	private bool inputEventLock;

	/// <summary>
	/// True when the selected save's products sum to zero, which keeps the production panel hidden.
	/// </summary>
	private bool zeroPropertyProduction;

	public bool showPropertyPanel => RectTransformUtility.RectangleContainsScreenPoint(detailContent, Input.mousePosition, uiCamera) && selected != null && !zeroPropertyProduction;

	public float targetPropertyPosY
	{
		get
		{
			if (!showPropertyPanel)
			{
				return 0f - propertyContentRect.sizeDelta.y;
			}
			return 0f;
		}
	}

	public float propertyPosY
	{
		get
		{
			return _propertyPosY;
		}
		set
		{
			_propertyPosY = value;
			// Keeps the eased value but places the panel at an integer y, truncating the value
			// minus 0.5: -30.7 becomes -31.
			propertyContentRect.anchoredPosition = new Vector2(0f, (int)(_propertyPosY - 0.5f));
		}
	}

	private void ReadScreenShotTexture(byte[] buffer)
	{
		// Frees the previous texture first, so each selection change replaces the old texture
		// instead of adding another.
		if (screenShotTex != null)
		{
			UnityEngine.Object.Destroy(screenShotTex);
			screenShotTex = null;
		}
		if (buffer != null && buffer.Length > 4)
		{
			// The 4x4 size is only a starting size; LoadImage resizes the texture to the decoded
			// image. A null buffer, or one of 4 bytes or fewer, leaves no texture and hides the
			// image.
			screenShotTex = new Texture2D(4, 4, TextureFormat.RGB24, mipChain: false, linear: true);
			ImageConversion.LoadImage(screenShotTex, buffer);
		}
		screenShotImage.texture = screenShotTex;
		screenShotImage.enabled = screenShotTex != null;
		if (screenShotTex != null)
		{
			// Wide images fit a 480 width and the rest a 270 height: a 16:9 shot becomes 480 x
			// 270, and a 3:4 one 202.5 x 270.
			float num = (float)screenShotTex.width / (float)screenShotTex.height;
			if (num > 1f)
			{
				screenShotImage.rectTransform.sizeDelta = new Vector2(480f, 480f / num);
				return;
			}
			screenShotImage.rectTransform.sizeDelta = new Vector2(270f * num, 270f);
		}
	}

	public UIGameSaveEntry selected
	{
		get
		{
			return _selected;
		}
		set
		{
			// Assigning the current value does nothing. This is what stops OnSelectedChange
			// calling OnInputChange from looping when it reselects the same entry.
			if (!(value == _selected))
			{
				if (_selected != null)
				{
					_selected.selected = false;
				}
				_selected = value;
				if (_selected != null)
				{
					_selected.selected = true;
				}
				OnSelectedChange();
			}
		}
	}

	protected override void _OnCreate()
	{
		entries = new List<UIGameSaveEntry>();
		int[] itemIds = PropertySystem.itemIds;
		propertyItems = new UIIconCount[itemIds.Length];
		for (int num = 0; num < itemIds.Length; num++)
		{
			UIIconCount uIIconCount = UnityEngine.Object.Instantiate(propertyItemPrefab, propertyContentRect);
			// Six icons per row, 63 apart horizontally and 58 between rows: index 7 lands at x
			// 173, y -66.
			uIIconCount.x = 110 + num % 6 * 63;
			uIIconCount.y = -8 - 58 * (num / 6);
			uIIconCount.gameObject.SetActive(value: true);
			propertyItems[num] = uIIconCount;
		}
		// Height counts whole rows by integer division: 12 icons give 8 + 2*58 = 124.
		propertyContentRect.sizeDelta = new Vector2(480f, 8f + (float)(propertyItems.Length / 6 * 58));
	}

	protected override void _OnDestroy()
	{
		entries.Clear();
		entries = null;
		for (int i = 0; i < propertyItems.Length; i++)
		{
			if (propertyItems[i] != null)
			{
				UnityEngine.Object.Destroy(propertyItems[i].gameObject);
			}
		}
		propertyItems = null;
	}

	protected override void _OnRegEvent()
	{
		cancelButton.onClick += OnCancelClick;
		saveButton.onClick += OnSaveClick;
		showButton.onClick += OnShowClick;
		blankPlace.onClick.AddListener(OnBlankClick);
		nameInput.onValueChanged.AddListener(OnInputChange);
		nameInput.onEndEdit.AddListener(OnInputEndEdit);
	}

	protected override void _OnUnregEvent()
	{
		cancelButton.onClick -= OnCancelClick;
		saveButton.onClick -= OnSaveClick;
		showButton.onClick -= OnShowClick;
		blankPlace.onClick.RemoveAllListeners();
		nameInput.onValueChanged.RemoveAllListeners();
		nameInput.onEndEdit.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		int[] productIds = PropertySystem.productIds;
		for (int i = 0; i < productIds.Length; i++)
		{
			int itemId = productIds[i];
			// Binds each slot to the product ID at the same index.
			propertyItems[i].SetPropertyIcon(itemId, 0);
		}
		RefreshList();
		cancelButton.button.interactable = true;
		inputEventLock = true;
		// Writes the current game's name without triggering OnInputChange. The end-edit path then
		// runs once to sanitise the name, select a matching save and set the button state.
		nameInput.text = GameMain.gameName;
		inputEventLock = false;
		OnInputEndEdit(GameMain.gameName);
	}

	protected override void _OnClose()
	{
		ClearList();
		if (screenShotTex != null)
		{
			UnityEngine.Object.Destroy(screenShotTex);
			screenShotTex = null;
		}
		inputEventLock = true;
		nameInput.text = "";
		inputEventLock = false;
		// Closing the window resumes the game.
		GameMain.Resume();
	}

	protected override void _OnUpdate()
	{
		if (cancelButton.button.interactable)
		{
			if (VFInput.escape)
			{
				VFInput.UseEscape();
				OnCancelClick(0);
			}
			// Shrinks the viewport by 10 units only while the vertical scrollbar is showing.
			scrollViewportRect.sizeDelta = ((!scrollVbarRect.gameObject.activeSelf) ? Vector2.zero : new Vector2(-10f, 0f));
		}
		// Each frame, eases the production panel toward its shown or hidden position, which
		// depends on the mouse position.
		propertyPosY = Lerp.Tween(propertyPosY, targetPropertyPosY, 20f);
	}

	public void RefreshList()
	{
		ClearList();
		// Lists only files in the top level of the folder; the extension is checked again below
		// against the lowercased file extension.
		string[] files = Directory.GetFiles(GameConfig.gameSaveFolder, "*" + GameSave.saveExt, SearchOption.TopDirectoryOnly);
		int num = 0;
		for (int i = 0; i < files.Length; i++)
		{
			FileInfo fileInfo = new FileInfo(files[i]);
			if (!fileInfo.Name.Equals(GameSave.AutoSave0FullName) && !fileInfo.Name.Equals(GameSave.AutoSave1FullName) && !fileInfo.Name.Equals(GameSave.AutoSave2FullName) && !fileInfo.Name.Equals(GameSave.AutoSave3FullName) && !fileInfo.Name.Equals(GameSave.LastExitFullName) && fileInfo.Extension.ToLower().Equals(GameSave.saveExt))
			{
				// num counts only accepted files, so entries get consecutive indices from 1 even
				// when autosaves are skipped.
				num++;
				UIGameSaveEntry item = CreateEntry(num, num, files[i]);
				entries.Add(item);
			}
		}
		// Each entry takes 40 units of scroll height.
		scrollContentRect.sizeDelta = new Vector2(scrollContentRect.sizeDelta.x, 40 * entries.Count);
		emptyTipText.SetActive(entries.Count == 0);
		// Sets the field directly, since the old entries are already gone, then refreshes the
		// details to the empty state.
		_selected = null;
		OnSelectedChange();
	}

	public UIGameSaveEntry CreateEntry(int index, int displayIndex, string filename)
	{
		FileInfo fileInfo = new FileInfo(filename);
		// Clones the prefab under the prefab's own parent, so entries sit beside it in the list.
		UIGameSaveEntry uIGameSaveEntry = UnityEngine.Object.Instantiate(entryPrefab, entryPrefab.transform.parent);
		uIGameSaveEntry.SetEntry(index, displayIndex, fileInfo);
		uIGameSaveEntry.selected = false;
		uIGameSaveEntry.gameObject.SetActive(value: true);
		return uIGameSaveEntry;
	}

	public void ClearList()
	{
		foreach (UIGameSaveEntry entry in entries)
		{
			UnityEngine.Object.Destroy(entry.gameObject);
		}
		entries.Clear();
		_selected = null;
		OnSelectedChange();
	}

	public void SaveGameAs()
	{
		if (!saveButton.button.interactable)
		{
			return;
		}
		inputEventLock = true;
		// Sanitises and trims under the lock so the edits do not reselect entries. The checks that
		// follow, the same as in CheckAndSetSaveButtonEnable, stop the save on an empty,
		// reserved-temp or invalid name.
		nameInput.text = CommonUtils.ValidFileName(nameInput.text);
		nameInput.text = nameInput.text.Trim();
		inputEventLock = false;
		if (string.IsNullOrEmpty(nameInput.text))
		{
			return;
		}
		if (nameInput.text.Equals(GameSave.AutoSaveTmp))
		{
			return;
		}
		if (!CommonUtils.IsValidFileName(nameInput.text))
		{
			return;
		}
		if (nameInput.text.IndexOf("autosave") >= 0 || nameInput.text.IndexOf("lastexit") >= 0)
		{
			saveButton.button.interactable = false;
			saveButtonText.text = "无效名称".Translate();
		}
		// A selected entry whose name differs from the current game's means overwriting another
		// save. DoSaveGame is passed to the message box as its callback, so the save waits on the
		// dialog.
		if (selected != null && !GameMain.gameName.Equals(nameInput.text))
		{
			UIMessageBox.Show("覆盖存档".Translate(), string.Format("是否覆盖存档".Translate(), nameInput.text), "取消".Translate(), "覆盖".Translate(), 2, null, DoSaveGame);
		}
		else
		{
			DoSaveGame();
		}
	}

	private void DoSaveGame()
	{
		// The game's own name is replaced only by names free of the reserved substrings.
		if (nameInput.text.IndexOf("autosave") < 0 && nameInput.text.IndexOf("lastexit") < 0)
		{
			GameMain.gameName = nameInput.text;
		}
		if (GameSave.SaveCurrentGame(nameInput.text))
		{
			// Records the tick of this successful save in UIAutoSave.lastSaveTick.
			UIAutoSave.lastSaveTick = GameMain.gameTick;
			UIMessageBox.Show("保存游戏".Translate(), "游戏保存成功".Translate(), "确定".Translate(), 0, SaveSucceed);
		}
		else
		{
			UIMessageBox.Show("保存游戏失败".Translate(), "路径和权限".Translate(), "确定".Translate(), 3);
		}
	}

	private void SaveSucceed()
	{
		_Close();
	}

	public void OnCancelClick(int obj)
	{
		if (cancelButton.button.interactable)
		{
			_Close();
		}
	}

	public void OnSaveClick(int obj)
	{
		if (saveButton.button.interactable)
		{
			SaveGameAs();
		}
	}

	public void OnShowClick(int obj)
	{
		if (showButton.button.interactable)
		{
			Application.OpenURL(GameConfig.gameSaveFolder);
		}
	}

	public void OnBlankClick()
	{
		selected = null;
	}

	public void OnInputChange(string text)
	{
		if (inputEventLock)
		{
			return;
		}
		// Typing an existing save's exact name selects it; any other text clears the selection.
		// The label reads as overwrite only when that save is not the current game's.
		UIGameSaveEntry uIGameSaveEntry = FindEntry(text);
		selected = uIGameSaveEntry;
		if (uIGameSaveEntry != null && !GameMain.gameName.Equals(text))
		{
			saveButtonText.text = "覆盖存档".Translate();
		}
		else
		{
			saveButtonText.text = "保存".Translate();
		}
		CheckAndSetSaveButtonEnable();
	}

	public void OnInputEndEdit(string text)
	{
		if (!inputEventLock)
		{
			inputEventLock = true;
			nameInput.text = CommonUtils.ValidFileName(text);
			nameInput.text = nameInput.text.Trim();
			inputEventLock = false;
			// Looks up the sanitised version just written back.
			UIGameSaveEntry uIGameSaveEntry = FindEntry(nameInput.text);
			selected = uIGameSaveEntry;
			if (uIGameSaveEntry != null && !GameMain.gameName.Equals(nameInput.text))
			{
				saveButtonText.text = "覆盖存档".Translate();
			}
			else
			{
				saveButtonText.text = "保存".Translate();
			}
			CheckAndSetSaveButtonEnable();
		}
	}

	private UIGameSaveEntry FindEntry(string saveName)
	{
		foreach (UIGameSaveEntry entry in entries)
		{
			// Exact, case-sensitive comparison against the entry's _saveName; the first match
			// wins.
			if (entry._saveName.Equals(saveName))
			{
				return entry;
			}
		}
		return null;
	}

	public void OnSelectedChange()
	{
		// With no selection, or an entry without a save name, the details are hidden and every
		// field shows a faint dash.
		if (selected == null || selected.saveName == null)
		{
			ReadScreenShotTexture(null);
			detailContent.gameObject.SetActive(value: false);
			prop1Text.text = "<color=#FFFFFF19>—</color>";
			prop2Text.text = "<color=#FFFFFF19>—</color>";
			prop3Text.text = "<color=#FFFFFF19>—</color>";
			prop4Text.text = "<color=#FFFFFF19>—</color>";
			prop5Text.text = "<color=#FFFFFF19>—</color>";
			prop6Text.text = "<color=#FFFFFF19>—</color>";
			prop7Text.text = "<color=#FFFFFF19>—</color>";
			prop8Text.text = "<color=#FFFFFF19>—</color>";
			return;
		}
		// Copies the name without firing callbacks, then calls OnInputChange directly. That call
		// reselects this same entry, which the selected setter ignores.
		inputEventLock = true;
		nameInput.text = selected._saveName;
		inputEventLock = false;
		OnInputChange(selected._saveName);
		detailContent.gameObject.SetActive(value: true);
		// A null header takes the else branch, which shows the corrupt-file label and disables
		// saving.
		GameSave.ReadHeaderAndDescAndProperty(selected.saveName, readImage: true, out var savHeader, out var gameDesc, out var saveClusterProperty);
		if (savHeader != null)
		{
			ReadScreenShotTexture(savHeader.themeImage);
			corruptText.gameObject.SetActive(value: false);
			prop1Text.text = $"{savHeader.saveTime.ToLocalTime():yyyy-MM-dd  HH:mm:ss}";
			long gameTick = savHeader.gameTick;
			// Splits the tick count by 60 three times: 223,530 ticks gives 01:02:05 with 30 in
			// small text.
			long num = (long)(gameTick % 60);
			long num2 = (long)(gameTick / 60);
			long num3 = num2 / 60;
			long num4 = num3 / 60;
			num2 %= 60;
			num3 %= 60;
			prop2Text.text = string.Format("{0:00}:{1:00}:{2:00} <size=11>{3:00}</size>", num4, num3, num2, num);
			prop3Text.text = savHeader.fileSize.ToString("#,##0");
			prop4Text.text = VersionToRichString(gameDesc.creationVersion) + " / " + VersionToRichString(savHeader.lastSaveVersion);
			if (string.IsNullOrEmpty(savHeader.accountData.userName))
			{
				prop5Text.text = "匿名".Translate();
				prop5Text.color = new Color(1f, 1f, 1f, 0.1f);
			}
			else
			{
				prop5Text.text = savHeader.accountData.userName;
				prop5Text.color = new Color(1f, 1f, 1f, 1f);
			}
			if (savHeader.clusterGeneration == 0L)
			{
				prop6Text.text = "<color=#FFFFFF19>—</color>";
			}
			else
			{
				// Shows clusterGeneration multiplied by 60, with thousand separators: 1,500 gives
				// "90,000 W".
				prop6Text.text = (savHeader.clusterGeneration * 60).ToString("#,##0") + " <size=14>W</size>";
			}
			prop7Text.text = gameDesc.clusterString;
			// Creation times not later than the fixed cutoff show a dash instead.
			if (gameDesc.creationTime > new DateTime(2021, 6, 20))
			{
				prop8Text.text = $"{gameDesc.creationTime.ToLocalTime():yyyy-MM-dd  HH:mm:ss}";
			}
			else
			{
				prop8Text.text = "<color=#FFFFFF19>—</color>";
			}
			CheckAndSetSaveButtonEnable();
			if (saveClusterProperty != null)
			{
				int[] productIds = PropertySystem.productIds;
				int num5 = 0;
				// Sums the production of every product; a total of zero hides the panel through
				// zeroPropertyProduction.
				for (int i = 0; i < productIds.Length; i++)
				{
					int itemProduction = saveClusterProperty.GetItemProduction(productIds[i]);
					num5 += itemProduction;
					propertyItems[i].SetCountTextN0(itemProduction);
				}
				zeroPropertyProduction = num5 == 0;
			}
		}
		else
		{
			ReadScreenShotTexture(null);
			corruptText.gameObject.SetActive(value: true);
			prop1Text.text = "<color=#FFFFFF19>—</color>";
			prop2Text.text = "<color=#FFFFFF19>—</color>";
			prop3Text.text = "<color=#FFFFFF19>—</color>";
			prop4Text.text = "<color=#FFFFFF19>—</color>";
			prop5Text.text = "<color=#FFFFFF19>—</color>";
			prop6Text.text = "<color=#FFFFFF19>—</color>";
			prop7Text.text = "<color=#FFFFFF19>—</color>";
			prop8Text.text = "<color=#FFFFFF19>—</color>";
			saveButton.button.interactable = false;
		}
	}

	private void CheckAndSetSaveButtonEnable()
	{
		// Checks run in order, and only the last branch enables saving. That branch keeps the
		// label the caller chose, while each failing branch replaces it with a reason.
		if (string.IsNullOrEmpty(nameInput.text))
		{
			saveButton.button.interactable = false;
			saveButtonText.text = "名称为空".Translate();
		}
		else if (nameInput.text.Equals(GameSave.AutoSaveTmp))
		{
			saveButton.button.interactable = false;
			saveButtonText.text = "无效名称".Translate();
		}
		else if (!CommonUtils.IsValidFileName(nameInput.text))
		{
			saveButton.button.interactable = false;
			saveButtonText.text = "无效名称".Translate();
		}
		else if (nameInput.text.IndexOf("autosave") >= 0 || nameInput.text.IndexOf("lastexit") >= 0)
		{
			saveButton.button.interactable = false;
			saveButtonText.text = "无效名称".Translate();
		}
		else
		{
			saveButton.button.interactable = true;
		}
	}

	private string VersionToRichString(Version vs)
	{
		// Build and Release both zero gives a dash, and Build zero alone gives ToString. Release
		// zero alone gives "N Build"; otherwise the result is ToString followed by the build
		// number in small text.
		if (vs.Build == 0 && vs.Release == 0)
		{
			return "<color=#FFFFFF19>—</color>";
		}
		if (vs.Build == 0)
		{
			return vs.ToString();
		}
		if (vs.Release == 0)
		{
			return vs.Build + " Build";
		}
		return vs.ToString() + " <size=13>" + vs.Build + "</size>";
	}
}
