// A building's window opened as a click on the building opens it, and what it shows.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MachineWindowTests
{
	// A click on a wind turbine on a grid opens the generator window, which shows its output
	// and runs 300 frames with nothing logged as an error.
	[Fact]
	public void PowerGeneratorWindowShowsOutputWithoutFaults()
	{
		Play.Boot();
		Play.NewGame();
		int turbine = Site.Build(2203, Site.Spot(10, 0));
		Site.Build(2201, Site.Spot(14, 0));
		Play.WithoutFaults(() =>
		{
			GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, turbine);
			Play.Frames(300);
		});
		UIPowerGeneratorWindow window = UIRoot.instance.uiGame.generatorWindow;
		Assert.True(window.active);
		Assert.True(window.speedText.text.Any(c => c >= '1' && c <= '9'), "no output shown: " + window.speedText.text);
	}

	// A click on a built vertical launching silo opens the silo window.
	[Fact]
	public void ASiloOpensFromAClick()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int silo = Site.Build(2312, Site.Spot(10, 10));
		Play.Frames(30);
		Play.ClickInWorld(f.entityPool[silo].pos + f.entityPool[silo].pos.normalized * 4f);
		UISiloWindow window = UIRoot.instance.uiGame.siloWindow;
		Assert.True(Play.Until(() => window.active, 10), "the silo's window did not open");
		Assert.Equal(f.entityPool[silo].siloId, window.siloId);
	}
}
