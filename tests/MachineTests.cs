// Machines and storage: the rules a recipe machine and a storage grid follow tick by tick.
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MachineTests
{
	// A machine starts a batch only when every input is there, takes its inputs in whole batches,
	// and stops when its output is not taken away, though inputs remain.
	[Fact]
	public void AssemblerNeedsAllInputsAndStopsWhenFull()
	{
		AssemblerComponent a = default;
		a.speed = 10000;
		a.SetRecipe(6, new SignData[1]);
		int[] made = new int[12000];
		int[] used = new int[12000];
		a.served[0] = 20;
		for (int t = 0; t < 600; t++)
		{
			a.InternalUpdate(1f, made, used);
		}
		Assert.Equal(0, a.produced[0]);
		Assert.Equal(20, a.served[0]);

		a.served[1] = 20;
		for (int t = 0; t < 6000; t++)
		{
			a.InternalUpdate(1f, made, used);
		}
		int full = a.produced[0];
		Assert.True(full > 0);
		for (int t = 0; t < 6000; t++)
		{
			a.InternalUpdate(1f, made, used);
		}
		Assert.Equal(full, a.produced[0]);
		Assert.Equal(full, made[1301]);
		Assert.True(a.served[0] > 0 && a.served[1] > 0);
		Assert.Equal(2 * used[1104], used[1101]);
		Assert.Equal(20 - used[1101], a.served[0]);
	}

	// Items go onto stacks of their kind, then into empty grids; banned grids stay shut to
	// automatic input; taking works from the last grid backwards.
	[Fact]
	public void StorageStacksAndKeepsBansShut()
	{
		StorageComponent s = new StorageComponent(3);
		int stack = LDB.items.Select(1101).StackSize;
		Assert.Equal(stack + 10, s.AddItem(1101, stack + 10, 0, out int _));
		Assert.Equal(stack, s.AddItem(1201, stack * 2, 0, out int _));
		Assert.Equal(0, s.AddItem(1104, 1, 0, out int _));

		int item = 0;
		int count = 15;
		s.TakeTailItems(ref item, ref count, out int _);
		Assert.Equal(1201, item);
		Assert.Equal(15, count);

		StorageComponent box = new StorageComponent(2);
		box.SetBans(1);
		Assert.Equal(stack, box.AddItem(1101, stack * 2, 0, out int _, true));
		Assert.Equal(stack, box.GetItemCount(1101));
	}
}
