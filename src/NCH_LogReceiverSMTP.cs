/*
 * Gives the Subject property a fixed default text, matched case-insensitively; every other
 * property defaults to null.
 */
using System;
using Albetro.NodeEngine;

class NCH_LogReceiverSMTP : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "LogReceiverSMTP", true) == 0)
			return true;

		return false;
	}

	public override Object GetDefaultValue(NodeClassProperty ncp)
	{
		if (String.Compare(ncp.Name, "Subject", true) == 0)
		{
			return "Log event from Albetro Security Gateway";
		}

		return null;
	}
}
