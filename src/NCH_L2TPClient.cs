/*
 * Matches node classes named L2TPClient, ignoring case, and overrides nothing else.
 */
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_L2TPClient : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "L2TPClient", true) == 0);
	}
}
