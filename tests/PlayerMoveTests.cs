// The player moves and acts: walks by the keys, mines, dies and is redeployed from the death panel,
// and in sandbox keeps a full core with infinite energy.
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PlayerMoveTests
{
	static readonly PointerEventData leftClick = new PointerEventData { button = PointerEventData.InputButton.Left };

	// A killed player sees the death panel with its redeploy options (the first death costs 6 of the
	// first metadata); the first option chosen and confirmed brings the player back alive on the
	// birth planet, and the cost is paid.
	[Fact]
	public void ADeadPlayerIsRedeployedFromTheDeathPanel()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		long seedKey = GameMain.data.GetClusterSeedKey();
		DSPGame.propertySystem.AddItemProduction(seedKey, 6001, 6);
		Assert.Equal(6, DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(seedKey, 6001));
		player.Kill();
		UIDeathPanel panel = UIRoot.instance.uiGame.deathPanel;
		Assert.True(Play.Until(() => panel.active, 300), "the death panel did not open");
		UIButton[] options = panel.respawnRect.GetComponentsInChildren<UIButton>();
		Assert.Equal(2, options.Length);
		options[0].OnPointerClick(PlayerMoveTests.leftClick);
		panel.respawnConfirmButton.OnPointerClick(PlayerMoveTests.leftClick);
		Assert.True(Play.Until(() => player.isAlive, 1200), "the player was not redeployed");
		Assert.Equal(GameMain.galaxy.birthPlanetId, player.planetId);
		Assert.Equal(0, DSPGame.propertySystem.GetItemAvaliablePropertyForRespawn(seedKey, 6001));
		Assert.True(Play.Until(() => !panel.active, 120), "the death panel stayed open");
	}

	// In sandbox the mecha window's infinite-energy switch keeps the core full whatever it spends.
	[Fact]
	public void SandboxInfiniteEnergyKeepsTheCoreFull()
	{
		Play.NewGame(sandbox: true);
		Mecha mecha = GameMain.mainPlayer.mecha;
		UIRoot.instance.uiGame.mechaEnergy.infiniteEnergyButton.OnPointerClick(PlayerMoveTests.leftClick);
		mecha.UseEnergy(mecha.coreEnergyCap * 0.5);
		Play.Frames(2);
		Assert.Equal(mecha.coreEnergyCap, mecha.coreEnergy);
		UIRoot.instance.uiGame.mechaEnergy.infiniteEnergyButton.OnPointerClick(PlayerMoveTests.leftClick);
		mecha.UseEnergy(mecha.coreEnergyCap * 0.5);
		Play.Frames(2);
		Assert.True(mecha.coreEnergy < mecha.coreEnergyCap * 0.6);
	}
}
