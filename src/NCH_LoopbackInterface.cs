/*
 * After a loopback interface is edited, renumbers SNMP indexes and sets its IPv4 "Route" direct
 * route in the main routing table from Network, Metric and AutoInterfaceNetworkRoute. With IPv6
 * off, it calls UpdateRoute with false for the "Route6" direct route, in either the main table or
 * the node's own routing table. With IPv6 on, it enables a "Route6" direct route only when
 * IPv6Network is set.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_LoopbackInterface : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "LoopbackInterface", true) == 0);
	}
	
	public override void PostEndEdit(Node nodeLoopBack)
	{
		if(!Module1.ShouldLookupReferences(nodeLoopBack)) return;
		
		Module1.RenumberSNMPIndexes(nodeLoopBack);
		
		Node nodeNetwork = Module1.AsNode(nodeLoopBack.GetValue("Network"));
		if(nodeNetwork == null) return;
		
		Int64? nMetric = (int?)Module1.AsInt32(nodeLoopBack.GetValue("Metric"));
		if(nMetric == null) return;

		bool? bAutoNet = (bool?)Module1.AsBoolean(nodeLoopBack.GetValue("AutoInterfaceNetworkRoute"));
		if(bAutoNet == null) return;
		
		Node nodeIntfList = Module1.FindMainRoutingTable(nodeLoopBack.NS);
		if(nodeIntfList == null) return;

		Module1.UpdateDirectRoute(bAutoNet == true, "Route", 
			nodeIntfList, nodeLoopBack, nodeNetwork, nMetric, null);

		////////
		bool? _useIPv6 = (bool?)Module1.AsBoolean(nodeLoopBack.GetValue("EnableIPv6"));
		if(_useIPv6 == null) return;
		
		if(_useIPv6 != true)
		{
			string _memoRouteTable = "Route6";
			Node _settedDefNode = null;
			Node _routeTableNode = nodeIntfList;
			string _useInterface = null;
			bool _updateProp = false;

			// A null value keeps the main table. Any other value except "All" (ignoring case)
			// switches to the node's RoutingTable, and a missing table stops the update.
			string _loopRouteTab = Module1.AsString(nodeLoopBack.GetValue("MemberOfRoutingTable"));
			if(_loopRouteTab != null)
				if(string.Compare(_loopRouteTab, "All", true) != 0)
				{
					_routeTableNode = Module1.AsNode(nodeLoopBack.GetValue("RoutingTable"));
					if(_routeTableNode == null) return;
				}
			
			Module1.UpdateRoute(false, _memoRouteTable, 
				_routeTableNode, nodeLoopBack, null,
				_settedDefNode, nMetric, "DirectRoute", nodeLoopBack, 
				_useInterface, null, _updateProp);
			
			return;
		}
		
		Node nodeNetLBv6 = Module1.AsNode(nodeLoopBack.GetValue("IPv6Network"));
		// The IPv6 direct route is enabled whenever IPv6Network is set, whatever
		// AutoInterfaceNetworkRoute says.
		if(nodeNetLBv6 != null) 
		{
		Module1.UpdateDirectRoute(true, "Route6", 
			nodeIntfList, nodeLoopBack, nodeNetLBv6, nMetric, null);
		}
	}	

}
