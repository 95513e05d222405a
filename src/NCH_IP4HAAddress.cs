/*
 * Class helper for IPv4 and IPv6 HA addresses: the instance to use is the high-availability node
 * ID, which is 0 when HA is off.
 */
using System.Runtime.InteropServices;
using Albetro.NodeEngine;

class NCH_IP4HAAddress : NodeClassHelper
{
	// Check if this NodeClassHelper applies to a specific Class
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "IP4HAAddress", true) == 0)
			|| (string.Compare(nc.Name, "IP6HAAddress", true) == 0);
	}

	#region public methods

	public override uint GetInstanceToUse(NodeSet ns, NodeClassProperty ncp)
	{
		return HA.GetHighAvailNodeID(ns);
	}

	#endregion
}
