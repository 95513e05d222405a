/*
 * For the SSL VPN, GTP tunnel, L2TP server and L2TPv3 server and client interface classes, an edit
 * only renumbers SNMP indexes. It does so only when reference lookup is on for the node.
 */
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_MiscIntefaces : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return	string.Compare(nc.Name, "SSLVPNInterface", true) == 0 ||
			string.Compare(nc.Name, "GTPTunnel", true) == 0 ||
			string.Compare(nc.Name, "L2TPServer", true) == 0 ||
			string.Compare(nc.Name, "L2TPv3Server", true) == 0 ||
			string.Compare(nc.Name, "L2TPv3Client", true) == 0;
	}

	

	public override void PostEndEdit(Node nodeIface)
	{
		if(!Module1.ShouldLookupReferences(nodeIface)) return;
		Module1.RenumberSNMPIndexes(nodeIface);
	}
}
