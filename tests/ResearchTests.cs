// Research: the tech queue the tech tree fills, and labs turning matrices into research.
using System.Linq;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class ResearchTests
{
	// A powered lab set to research the queued tech consumes matrices until the tech is unlocked.
	// The lab tech's prerequisites are unlocked first as a sandbox game's tech tree unlocks them.
	[Fact]
	public void LabResearchesTheQueuedTech()
	{
		Play.NewGame(sandbox: true);
		GameHistoryData history = GameMain.history;
		TechProto tech = LDB.techs.dataArray.FirstOrDefault(t => t.IsLabTech && !history.TechUnlocked(t.ID));
		Assert.True(tech != null, "no lab tech in the table");
		Unlock(history, tech.PreTechs);
		history.EnqueueTech(tech.ID);
		Assert.Equal(tech.ID, history.currentTech);

		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(0, -8));
		int lab = Site.Build(2901, Site.Spot(4, -8));
		int labId = f.entityPool[lab].labId;
		f.factorySystem.labPool[labId].SetFunction(true, 0, history.currentTech, f.entitySignPool);
		foreach (int item in tech.Items)
		{
			Assert.True(Play.Feed(f, lab, item, 20));
		}
		Assert.True(Play.Until(() => history.TechUnlocked(tech.ID), 20000), "the tech was not researched");
		Assert.NotEqual(tech.ID, history.currentTech);
	}

	static void Unlock(GameHistoryData history, int[] techs)
	{
		foreach (int id in techs)
		{
			if (!history.TechUnlocked(id))
			{
				Unlock(history, LDB.techs.Select(id).PreTechs);
				history.UnlockTechUnlimited(id, true);
			}
		}
	}

	// A tech whose prerequisite is neither researched nor queued cannot be queued; once the
	// prerequisite is queued ahead of it, it can.
	[Fact]
	public void QueueRespectsPrerequisites()
	{
		Play.NewGame();
		GameHistoryData history = GameMain.history;
		TechProto tech = LDB.techs.dataArray.FirstOrDefault(t => t.PreTechs.Length > 0 && t.PreTechs.All(p => !history.TechUnlocked(p) && history.CanEnqueueTech(p)));
		Assert.True(tech != null, "no tech with an open prerequisite in the table");
		history.EnqueueTech(tech.ID);
		Assert.DoesNotContain(tech.ID, history.techQueue);
		foreach (int pre in tech.PreTechs)
		{
			history.EnqueueTech(pre);
		}
		history.EnqueueTech(tech.ID);
		Assert.Equal(tech.PreTechs[0], history.currentTech);
		Assert.Contains(tech.ID, history.techQueue);
	}
}
