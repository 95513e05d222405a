/*
 * Adds behaviour to node classes that are matched by name, ignoring case. Each helper has a static
 * AppliesTo test for that name. Some helpers also override hooks for validation, dynamic values,
 * dynamic checks or post-edit work. FQDN addresses and redirect-URL hosts are both checked by
 * FQDNAddressUt.ValidateDomain, with the owning property passed along. The DoS and scanner
 * protection helpers each carry an identical private test for whether a list property is empty.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using Albetro.NodeEngine;

internal class NCH_FQDN : NodeClassHelper
{
    /// <summary>
    /// The match ignores case, so "fqdnaddress" also qualifies.
    /// </summary>
    public static bool AppliesTo(NodeClass nc)
    {
        return (String.Compare(nc.Name, "FQDNAddress", true) == 0);
    }

    /// <summary>
    /// Returns false if the Address property is absent, if its value is null or DBNull, or if it
    /// does not convert to a string; otherwise the domain check decides.
    /// </summary>
    public override bool Validate(Node nodeFQDN)
    {
        NodeProperty npAddress = nodeFQDN.GetProperty("Address");

        if (npAddress == null)
            return false;

        object value = nodeFQDN.GetValue("Address");

        if (value == null || value == DBNull.Value)
        {
            // invalid value
            return false;
        }

        string fqdn = StringUt.ToString(value);
        if (fqdn == null)
            return false;

        return FQDNAddressUt.ValidateDomain(npAddress, fqdn);
    }

    /// <summary>
    /// Returns DBNull.Value for every property, whichever one is asked for.
    /// </summary>
    public override object GetDynamicValue(NodeProperty np)
    {
        return DBNull.Value;
    }

    /// <summary>
    /// Returns 1 for an enabled node and 0 for a disabled one; the list argument is not read.
    /// </summary>
    public override int CheckDynamic(Node node, ArrayList aRef)
    {
        if (!node.IsDisabled())
            return 1;
        return 0;
    }
}

internal class NCH_URLFilterPolicy_URL : NodeClassHelper
{
    public static bool AppliesTo(NodeClass nc)
    {
        return (String.Compare(nc.Name, "URLFilterPolicy_URL", true) == 0);
    }

    public override bool Validate(Node node)
    {
        NodeProperty npAction = node.GetProperty("Action");

        if (npAction == null)
            return false;

        string sAction = StringUt.ToString(node.GetValue("Action"));
        if (sAction == null)
            return false;

        // Only the exact, case-sensitive action "Redirect" triggers URL checks; any other action
        // string passes.
        if (sAction == "Redirect")
        {
            NodeProperty npRedirectTo = node.GetProperty("RedirectTo");

            if (npRedirectTo == null)
                return false;

            string sRedirectUrl = StringUt.ToString(node.GetValue("RedirectTo"));
            if (sRedirectUrl == null)
                return false;

            if (!sRedirectUrl.StartsWith("http://") && !sRedirectUrl.StartsWith("https://"))
            {
                Error err = Err.Custom("The redirect URL must begining with \"http://\" or \"https://\"");
                npRedirectTo.LastError = err;
                return false;
            }

            if (sRedirectUrl.Length < 9)
            {
                Error err = Err.Custom("Invalid URL.");
                node.GetProperty("RedirectTo").LastError = err;
                return false;
            }

            int ixHostStart = sRedirectUrl.IndexOf(':');		// http = 4 letters, https = 5 letters
            string sHostStart = sRedirectUrl.Remove(0, ixHostStart + 3);	// remove starting "http://" or "https://"
            int ixHostEnd = sHostStart.IndexOf('/');
            string sHostName = sHostStart;

            // Without a slash, the whole remainder is taken as the host, including any port, as in
            // "x.org:8080".
            if (ixHostEnd >= 0) // To deal with the case when there's no second slash
                sHostName = sHostStart.Substring(0, ixHostEnd);

            return FQDNAddressUt.ValidateDomain(npRedirectTo, sHostName);
        }
        else
            return true;
    }
}

internal class NCH_DoSProtection : NodeClassHelper
{
    /// <summary>
    /// Counts as empty a missing property, a null or DBNull value, a failed collection conversion,
    /// or a collection with no items.
    /// </summary>
    bool IsEmptyValueCollection(NodeProperty npList)
    {
        if (npList == null || (object)npList == DBNull.Value)
            return true;

        object value = npList.GetValue();
        if (value == null || value == DBNull.Value)
            return true;

        NodePropertyValueCollection nvc = ObjectListUts.MakePropertyValueCollection(value);
        if (nvc == null || (object)nvc == DBNull.Value)
            return true;
        if (nvc.Count == 0)
            return true;

        return false;
    }

    public static bool AppliesTo(NodeClass nc)
    {
        return (String.Compare(nc.Name, "DoSProtection", true) == 0);
    }
}

internal class NCH_ScannerProtection : NodeClassHelper
{
    bool IsEmptyValueCollection(NodeProperty npList)
    {
        if (npList == null || (object)npList == DBNull.Value)
            return true;

        object value = npList.GetValue();
        if (value == null || value == DBNull.Value)
            return true;

        NodePropertyValueCollection nvc = ObjectListUts.MakePropertyValueCollection(value);
        if (nvc == null || (object)nvc == DBNull.Value)
            return true;
        if (nvc.Count == 0)
            return true;

        return false;
    }

    public static bool AppliesTo(NodeClass nc)
    {
        return (String.Compare(nc.Name, "ScannerProtection", true) == 0);
    }
}

internal class NCH_LANtoLANVPN : NodeClassHelper
{
    public static bool AppliesTo(NodeClass nc)
    {
        // "AzureVPN" nodes use this same helper as "LANtoLANVPN" nodes.
        if (String.Compare(nc.Name, "LANtoLANVPN", true) == 0)
            return true;
        if (String.Compare(nc.Name, "AzureVPN", true) == 0)
            return true;
        return false;
    }
}

internal class NCH_RoamingVPN : NodeClassHelper
{
    public static bool AppliesTo(NodeClass nc)
    {
        return (String.Compare(nc.Name, "RoamingVPN", true) == 0);
    }

    /// <summary>
    /// The status check runs after editing only for nodes that VpnUts reports as mobile VPNs.
    /// </summary>
    public override void PostEndEdit(Node nodeRoamingVPN)
    {
        if (VpnUts.IsMobileVPN(nodeRoamingVPN))
            MobileVpnUts.CheckStatus(nodeRoamingVPN);
    }
}
