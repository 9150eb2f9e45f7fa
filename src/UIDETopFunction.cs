/*
 * Runs the Dyson editor's top bar. It keeps a combo box of the stars that own a Dyson sphere and
 * turns the chosen entry into the editor's view star every frame. When the selection holds exactly
 * one node, frame or shell, it shows the description panel for it, and it toggles fullscreen
 * pause. The combo lists are filled in _OnInit and rebuilt in _OnOpen, and gameData must be
 * assigned first. Every lifecycle call is also passed on to the color palette.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDETopFunction : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.colorPalette._Create();
	}

	protected override void _OnDestroy()
	{
		this.colorPalette._Destroy();
	}

	protected override bool _OnInit()
	{
		// SetDysonComboBox reads gameData, so this assignment must come before it.
		this.gameData = (this.data as GameData);
		this.SetDysonComboBox();
		this.colorPalette._Init(null);
		return true;
	}

	protected override void _OnFree()
	{
		// The lists are dropped here; _OnOpen builds them again before the box is used.
		this.dysonBox.Items = null;
		this.dysonBox.ItemsData = null;
		this.colorPalette._Free();
	}

	protected override void _OnRegEvent()
	{
		this.editor.selection.onSelectionChange += this.OnSelectionChange;
		this.editor.selection.onViewStarChange += this.OnViewStarChange;
		this.pauseButton.onClick += this.OnPauseButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		this.editor.selection.onSelectionChange -= this.OnSelectionChange;
		this.editor.selection.onViewStarChange -= this.OnViewStarChange;
		this.pauseButton.onClick -= this.OnPauseButtonClick;
	}

	protected override void _OnOpen()
	{
		this.SetDysonComboBox();
		// IndexOf gives -1 when the view sphere's star is not listed; UpdateViewStar then clamps
		// the position to 0, the first listed star.
		this.dysonBox.itemIndex = this.dysonBox.ItemsData.IndexOf(this.editor.selection.viewDysonSphere.starData.index);
		this.UpdateViewStar();
	}

	protected override void _OnClose()
	{
		this.comDescPanel.gameObject.SetActive(false);
		this.comDescPanel.Close();
		this.colorPalette._Close();
	}

	protected override void _OnUpdate()
	{
		this.UpdateViewStar();
		// Recomputed every frame from the mouse position as seen through the editor's UI camera.
		this.inScrollRect = RectTransformUtility.RectangleContainsScreenPoint(this.scrollRect, Input.mousePosition, this.editor.uiCamera);
		this.colorPalette._Update();
	}

	protected override void _OnLateUpdate()
	{
		bool isFullscreenPaused = GameMain.isFullscreenPaused;
		// The button is highlighted while the game runs; sprite and label swap with the state, and
		// the strings are keys passed to Translate.
		this.pauseButton.highlighted = !isFullscreenPaused;
		this.pauseImg.sprite = (isFullscreenPaused ? this.pauseSprite : this.playSprite);
		this.pauseText.text = Localization.Translate((isFullscreenPaused ? this.pauseString : this.playString));

		this.colorPalette._LateUpdate();
	}

	public void OnViewStarChange()
	{
		// The panel is closed here because the view star has changed.
		this.comDescPanel.Close();
	}

	public void OnSelectionChange()
	{
		int count = this.editor.selection.selectedNodes.Count;
		int count2 = this.editor.selection.selectedFrames.Count;
		int count3 = this.editor.selection.selectedShells.Count;
		// The panel only describes a single item: one node plus one frame gives 2 and closes it,
		// and an empty selection gives 0 and closes it too.
		int num = count + count2 + count3;
		if (num > 1 || num == 0)
		{
			this.comDescPanel.Close();
			return;
		}
		// With a total of exactly 1, only one of the three counts can be 1, so the node, frame,
		// shell order never competes.
		if (count == 1)
		{
			this.comDescPanel.SetDysonNode(this.editor.selection.viewDysonSphere, this.editor.selection.selectedNodes[0]);
			return;
		}
		if (count2 == 1)
		{
			this.comDescPanel.SetDysonFrame(this.editor.selection.viewDysonSphere, this.editor.selection.selectedFrames[0]);
			return;
		}
		if (count3 == 1)
		{
			this.comDescPanel.SetDysonShell(this.editor.selection.viewDysonSphere, this.editor.selection.selectedShells[0]);
		}
	}

	/// <summary>
	/// Items and ItemsData are parallel: each position pairs a star's display name with its star
	/// index. Null spheres are skipped, so spheres [null, A, null, B] give ItemsData [A's star
	/// index, B's star index].
	/// </summary>
	public void SetDysonComboBox()
	{
		this.dysonBox.Items = new List<string>();
		this.dysonBox.ItemsData = new List<int>();
		for (int i = 0; i < this.gameData.dysonSpheres.Length; i++)
		{
			if (this.gameData.dysonSpheres[i] != null)
			{
				this.dysonBox.Items.Add(this.gameData.dysonSpheres[i].starData.displayName);
				this.dysonBox.ItemsData.Add(this.gameData.dysonSpheres[i].starData.index);
			}
		}
	}

	public void UpdateViewStar()
	{
		if (this.dysonBox.itemIndex < 0)
		{
			this.dysonBox.itemIndex = 0;
		}
		// Maps the combo position through ItemsData to a galaxy star index. SetViewStar runs only
		// when that index differs, so calling this every frame does not repeat the switch.
		int index = this.dysonBox.ItemsData[this.dysonBox.itemIndex];
		if (this.editor.selection.viewStar.index != index)
		{
			this.editor.selection.SetViewStar(this.gameData.galaxy.stars[index]);
		}
	}

	private void OnPauseButtonClick(int obj)
	{
		// Clicks are ignored while the main player is fast travelling.
		if (GameMain.mainPlayer.fastTravelling)
		{
			return;
		}
		GameMain.isFullscreenPaused = !GameMain.isFullscreenPaused;
	}

	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public UIDEHierarchy hierarchy;

	[SerializeField]
	public UIDEInspector inspector;

	[SerializeField]
	public UIDysonComponentDesc comDescPanel;

	[SerializeField]
	public UIComboBox dysonBox;

	[SerializeField]
	public RectTransform scrollRect;

	[SerializeField]
	public bool inScrollRect;

	[SerializeField]
	public UIButton pauseButton;

	[SerializeField]
	public Image pauseImg;

	[SerializeField]
	public Text pauseText;

	[SerializeField]
	public UIDEColorPalettePanel colorPalette;

	[SerializeField]
	public Sprite playSprite;

	[SerializeField]
	public Sprite pauseSprite;

	[SerializeField]
	public string playString;

	[SerializeField]
	public string pauseString;

	public GameData gameData;
}
