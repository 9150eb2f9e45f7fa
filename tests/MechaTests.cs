// The mecha: its core, drained by use, is refilled by burning the fuel in its reactor.
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MechaTests
{
	[Fact]
	public void ReactorRefillsTheCore()
	{
		Play.NewGame();
		Mecha mecha = GameMain.mainPlayer.mecha;
		mecha.reactorStorage.AddItem(1006, 10, 0, out int _);
		mecha.UseEnergy(mecha.coreEnergy * 0.5);
		double drained = mecha.coreEnergy;
		Assert.True(Play.Until(() => mecha.coreEnergy > drained + 1000.0, 600), "the core did not refill");
		Assert.True(mecha.reactorStorage.GetItemCount(1006) < 10);
	}
}
