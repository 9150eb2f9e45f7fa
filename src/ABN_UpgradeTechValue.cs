/// <summary>
/// Base for checks of values derived from tech upgrades: CheckValue runs when a game begins and
/// once each time the tech tree panel opens. openCheck is set on every tick the panel is closed and
/// cleared on the first open tick, which triggers the check.
/// </summary>
public class ABN_UpgradeTechValue : AbnormalityDeterminator
{
	protected bool openCheck;

	protected GameHistoryData history;

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		openCheck = false;
		history = gameData.history;
		return true;
	}

	protected override void OnFree()
	{
		history = null;
	}

	protected override void OnGameTick(long time)
	{
		if ((UIGame.uiPanelActiveMask & EUIPanel.TechTree) != 0)
		{
			if (openCheck)
			{
				openCheck = false;
				CheckValue();
			}
		}
		else
		{
			openCheck = true;
		}
	}

	protected override void OnRegEvent()
	{
		abnormalLogic.onGameBegin += CheckValue;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.onGameBegin -= CheckValue;
	}

	/// <summary>
	/// Empty by default; subclasses override it with their own check.
	/// </summary>
	public virtual void CheckValue()
	{
	}
}
