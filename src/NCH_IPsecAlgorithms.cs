/*
 * Matches the IPsecAlgorithms class by name, ignoring case, and adds no behaviour.
 */
using System.Runtime.InteropServices;
using Albetro.NodeEngine;

class NCH_IPsecAlgorithms : NodeClassHelper
{

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AppliesTo(NodeClass nc)
	{
		return string.Compare(nc.Name, "IPsecAlgorithms", true) == 0;

	}

}
