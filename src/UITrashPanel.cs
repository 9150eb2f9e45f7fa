/*
 * Shows the trash count with a tool button and a clear button. Owners call DetermineVisible, which
 * opens the panel only while trash exists, the player is alive, not in combat state and not
 * warping, no fullscreen GUI is up and the function panel is active. While open, each update
 * repositions the panel, refreshes the count every tenth frame and mirrors pick mode on the tool
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITrashPanel : ManualBehaviour
{
	[SerializeField]
	public Camera uiCanvasCamera;

	[SerializeField]
	public UIGame uiGame;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public UIButton toolButton;

	[SerializeField]
	public UIButton clearButton;

	[SerializeField]
	public UIButton toolFilterButton;

	[SerializeField]
	public UIButton clearFilterButton;

	[SerializeField]
	public UnityEngine.UI.Image toolFilterImage;

	[SerializeField]
	public UnityEngine.UI.Image clearFilterImage;

	[SerializeField]
	public Text countText;

	[SerializeField]
	public RectTransform pickCircleTrans;

	[SerializeField]
	public RectTransform pickActiveTrans;

	[SerializeField]
	public NGPT.Tweener pickCircleTweener;

	[SerializeField]
	public NGPT.Tweener pickActiveTweener;

	[SerializeField]
	public RawImage pickActiveImage;

	[SerializeField]
	public Color pickActiveColor;

	[SerializeField]
	public Color pickNotActiveColor;

	private GameData gameData;

	private Player player;

	private TrashSystem trashSystem;

	private int frame;

	protected override bool _OnInit()
    {
        // Requires data to be GameData; every later call relies on the cached player and trash
        // system.
        gameData = (GameData)base.data;
        player = gameData.mainPlayer;
        trashSystem = gameData.trashSystem;
        return true;
    }

	protected override void _OnFree()
    {
        gameData = null;
        player = null;
        trashSystem = null;
    }

	protected override void _OnRegEvent()
    {
        toolButton.onClick += OnToolButtonClick;
        clearButton.onClick += OnClearButtonClick;
    }

	protected override void _OnUnregEvent()
    {
        toolButton.onClick -= OnToolButtonClick;
        clearButton.onClick -= OnClearButtonClick;
    }

	protected override void _OnOpen()
    {
        frame = 0;
    }

	protected override void _OnClose()
    {
        if (player != null)
        {
            // Turns pick mode off so it does not outlive the panel.
            player.controller.actionPick.pickMode = false;
        }
        frame = 0;
        pickActiveTrans.gameObject.SetActive(value: false);
        pickCircleTrans.gameObject.SetActive(value: false);
    }

	public void DetermineVisible()
    {
        if (trashSystem.trashCount > 0 && player.isAlive && !player.combatState && !VFInput.inFullscreenGUI && !player.warping && uiGame.functionPanel.active)
        {
            _Open();
        }
        else
        {
            _Close();
        }
    }

	protected override void _OnUpdate()
    {
        int num = (player.sailing ? 120 : 20);
        // Rounds the current y and writes only when it differs from the target, 120 while sailing
        // or 20 otherwise; x is always −66.
        if (num != (int)(rectTrans.anchoredPosition.y + 0.5))
        {
            rectTrans.anchoredPosition = new Vector2(-66f, num);
        }
        if (frame % 10 == 0)
        {
            RefreshText();
        }
        PlayerAction_Pick actionPick = player.controller.actionPick;
        toolButton.highlighted = actionPick.pickMode;
        frame++;
    }

	private void RefreshText()
	{
		// A localized format string that receives the count as its first argument.
		countText.text = string.Format(Localization.Translate("垃圾数量格式"), trashSystem.trashCount);
	}

	private void OnToolButtonClick(int obj)
    {
        player.controller.actionBuild.Close();
        player.SetHandItems(0, 0, 0);
        // With combatState set, DetermineVisible's condition fails, so the panel stays closed
        // until that state clears.
        player.combatState = true;
        VFAudio.Create("zscreen-enter", null, Vector3.zero, play: true, 0);
        _Close();
    }

	private void OnClearButtonClick(int obj)
    {
        player.controller.actionPick.pickMode = false;
        DeleteAllTrash();
    }

	private void DeleteAllTrash()
    {
        trashSystem.ClearAllTrash();
    }
}
