/*
 * Supplies defaults for the two HTTP banner classes. Name has no default. Any other property
 * defaults to the HTML resource BannerFiles/<property>.html, or to "(not found)" when the lookup
 * fails.
 */
using System;
using Albetro.NodeEngine;

class NCH_Banners : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "HTTPAuthBanners", true) == 0 ||
			String.Compare(nc.Name, "HTTPALGBanners", true) == 0)
			return true;

		return false;
	}

	public override Object GetDefaultValue(NodeClassProperty ncp)
	{
		if (String.Compare(ncp.Name, "Name", true) == 0)
			return null;

		string html = null;

		if (!Global.GetResourceString("BannerFiles/" + ncp.Name + ".html", ref html))
		{
			return "(not found)";
		}

		return html;
	}
}
