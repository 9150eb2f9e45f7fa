// Belts: cargo running along a path and on to the next, and the splitter's rules for which belt it
// takes from and feeds first.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BeltTests
{
	// Without priority the inputs take turns; the priority input is put first and stays there.
	[Fact]
	public void PriorityInputStaysFirst()
	{
		SplitterComponent s = default;
		s.AlterBelt(0, 11, true);
		s.AlterBelt(1, 12, true);
		s.AlterBelt(2, 13, false);
		s.AlterBelt(3, 14, false);
		s.InputAlternate(0);
		Assert.Equal(12, s.input0);

		s.SetPriority(0, true, 0);
		Assert.True(s.inPriority);
		Assert.Equal(11, s.input0);
		s.InputAlternate(0);
		Assert.Equal(11, s.input0);
	}

	// Priority asked for on an empty slot is kept and applied, with its filter, once a belt is there.
	[Fact]
	public void PriorityOnAnEmptySlotWaitsForItsBelt()
	{
		SplitterComponent s = default;
		s.AlterBelt(0, 11, true);
		s.SetPriority(3, true, 1101);
		Assert.False(s.outPriority);

		s.AlterBelt(2, 13, false);
		s.AlterBelt(3, 14, false);
		s.CheckPriorityPreset();
		Assert.True(s.outPriority);
		Assert.Equal(14, s.output0);
		Assert.Equal(1101, s.outFilter);
		Assert.Equal(0, s.prioritySlotPresets);
	}

	// Taking the priority belt away closes the gap and leaves the other input without priority.
	[Fact]
	public void RemovingThePriorityBeltEndsPriority()
	{
		SplitterComponent s = default;
		s.AlterBelt(0, 11, true);
		s.AlterBelt(1, 12, true);
		s.SetPriority(0, true, 0);
		s.AlterBelt(0, 0, true);
		Assert.Equal(12, s.input0);
		Assert.Equal(0, s.input1);
		Assert.False(s.inPriority);
	}

	// Cargo runs from the head to the end of a path and on into the path it feeds; with nowhere to
	// go, cargo queues at the end without being lost.
	[Fact]
	public void CargoRunsOnAndQueuesAtTheEnd()
	{
		CargoContainer cargos = new CargoContainer();
		CargoPath first = Path(cargos, 1);
		CargoPath second = Path(cargos, 2);
		first.SetOutput(second, CargoPath.kCargoLeftMargin);
		Assert.True(first.TryInsertItemAtHead(1101, 1, 0));
		Assert.True(Run(() => second.HasCargoAtRear(), first, second));
		Assert.False(first.HasCargoAtRear());

		CargoPath end = Path(cargos, 3);
		int inserted = 0;
		for (int t = 0; t < 3000; t++)
		{
			if (end.TryInsertItemAtHead(1201, 1, 0))
			{
				inserted++;
			}
			end.Update();
		}
		Assert.True(end.HasCargoAtRear());
		Assert.True(inserted > 1);
		int count = 0;
		for (int i = 0; i < end.pathLength; i++)
		{
			if (end.buffer[i] == CargoPath.kCargoSign)
			{
				count++;
				Assert.Equal(1201, end.QueryItemAtIndex(i, out byte _, out byte _));
			}
		}
		Assert.Equal(inserted, count);
	}

	static CargoPath Path(CargoContainer cargos, int id)
	{
		CargoPath path = new CargoPath(cargos);
		path.id = id;
		path.AddBuffer(100, 1, new Vector3[100], new Quaternion[100], Vector3.zero);
		return path;
	}

	static bool Run(System.Func<bool> done, params CargoPath[] paths)
	{
		for (int t = 0; t < 3000; t++)
		{
			if (done())
			{
				return true;
			}
			foreach (CargoPath p in paths)
			{
				p.Update();
			}
		}
		return done();
	}
}
