// Power networks: a network's poles, their links and its members survive the save.
using System.IO;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PowerTests
{
	// Links between poles are written as ids and come back as the same poles.
	[Fact]
	public void NetworkRoundTripsWithItsLinks()
	{
		PowerNetwork net = new PowerNetwork();
		net.Reset(3);
		PowerNetworkStructures.Node a = new PowerNetworkStructures.Node(1);
		PowerNetworkStructures.Node b = new PowerNetworkStructures.Node(2);
		PowerNetworkStructures.Node c = new PowerNetworkStructures.Node(5);
		a.conns.Add(b);
		b.conns.Add(a);
		b.lines.Add(c);
		c.consumers.Add(7);
		c.genId = 4;
		net.nodes.AddRange(new[] { a, b, c });
		net.consumers.Add(7);
		net.generators.Add(4);
		net.energyStored = 12345L;

		MemoryStream ms = new MemoryStream();
		net.Export(new BinaryWriter(ms));
		ms.Position = 0;
		PowerNetwork back = new PowerNetwork();
		back.consumers.Add(99);
		back.Import(new BinaryReader(ms));

		Assert.Equal(3, back.id);
		Assert.Equal(3, back.nodes.Count);
		Assert.Same(back.nodes[1], back.nodes[0].conns[0]);
		Assert.Same(back.nodes[2], back.nodes[1].lines[0]);
		Assert.Equal(new[] { 7 }, back.nodes[2].consumers);
		Assert.Equal(4, back.nodes[2].genId);
		Assert.Equal(new[] { 7 }, back.consumers);
		Assert.Equal(new[] { 4 }, back.generators);
		Assert.Equal(12345L, back.energyStored);
	}
}
