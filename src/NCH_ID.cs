/*
 * Class helper for ID nodes: validation requires an e-mail address when the Type is exactly
 * E-Mail, matched with case, and otherwise passes.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using Albetro.NodeEngine;

class NCH_ID : NodeClassHelper
{
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AppliesTo(NodeClass nc)
	{
		return string.Compare(nc.Name, "ID", true) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool Validate(Node node)
	{
		string strType = Module1.AsString(node.GetValue("Type"));
		if (string.Compare(strType, "E-Mail", false) == 0)
		{
			string strAddress = Module1.AsString(node.GetValue("EMailAddress"));
			// Only a missing value fails, and an empty string passes; the error is attached to the
			// EMailAddress property, not to the node.
			if (strAddress == null)
			{
				Error err = null;
				err = Err.Custom("No E-Mail address specified");

				// Write error to property
				node.GetProperty("EMailAddress").LastError = err;	
				return false;
			}
		}
		return true;
	}
}
