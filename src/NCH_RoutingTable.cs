/*
 * After the routing table named main (compared case-insensitively) is edited, every property
 * except RouteBalancing is made read-only. RouteBalancing keeps whatever read-only flag it had,
 * and other tables are left untouched.
 */
using System;
using Albetro.NodeEngine;

class NCH_RoutingTable : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "RoutingTable", true) == 0)
			return true;

		return false;
	}

	public override void PostEndEdit(Node node)
	{
		if (String.Compare(node.Name, "main", true) == 0)
		{
			if (node != null)
			{
				int pc = node.GetPropertyCount();
				for (int i = 0; i < pc; i++)
				{
					NodeProperty prop = node.GetProperty(i) as NodeProperty;
					if (prop == null && node.GetProperty(i) != null)
						continue;
					if (String.Compare(prop.Name, "RouteBalancing", true) != 0)
					{
						prop.ReadOnly = true;
					}
				}
			}
		}
	}
}
