/*
 * Helper matched to UserAuthRule classes by case-insensitive name; it adds no behaviour.
 */
using System;
using Albetro.NodeEngine;

class NCH_UserAuthRule : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "UserAuthRule", true) == 0)
			return true;

		return false;
	}
}
