/// <summary>
/// Reports additions of one configured trash item as achievement progress, but only while the
/// player is away from every planet.
/// </summary>
public class ACH_ThrowTrashInSpace : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 1 && this.gameData != null)
		{
			// parameters[0] is the item id to watch; OnInit fails without it or without gameData.
			this.item = (int)this.parameters[0];
			return true;
		}
		return false;
	}

	protected override void OnFree()
	{
		this.gameData = null;
	}

	protected override void OnRegEvent()
	{
		this.achievementLogic.onAddTrash += this.OnAddTrash;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onAddTrash -= this.OnAddTrash;
	}

	private void OnAddTrash(int _item, int _count)
	{
		if (_item != this.item)
		{
			return;
		}
		if ((int)this.gameData.mainPlayer.movementState < 3 || this.gameData.localPlanet != null)
		{
			return;
		}
		// Progress is set to this event's count rather than added to a total. The achievement
		// system decides the unlock, and Free runs once it reports the achievement unlocked.
		this.SetProgress((long)_count);
		if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		{
			this.Free();
		}
	}

	private int item;
}
