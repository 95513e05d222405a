/*
 * Loads the gateway schema directly and checks what its schema helpers hand out. It covers the
 * helper of the gateway schema and of its first include, their names and version, image resource
 * names, and the helper type each class gets. It also runs SHSecGate.Init by hand on other schemas
 * to show how the includes searched change the image lookup.
 */
using System;
using Albetro.NodeEngine;
using Xunit;

public class LoadingTests
{
	[Fact]
	public void GatewaySchemaLoadsWithSecBaseAndHandsOutHelpers()
	{
		Schema gateway = Config.LoadSchema();
		// Includes[0] is the SecBase schema, as the helper type and name checks below confirm.
		Schema secBase = (Schema)gateway.Includes[0];
		Assert.IsType<SHSecGate>(gateway.Helper);
		Assert.IsType<SHSecBase>(secBase.Helper);
		Assert.Equal("SecurityGateway", gateway.Helper.Name);
		Assert.Equal("SecBase", secBase.Helper.Name);
		Assert.Equal("11.10.01.06-31274", gateway.Helper.Version);

		NodeClass ncEthernet = gateway.FindClassIgnoreCondition("Ethernet");
		Assert.Equal("img_Ethernet.png", gateway.Helper.GetImageResourceName(ncEthernet, null, "img_", ".png"));
		// A helper initialised from SecBase alone gives an empty image name for Ethernet, while
		// the gateway's own helper gives img_Ethernet.png.
		SHSecGate withoutBase = new SHSecGate();
		withoutBase.Init(secBase);
		Assert.Equal(String.Empty, withoutBase.GetImageResourceName(ncEthernet, null, "img_", ".png"));

		// Rows of class name and expected helper type name; some classes share a type, such as
		// LinkAggregation with NCH_Ethernet and the smaller interfaces with NCH_MiscIntefaces.
		string[,] expected = {
			{ "RemoteMgmtSettings", "NCH_RemoteMgmnt" }, { "RoutingTable", "NCH_RoutingTable" },
			{ "DateTime", "NCH_DateTime" }, { "IPRule", "NCH_IPRule" },
			{ "HighAvailability", "NCH_HighAvailability" }, { "ARPND", "NCH_ARP" },
			{ "UserAuthRule", "NCH_UserAuthRule" }, { "EthernetDevice", "NCH_EthernetDevice" },
			{ "SwitchRoute", "NCH_SwitchRoute" }, { "DHCPv6Server", "NCH_DHCPv6Server" },
			{ "PPPoETunnel", "NCH_PPPoETunnel" }, { "Ethernet", "NCH_Ethernet" },
			{ "LinkAggregation", "NCH_Ethernet" }, { "VLAN", "NCH_VLAN" },
			{ "IPsecTunnel", "NCH_IPsecTunnel" }, { "GRETunnel", "NCH_GRETunnel" },
			{ "IP6in4Tunnel", "NCH_IP6in4Tunnel" }, { "LoopbackInterface", "NCH_LoopbackInterface" },
			{ "L2TPClient", "NCH_L2TPClient" }, { "COMPortDevice", "NCH_COMPortDevice" },
			{ "LDAPDatabase", "NCH_LDAPDatabase" }, { "SSLVPNInterface", "NCH_MiscIntefaces" },
			{ "GTPTunnel", "NCH_MiscIntefaces" }, { "L2TPServer", "NCH_MiscIntefaces" },
			{ "L2TPv3Server", "NCH_MiscIntefaces" }, { "L2TPv3Client", "NCH_MiscIntefaces" },
			{ "RemoteMgmtSSH", "NCH_MgmtAuth" }, { "RemoteMgmtHTTP", "NCH_MgmtAuth" },
			{ "DHCPClient", "NCH_DHCPClient" }, { "Interface", "NCH_Interface" }, { "Device", "NCH_Device" },
			{ "ID", "NCH_ID" }, { "IKEAlgorithms", "NCH_IKEAlgorithms" },
			{ "IPsecAlgorithms", "NCH_IPsecAlgorithms" }, { "IP4HAAddress", "NCH_IP4HAAddress" },
			{ "IP6HAAddress", "NCH_IP4HAAddress" }, { "IP4Address", "NCH_IP4Address" },
			{ "LDAPServer", "NCH_LDAPServer" }, { "HTTPAuthBanners", "NCH_Banners" },
			{ "HTTPALGBanners", "NCH_Banners" }, { "LogReceiverSMTP", "NCH_LogReceiverSMTP" },
			{ "SSHClientKey", "NCH_SSHClientKey" }, { "User", "NCH_User" },
		};
		for (int i = 0; i < expected.GetLength(0); i++)
		{
			NodeClassHelper helper = gateway.FindClassIgnoreCondition(expected[i, 0]).Helper;
			// The class name as message shows which row had no helper.
			Assert.True(helper != null, expected[i, 0]);
			Assert.Equal(expected[i, 1], helper.GetType().Name);
		}
		// Classes such as Route and IP6Address get no helper at all.
		Assert.Null(gateway.FindClassIgnoreCondition("Route").Helper);
		Assert.Null(gateway.FindClassIgnoreCondition("IP6Address").Helper);

		// A null include is skipped.
		gateway.Includes.Insert(0, null);
		SHSecGate withNull = new SHSecGate();
		// Init on the gateway with a null first include still finds the Ethernet image.
		withNull.Init(gateway);
		Assert.Equal("img_Ethernet.png", withNull.GetImageResourceName(ncEthernet, null, "img_", ".png"));
	}
}
