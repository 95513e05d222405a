/*
 * Helper for the DHCPv6Server class, whose Validate accepts every node.
 */
using System;
using Albetro.NodeEngine;

class NCH_DHCPv6Server : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "DHCPv6Server", true) == 0)
			return true;

		return false;
	}

	public override bool Validate(Node node)
	{
		return true;
	}
}
