/*
 * After an Interface node is edited, PostEndEdit looks up the node at path Device in its node set,
 * when it has one.
 */
using System;
using Albetro.NodeEngine;

class NCH_Interface : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "Interface", true) == 0)
			return true;

		return false;
	}

	public override void PostEndEdit(Node nodeInterface)
	{
		NodeSet ns = nodeInterface.NS;

		if (ns != null)
		{
			ns.FindNodeByPath("Device");
		}
	}
}
