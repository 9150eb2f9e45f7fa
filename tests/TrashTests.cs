// Thrown items: trash falls from where the player throws it, lands on the planet and is picked up
// again by the player nearby.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class TrashTests
{
	// An item taken from the package into the hand and thrown away while the player hovers above
	// the ground falls, lands on the planet's surface, and is picked up again once the player's
	// filter marks it for auto-pickup.
	[Fact]
	public void ThrownItemFallsLandsAndIsPickedUp()
	{
		Play.NewGame();
		Player player = GameMain.mainPlayer;
		PlanetData planet = GameMain.localPlanet;
		TrashContainer container = GameMain.data.trashSystem.container;
		player.package.AddItem(1101, 5, 0, out int _);
		int held = player.package.GetItemCount(1101);
		int grid = 0;
		while (player.package.grids[grid].itemId != 1101)
		{
			grid++;
		}
		player.position = player.position.normalized * (planet.realRadius + 4f);
		Play.Frames(1);
		int thrown = player.package.grids[grid].count;
		player.SetHandItems(1101, thrown, grid);
		player.ThrowHandItems();
		Assert.Equal(held - thrown, player.package.GetItemCount(1101));
		int t = container.trashCursor - 1;
		Assert.Equal(1101, container.trashObjPool[t].item);
		Assert.Equal(0, container.trashDataPool[t].landPlanetId);

		Assert.True(Play.Until(() => container.trashDataPool[t].landPlanetId == planet.id, 600), "the thrown item did not land");
		Assert.InRange(container.trashDataPool[t].lPos.magnitude, planet.realRadius, planet.realRadius + 0.5);

		player.controller.actionPick.pickFilters[1101] = 1;
		Assert.True(Play.Until(() => player.package.GetItemCount(1101) == held, 300), "the landed item was not picked up");
		Assert.Equal(0, GameMain.data.trashSystem.trashCount);
	}
}
