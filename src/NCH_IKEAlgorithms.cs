/*
 * Matches the IKEAlgorithms class by name, ignoring case, and adds no behaviour.
 */
using System.Runtime.InteropServices;
using Albetro.NodeEngine;

class NCH_IKEAlgorithms : NodeClassHelper
{

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AppliesTo(NodeClass nc)
	{
		return string.Compare(nc.Name, "IKEAlgorithms", true) == 0;
	}

}
