/*
 * Matches the DHCPClient node class, ignoring case, and validates its nodes.
 */
using Albetro.NodeEngine;
namespace Albetro.NodeEngine
{
	class NCH_DHCPClient : NodeClassHelper
	{
		public static bool AppliesTo(NodeClass nc)
		{
			return (string.Compare(nc.Name, "DHCPClient", true) == 0);
		}

		public override bool Validate(Node node)
		{
			// Validation fails whenever HA.HighAvailEnabled returns true for the node's NS.
			return (!HA.HighAvailEnabled(node.NS));
		}

	}
}
