/*
 * Matches the LDAPServer class, ignoring case; its PostEndEdit override is empty, so this helper
 * adds no step after an edit.
 */
using System.Runtime.InteropServices;
using Albetro.NodeEngine;

class NCH_LDAPServer : NodeClassHelper
{
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AppliesTo(NodeClass nc)
	{
		return string.Compare(nc.Name, "LDAPServer", true) == 0;
	}

	#region public methods
	public override void PostEndEdit(Node node)
	{
	}
	#endregion
}
