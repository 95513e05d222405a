/*
 * Helper for RemoteMgmtSettings nodes; its public bRebooted field starts at 1.
 */
using System;
using Albetro.NodeEngine;

class NCH_RemoteMgmnt : NodeClassHelper
{
	public int bRebooted;

	public NCH_RemoteMgmnt()
	{
		bRebooted = 1;
	}

	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "RemoteMgmtSettings", true) == 0)
			return true;

		return false;
	}
}
