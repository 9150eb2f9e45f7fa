/*
 * Tool panel that shows the trash count, toggles item picking and the loot filter popup, and
 * clears all trash. It uses the player and trash system captured at init. The clear button is
 * shown only while trash exists, and the count text is refreshed every tenth update.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZS_ToolPanel : ManualBehaviour
{
	private GameData gameData;
	
	private Player player;

	private TrashSystem trashSystem;

	/// <summary>
	/// Reset to 0 on open and close, so the first update after opening refreshes the text right
	/// away.
	/// </summary>
	private int frame;

	[SerializeField]
	public RectTransform panelTrans;

	[SerializeField]
	public UIButton filterButton;

	[SerializeField]
	public UIButton clearButton;

	[SerializeField]
	public Text countText;

	protected override bool _OnInit()
	{
		gameData = data as GameData;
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
		filterButton.onClick += OnFilterButtonClick;
		filterButton.onRightClick += OnFilterButtonRightClick;
		clearButton.onClick += OnClearButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		filterButton.onClick -= OnFilterButtonClick;
		filterButton.onRightClick -= OnFilterButtonRightClick;
		clearButton.onClick -= OnClearButtonClick;
	}

	protected override void _OnOpen(){
		frame = 0;
		
		clearButton.gameObject.SetActive(trashSystem.trashCount > 0);
	}

	protected override void _OnClose(){
		frame = 0;
	}

	protected override void _OnUpdate()
	{
		filterButton.highlighted = (player.controller.actionPick.canPick || VFInput.shift);
		clearButton.gameObject.SetActive(trashSystem.trashCount > 0);
		// frame is incremented after this check, so the refresh happens on frames 0, 10, 20 and so
		// on.
		if(frame % 10 == 0)
		{
			RefreshText();
		}
		frame++;
	}

	private void RefreshText()
	{
		string tip = Localization.Translate("垃圾数量格式");
		countText.text = string.Format(tip, trashSystem.trashCount);
	}

	/// <summary>
	/// A left click always turns picking on and then opens or closes the loot filter popup. A right
	/// click only toggles picking.
	/// </summary>
	private void OnFilterButtonClick(int obj)
	{
		player.controller.actionPick.canPick = true;
		
		if (!UILootFilter.isOpened)
			UILootFilter.Popup(new Vector2(-346f, 300f), false);
		else
			UILootFilter.Close();
	}

	private void OnFilterButtonRightClick(int obj)
	{
		player.controller.actionPick.canPick = !player.controller.actionPick.canPick;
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
