// Does the engine's part and no more: loads the gateway schema, builds a small configuration,
// commits an Ethernet interface and prints the routes that the helpers made for it.
using System;
using System.IO;
using Albetro.NodeEngine;

class Program
{
	/// <summary>
	/// Looks up strClass by name in the parent's node set, makes a node of that class named strName
	/// and attaches it under parent.
	/// </summary>
	static Node Add(NodeBase parent, string strClass, string strName)
	{
		Error err = null;
		Node node = Node.NewNode(strName, parent.NS.FindClass(strClass));
		parent.AttachChild(node, ref err);
		return node;
	}

	static Node AddAddress(NodeBase parent, string strName, string strAddress)
	{
		Node node = Add(parent, "IP4Address", strName);
		node.SetValue("Address", strAddress);
		return node;
	}

	static void Main()
	{
		// The schema file is read from the Schemas folder under the running program's base
		// directory.
		Schema schema = Schema.Load(Path.Combine(AppContext.BaseDirectory, "Schemas", "SecurityGateway.xml"));
		NodeSet ns = new NodeSet(schema);
		Node nodeMain = Add(ns.Root, "RoutingTable", "main");
		// Adds one folder to the root and a second folder inside it; the three addresses below go
		// into the inner folder.
		Node nodeFolder = Add(Add(ns.Root, "AddressFolder", "InterfaceAddresses"), "AddressFolder", "AddressFolder");
		AddAddress(nodeFolder, "all-nets", "0.0.0.0/0");
		Node nodeNetwork = AddAddress(nodeFolder, "lan_net", "192.168.1.0/24");
		Node nodeGateway = AddAddress(nodeFolder, "lan_gw", "192.168.1.1");

		Node nodeLan = Add(ns.Root, "Ethernet", "lan");
		// The three interface values are set inside a single edit that EndEdit closes, and only
		// after that is the routing table read.
		nodeLan.BeginEdit();
		nodeLan.SetValue("Network", nodeNetwork);
		nodeLan.SetValue("DefaultGateway", nodeGateway);
		nodeLan.SetValue("Metric", 90);
		nodeLan.EndEdit();

		// Prints each child of the main routing table; a route with no gateway value shows "none".
		foreach (Node nodeRoute in nodeMain.Children)
		{
			Console.WriteLine("{0}: interface {1}, network {2}, gateway {3}, metric {4}, comment \"{5}\"",
				nodeRoute.Class, nodeRoute.GetValue("Interface"), nodeRoute.GetValue("Network"),
				nodeRoute.GetValue("Gateway") ?? "none", nodeRoute.GetValue("Metric"), nodeRoute.GetValue("Comments"));
		}
	}
}
