// The upgrade techs of the tech tree's second page: researched, they change the mecha as the game's
// abnormality checks recompute it; the blueprint tech opens on its metadata requirement.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MechaUpgradeTests
{
	// Researches the tech as a lab does: queued, then hashed until its level is done.
	static void Research(int techId)
	{
		GameHistoryData history = GameMain.history;
		history.EnqueueTech(techId);
		Assert.Equal(techId, history.currentTech);
		TechState state = history.TechState(techId);
		history.AddTechHash(state.hashNeeded - state.hashUploaded);
		Assert.True(history.TechUnlocked(techId), "tech " + techId + " was not researched");
	}

	static double Value(int techId)
	{
		return LDB.techs.Select(techId).UnlockValues[0];
	}

	// Opening the tech tree runs the upgrade checks (ABN_UpgradeTechValue) once.
	static void OpenTechTree()
	{
		Engine.PressKey(KeyCode.T);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.T);
		Play.Frames(5);
		Assert.True(UIRoot.instance.uiGame.techTree.active, "the tech tree did not open");
	}

	// Two mecha core levels, two communication control levels (drones, drone tasks) and a drone engine
	// level raise the mecha by their table values; the checks that recompute them flag nothing.
	[Fact]
	public void ResearchedUpgradesRaiseTheMechaAndNoCheckFlagsThem()
	{
		Play.NewGame();
		GameHistoryData history = GameMain.history;
		Mecha mecha = GameMain.mainPlayer.mecha;
		double cap = mecha.coreEnergyCap;
		int drones = mecha.constructionModule.droneCount;
		int tasks = history.constructionDroneMovement;
		float speed = history.constructionDroneSpeed;
		history.UnlockTech(1001);
		foreach (int id in new int[] { 2101, 2102, 2401, 2402, 2601 })
		{
			MechaUpgradeTests.Research(id);
		}
		Assert.Equal(cap + Value(2101) + Value(2102), mecha.coreEnergyCap);
		Assert.Equal(2, mecha.coreLevel);
		Assert.Equal(drones + (int)Value(2401), mecha.constructionModule.droneCount);
		Assert.Equal(tasks + (int)Value(2402), history.constructionDroneMovement);
		Assert.Equal(speed + (float)Value(2601), history.constructionDroneSpeed);
		Assert.True(mecha.coreEnergyCap > cap && mecha.constructionModule.droneCount > drones && history.constructionDroneMovement > tasks && history.constructionDroneSpeed > speed);
		MechaUpgradeTests.OpenTechTree();
		Assert.True(GameMain.data.abnormalData.NothingAbnormal(), "flagged: " + string.Join(",", GameMain.data.abnormalData.runtimeDatas.Select(r => r.protoId)));
	}

	// A core capacity above what the researched levels give is flagged by ABN_MechaCore when the tree
	// opens.
	[Fact]
	public void AFakedCoreCapacityIsFlagged()
	{
		Play.NewGame();
		GameHistoryData history = GameMain.history;
		history.UnlockTech(1001);
		MechaUpgradeTests.Research(2101);
		GameMain.mainPlayer.mecha.coreEnergyCap += Value(2102) * 10;
		MechaUpgradeTests.OpenTechTree();
		Assert.True(GameMain.data.abnormalData.IsAbnormalTriggerred(14));
	}

	// The blueprint tech's node asks for its level's metadata (6 electromagnetic matrices made); with
	// that made, its start button queues it, and researched it opens the blueprint library.
	[Fact]
	public void BlueprintTechOpensOnItsMetadataAndUnlocksBlueprints()
	{
		Play.NewGame();
		GameHistoryData history = GameMain.history;
		history.UnlockTech(1001);
		long seedKey = GameMain.data.GetClusterSeedKey();
		DSPGame.propertySystem.AddItemProduction(seedKey, 6001, UITechNode.metaReqQuantity[1]);
		DSPGame.propertySystem.AddItemConsumption(seedKey, 6001, UITechNode.metaReqQuantity[1]);
		MechaUpgradeTests.OpenTechTree();
		UITechTree tree = UIRoot.instance.uiGame.techTree;
		tree.SelectTech(2701);
		UITechNode node = tree.nodes[2701];
		Play.Frames(5);
		Assert.Equal(string.Format(Localization.Translate("前提条件元电磁"), 6), node.prerequisiteText.text);
		Assert.True(node.startButton.gameObject.activeSelf, "no start button");
		node.startButton.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
		Assert.Equal(2701, history.currentTech);
		MechaUpgradeTests.Research(2701);
		Assert.Equal((int)Value(2701), history.blueprintLimit);
	}
}
