// Combat: the threat list that enemies and turrets pick their targets from.
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class CombatTests
{
	// Eight slots: a ninth target only enters by beating the lowest, max always holds the strongest,
	// and clearing max hands the target to the next strongest.
	[Fact]
	public void ThreatListKeepsTheStrongestTargets()
	{
		HatredList list = default;
		for (int id = 1; id <= 8; id++)
		{
			list.HateTarget(id, id * 10, EHatredOperation.Add);
		}
		list.HateTarget(9, 5, EHatredOperation.Add);
		Assert.Equal(8, list.max.target);
		Assert.Equal(1, list.min.target);

		list.HateTarget(9, 15, EHatredOperation.Add);
		Assert.Equal(9, list.min.target);
		Assert.Equal(15, list.min.value);

		list.HateTarget(3, 100, EHatredOperation.Add);
		Assert.Equal(3, list.max.target);
		Assert.Equal(130, list.max.value);

		list.ClearMax();
		Assert.Equal(8, list.max.target);
	}

	// Hatred added to a known target stops at the cap; a negative change takes it out of the list.
	[Fact]
	public void ThreatIsCappedAndDropsOutAtZero()
	{
		HatredList list = default;
		list.HateTarget(4, 80, 100, EHatredOperation.Add);
		list.HateTarget(4, 30, 100, EHatredOperation.Add);
		Assert.Equal(100, list.max.value);

		list.HateTarget(4, -100, 100, EHatredOperation.Add);
		Assert.True(list.max.isNull);
		Assert.Equal(0, list.max.target);
	}

	// Fading scales every entry down and clears those that reach zero.
	[Fact]
	public void ThreatFadesAway()
	{
		HatredList list = default;
		list.HateTarget(1, 100, EHatredOperation.Add);
		list.HateTarget(2, 4, EHatredOperation.Add);
		list.Fade(0.5f, 2);
		Assert.Equal(48, list.max.value);
		Assert.Equal(0, list.min.target);
	}
}
