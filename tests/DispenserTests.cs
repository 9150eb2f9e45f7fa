// Logistics distributors: standing on storage boxes, a supplying one sends its item by courier to a demanding one.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class DispenserTests
{
	const int kDistributor = 2107;

	const int kCourier = 5003;

	const int kIron = 1101;

	// A distributor placed on a box as the addon build tool places it (its input slot linked to the
	// box's addon slot, its settings in the prebuild), then filled with couriers from the player.
	static int PlaceOn(int box, EStorageDeliveryMode mode, int filter)
	{
		PlanetFactory f = Site.factory;
		Vector3 boxPos = f.entityPool[box].pos;
		Vector3 at = boxPos.normalized * (boxPos.magnitude + 2f);
		int[] parameters = new int[BuildingParameters.kAddonParamsLength];
		parameters[1] = (int)mode;
		parameters[2] = 10000;
		int prebuild = Site.Prebuild(kDistributor, at, 0, parameters);
		f.prebuildPool[prebuild].filterId = filter;
		f.WriteObjectConn(-prebuild, 0, false, box, PlanetFactory.kAddonSlot);
		int entity = Site.Finish(prebuild, at);
		GameMain.mainPlayer.TryAddItemToPackage(kCourier, 10, 0);
		f.EntityFastFillIn(entity, true, out ItemBundle _);
		return entity;
	}

	static DispenserComponent Dispenser(int entity)
	{
		return Site.factory.transport.dispenserPool[Site.factory.entityPool[entity].dispenserId];
	}

	static int Count(int box, int itemId)
	{
		PlanetFactory f = Site.factory;
		return f.factoryStorage.storagePool[f.entityPool[box].storageId].GetItemCount(itemId);
	}

	[Fact]
	public void SupplierSendsItsItemByCourierToADemander()
	{
		Play.NewGame();
		Site.Build(2203, Site.Spot(0, 0));
		int from = Site.Build(2101, Site.Spot(-4, 3));
		int to = Site.Build(2101, Site.Spot(4, 3));
		Site.factory.InsertIntoStorage(from, kIron, 20, 0, out int _);
		DispenserComponent supplier = Dispenser(PlaceOn(from, EStorageDeliveryMode.Supply, kIron));
		DispenserComponent demander = Dispenser(PlaceOn(to, EStorageDeliveryMode.Demand, kIron));
		Assert.Equal(10, supplier.idleCourierCount);
		Assert.NotNull(supplier.storage);

		Assert.True(Play.Until(() => supplier.workCourierCount > 0, 1200), "no courier set out");
		Assert.True(Play.Until(() => Count(to, kIron) > 0, 1200), "nothing arrived");
		Assert.True(Play.Until(() => Count(to, kIron) == 20 && supplier.workCourierCount == 0, 6000), "not all of it arrived");
		Assert.Equal(0, Count(from, kIron));
		Assert.Equal(10, supplier.idleCourierCount);
		Assert.Equal(0, demander.storageOrdered);
	}

	// With the distributor's recipe unlocked the player's delivery slots open; a distributor set to
	// supply the player fills a slot of its item by courier.
	[Fact]
	public void SupplierFillsThePlayersDeliverySlot()
	{
		Play.NewGame();
		Site.Build(2203, Site.Spot(0, 0));
		int from = Site.Build(2101, Site.Spot(-4, 3));
		Site.factory.InsertIntoStorage(from, kIron, 20, 0, out int _);
		GameMain.history.UnlockRecipe(122);
		Player player = GameMain.mainPlayer;
		player.SetDeliveryItem(0, kIron);
		int box = PlaceOn(from, EStorageDeliveryMode.None, kIron);
		Dispenser(box).playerMode = EPlayerDeliveryMode.Supply;

		Assert.True(Play.Until(() => player.deliveryPackage.grids[0].count > 0, 1800), "nothing reached the slot");
		Assert.True(Play.Until(() => Dispenser(box).workCourierCount == 0, 1800), "the couriers did not come home");
		Assert.Equal(20, Count(from, kIron) + player.deliveryPackage.grids[0].count);
	}

	// Two of the item both set to supply: neither is a demander, so nothing moves.
	[Fact]
	public void SupplierDoesNotSendToASupplier()
	{
		Play.NewGame();
		Site.Build(2203, Site.Spot(0, 0));
		int from = Site.Build(2101, Site.Spot(-4, 3));
		int to = Site.Build(2101, Site.Spot(4, 3));
		Site.factory.InsertIntoStorage(from, kIron, 20, 0, out int _);
		DispenserComponent supplier = Dispenser(PlaceOn(from, EStorageDeliveryMode.Supply, kIron));
		PlaceOn(to, EStorageDeliveryMode.Supply, kIron);

		Play.Frames(600);
		Assert.Equal(0, supplier.workCourierCount);
		Assert.Equal(20, Count(from, kIron));
		Assert.Equal(0, Count(to, kIron));
	}

	// Taken down while couriers are out, the supplier gives the player back all its couriers and
	// what they carry, and the demander no longer waits for that load.
	[Fact]
	public void DismantledSupplierGivesBackCouriersAndCallsOffItsOrders()
	{
		Play.NewGame();
		Site.Build(2203, Site.Spot(0, 0));
		int from = Site.Build(2101, Site.Spot(-4, 3));
		int to = Site.Build(2101, Site.Spot(4, 3));
		Site.factory.InsertIntoStorage(from, kIron, 20, 0, out int _);
		int fromDispenser = PlaceOn(from, EStorageDeliveryMode.Supply, kIron);
		DispenserComponent demander = Dispenser(PlaceOn(to, EStorageDeliveryMode.Demand, kIron));
		Assert.True(Play.Until(() => Dispenser(fromDispenser).workCourierCount > 0, 1200), "no courier set out");
		Assert.True(demander.storageOrdered > 0);
		Player player = GameMain.mainPlayer;
		int couriers = player.package.GetItemCount(kCourier);
		int iron = player.package.GetItemCount(kIron);
		int left = Count(from, kIron);

		int protoId = 0;
		Site.factory.DismantleFinally(player, fromDispenser, ref protoId);
		Assert.Equal(kDistributor, protoId);
		Assert.Equal(couriers + 10, player.package.GetItemCount(kCourier));
		Assert.Equal(20 - left, player.package.GetItemCount(kIron) - iron);
		Assert.Equal(0, demander.storageOrdered);
	}

	// A save taken while couriers are out keeps the modes, the item and the couriers; what the
	// couriers carried is not lost, and the delivery goes on after loading.
	[Fact]
	public void SaveWithCouriersOutKeepsModesAndItems()
	{
		Play.NewGame();
		Site.Build(2203, Site.Spot(0, 0));
		int from = Site.Build(2101, Site.Spot(-4, 3));
		int to = Site.Build(2101, Site.Spot(4, 3));
		Site.factory.InsertIntoStorage(from, kIron, 20, 0, out int _);
		int fromDispenser = PlaceOn(from, EStorageDeliveryMode.Supply, kIron);
		int toDispenser = PlaceOn(to, EStorageDeliveryMode.Demand, kIron);
		Assert.True(Play.Until(() => Dispenser(fromDispenser).workCourierCount > 0, 1200), "no courier set out");
		Assert.True(GameSave.SaveCurrentGame("dispenser-test"));

		DSPGame.StartGame("dispenser-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		DispenserComponent supplier = Dispenser(fromDispenser);
		DispenserComponent demander = Dispenser(toDispenser);
		Assert.Equal(EStorageDeliveryMode.Supply, supplier.storageMode);
		Assert.Equal(EStorageDeliveryMode.Demand, demander.storageMode);
		Assert.Equal(kIron, supplier.filter);
		Assert.Equal(10, supplier.idleCourierCount + supplier.workCourierCount);
		int held = 0;
		for (int i = 0; i < supplier.holdupItemCount; i++)
		{
			held += supplier.holdupPackage[i].count;
		}
		Assert.Equal(20, Count(from, kIron) + Count(to, kIron) + held);
		Assert.True(Play.Until(() => Count(to, kIron) == 20, 6000), "the delivery did not go on");
	}
}
