/*
 * After a GRE tunnel node is edited, renumbers its SNMP indexes. It then sets the IPv4 "Route"
 * direct route for the tunnel's network in the main routing table, on or off according to
 * AutoInterfaceNetworkRoute. A missing network, metric, flag or routing table ends the update
 * silently.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_GRETunnel : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "GRETunnel", true) == 0);
	}

	
	public override void PostEndEdit(Node nodeGRETunnel)
	{
		if(!Module1.ShouldLookupReferences(nodeGRETunnel)) return;
		
		Module1.RenumberSNMPIndexes(nodeGRETunnel);
		Node nodeNetwork = Module1.AsNode(nodeGRETunnel.GetValue("Network"));
		if(nodeNetwork == null) return;
		
		Int64? nMetric = (int?)Module1.AsInt32(nodeGRETunnel.GetValue("Metric"));
		if(nMetric == null) return;
		
		bool? bAutoNet = (bool?)Module1.AsBoolean(nodeGRETunnel.GetValue("AutoInterfaceNetworkRoute"));
		if(bAutoNet == null) return;
			
		Node nodeIntfList = Module1.FindMainRoutingTable(nodeGRETunnel.NS);
		if(nodeIntfList == null) return;
		
		Module1.UpdateDirectRoute(bAutoNet == true, 
			"Route", 
			nodeIntfList, nodeGRETunnel, nodeNetwork, nMetric, null);
	}
}
