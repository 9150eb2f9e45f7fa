/*
 * Shows one saved mecha file as a tile in the load list. On init it reads only the file's header,
 * through a static MechaAppearance shared by all entries, takes the display name and thumbnail,
 * and places itself in a three-column grid by index. Hovering fades in a mask with load, explore
 * and delete buttons. Load and delete first ask through a message box and keep the chosen path in
 * a temporary field, which the confirm callback reads and RevertMessageTempState clears. After a
 * failed load or any delete attempt, the owning group rebuilds the list.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMechaLoadFileEntry : ManualBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public UIMechaEditor mechaEditor;

	public UIMechaLoadGroup loadGroup;

	[NonSerialized]
	public int index;

	[NonSerialized]
	public string filePath = "";

	[NonSerialized]
	public string mechaName = "";

	[NonSerialized]
	public bool isBuiltin;

	public RectTransform rectTrans;

	public RawImage thumbnailImage;

	[NonSerialized]
	public Texture2D thumbnailTex;

	public CanvasGroup blackMaskCanvas;

	public Text nameText;

	public Text propText;

	public RectTransform buttonGroup;

	public RectTransform loadButtonTrans;

	public Button maskButton;

	public Button loadButton;

	public Button exploreButton;

	public Button deleteButton;

	/// <summary>
	/// Scratch appearance shared by every entry. The first _OnCreate creates it and an entry's
	/// _OnDestroy frees it; _OnInit overwrites it with each file's header in turn.
	/// </summary>
	private static MechaAppearance tmpApr;

	/// <summary>
	/// Path captured when a confirm dialog opens. It is emptied on cancel, after the action, or
	/// when the entry is freed, so a late callback does nothing.
	/// </summary>
	private string _loadfilepath = "";

	private string _delfilepath = "";

	private bool pointerIn;

	/// <summary>
	/// Hover fade level from 0 to 1 that drives the mask and slides the text and buttons.
	/// </summary>
	private float pointInTime;

	private double lastClickTime;

	protected override void _OnCreate()
	{
		if (UIMechaLoadFileEntry.tmpApr == null)
		{
			UIMechaLoadFileEntry.tmpApr = new MechaAppearance();
			UIMechaLoadFileEntry.tmpApr.Init();
		}
	}

	protected override void _OnDestroy()
	{
		if (UIMechaLoadFileEntry.tmpApr != null)
		{
			UIMechaLoadFileEntry.tmpApr.Free();
			UIMechaLoadFileEntry.tmpApr = null;
		}
	}

	protected override bool _OnInit()
	{
		// Three columns 121 apart and rows 152 apart, starting at (25, -10). Index 4 falls in
		// column 1, row 1, at (146, -162).
		this.rectTrans.anchoredPosition = new Vector2((float)(25 + this.index % 3 * 0x79), (float)(-10 - this.index / 3 * 0x98));
		UIMechaLoadFileEntry.tmpApr.LoadHeaderFromFile(this.filePath);
		this.mechaName = UIMechaLoadFileEntry.tmpApr.displayName;
		// A texture from an earlier init is destroyed before a new one is made, so reusing the
		// entry does not keep old textures alive.
		if (this.thumbnailTex != null)
		{
			UnityEngine.Object.Destroy(this.thumbnailTex);
			this.thumbnailTex = null;
		}
		if (UIMechaLoadFileEntry.tmpApr.thumbnail != null)
		{
			// LoadImage resizes the texture to the decoded image, so 216 by 280 is only the
			// starting size. If decoding fails, the texture is dropped and the image is hidden
			// with the clear colour below.
			this.thumbnailTex = new Texture2D(216, 280, TextureFormat.RGBA32, true);
			if (!this.thumbnailTex.LoadImage(UIMechaLoadFileEntry.tmpApr.thumbnail))
			{
				UnityEngine.Object.Destroy(this.thumbnailTex);
				this.thumbnailTex = null;
			}
		}
		if (this.thumbnailTex != null)
		{
			this.thumbnailTex.wrapMode = TextureWrapMode.Clamp;
		}
		this.thumbnailImage.texture = this.thumbnailTex;
		this.thumbnailImage.color = ((this.thumbnailImage.texture == null) ? Color.clear : Color.white);
		// Built-in files get no explore or delete button, and the load button widens to fill the
		// row.
		this.exploreButton.gameObject.SetActive(!this.isBuiltin);
		this.deleteButton.gameObject.SetActive(!this.isBuiltin);
		this.loadButtonTrans.sizeDelta = new Vector2((float)(this.isBuiltin ? 106 : 64), 20f);
		this.nameText.text = this.mechaName;
		return true;
	}

	protected override void _OnFree()
	{
		this.RevertMessageTempState();
		this.filePath = "";
		this.mechaName = "";
		this.thumbnailImage.texture = null;
		this.thumbnailImage.color = Color.clear;
		if (this.thumbnailTex != null)
		{
			UnityEngine.Object.Destroy(this.thumbnailTex);
			this.thumbnailTex = null;
		}
	}

	protected override void _OnRegEvent()
	{
		this.maskButton.onClick.AddListener(new UnityAction(this.OnMaskButtonClick));
		this.loadButton.onClick.AddListener(new UnityAction(this.OnLoadButtonClick));
		this.exploreButton.onClick.AddListener(new UnityAction(this.OnExploreButtonClick));
		this.deleteButton.onClick.AddListener(new UnityAction(this.OnDeleteButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		this.maskButton.onClick.RemoveAllListeners();
		this.loadButton.onClick.RemoveAllListeners();
		this.exploreButton.onClick.RemoveAllListeners();
		this.deleteButton.onClick.RemoveAllListeners();
	}

	protected override void _OnOpen()
	{
		this.nameText.rectTransform.anchoredPosition = new Vector2(0f, 20f);
		this.buttonGroup.anchoredPosition = new Vector2(0f, -19f);
	}

	protected override void _OnClose()
	{
		this.pointerIn = false;
		this.pointInTime = 0f;
		this.blackMaskCanvas.alpha = 0f;
		this.blackMaskCanvas.interactable = false;
	}

	protected override void _OnUpdate()
	{
		if (this.pointerIn)
		{
			this.pointInTime += Time.deltaTime * 4.5f;
		}
		else
		{
			this.pointInTime -= Time.deltaTime * 4.5f;
		}
		// Clamped to 0..1. At 4.5 per second, a full fade takes about 0.22 seconds, and the
		// buttons accept clicks only above 0.8.
		this.pointInTime = ((this.pointInTime < 1f) ? ((this.pointInTime < 0f) ? 0f : this.pointInTime) : 1f);
		this.blackMaskCanvas.gameObject.SetActive(this.pointInTime > 0f);
		this.blackMaskCanvas.alpha = this.pointInTime;
		this.blackMaskCanvas.interactable = (this.pointInTime > 0.8f);
		// As the mask fades in, the name slides from 18 down to -2 and the buttons slide from -19
		// up to 1.
		this.nameText.rectTransform.anchoredPosition = new Vector2(0f, 18f - 20f * this.pointInTime);
		this.buttonGroup.anchoredPosition = new Vector2(0f, -19f + 20f * this.pointInTime);
	}

	private void OnLoadButtonClick()
	{
		this._loadfilepath = this.filePath;
		// A file removed since the list was built gets no dialog.
		if (File.Exists(this._loadfilepath))
		{
			// Cancel reverts the stored path, and the second button runs DoLoad.
			UIMessageBox.Show(Localization.Translate("加载机甲窗标题"), Localization.Translate("加载机甲窗文字"), Localization.Translate("取消"), Localization.Translate("加载机甲"), 2, new UIMessageBox.Response(this.RevertMessageTempState), new UIMessageBox.Response(this.DoLoad));
		}
	}

	private void OnExploreButtonClick()
	{
		VFAudio.Create("ui-click-0", null, Vector3.zero, true, 0, -1, -1L);
		Application.OpenURL(GameConfig.mechaFolder);
	}

	private void OnDeleteButtonClick()
	{
		this._delfilepath = this.filePath;
		UIMessageBox.Show(Localization.Translate("删除机甲窗标题"), string.Format(Localization.Translate("删除机甲窗文字"), this.mechaName), Localization.Translate("取消"), Localization.Translate("删除"), 2, new UIMessageBox.Response(this.RevertMessageTempState), new UIMessageBox.Response(this.DoDelete));
	}

	public void OnPointerEnter(PointerEventData pointer)
	{
		VFAudio.Create("ui-hover-0", null, Vector3.zero, true, 0, -1, -1L);
		this.pointerIn = true;
	}

	public void OnPointerExit(PointerEventData pointer)
	{
		this.pointerIn = false;
	}

	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.pointerIn = false;
		}
	}

	/// <summary>
	/// Two clicks within 0.3 seconds load the file. Resetting lastClickTime to 0 makes a third
	/// quick click start a new pair: clicks at 10.0 and 10.2 load, while one at 10.4 only records
	/// its time.
	/// </summary>
	private void OnMaskButtonClick()
	{
		if (GlobalObject.timeSinceStart < this.lastClickTime + 0.3)
		{
			this.OnLoadButtonClick();
			this.lastClickTime = 0.0;
			return;
		}
		this.lastClickTime = GlobalObject.timeSinceStart;
	}

	private void DoLoad()
	{
		if (string.IsNullOrEmpty(this._loadfilepath))
		{
			return;
		}
		// On success only the stored path is cleared. On failure an error box is shown and the
		// list is rebuilt from disk.
		if (this.mechaEditor.LoadMechaAppearance(this._loadfilepath))
		{
			this.RevertMessageTempState();
			return;
		}
		UIMessageBox.Show(Localization.Translate("加载机甲失败窗标题"), Localization.Translate("加载机甲失败窗文字"), Localization.Translate("确定"), 3);
		this.RevertMessageTempState();
		this.loadGroup.RefreshFileEntries();
	}

	private void DoDelete()
	{
		if (string.IsNullOrEmpty(this._delfilepath))
		{
			return;
		}
		// Any exception from the delete is caught and reported in a message box, and the list is
		// rebuilt either way.
		try
		{
			File.Delete(this._delfilepath);
		}
		catch
		{
			UIMessageBox.Show(Localization.Translate("删除机甲失败窗标题"), Localization.Translate("删除机甲失败窗文字"), Localization.Translate("确定"), 3);
		}
		this.RevertMessageTempState();
		this.loadGroup.RefreshFileEntries();
	}

	private void RevertMessageTempState()
	{
		this._loadfilepath = "";
		this._delfilepath = "";
	}
}
