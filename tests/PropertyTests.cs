// Properties: a cluster's tallies of the items produced and spent, as the property file keeps them.
using System.IO;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PropertyTests
{
	// Tallies add up per item and come back the same from the written record.
	[Fact]
	public void ClusterTalliesAddUpAndRoundTrip()
	{
		ClusterPropertyData data = new ClusterPropertyData();
		data.Init(1234L);
		data.AddItemProduction(6001, 30);
		data.AddItemProduction(6002, 7);
		data.AddItemProduction(6001, 12);
		Assert.False(data.hasUsedProperty);
		data.AddItemConsumption(6001, 5);
		Assert.True(data.hasUsedProperty);

		MemoryStream ms = new MemoryStream();
		data.Export_Main(new BinaryWriter(ms));
		ms.Position = 0;
		ClusterPropertyData back = new ClusterPropertyData();
		back.Import_Main(new BinaryReader(ms));
		Assert.Equal(1234L, back.seedKey);
		Assert.Equal(42, back.GetItemProduction(6001));
		Assert.Equal(7, back.GetItemProduction(6002));
		Assert.Equal(5, back.GetItemConsumption(6001));
		Assert.Equal(0, back.GetItemConsumption(6002));
	}
}
