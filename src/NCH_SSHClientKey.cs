/*
 * Helper for SSHClientKey nodes; Validate accepts every node.
 */
using System;
using Albetro.NodeEngine;

class NCH_SSHClientKey : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "SSHClientKey", true) == 0)
			return true;

		return false;
	}

	public override bool Validate(Node node)
	{
		return true;
	}

}
