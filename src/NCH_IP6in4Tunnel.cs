/*
 * After a 6in4 tunnel node is edited, renumbers its SNMP indexes. It then turns the IPv6 "Route6"
 * direct route for the tunnel's network on or off according to AutoInterfaceNetworkRoute. A
 * missing network, metric, flag or main routing table stops the update silently.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_IP6in4Tunnel : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "IP6in4Tunnel", true) == 0);
	}

	
	public override void PostEndEdit(Node node6in4Tunnel)
	{
		if(!Module1.ShouldLookupReferences(node6in4Tunnel)) return;
		Module1.RenumberSNMPIndexes(node6in4Tunnel);
		Node nodeNetwork = Module1.AsNode(node6in4Tunnel.GetValue("Network"));
		
		if(nodeNetwork == null) return;
		
		Int64? nMetric = (int?)Module1.AsInt32(node6in4Tunnel.GetValue("Metric"));
		if(nMetric == null) return;
			
		bool? bAutoNet = (bool?)Module1.AsBoolean(node6in4Tunnel.GetValue("AutoInterfaceNetworkRoute"));
		if(bAutoNet == null) return;
		
		Node nodeIntfList = Module1.FindMainRoutingTable(node6in4Tunnel.NS);
		if(nodeIntfList == null) return;
		
		Module1.UpdateDirectRoute(bAutoNet == true,
			"Route6", 
			nodeIntfList, node6in4Tunnel, nodeNetwork, nMetric, null);
	}
}
