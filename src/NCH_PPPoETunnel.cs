/*
 * Validate fails every PPPoE tunnel while high availability is enabled in its node set. The
 * not-supported error it sets names the class by its resource name.
 */
using System;
using Albetro.NodeEngine;


class NCH_PPPoETunnel : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "PPPoETunnel", true) == 0)
			return true;

		return false;
	}

	public override bool Validate(Node node)
	{
		bool bStatus = true;

		if (HA.HighAvailEnabled(node.NS) == true)
		{
			node.ValidationError = Err.NotSupportedInHA(node.Class.NameFromResource);
			bStatus = false;
		}

		return bStatus;
	}

}
