/*
 * Validates SSH and HTTP remote-management nodes. When AuthSource is RADIUS (ignoring case),
 * AdminGroups or AuditGroups must hold non-blank text. If neither does, both properties get the
 * same error and validation fails.
 */
using System;
using System.Data;
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_MgmtAuth : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "RemoteMgmtSSH", true) == 0 ||
				string.Compare(nc.Name, "RemoteMgmtHTTP", true) == 0);
	}
		
	public	override bool Validate(Node node)
	{
		Error error;
		NodeProperty admin, audit;
		
		string AuthSrc = Module1.AsString(node.GetValue("AuthSource"));
		if(AuthSrc != null)
			if(string.Compare(AuthSrc, "RADIUS", true) == 0)
			{
				admin = node.GetProperty("AdminGroups");
				audit = node.GetProperty("AuditGroups");
				if(IsEmpty(admin) && IsEmpty(audit))
				{
					error = Err.MgmtAuthGroupsEmpty();
					admin.LastError = error;
					audit.LastError = error;
					return false;
				}
			}
		return true;
	}
	
	private bool IsEmpty(NodeProperty npGroups)
	{
		// A missing property counts as not empty, so validation passes when either property is
		// absent. A null or whitespace-only value counts as empty.
		if(npGroups == null) return false;
		string sGroups = Module1.AsString(npGroups.GetValue());
		if(sGroups == null) return true;
		sGroups = sGroups.Trim();
		return (sGroups.Length == 0);
	}
	
}
