/*
 * Helper for the DateTime class. ValidDayForMonth takes a month from 1 to 12. Any day below 1 and
 * any month outside that range fail. For example, (2, 29) and (4, 31) return false, while (12, 31)
 * returns true.
 */
using System;
using Albetro.NodeEngine;

class NCH_DateTime : NodeClassHelper
{
	bool ValidDayForMonth(int nMonth, int nDay)
	{
		if (nDay < 1)
			return false;

		switch (nMonth)
		{
			case 1:     // January
			case 3:     // March
			case 5:     // May
			case 7:     // July
			case 8:     // August
			case 10:    // October
			case 12:    // December
				return (nDay <= 31 ? true : false);

			case 2:     // February
				return (nDay <= 28 ? true : false);

			case 4:     // April
			case 6:     // June
			case 9:     // September
			case 11:    // November
				return (nDay <= 30 ? true : false);

			default:
				return false;
		}
	}

	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "DateTime", true) == 0)
			return true;

		return false;
	}
}
