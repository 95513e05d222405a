/*
 * Checks the routes, address objects, DNS servers, router advertisements and SNMP indexes that the
 * interface helpers create when an interface edit is committed. xUnit builds a new instance for
 * each fact, so each fact gets a fresh Config and setup. The constructor adds the main and rt2
 * routing tables, and the InterfaceAddresses folder with an inner AddressFolder holding all-nets
 * and all-nets6. It also adds the DNS, Device and ARPNDSettings nodes and four address objects.
 * Facts add interfaces with Config.Add and commit changes with Config.Edit. Routes renders each
 * live route as one string, and Find looks up live objects in the inner folder.
 */
using System.Linq;
using Albetro.NodeEngine;
using Xunit;

/// <summary>
/// What an interface edit makes, through the interface helpers and Module1.
/// </summary>
public class InterfaceTests
{
	private readonly Config c = new Config();
	private readonly Node main, rt2, folder, net, gw, net6, gw6;

	public InterfaceTests()
	{
		main = c.Add("RoutingTable", "main");
		rt2 = c.Add("RoutingTable", "rt2");
		// The inner folder of the same name is where Find looks, and it is also where the helpers'
		// generated address objects turn up in the asserts below.
		folder = c.Add(c.Add("AddressFolder", "InterfaceAddresses"), "AddressFolder", "AddressFolder");
		c.Add(folder, "IP4Address", "all-nets", "Address", "0.0.0.0/0");
		c.Add(folder, "IP6Address", "all-nets6", "Address", "::/0");
		c.Add("DNS", "DNS");
		c.Add("Device", "Device");
		// RAValidLifetime 7200 and RAOnLinkFlag false reappear on the prefix information node that
		// the IPv6 fact generates.
		c.Add("ARPNDSettings", "ARPNDSettings", "RAValidLifetime", 7200, "RAOnLinkFlag", false);
		net = Addr("net", "192.168.1.0/24");
		gw = Addr("gw", "192.168.1.1");
		net6 = Addr("net6", "2001:db8::/64");
		gw6 = Addr("gw6", "2001:db8::1");
	}

	private Node Addr(string strName, string strAddress)
	{
		return c.Add(folder, strAddress.Contains(":") ? "IP6Address" : "IP4Address", strName, "Address", strAddress);
	}

	private Node Find(string strName)
	{
		// Deleted children are skipped, so an object the helpers removed reads as null.
		return folder.Children.FirstOrDefault(n => n.Name == strName && !n.IsDeleted);
	}

	/// <summary>
	/// The live routes of that class in the table, as "interface network gateway".
	/// </summary>
	private static string[] Routes(Node table, string strClass)
	{
		// A null value concatenates as an empty string, so a route without a gateway reads as "lan
		// net " with a trailing space. The order follows the table's child order.
		return table.Children.Where(n => !n.IsDeleted && n.Class.Name == strClass)
			.Select(n => n.GetValue("Interface") + " " + n.GetValue("Network") + " " + n.GetValue("Gateway")).ToArray();
	}

	private static NodePropertyValueCollection List(params Node[] nodes)
	{
		// Builds the multi-value collection that the LinkAggregation Members property takes.
		NodePropertyValueCollection coll = new NodePropertyValueCollection();
		foreach (Node node in nodes)
			coll.Add(node);
		return coll;
	}

	[Fact]
	public void EthernetEditMakesAndRemovesItsRoutes()
	{
		Node lan = c.Add("Ethernet", "lan");
		// Network plus DefaultGateway gives a direct route to net and a default route to all-nets
		// via gw, the direct one taking metric 90. The first edit also gives lan SNMP index 1 and
		// moves the Device counter to 2.
		Config.Edit(lan, "Network", net, "DefaultGateway", gw, "Metric", 90);
		Assert.Equal(new[] { "lan net ", "lan all-nets gw" }, Routes(main, "Route"));
		Node direct = main.Children[0];
		Assert.Equal(90, direct.GetValue("Metric"));
		Assert.Equal("Direct route for network net over interface lan.", direct.GetValue("Comments"));
		Assert.Equal("Default route over interface lan.", main.Children[1].GetValue("Comments"));
		Assert.Equal(1, lan.GetValue("SNMPIndex"));
		Assert.Equal(2, c.NS.FindNodeByPath("Device").GetValue("NextSNMPIfIndex"));

		// AutoSwitchRoute swaps the direct route for a switch route that carries BroadcastFwd,
		// while the default route stays.
		Config.Edit(lan, "AutoSwitchRoute", true, "BroadcastFwd", true);
		Assert.Equal(new[] { "lan net " }, Routes(main, "SwitchRoute"));
		Assert.Equal(true, main.Children.Single(n => n.Class.Name == "SwitchRoute").GetValue("BroadcastFwd"));
		Assert.Equal(new[] { "lan all-nets gw" }, Routes(main, "Route"));

		// With both turned off, one direct route is left, and the Same check shows it is the very
		// node from the first edit.
		Config.Edit(lan, "AutoSwitchRoute", false, "DefaultGateway", null);
		Assert.Empty(Routes(main, "SwitchRoute"));
		Assert.Equal(new[] { "lan net " }, Routes(main, "Route"));
		Assert.Same(direct, main.Children.Single(n => !n.IsDeleted));

		// With AutoInterfaceNetworkRoute off, the direct route goes while the default route via gw
		// comes back.
		Config.Edit(lan, "DefaultGateway", gw, "AutoInterfaceNetworkRoute", false);
		Assert.Equal(new[] { "lan all-nets gw" }, Routes(main, "Route"));
		// Another routing table takes the routes along.
		Config.Edit(lan, "MemberOfRoutingTable", "rt2", "RoutingTable", rt2);
		Assert.Empty(Routes(main, "Route"));
		Assert.Equal(new[] { "lan all-nets gw" }, Routes(rt2, "Route"));

		// A disabled interface, one still being edited, or any while the host loads, changes nothing.
		Node dmz = c.Add("Ethernet", "dmz");
		dmz.Disable();
		Config.Edit(dmz, "Network", net);
		// With LookupReferences off, the AutoDefaultGatewayRoute change is committed, yet rt2
		// still keeps its default route.
		c.NS.LookupReferences = false;
		Config.Edit(lan, "AutoDefaultGatewayRoute", false);
		c.NS.LookupReferences = true;
		// lan is still in an open edit when PostEndEdit is called directly, so that call removes
		// nothing either.
		lan.BeginEdit();
		lan.SetValue("AutoDefaultGatewayRoute", false);
		c.Helper("Ethernet").PostEndEdit(lan);
		Assert.Equal(new[] { "lan all-nets gw" }, Routes(rt2, "Route"));
		// dmz was disabled before its edit, so it never got an SNMP index.
		Assert.Equal(0, dmz.GetValue("SNMPIndex"));
	}

	[Fact]
	public void DhcpMakesTheAddressObjectsAndFillsEmptyDns()
	{
		Node wanRef = Addr("wan_ref", "10.0.0.0/8");
		// wan_ref is marked as added by reference before it becomes wan's Network; after the DHCP
		// edit, Network points at a generated wannet object instead.
		wanRef.IsAddedByRef = true;
		Node wan = c.Add("Ethernet", "wan", "Network", wanRef);
		Config.Edit(wan, "DHCPEnabled", true);
		// Generated names are the interface name plus a suffix; the network object has no
		// underscore, so it is wannet.
		foreach (string s in new[] { "_ip", "net", "_br", "_gw", "_dns1", "_dns2" })
			Assert.NotNull(Find("wan" + s));
		Assert.Same(Find("wan_ip"), wan.GetValue("IP"));
		Assert.Same(Find("wannet"), wan.GetValue("Network"));
		Assert.Same(Find("wan_br"), wan.GetValue("Broadcast"));
		Assert.Same(Find("wan_gw"), wan.GetValue("DefaultGateway"));
		Assert.Equal("0.0.0.0/0", Find("wannet").GetValue("Address").ToString());
		Assert.Equal("IP address for interface wan.", Find("wan_ip").GetValue("Comments"));
		Node dns = c.NS.FindNodeByPath("DNS");
		// The empty DNS server slots take the interface's generated DNS objects.
		Assert.Same(Find("wan_dns1"), dns.GetValue("DNSServer1"));
		Assert.Same(Find("wan_dns2"), dns.GetValue("DNSServer2"));
		Assert.Equal(new[] { "wan wannet ", "wan all-nets wan_gw" }, Routes(main, "Route"));

		// DNS servers already set are kept.
		Node lan = c.Add("Ethernet", "lan", "Network", wanRef);
		Config.Edit(lan, "DHCPEnabled", true);
		Assert.Same(Find("wan_dns1"), dns.GetValue("DNSServer1"));

		// DHCP off: the broadcast address follows the network; the _br object goes unless changed.
		Config.Edit(wan, "DHCPEnabled", false, "Network", net);
		Assert.Equal("192.168.1.255", wan.GetValue("Broadcast").ToString());
		Assert.Null(Find("wan_br"));
		// lan_br is changed away from its generated address, so the DHCP-off edit below keeps it.
		Config.Edit(Find("lan_br"), "Address", "10.255.255.255");
		Config.Edit(lan, "DHCPEnabled", false, "Network", net);
		Assert.NotNull(Find("lan_br"));
		// lan's default route still uses lan_gw, the gateway object generated while DHCP was on.
		Assert.Equal(new[] { "wan net ", "wan all-nets wan_gw", "lan net ", "lan all-nets lan_gw" }, Routes(main, "Route"));
	}

	[Fact]
	public void Ipv6MakesRoutesObjectsAndRouterAdvertisementAndRemovesThemWhenOff()
	{
		Node lan = c.Add("Ethernet", "lan", "Network", net);
		// IPv6 with router advertisement gives Route6 entries for net6 and via gw6, and a
		// lan_AutoRA node with a lan_AutoPI child.
		Config.Edit(lan, "EnableIPv6", true, "IPv6Network", net6, "IPv6DefaultGateway", gw6, "EnableRouterAdvertisement", true);
		Assert.Equal(new[] { "lan net6 ", "lan all-nets6 gw6" }, Routes(main, "Route6"));
		Node ra = c.NS.FindNodeByPath("lan_AutoRA");
		Assert.Same(lan, ra.GetValue("Interface"));
		Assert.Equal("Router Advertisement enabled for network prefix net6 over interface lan.", ra.GetValue("Comments"));
		Node pi = c.NS.FindNodeByPath("lan_AutoRA.lan_AutoPI");
		Assert.Same(net6, pi.GetValue("Prefix"));
		// The valid lifetime and on-link flag match the values given to ARPNDSettings in the
		// constructor.
		Assert.Equal(7200, pi.GetValue("RAValidLifetime"));
		Assert.Equal(604800, pi.GetValue("RAPreferredLifetime"));
		Assert.Equal(false, pi.GetValue("RAOnLinkFlag"));

		// DHCPv6 makes the _ip6 and two IPv6 DNS objects and fills the DNS node's IPv6 server
		// slots.
		Config.Edit(lan, "DHCPv6Enabled", true);
		foreach (string s in new[] { "_ip6", "_dns6_1", "_dns6_2" })
			Assert.NotNull(Find("lan" + s));
		Assert.Same(Find("lan_ip6"), lan.GetValue("IPv6IP"));
		Assert.Same(Find("lan_dns6_2"), c.NS.FindNodeByPath("DNS").GetValue("IP6DNSServer2"));

		// With net6 marked as added by reference, turning DHCPv6 off with AutoIPv6IP on makes
		// lan_net6, a copy of 2001:db8::/64, and points IPv6Network at it.
		net6.IsAddedByRef = true;
		Config.Edit(lan, "DHCPv6Enabled", false, "AutoIPv6IP", true);
		Assert.Equal("2001:db8::/64", Find("lan_net6").GetValue("Address").ToString());
		Assert.Same(Find("lan_net6"), lan.GetValue("IPv6Network"));
		// RouterDiscovery with no IPv6 gateway resets lan_net6 to ::/0 and makes lan_gw6; the
		// routes and the prefix node follow the new objects.
		Config.Edit(lan, "RouterDiscovery", true, "IPv6DefaultGateway", null);
		Assert.Equal("::/0", Find("lan_net6").GetValue("Address").ToString());
		Assert.Same(Find("lan_gw6"), lan.GetValue("IPv6DefaultGateway"));
		Assert.Equal(new[] { "lan lan_net6 ", "lan all-nets6 lan_gw6" }, Routes(main, "Route6"));
		Assert.Same(Find("lan_net6"), c.NS.FindNodeByPath("lan_AutoRA.lan_AutoPI").GetValue("Prefix"));

		// Turning IPv6 off removes the Route6 entries and the lan_AutoRA subtree, while the IPv4
		// direct route stays.
		Config.Edit(lan, "EnableIPv6", false);
		Assert.Empty(Routes(main, "Route6"));
		Assert.Null(c.NS.FindNodeByPath("lan_AutoRA"));
		Assert.Equal(new[] { "lan net " }, Routes(main, "Route"));

		// With no IPv6 network there is nothing to copy, and the rest of the update goes on.
		Node dmz = c.Add("Ethernet", "dmz", "Network", net);
		Config.Edit(dmz, "EnableIPv6", true, "AutoIPv6IP", true, "RouterDiscovery", true);
		// dmz's generated IP reads :: and its network ::/0, yet both Route6 entries are still
		// made.
		Assert.Equal("::", Find("dmz_ip6").GetValue("Address").ToString());
		Assert.Equal("::/0", Find("dmz_net6").GetValue("Address").ToString());
		Assert.Equal(new[] { "dmz dmz_net6 ", "dmz all-nets6 dmz_gw6" }, Routes(main, "Route6"));
	}

	[Fact]
	public void LinkAggregationTagsItsMembersAndGivesThemBack()
	{
		Node eth1 = c.Add("Ethernet", "eth1", "Comments", "uplink");
		Config.Edit(eth1, "Network", net);
		Node la1 = c.Add("LinkAggregation", "la1", "Network", net);
		// Joining la1 puts "LinkAggregation la1. " before eth1's comment and moves the direct
		// route for net from eth1 to la1.
		Config.Edit(la1, "Members", List(eth1));
		Assert.True(c.Helper("LinkAggregation").Validate(la1));
		Assert.Equal("LinkAggregation la1. uplink", eth1.GetValue("Comments"));
		Assert.Equal(new[] { "la1 net " }, Routes(main, "Route"));

		// la2 also claims eth1, so validation fails with the error on its Members property.
		Node la2 = c.Add("LinkAggregation", "la2", "Network", net, "Members", List(eth1));
		Assert.False(c.Helper("LinkAggregation").Validate(la2));
		Assert.Equal("eth1 is already a member of la1", la2.GetProperty("Members").LastError.Message);

		// Deleting one aggregation leaves the other's members tagged.
		Node eth2 = c.Add("Ethernet", "eth2", "Comments", "backup", "Network", net);
		Config.Edit(la2, "Members", List(eth2));
		Assert.Equal("LinkAggregation la2. backup", eth2.GetValue("Comments"));
		Error err = null;
		Assert.True(la1.Delete(ref err));
		// Deleting la1 gives eth1 back its old comment and its own direct route.
		Assert.Equal("uplink", eth1.GetValue("Comments"));
		Assert.Equal("LinkAggregation la2. backup", eth2.GetValue("Comments"));
		Assert.Equal(new[] { "eth1 net ", "la2 net " }, Routes(main, "Route"));

		// Disabling la2 also gives eth2 back its comment and its route.
		la2.Disable();
		Assert.Equal("backup", eth2.GetValue("Comments"));
		Assert.Contains("eth2 net ", Routes(main, "Route"));
	}

	[Fact]
	public void VlanTunnelsAndLoopbackMakeTheirRoutes()
	{
		Node vlan = c.Add("VLAN", "vlan1", "MemberOfRoutingTable", "rt2", "RoutingTable", rt2);
		Config.Edit(vlan, "Network", net, "DefaultGateway", gw);
		// With MemberOfRoutingTable rt2 and a RoutingTable set, the routes go into rt2 and not
		// into main.
		Assert.Equal(new[] { "vlan1 net ", "vlan1 all-nets gw" }, Routes(rt2, "Route"));
		Config.Edit(vlan, "AutoSwitchRoute", true);
		Assert.Equal(new[] { "vlan1 net " }, Routes(rt2, "SwitchRoute"));
		Assert.Equal(new[] { "vlan1 all-nets gw" }, Routes(rt2, "Route"));

		// Another routing table but none set: no route anywhere.
		Node vlan2 = c.Add("VLAN", "vlan2", "MemberOfRoutingTable", "rt2");
		Config.Edit(vlan2, "Network", net, "DefaultGateway", gw);
		Assert.Empty(vlan2.AutoGeneratedNodes);

		Node gre = c.Add("GRETunnel", "gre1");
		// A GRE tunnel's direct route goes into main and is removed again when
		// AutoInterfaceNetworkRoute is turned off.
		Config.Edit(gre, "Network", net);
		Assert.Equal(new[] { "gre1 net " }, Routes(main, "Route"));
		Config.Edit(gre, "AutoInterfaceNetworkRoute", false);
		Assert.Empty(Routes(main, "Route"));

		Node sit = c.Add("IP6in4Tunnel", "sit1");
		// An IPv6 network on a 6in4 tunnel gives a Route6 entry.
		Config.Edit(sit, "Network", net6);
		Assert.Equal(new[] { "sit1 net6 " }, Routes(main, "Route6"));

		Node lo = c.Add("LoopbackInterface", "lo1", "MemberOfRoutingTable", "rt2", "RoutingTable", rt2);
		// The loopback gets a Route6 entry for gw6 in rt2. Turning IPv6 off removes it, while its
		// IPv4 route for gw stays.
		Config.Edit(lo, "Network", gw, "EnableIPv6", true, "IPv6Network", gw6);
		Assert.Equal(new[] { "lo1 gw6 " }, Routes(rt2, "Route6"));
		Config.Edit(lo, "EnableIPv6", false);
		Assert.Empty(Routes(rt2, "Route6"));
		Assert.Contains("lo1 gw ", Routes(rt2, "Route"));
	}

	[Fact]
	public void InterfaceEditNumbersSnmpIndexesEthernetsFirst()
	{
		Node[] nodes = {
			c.Add("VLAN", "vlan1"), c.Add("Ethernet", "eth1"), c.Add("SSLVPNInterface", "ssl"),
			c.Add("DefaultInterface", "core"), c.Add("GTPTunnel", "gtp"), c.Add("Ethernet", "eth2"),
			c.Add("L2TPServer", "l2tp"), c.Add("L2TPv3Server", "l2tpv3s"), c.Add("L2TPv3Client", "l2tpv3c"),
		};
		// One edit on ssl numbers every interface. The two Ethernets get 1 and 2 in the order they
		// were added, core keeps 0, and the rest take 3 to 8 in add order, so the counter ends at
		// 9.
		Config.Edit(nodes[2], "Comments", "vpn");
		Assert.Equal(new[] { 3, 1, 4, 0, 5, 2, 6, 7, 8 }, nodes.Select(n => (int)n.GetValue("SNMPIndex")));
		Assert.Equal(9, c.NS.FindNodeByPath("Device").GetValue("NextSNMPIfIndex"));
	}
}
