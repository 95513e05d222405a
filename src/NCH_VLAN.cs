/*
 * Maintains addresses and routes for VLAN interface nodes after each edit, with no
 * link-aggregation handling. IPv4 DHCP is handled first; when UpdateDHCPAddresses reports true,
 * the update ends before any route work. Otherwise switch, direct and default routes are set in
 * the main routing table. IPv6 routes and router advertisement follow, or are turned off when IPv6
 * is disabled.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using Albetro.NodeEngine;

/// <summary>
/// Summary description for NCH_VLAN.
/// </summary>
class NCH_VLAN : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "VLAN", true) == 0);
	}

    /// <summary>
    /// Adds nothing beyond the base validation.
    /// </summary>
    public override bool Validate(Node node)
	{
		return base.Validate(node);
	}

	public override void PostEndEdit(Node nodeVLAN)
	{
		if(!Module1.ShouldLookupReferences(nodeVLAN)) return;
		Module1.RenumberSNMPIndexes(nodeVLAN);
			
		string slName = Module1.AsString(nodeVLAN.GetValue("Name"));
		if(slName == null) return;
		
		bool? bDHCP = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("DHCPEnabled"));
		if(bDHCP == null) return;
		// DHCP is handled before Network and Metric are read. When it reports true, a missing
		// Network or Metric does not stop anything that would otherwise run.
		if(Module1.UpdateDHCPAddresses(nodeVLAN, slName, bDHCP == true)) return;
		
		Node nodeNetwork = Module1.AsNode(nodeVLAN.GetValue("Network"));
			
		if(nodeNetwork == null) return;
		
		Int64? nMetric = (int?)Module1.AsInt32(nodeVLAN.GetValue("Metric"));
		if(nMetric == null) return;
		
		bool? bAutoSwitch = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("AutoSwitchRoute"));
		if(bAutoSwitch == null) return;

		bool? bAutoNet = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("AutoInterfaceNetworkRoute"));
		if(bAutoNet == null) return;
			
		bool? bAutoDef = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("AutoDefaultGatewayRoute"));
		if(bAutoDef == null) return;

		Node nodeDef = Module1.AsNode(nodeVLAN.GetValue("DefaultGateway"));
		
		Node nodeIntfList = Module1.FindMainRoutingTable(nodeVLAN.NS);
		if(nodeIntfList == null) return;
		
		// Only one of the two direct routes can get a true flag. With AutoSwitchRoute true,
		// "SwitchRoute" is enabled and "Route" is called with false.
		Module1.UpdateDirectRoute(bAutoSwitch == true, "SwitchRoute", nodeIntfList, nodeVLAN, nodeNetwork,  nMetric, bAutoSwitch);

		Module1.UpdateDirectRoute(bAutoSwitch != true && bAutoNet == true, "Route", nodeIntfList, nodeVLAN, nodeNetwork,  nMetric, bAutoSwitch);

		// The IPv4 all-nets lookup passes no address class, unlike the IPv6 lookup below, which
		// passes IP6Address.
		Node _nodeNetInNetlist = Module1.FindAddressNode("all-nets", nodeVLAN.NS, null);
		if(_nodeNetInNetlist == null) return;

		Module1.UpdateDefaultRoute(bAutoDef == true && nodeDef != null, "Route", 
			nodeIntfList, nodeVLAN,  nodeDef,
			_nodeNetInNetlist, nMetric);

			
		//////////////////
		////// Do IPv6 mangle
		NodeClass ncIP6 = nodeVLAN.NS.Schemas.FindClassIgnoreCondition("IP6Address");
		if(ncIP6 == null) return;

		Node _nodeNetIPv6InNetlist = Module1.FindAddressNode("all-nets6", nodeVLAN.NS, ncIP6);
		if(_nodeNetIPv6InNetlist == null) return;

		bool? bUseIPv6 = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("EnableIPv6"));
		if(bUseIPv6 == null) return;

		// With IPv6 off, the IPv6 direct route, default route and router advertisement are each
		// called with false, and no IPv6 settings are read.
		if(bUseIPv6 != true)
		{
			Module1.UpdateDirectRoute(false, "Route6", 
					nodeIntfList, nodeVLAN, null,
					nMetric, null);
			Module1.UpdateDefaultRoute(false, "Route6", 
				nodeIntfList, nodeVLAN, null,
				_nodeNetIPv6InNetlist, nMetric);
		
			Module1.UpdateRouterAdvertisement(false, nodeVLAN, null);
			return;
		}
		
		bool? _dhcp6enabled = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("DHCPv6Enabled"));
		if(_dhcp6enabled == null) return;

		// A true result from the DHCPv6 update ends the method before automatic addressing and
		// IPv6 routes.
		if(Module1.UpdateDHCPv6Addresses(nodeVLAN, slName, _dhcp6enabled == true))
			return;

		bool? _useAlla;
		_useAlla = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("AutoIPv6IP"));
		if(_useAlla == null) return;

		bool? _useRA;
		_useRA = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("RouterDiscovery"));
		if(_useRA == null) return;
		
		// A true result from the automatic-address update likewise ends the method before the IPv6
		// routes are touched.
		if(Module1.UpdateIPv6AutoAddresses(nodeVLAN, slName, _dhcp6enabled == true, _useRA == true, _useAlla == true))
			return;

		Node _nodeIPv6 = Module1.AsNode(nodeVLAN.GetValue("IPv6Network"));
		if(_nodeIPv6 == null) return;

		Node _nodedefIPv6 = Module1.AsNode(nodeVLAN.GetValue("IPv6DefaultGateway"));

		// The IPv6 direct route is enabled by AutoInterfaceNetworkRoute alone. The default route
		// additionally needs an IPv6 gateway.
		Module1.UpdateDirectRoute(bAutoNet == true, "Route6",
			nodeIntfList, nodeVLAN, _nodeIPv6, nMetric, bAutoSwitch);

		Module1.UpdateDefaultRoute(bAutoDef == true && _nodedefIPv6 != null, "Route6",
			nodeIntfList, nodeVLAN, _nodedefIPv6, _nodeNetIPv6InNetlist, nMetric);

		bool? _useRouteAdvertisement;
		_useRouteAdvertisement = (bool?)Module1.AsBoolean(nodeVLAN.GetValue("EnableRouterAdvertisement"));
		if(_useRouteAdvertisement == null) return;

		// Router advertisement is set for the IPv6 network read above, which cannot be null at
		// this point.
		Module1.UpdateRouterAdvertisement(_useRouteAdvertisement == true, nodeVLAN, _nodeIPv6);
	}
	
}
