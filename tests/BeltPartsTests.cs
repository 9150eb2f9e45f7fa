// The belt's parts placed as the build tools place them, with belts joined into their slots: a splitter
// shares what one belt brings among the belts it feeds, a piler stacks cargo, a traffic monitor counts
// the cargo passing its belt and sounds its speaker when the flow fails its test.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BeltPartsTests
{
	// Cargo brought by a belt joined into one slot leaves by the belts joined into two others.
	[Fact]
	public void SplitterSharesOneBeltAmongTwo()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int splitter = Site.Build(2020, Site.Spot(0, 20));
		int[] input = Line(f, splitter, 0, -1.5f, 2, false);
		int[] east = Line(f, splitter, 1.5f, 0, 1, true);
		int[] west = Line(f, splitter, -1.5f, 0, 3, true);
		int head = f.entityPool[input[0]].beltId;
		int eastEnd = f.entityPool[east[east.Length - 1]].beltId;
		int westEnd = f.entityPool[west[west.Length - 1]].beltId;
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0);
			return f.cargoTraffic.GetItemIdAtRear(eastEnd) == 1101 && f.cargoTraffic.GetItemIdAtRear(westEnd) == 1101;
		}, 1200), "the splitter did not feed both belts");
	}

	// With its north belt first, a splitter fills that belt; once it is full, the other two take turns.
	[Fact]
	public void SplitterFillsItsPriorityBeltThenTheOthersTakeTurns()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int pre = Site.Prebuild(2020, Site.Spot(0, 20), 0, new int[] { 1, 0, 0, 0, 0, 0 });
		Vector3 at = f.prebuildPool[pre].pos;
		int[] input = Line(f, -pre, 0, -1.5f, 2, false);
		int splitter = Site.Finish(pre, at);
		int[] north = Line(f, splitter, 0, 1.5f, 0, true);
		int[] east = Line(f, splitter, 1.5f, 0, 1, true);
		int[] west = Line(f, splitter, -1.5f, 0, 3, true);
		int head = f.entityPool[input[0]].beltId;
		int northEnd = f.entityPool[north[north.Length - 1]].beltId;
		int eastEnd = f.entityPool[east[east.Length - 1]].beltId;
		int westEnd = f.entityPool[west[west.Length - 1]].beltId;
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0);
			return f.cargoTraffic.GetItemIdAtRear(northEnd) == 1101;
		}, 1200), "the priority belt got nothing");
		Assert.Equal(0, f.cargoTraffic.GetItemIdAtRear(eastEnd));
		Assert.Equal(0, f.cargoTraffic.GetItemIdAtRear(westEnd));
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0);
			return f.cargoTraffic.GetItemIdAtRear(eastEnd) == 1101 || f.cargoTraffic.GetItemIdAtRear(westEnd) == 1101;
		}, 3000), "the other belts got nothing once the priority belt was full");
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0);
			return f.cargoTraffic.GetItemIdAtRear(eastEnd) == 1101 && f.cargoTraffic.GetItemIdAtRear(westEnd) == 1101;
		}, 60), "the other belts did not take turns");
	}

	// A powered piler takes single items from its input belt and puts them out stacked.
	[Fact]
	public void PilerStacksCargo()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(3, 24));
		int piler = Site.Build(2040, Site.Spot(0, 24));
		int[] input = Line(f, piler, 0, -1.5f, 1, false);
		int[] output = Line(f, piler, 0, 1.5f, 0, true);
		int head = f.entityPool[input[0]].beltId;
		CargoPath path = f.cargoTraffic.GetCargoPath(f.cargoTraffic.beltPool[f.entityPool[output[output.Length - 1]].beltId].segPathId);
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0);
			int cargoId = path.GetCargoIdAtRear();
			return cargoId >= 0 && f.cargoContainer.cargoPool[cargoId].stack > 1;
		}, 1200), "no stacked cargo came out of the piler");
	}

	// A monitor placed beside a belt joins it, counts what passes, and with its flow below the target
	// its speaker sounds the alarm.
	[Fact]
	public void MonitorCountsAndItsSpeakerSoundsTheAlarm()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(4, 28));
		Vector3[] points = new Vector3[6];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = Site.Spot(0, 28 + i * 1.5f);
		}
		int[] belts = Site.Belts(points);
		// As BuildTool_Addon writes a monitor's settings, its speaker's from the prefab: a target of 600
		// items passing in each second (6000 cargo bytes over 60 ticks), failing below it, which sounds
		// the alarm.
		PrefabDesc desc = LDB.items.Select(2030).prefabDesc;
		int[] parameters = new int[BuildingParameters.kAddonParamsLength];
		parameters[2] = 6000;
		parameters[3] = 60;
		parameters[4] = 2;
		parameters[7] = desc.speakerTone;
		parameters[8] = desc.speakerVolume;
		parameters[9] = desc.speakerPitch;
		parameters[12] = 1;
		parameters[13] = Mathf.RoundToInt(desc.speakerLength * 10000f);
		parameters[18] = Mathf.RoundToInt(desc.audioRadius0 * 10f);
		parameters[19] = Mathf.RoundToInt(desc.audioRadius1 * 10f);
		int monitor = Site.Build(2030, Site.Spot(-0.75f, 28 + 3 * 1.5f), 0, parameters);
		ref MonitorComponent m = ref f.cargoTraffic.monitorPool[f.entityPool[monitor].monitorId];
		Assert.Equal(f.entityPool[belts[3]].beltId, m.targetBeltId);

		int head = f.entityPool[belts[0]].beltId;
		int speaker = f.entityPool[monitor].speakerId;
		Assert.True(speaker > 0);
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1101, 1, 0);
			return f.cargoTraffic.monitorPool[f.entityPool[monitor].monitorId].totalCargoBytes >= 50;
		}, 1200), "the monitor counted nothing");
		Assert.True(f.cargoTraffic.monitorPool[f.entityPool[monitor].monitorId].cargoFlow > 0);
		Assert.True(Play.Until(() => f.digitalSystem.speakerPool[speaker].playing, 300), "the speaker stayed silent");
	}

	// A station's copied settings are not pasted onto a monitor, which keeps its own.
	[Fact]
	public void AStationsSettingsAreNotPastedOntoAMonitor()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int station = Site.Build(2103, Site.Spot(-30, 0));
		int[] parameters = new int[BuildingParameters.kAddonParamsLength];
		parameters[2] = 6000;
		parameters[3] = 60;
		int monitor = Site.Build(2030, Site.Spot(0, 28), 0, parameters);
		BuildingParameters copied = default;
		Assert.True(copied.CopyFromFactoryObject(station, f));
		Assert.False(copied.PasteToFactoryObject(monitor, f));
		Assert.Equal(6000, f.cargoTraffic.monitorPool[f.entityPool[monitor].monitorId].targetCargoBytes);
	}

	// A row of four belts going away from a building in steps of (east, north) metres, joined to its slot:
	// the first belt is fed from the slot, or (toward the building) the last belt feeds it, as
	// BuildTool_Path writes a path's ends. The ids run in the cargo's direction.
	static int[] Line(PlanetFactory f, int building, float east, float north, int slot, bool fromBuilding)
	{
		Vector3 at = (building > 0) ? f.entityPool[building].pos : f.prebuildPool[-building].pos;
		Vector3 up = at.normalized;
		Vector3 eastDir = Vector3.Cross(Vector3.up, up).normalized;
		Vector3 northDir = Vector3.Cross(up, eastDir);
		Vector3[] points = new Vector3[4];
		int[] pre = new int[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			int k = fromBuilding ? i + 1 : points.Length - i;
			points[i] = (at + (eastDir * east + northDir * north) * k).normalized * at.magnitude;
			pre[i] = Site.Prebuild(2001, points[i]);
		}
		for (int i = 0; i + 1 < points.Length; i++)
		{
			f.WriteObjectConn(-pre[i], 0, true, -pre[i + 1], 1);
		}
		if (fromBuilding)
		{
			f.WriteObjectConn(-pre[0], 1, false, building, slot);
		}
		else
		{
			f.WriteObjectConn(-pre[points.Length - 1], 0, true, building, slot);
		}
		int[] ids = new int[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			ids[i] = Site.Finish(pre[i], points[i]);
		}
		return ids;
	}
}
