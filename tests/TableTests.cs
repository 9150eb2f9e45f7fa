// The tables hold what the code names by number: the last tech (1508) ends the mission; the English table holds
// the lines the code and the tables translate.
using System.Linq;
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

	// The English game has a line for the save-patch hints, the Esc menu's button during the opening,
	// the mecha editor's palette, apply button and file name tips, each tech's conclusion and the planets'
	// singularity.
	[Fact]
	public void TheEnglishGameHasTheLinesOfTheEditorAndTheTables()
	{
		Play.Boot();
		Assert.Equal(1033, Localization.CurrentLanguageLCID);
		string[] keys = { "存档补丁提示1", "存档补丁提示2", "跳过序幕", "调色板", "应用机甲", "应用机甲材料不足", "空机甲文件名", "无效机甲文件名", "潮汐锁定永昼永夜" };
		string[] conclusions = LDB.techs.dataArray.Select(t => t.Conclusion).Where(c => c != "").ToArray();
		string[] missing = keys.Concat(conclusions).Distinct().Where(k => !Localization.CanTranslate(k)).ToArray();
		Assert.True(missing.Length == 0, "no English line for " + string.Join(", ", missing));
	}
}
