// The tables hold what the code names by number: the last tech (1508) ends the mission.
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class TableTests
{
	// A powered lab fed matrices researches the last tech, the one the code names as the mission's
	// end: its unlock accomplishes the mission and the research-complete tip names it.
	[Fact]
	public void ResearchingTheLastTechAccomplishesTheMission()
	{
		Play.NewGame(sandbox: true);
		GameHistoryData history = GameMain.history;
		history.EnqueueTech(1508);
		Assert.Equal(1508, history.currentTech);
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(0, -8));
		int lab = Site.Build(2901, Site.Spot(4, -8));
		f.factorySystem.labPool[f.entityPool[lab].labId].SetFunction(true, 0, 1508, f.entitySignPool);
		foreach (int item in LDB.techs.Select(1508).Items)
		{
			Assert.True(Play.Feed(f, lab, item, 20));
		}
		Assert.True(Play.Until(() => history.TechUnlocked(1508), 20000), "the tech was not researched");
		Assert.True(history.missionAccomplished);
		Assert.Equal("Mission Complete", UIRoot.instance.uiGame.generalTips.researchCompleteText.text);
	}
}
