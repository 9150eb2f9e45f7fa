// The factory upgrades of the tech tree: vein utilization (mining) and station output stacking,
// as the windows and the abnormality checks read them.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class FactoryUpgradeTests
{
	// A level of vein utilization researched speeds up the miner its window shows and lowers the
	// mining cost rate; the checks of upgraded values, run when the tech tree opens on T, find nothing.
	[Fact]
	public void VeinUtilizationSpeedsMiningAndIsNotAbnormal()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		GameHistoryData history = GameMain.history;
		int vein = 0;
		for (int i = 1; i < f.veinCursor && vein == 0; i++)
		{
			if (f.veinPool[i].id == i && f.veinPool[i].type == EVeinType.Iron)
			{
				vein = i;
			}
		}
		Vector3 at = f.veinPool[vein].pos;
		Site.Build(2203, at + Vector3.Cross(at.normalized, Vector3.up).normalized * 4f);
		int miner = Site.Build(2301, at, 0, new[] { vein });
		UIMinerWindow window = UIRoot.instance.uiGame.minerWindow;
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, miner);
		Assert.True(Play.Until(() => window.active && FactoryUpgradeTests.PerMinute(window) > 0f, 120), "the miner does not mine");
		float before = FactoryUpgradeTests.PerMinute(window);

		history.UnlockTech(1001);
		history.EnqueueTech(3601);
		Assert.Equal(3601, history.currentTech);
		history.AddTechHash(history.TechState(3601).hashNeeded);
		Assert.True(history.TechUnlocked(3601));
		Assert.Equal(0.94f, history.miningCostRate);
		Play.Frames(2);
		Assert.InRange(FactoryUpgradeTests.PerMinute(window), before * 1.1f - 0.15f, before * 1.1f + 0.15f);

		Engine.PressKey(KeyCode.T);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.T);
		Assert.True(Play.Until(() => (UIGame.uiPanelActiveMask & EUIPanel.TechTree) != 0, 10), "the tech tree did not open");
		Play.Frames(2);
		Assert.True(GameMain.data.abnormalData.NothingAbnormal(), "abnormal: " + string.Join(",", GameMain.data.abnormalData.runtimeDatas.Select(r => r.protoId)));
	}

	static float PerMinute(UIMinerWindow window)
	{
		string text = window.speedText.text;
		int end = 0;
		while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.'))
		{
			end++;
		}
		return end == 0 ? 0f : float.Parse(text.Substring(0, end), CultureInfo.InvariantCulture);
	}

	// Station output stacking researched shows the station window's stacking controls and raises
	// their limit by the tech's value; its check turned off sets the station to that limit.
	[Fact]
	public void StationStackingRaisesTheWindowsLimit()
	{
		Play.NewGame();
		int entity = Site.Build(2103, Site.Spot(-30, 0));
		StationComponent station = Site.factory.transport.stationPool[Site.factory.entityPool[entity].stationId];
		UIStationWindow window = UIRoot.instance.uiGame.stationWindow;
		PlayerAction_Inspect inspect = GameMain.mainPlayer.controller.actionInspect;
		inspect.SetInspectee(EObjectType.Entity, entity);
		Assert.True(Play.Until(() => window.active, 10), "the station window did not open");
		Assert.False(window.minPilerGroup.gameObject.activeSelf);
		inspect.InspectNothing();
		Play.Frames(2);

		GameMain.history.UnlockTech(3801);
		Assert.Equal(2, GameMain.history.stationPilerLevel);
		inspect.SetInspectee(EObjectType.Entity, entity);
		Assert.True(Play.Until(() => window.active, 10), "the station window did not open");
		Assert.True(window.minPilerGroup.gameObject.activeSelf);
		Assert.Equal(2f, window.minPilerSlider.maxValue);
		window.techPilerButton.onClick(0);
		Assert.Equal(2, station.pilerCount);
	}
}
