/*
 * Keeps Ethernet and LinkAggregation interface nodes in step with their routes and addresses.
 * Validate rejects an aggregation if one of its saved members is already a registered member of
 * another aggregation. After an edit, PostEndEdit renumbers SNMP indexes and reads the interface
 * settings. It then tags or untags the Comments of an Ethernet member of an aggregation. Next it
 * maintains IPv4 switch, direct and default routes in the main routing table and, when enabled,
 * IPv6 routes and router advertisement. Editing, deleting or disabling an aggregation reruns
 * PostEndEdit on every Ethernet node.
 */
using System;
using System.Data;
using System.Collections;
using System.Xml.Serialization;

using Albetro.NodeEngine;

/// <summary>
/// Summary description for NCH_Ethernet.
/// </summary>
class NCH_Ethernet : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "Ethernet", true) == 0 ||
				string.Compare(nc.Name, "LinkAggregation", true) == 0);
	}

	public override bool Validate(Node node)
	{
        // Only LinkAggregation nodes are checked, with a case-sensitive class name compare; other
        // nodes go straight to base validation.
        if (String.Compare(node.Class.Name, "LinkAggregation", false) == 0)
        {
            // Lists every LinkAggregation in the node set, so each other aggregation's member list
            // can be searched.
            ListView rsEthernet = Module1.CreateClassListView(node.NS, "LinkAggregation");
            if (rsEthernet != null)
            {
                ArrayList ifReferences;
                NodeProperty npMember = node.GetProperty("Members");
                // This node's members come from the Saved version, while the other aggregations'
                // members are read from the Registered version.
                ifReferences = npMember.GetAllReferences(NodeVersion.Saved);
                if (ifReferences != null)
                {
                    foreach (object o in ifReferences)
                    {
                        // got interface node in LA
                        Node nodeInterfaceInLA = Module1.AsNode(o);
                        // A non-null reference that does not resolve to a Node is skipped.
                        if (nodeInterfaceInLA == null && o != null)
                            continue;

                        foreach (Node laInterfaceToCheck in rsEthernet)
                        {
                            // The node is excluded from its own check, so its own member list is
                            // never reported as a duplicate.
                            if (laInterfaceToCheck != null && laInterfaceToCheck != node)
                            {
                                ArrayList refArrayToCheck = laInterfaceToCheck.GetProperty("Members").GetAllReferences(NodeVersion.Registered);
                                // Example: if eth1 is a member here and also in lag0's registered
                                // members, the Members property gets "eth1 is already a member of
                                // lag0".
                                if (refArrayToCheck != null && refArrayToCheck.Contains(nodeInterfaceInLA))
                                {
                                    string strError = String.Format("{0} is already a member of {1}", nodeInterfaceInLA.Name, laInterfaceToCheck.Name);
                                    npMember.LastError = Err.Custom(strError);
                                    // The list view is disposed on this early-return path as well
                                    // as after the loops finish.
                                    rsEthernet.Dispose();
                                    return false;
                                }
                            }
                        }
                    }
                }
                rsEthernet.Dispose();
            }
        }

        return base.Validate(node);
	}

    /// <summary>
    /// Only the node's set is used: every Ethernet node in it is run through PostEndEdit, so each
    /// one updates its aggregation comment and routes.
    /// </summary>
    public void OnLAInterfaceEdit(Node node)
    {
        ListView rsEthernet = Module1.CreateClassListView(node.NS, "Ethernet");
        if (rsEthernet != null)
        {
            foreach (Node ethNode in rsEthernet)
            {
                if (ethNode != null)
                {
                    PostEndEdit(ethNode);
                }
            }
            rsEthernet.Dispose();
        }
    }

    public override void OnDelete(Node node)
    {
        // Deleting a plain Ethernet node does nothing here.
        if (String.Compare(node.Class.Name, "LinkAggregation", false) == 0)
        {
            // The aggregation is hidden only while member interfaces are refreshed after it is
            // deleted, and shown again afterwards.
            Module1.suppressLinkAggregationLookup = node;
            // The refresh must run between setting and clearing the field.
            OnLAInterfaceEdit(node);
            Module1.suppressLinkAggregationLookup = null;
        }
    }

    public override void OnDisable(Node node)
    {
        // Disabling goes through the same path as deletion, so only an aggregation triggers the
        // refresh.
        OnDelete(node);
    }

    public override void PostEndEdit(Node nodeEthernet)
    {
        // When reference lookup is off for this node, nothing is renumbered or updated.
        if (!Module1.ShouldLookupReferences(nodeEthernet))
            return;

        // Renumbering runs before any setting is read, so it still happens when a later check
        // returns early.
        Module1.RenumberSNMPIndexes(nodeEthernet);

        string slInterfaceName  = Module1.AsString(nodeEthernet.GetValue("Name"));
        // Every required setting that reads as null ends the method silently, so later steps can
        // treat them all as non-null.
        if (slInterfaceName == null)
            return;

        Node nodeNetwork    = Module1.AsNode(nodeEthernet.GetValue("Network"));
        if (nodeNetwork == null)
            return;

        // Metric is read as a 32-bit value and widened to Int64? for the route calls.
        Int64? nMetric      = (int?)Module1.AsInt32(nodeEthernet.GetValue("Metric"));
        if (nMetric == null)
            return;

        bool? bDHCP         = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("DHCPEnabled"));
        if (bDHCP == null)
            return;
        bool? bAutoSwitch   = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("AutoSwitchRoute"));
        if (bAutoSwitch == null)
            return;
        bool? bAutoNet      = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("AutoInterfaceNetworkRoute"));
        if (bAutoNet == null)
            return;
        bool? bAutoDef      = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("AutoDefaultGatewayRoute"));
        if (bAutoDef == null)
            return;

        // The default gateway is optional; a null gateway only makes the IPv4 default-route update
        // run with a false flag.
        Node nodeDef        = Module1.AsNode(nodeEthernet.GetValue("DefaultGateway"));

        // An aggregation has no comment of its own to tag. It refreshes all Ethernet nodes and
        // then goes on to its own address and route updates.
        if (String.Compare(nodeEthernet.Class.Name, "LinkAggregation", false) == 0)
        {
            OnLAInterfaceEdit(nodeEthernet);
        }
        else
        {
            string slcmt = null;
            bool bLA = false;
            NodeProperty npCmt = nodeEthernet.GetProperty("Comments");
            if (npCmt != null)
                slcmt = Module1.AsString(npCmt.GetValue());

            // bLA records whether the comment already starts with the "LinkAggregation " tag.
            if (slcmt != null && slcmt.StartsWith("LinkAggregation "))
                bLA = true;

            string newComment = null;
            // A member of an aggregation has every automatic route flag and DHCP forced off, so
            // all the updates below get false enable flags.
            Node nodeLA = Module1.FindLinkAggregation(nodeEthernet);
            if (nodeLA != null)
            {
                bAutoSwitch = false; bAutoNet = false; bAutoDef = false; bDHCP = false;
                if (!bLA)
                {
                    string oldComment = (slcmt != null ? slcmt : "");
                    // Example: aggregation lag0 and comment "uplink" give "LinkAggregation lag0.
                    // uplink"; a comment that is already tagged is left alone.
                    newComment = String.Concat(Module1.FormatString("LinkAggregation {0}. ", nodeLA.Name), oldComment);
                }
            }
            else if (bLA)
            {
                // Removes everything up to the first dot after the prefix, then strips leading
                // spaces. "LinkAggregation lag0. uplink" becomes "uplink"; with no dot, the
                // comment is kept.
                int dot = slcmt.IndexOf(".", "LinkAggregation ".Length);
                if (dot != -1)
                {
                    newComment = slcmt.Remove(0, dot + 1);
                    while (newComment.StartsWith(" "))
                        newComment = newComment.Remove(0, 1);
                }
            }

            // A changed comment is written in its own edit, and this pass then returns before any
            // address or route work.
            if (newComment != null)
            {
                nodeEthernet.BeginEdit();
                npCmt.SetValue(newComment);
                nodeEthernet.EndEdit();
                return;
            }
        }

        // When the DHCP update reports true, route handling is skipped for this pass.
        if (Module1.UpdateDHCPAddresses(nodeEthernet, slInterfaceName, bDHCP == true))
            return;

        NodeClass ncIP4 = nodeEthernet.NS.Schemas.FindClassIgnoreCondition("IP4Address");
        if (ncIP4 == null)
            return;

        Node nodeIntfListIP4 = Module1.FindMainRoutingTable(nodeEthernet.NS);
        if (nodeIntfListIP4 == null)
            return;

        // Switch route and interface route never both get a true flag. With AutoSwitchRoute and
        // AutoInterfaceNetworkRoute both true, only "SwitchRoute" is enabled and "Route" is called
        // with false.
        Module1.UpdateDirectRoute(bAutoSwitch == true, "SwitchRoute", 
            nodeIntfListIP4, nodeEthernet, nodeNetwork, nMetric, bAutoSwitch);

        Module1.UpdateDirectRoute(bAutoSwitch != true && bAutoNet == true, "Route", 
            nodeIntfListIP4, nodeEthernet, nodeNetwork, nMetric, bAutoSwitch);

        // Without the all-nets address object, the IPv4 default route and all IPv6 handling are
        // skipped.
        Node _nodeNetInNetlist = Module1.FindAddressNode("all-nets", nodeEthernet.NS, ncIP4);
        if (_nodeNetInNetlist == null)
            return;
        Module1.UpdateDefaultRoute(bAutoDef == true && nodeDef != null, "Route", 
            nodeIntfListIP4, nodeEthernet, nodeDef, _nodeNetInNetlist, nMetric);


        ///////////////////////////////////////////////////////////////////////
        ////// Do IPv6 mangle
        NodeClass ncIP6 = nodeEthernet.NS.Schemas.FindClassIgnoreCondition("IP6Address");
        if (ncIP6 == null)
            return;

        Node _nodeNetIPv6InNetlist = Module1.FindAddressNode("all-nets6", nodeEthernet.NS, ncIP6);
        if (_nodeNetIPv6InNetlist == null)
            return;

        // With IPv6 off, the IPv6 direct route, default route and router advertisement are each
        // called with false before returning.
        bool? _useIPv6 = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("EnableIPv6"));
        if (_useIPv6 == null) return;
        if (_useIPv6 != true)
        {
            Module1.UpdateDirectRoute(false, "Route6", 
                    nodeIntfListIP4, nodeEthernet, null,
                    nMetric, null);
            Module1.UpdateDefaultRoute(false, "Route6", 
                nodeIntfListIP4, nodeEthernet, null,
                _nodeNetIPv6InNetlist, nMetric);

            Module1.UpdateRouterAdvertisement(false, nodeEthernet, null);
            return;
        }

        bool? _dhcp6enabled = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("DHCPv6Enabled"));
        if (_dhcp6enabled == null) return;

        // A true result from the DHCPv6 update ends the method before automatic addressing and
        // IPv6 routes.
        if (Module1.UpdateDHCPv6Addresses(nodeEthernet, slInterfaceName, _dhcp6enabled == true))
            return;

        //// SLAAC + RA
        bool? _useAlla;
        _useAlla = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("AutoIPv6IP"));
        if (_useAlla == null) return;
        
        bool? _useRA;
        _useRA = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("RouterDiscovery"));
        if (_useRA == null) return;

        // A true result from the automatic-address update also ends the method before the IPv6
        // routes.
        if (Module1.UpdateIPv6AutoAddresses(nodeEthernet, slInterfaceName, _dhcp6enabled == true, _useRA == true, _useAlla == true))
            return;

        Node _nodeIPv6 = Module1.AsNode(nodeEthernet.GetValue("IPv6Network"));
        if (_nodeIPv6 == null)
            return;
        
        Node _nodedefIPv6 = Module1.AsNode(nodeEthernet.GetValue("IPv6DefaultGateway"));
        
        // The IPv6 direct route follows AutoInterfaceNetworkRoute alone, even when switch routing
        // is on. The default route also needs an IPv6 gateway.
        Module1.UpdateDirectRoute(bAutoNet == true, "Route6",
            nodeIntfListIP4, nodeEthernet, _nodeIPv6, nMetric, null);

        Module1.UpdateDefaultRoute(bAutoDef == true && _nodedefIPv6 != null, "Route6",
            nodeIntfListIP4, nodeEthernet, _nodedefIPv6, _nodeNetIPv6InNetlist, nMetric);

        bool? _useRouteAdvertisement;
        _useRouteAdvertisement = (bool?)Module1.AsBoolean(nodeEthernet.GetValue("EnableRouterAdvertisement"));
        if (_useRouteAdvertisement == null) return;

        Module1.UpdateRouterAdvertisement(_useRouteAdvertisement == true, nodeEthernet, _nodeIPv6);
    }

    /// <summary>
    /// Returns 0 when there is no node set; otherwise returns HA.GetHighAvailNodeID for that set.
    /// </summary>
    public override uint GetInstanceToUse(NodeSet ns, NodeClassProperty ncp)
    {
        if (ns == null)
            return 0;

        return HA.GetHighAvailNodeID(ns);
    }
}
