/*
 * Class helper for IPv4 address nodes: their dynamic value is DBNull, and CheckDynamic counts
 * interface nodes that refer to the address through certain properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using Albetro.NodeEngine;

class NCH_IP4Address : NodeClassHelper
{
	// Check if this NodeClassHelper applies to a specific Class
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AppliesTo(NodeClass nc)
	{
		return string.Compare(nc.Name, "IP4Address", true) == 0;
	}
	#region public methods

	public override object GetDynamicValue(NodeProperty np)
	{
		// We need to return DBNull.Value instead of 'null', else
		// the Configuration Editor may display the property as
		// disabled instead (which we do not want in this case)
		return System.DBNull.Value;
	}
	/// <summary>
	/// Walks the properties that refer to this node. An Ethernet referrer counts only when
	/// DHCPEnabled is true and the reference is IP, Network, Broadcast, DefaultGateway, DHCPDNS1 or
	/// DHCPDNS2; an L2TPClient or PPPoETunnel referrer counts through IP, DNS1 or DNS2. When aRef
	/// is given, owner nodes are appended and aRef.Count is returned, which includes any entries it
	/// already held.
	/// </summary>
	public override int CheckDynamic(Node node, ArrayList aRef)
	{
		ArrayList aReferrers = node.GetReferrerProperties(true);

		bool bTrue = true;

		if (aReferrers == null || aReferrers.Count == 0)
			return 0;

		int iRefCount = 0;

		for (int i = 0; i < aReferrers.Count; i++)
		{
			NodeProperty prop = Module1.AsNodeProperty(aReferrers[i]);

			if (prop == null)
				continue;

			Node refNode = prop.Owner;
			// Class names are compared exactly, including case.
			string strContainingNodeClass = refNode.Class.ToString();

			if (strContainingNodeClass.Equals("Ethernet"))
			{
				System.ValueType bDHCPEnabled = Module1.AsBoolean(refNode.GetValue("DHCPEnabled"));

				// A non-boolean DHCPEnabled on any Ethernet referrer ends the walk with 0,
				// whatever was counted so far.
				if (bDHCPEnabled == null)
					return 0;

				if ((bool)bDHCPEnabled != bTrue)
					continue;

				if (!(refNode.GetProperty("IP") == prop
					|| refNode.GetProperty("Network") == prop
					|| refNode.GetProperty("Broadcast") == prop
					|| refNode.GetProperty("DefaultGateway") == prop
					|| refNode.GetProperty("DHCPDNS1") == prop
					|| refNode.GetProperty("DHCPDNS2") == prop))
					continue;

				if (aRef != null)
					aRef.Add(refNode);
				else
					iRefCount++;
			}
			else if (strContainingNodeClass.Equals("L2TPClient")
				|| strContainingNodeClass.Equals("PPPoETunnel"))
			{
				if (!(refNode.GetProperty("IP") == prop
					|| refNode.GetProperty("DNS1") == prop
					|| refNode.GetProperty("DNS2") == prop))
					continue;

				if (aRef != null)
					aRef.Add(refNode);
				else
					iRefCount++;
			}
		}
		if (aRef != null)
			return aRef.Count;

		return iRefCount;
	}

	#endregion
}
