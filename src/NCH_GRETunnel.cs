using System;
using System.Data;
using System.Xml.Serialization;

using Albetro.NodeEngine;

/// <summary>
/// Keeps the automatic IPv4 network route of a GRE tunnel in step with its network and metric.
/// </summary>
class NCH_GRETunnel : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "GRETunnel", true) == 0);
	}

	
	public override void PostEndEdit(Node nodeGRETunnel)
	{
		if(!M.isMasterFwNodeIgnoreHA(nodeGRETunnel)) return;
		
		M.enqueueNodeNCH(nodeGRETunnel);
		Node nodeNetwork = M.obj2Node(nodeGRETunnel.GetValue("Network"));
		if(nodeNetwork == null) return;
		
		Int64? nMetric = M.alIsAlright(nodeGRETunnel.GetValue("Metric"));
		if(nMetric == null) return;
		
		bool? bAutoNet = (bool?)M.obj2Bool(nodeGRETunnel.GetValue("AutoInterfaceNetworkRoute"));
		if(bAutoNet == null) return;
			
		Node nodeIntfList = M.findNodeNCH(nodeGRETunnel.NS);
		if(nodeIntfList == null) return;
		
		// With the flag off, any existing automatic route for the tunnel is removed rather than
		// left behind.
		byte r = (bAutoNet == true) ? (byte)1 : (byte)0;
		M.udpateRouteEntryNCH(r!=0, 
			"Route", 
			nodeIntfList, nodeGRETunnel, nodeNetwork, nMetric, null);
	}
}
