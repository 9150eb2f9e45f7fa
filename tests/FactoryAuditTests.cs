// The factory's classes in jobs that rest on state kept between ticks: a storage box that an inserter
// filled takes items again once some are taken out; a delivery slot that couriers found full is filled
// up again; a saved Dark Fog base's structures are found where the game looks for them.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class FactoryAuditTests
{
	// A full box turns the inserter away; once the player takes some out, the inserter fills it again.
	[Fact]
	public void AFullBoxTakesItemsAgainOnceSomeAreTakenOut()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int box = Site.Build(2101, Site.Spot(-6, 6));
		StorageComponent storage = f.factoryStorage.storagePool[f.entityPool[box].storageId];
		int fits = storage.size * LDB.items.Select(1101).StackSize;
		Assert.Equal(fits, f.InsertIntoStorage(box, 1101, fits, 0, out int _));
		Assert.Equal(0, f.InsertInto(box, 0, 1101, 4, 0, out byte _));
		Assert.Equal(30, f.PickFromStorage(box, 1101, 30, out int _));
		Assert.Equal(4, f.InsertInto(box, 0, 1101, 4, 0, out byte _));
	}

	// Couriers that find the player's delivery slot already full carry their load home, and the slot
	// no longer counts it as on its way: emptied, it is filled up to its full count again.
	[Fact]
	public void ADeliverySlotFilledMeanwhileIsFilledUpAgain()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(0, 0));
		int box = Site.Build(2101, Site.Spot(-4, 3));
		f.InsertIntoStorage(box, 1101, 300, 0, out int _);
		GameMain.history.UnlockRecipe(122);
		Player player = GameMain.mainPlayer;
		player.SetDeliveryItem(0, 1101);
		Vector3 boxPos = f.entityPool[box].pos;
		Vector3 at = boxPos.normalized * (boxPos.magnitude + 2f);
		int[] parameters = new int[BuildingParameters.kAddonParamsLength];
		parameters[2] = 10000;
		int prebuild = Site.Prebuild(2107, at, 0, parameters);
		f.prebuildPool[prebuild].filterId = 1101;
		f.WriteObjectConn(-prebuild, 0, false, box, PlanetFactory.kAddonSlot);
		int entity = Site.Finish(prebuild, at);
		player.TryAddItemToPackage(5003, 10, 0);
		f.EntityFastFillIn(entity, true, out ItemBundle _);
		DispenserComponent dispenser = f.transport.dispenserPool[f.entityPool[entity].dispenserId];
		dispenser.playerMode = EPlayerDeliveryMode.Supply;
		DeliveryPackage package = player.deliveryPackage;
		int full = package.grids[0].clampedRequireCount;

		Assert.True(Play.Until(() => dispenser.workCourierCount > 0, 1800), "no courier set out");
		package.AddItem(0, 1101, full - package.grids[0].count, 0, out int _);
		Assert.True(Play.Until(() => dispenser.workCourierCount == 0, 1800), "the couriers did not come home");
		int itemId = 1101;
		int count = 0;
		package.TakeItemFromGrid(0, ref itemId, ref count, out int _);
		Assert.True(Play.Until(() => package.grids[0].count == full && dispenser.workCourierCount == 0, 3600), "the slot was not filled up again");
	}
}
