/*
 * Helper matched to classes named Device; it adds no behaviour.
 */
using System;
using Albetro.NodeEngine;

class NCH_Device : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "Device", true) == 0)
			return true;

		return false;
	}
}
