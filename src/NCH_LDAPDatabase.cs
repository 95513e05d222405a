/*
 * Matches the LDAPDatabase class, ignoring case, and overrides PostEndEdit with an empty body, so
 * no post-edit work runs.
 */
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_LDAPDatabase : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "LDAPDatabase", true) == 0);
	}

	public override void PostEndEdit(Node node)
	{
	}
}
