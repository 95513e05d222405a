/*
 * Matches node classes named IPsecTunnel, ignoring case, and overrides nothing else.
 */
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_IPsecTunnel : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "IPsecTunnel", true) == 0);
	}
}
