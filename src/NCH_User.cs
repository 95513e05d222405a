/*
 * User validation is handed entirely to SHCommon.ValidateStrongPassword, and its result is
 * returned unchanged.
 */
using System;
using Albetro.NodeEngine;

class NCH_User : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "User", true) == 0)
			return true;

		return false;
	}

	public override bool Validate(Node node)
	{
		return SHCommon.ValidateStrongPassword(node);
	}

}
