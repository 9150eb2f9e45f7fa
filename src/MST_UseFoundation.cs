/// <summary>
/// Milestone check that listens to the build event and unlocks on the first build whose item id is
/// 1131, wherever it happens. Planet and entity ids are ignored, and no journal value is recorded.
/// </summary>
public class MST_UseFoundation : MilestoneDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) { return false; }
        if (gameData == null) { return false; }
        return true;
    }

    protected override void OnFree()
    {
        gameData = null;
    }

    protected override void OnRegEvent()
    {
        milestoneLogic.onBuild += OnBuild;
    }

    protected override void OnUnregEvent()
    {
        milestoneLogic.onBuild -= OnBuild;
    }

    public void OnBuild(int planetId, int itemId, int entityId)
    {
        if (itemId == 1131)
        {
            Unlock(GameMain.gameTick);
            Free();
        }
    }
}
