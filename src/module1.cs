using Albetro.NodeEngine;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal partial class Module1
{
    /// <summary>
    /// Static node shared by every caller in the process. FindLinkAggregation skips the aggregation
    /// held here when it searches, so setting it hides that one aggregation from the lookup until
    /// it is cleared again.
    /// </summary>
    [FixedAddressValueType]
    internal static Node suppressLinkAggregationLookup;

    /// <summary>
    /// Treats both a null reference and DBNull.Value as "no value". Any other object, including an
    /// empty string or a boxed zero, counts as present. IsMissingValue and IsNullOrDBNull apply the
    /// same test.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNullValue(object obj)
    {
        bool result;
        if (!(obj == null || obj == DBNull.Value))
        {
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Unboxing needs the boxed value to be an int. A boxed long or short throws
    /// InvalidCastException instead of being converted, and null throws NullReferenceException.
    /// </summary>
    internal static int UnboxInt(ValueType i)
    {
        int result = (int)i;
        return result;
    }

    /// <summary>
    /// Decides whether a node carries user authentication, based on NoDefinedCredentials and
    /// UserAuthGroups. If NoDefinedCredentials holds anything that does not equal boolean false
    /// (true, or a non-bool such as a boxed 0), the answer is true regardless of groups. If it
    /// equals false or is missing, the answer is true only when UserAuthGroups has a value.
    /// Example: NoDefinedCredentials=false with UserAuthGroups=DBNull gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasUserAuthentication(Node node)
    {
        object userAuthGroups = node.GetValue("UserAuthGroups");
        object noDefinedCredentials = node.GetValue("NoDefinedCredentials");
        bool result;
        if (noDefinedCredentials != null && noDefinedCredentials != DBNull.Value)
        {
            // Equals(false) is true only for a boxed bool false, so this branch is taken for true
            // and for any value of another type.
            if (!noDefinedCredentials.Equals(false))
            {
                result = true;
                return result;
            }
            if (userAuthGroups == null || userAuthGroups == DBNull.Value)
            {
                result = false;
                return result;
            }
        }
        else
        {
            if (userAuthGroups == null || userAuthGroups == DBNull.Value)
            {
                result = false;
                return result;
            }
        }
        result = true;
        return result;
    }

    /// <summary>
    /// Tests whether an IPv4 address node matches the requested kind. A missing Address property
    /// gives false. If the value is not an IP4Address, a node of class IP4Address is rejected and
    /// any other class is passed to SHCommon.TestAddressType. Unless AllowUserAuth is in the flag,
    /// nodes with user authentication are rejected before the kind is tested.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsIP4AddressOfType(Node node, AddressNodeType flag)
    {
        NodeProperty nodeProperty = null;
        if (!node.GetProperty("Address", ref nodeProperty))
        {
            return false;
        }
        IP4Address iP4Address = AsIP4Address(nodeProperty.GetValue());
        if (iP4Address == null)
        {
            if (string.Compare(node.Class.Name, "IP4Address", true) == 0)
            {
                return false;
            }
            return SHCommon.TestAddressType(node, flag);
        }
        // This GetType returns the address kind as IP4AddressType, not the CLR type of the object.
        IP4AddressType type = iP4Address.GetType();
        if ((flag & AddressNodeType.AllowUserAuth) == 0 && HasUserAuthentication(node))
        {
            return false;
        }
        // AllowUserAuth is masked off before the switch, so Network|AllowUserAuth still reaches
        // the Network case. Any other extra bit, such as Group, lands in default and returns
        // false, which is why IsGroupOfType strips Group first.
        switch (flag & ~AddressNodeType.AllowUserAuth)
        {
            case AddressNodeType.IP:
                return type == IP4AddressType.NormalHost;
            case AddressNodeType.Any:
                // Any accepts hosts, ordinary networks and wildcard networks. Network leaves out
                // wildcard networks, and only the Range case accepts ranges.
                return type == IP4AddressType.NormalHost || type == IP4AddressType.NormalNet || type == IP4AddressType.WildcardNet;
            case AddressNodeType.Network:
                return type == IP4AddressType.NormalHost || type == IP4AddressType.NormalNet;
            case AddressNodeType.Range:
                return type == IP4AddressType.Range;
            default:
                return false;
        }
    }

    /// <summary>
    /// IPv6 counterpart of IsIP4AddressOfType. It has no user-authentication check and no fallback
    /// for non-IPv6 values, which simply give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsIP6AddressOfType(Node node, AddressNodeType flag)
    {
        NodeProperty nodeProperty = null;
        if (!node.GetProperty("Address", ref nodeProperty))
        {
            return false;
        }
        IPv6Address iPv6Address = AsIPv6Address(nodeProperty.GetValue());
        if (iPv6Address == null)
        {
            return false;
        }
        IPAddressType type = iPv6Address.GetType();
        // The flag is switched on unmasked, so any flag carrying an extra bit (AllowUserAuth or
        // Group included) falls to default and returns false. Range also has no case here.
        switch (flag)
        {
            case AddressNodeType.IP:
                return type == IPAddressType.Host;
            case AddressNodeType.Any:
                // Any also admits IPv4-mapped hosts, while Network admits only plain hosts and
                // nets.
                return type == IPAddressType.Host || type == IPAddressType.Net || type == IPAddressType.IPv4MappedHost;
            case AddressNodeType.Network:
                return type == IPAddressType.Host || type == IPAddressType.Net;
            default:
                return false;
        }
    }

    /// <summary>
    /// Checks a group node against an address kind. Members must be a NodePropertyValueCollection,
    /// otherwise false. The list records the groups visited on the current path, and the node is
    /// removed again after a successful full scan, so the same group can still be reached through
    /// another branch.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsGroupOfType(Node node, AddressNodeType flag, ArrayList list)
    {
        NodePropertyValueCollection nodePropertyValueCollection = AsValueCollection(node.GetValue("Members"));
        if (nodePropertyValueCollection == null)
        {
            return false;
        }
        // The list holds the groups on the current path and stops cycles: a group that is met
        // again on it returns false.
        if (list.Contains(node))
        {
            return false;
        }
        list.Add(node);
        // IP6Group nodes skip the user-authentication check. Other groups are rejected when they
        // have it, unless AllowUserAuth is set.
        if (!node.Class.Name.Equals("IP6Group") && (flag & AddressNodeType.AllowUserAuth) == 0 && HasUserAuthentication(node))
        {
            return false;
        }
        // Without the Group bit the group must stand for exactly one address. That means one
        // member, not excluded, and a Node. That member is tested as an address with Group removed
        // from the flag.
        if ((flag & AddressNodeType.Group) == 0)
        {
            NodePropertyValueCollection nodePropertyValueCollection2 = AsValueCollection(node.GetValue("Members"));
            if (nodePropertyValueCollection2.Count != 1)
            {
                return false;
            }
            if (nodePropertyValueCollection2.IsExcluded(0))
            {
                return false;
            }
            object obj = nodePropertyValueCollection2[0];
            if (obj != null && (typeof(Node).IsInstanceOfType(obj) || obj.GetType().IsSubclassOf(typeof(Node))))
            {
                Node nodeMember = obj as Node;
                if (nodeMember == null)
                {
                    return false;
                }
                flag &= ~AddressNodeType.Group;
                // Members are routed by class name: IP6Address uses the IPv6 check, and every
                // other class uses the IPv4 check.
                if (nodeMember.Class.Name.Equals("IP6Address"))
                {
                    return IsIP6AddressOfType(nodeMember, flag);
                }
                return IsIP4AddressOfType(nodeMember, flag);
            }
            return false;
        }
        // With the Group bit set, every member must pass. An empty Members collection therefore
        // passes.
        int count = nodePropertyValueCollection.Count;
        for (int i = 0; i < count; i++)
        {
            object obj = AsObject(nodePropertyValueCollection[i]);
            if (obj != null || nodePropertyValueCollection[i] == null)
            {
                Node nodeMember = obj as Node;
                // Nested groups keep the full flag, Group bit included, and share the same list so
                // that cycles through them are caught. Plain addresses get the flag with Group
                // removed.
                if (nodeMember.Class.Name.Equals("IP4Group") || nodeMember.Class.Name.Equals("IP6Group"))
                {
                    if (!IsGroupOfType(nodeMember, flag, list))
                    {
                        return false;
                    }
                }
                else if (nodeMember.Class.Name.Equals("IP6Address"))
                {
                    if (!IsIP6AddressOfType(nodeMember, flag & ~AddressNodeType.Group))
                    {
                        return false;
                    }
                }
                else if (!IsIP4AddressOfType(nodeMember, flag & ~AddressNodeType.Group))
                {
                    return false;
                }
            }
        }
        list.Remove(node);
        return true;
    }

    /// <summary>
    /// Entry point that starts cycle tracking with a fresh list, so visited groups from one
    /// top-level check never affect another.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsGroupOfType(Node node, AddressNodeType flag)
    {
        bool result = IsGroupOfType(node, flag, new ArrayList());
        return result;
    }

    /// <summary>
    /// The as operator yields null when the object is null or not a string, so callers get null
    /// rather than an exception for a mismatched value. The other As helpers follow the same
    /// pattern for their own types.
    /// </summary>
    internal static string AsString(object pObj)
    {
        string result;
        try
        {
            result = (pObj as string);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Returns the object as a Node, or null if it is null or of another type. Subclasses of Node
    /// are returned as Node.
    /// </summary>
    internal static Node AsNode(object pObj)
    {
        Node result;
        try
        {
            result = (pObj as Node);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Returns the value as an IP4Address, or null. Callers use the null result to tell a parsed
    /// address from a value of another type.
    /// </summary>
    internal static IP4Address AsIP4Address(object pObj)
    {
        IP4Address result;
        try
        {
            result = (pObj as IP4Address);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Returns the value as an IPv6Address, or null when it is anything else.
    /// </summary>
    internal static IPv6Address AsIPv6Address(object pObj)
    {
        IPv6Address result;
        try
        {
            result = (pObj as IPv6Address);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Returns the value as a NodePropertyValueCollection, or null. IsGroupOfType treats null as
    /// "not a group".
    /// </summary>
    internal static NodePropertyValueCollection AsValueCollection(object pObj)
    {
        NodePropertyValueCollection result;
        try
        {
            result = (pObj as NodePropertyValueCollection);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Returns the argument unchanged. No type test is applied.
    /// </summary>
    internal static object AsObject(object pObj)
    {
        object result;
        try
        {
            result = pObj;
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Same null-or-DBNull test as IsNullValue.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsMissingValue(object obj)
    {
        bool result;
        if (!(obj == null || obj == DBNull.Value))
        {
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// string.Format throws FormatException if the format refers to an index above {1}, and
    /// ArgumentNullException if format is null.
    /// </summary>
    internal static string FormatText(string format, object arg1, object arg2)
    {
        string result = string.Format(format, arg1, arg2);
        return result;
    }

    /// <summary>
    /// Three-argument form. Placeholders {0} to {2} map to arg1 to arg3.
    /// </summary>
    internal static string FormatText(string format, object arg1, object arg2, object arg3)
    {
        string result = string.Format(format, arg1, arg2, arg3);
        return result;
    }

    /// <summary>
    /// Same exact-int unboxing rule as UnboxInt.
    /// </summary>
    internal static int ToInt(ValueType i)
    {
        int result = (int)i;
        return result;
    }

    /// <summary>
    /// Records the error on the property and returns false, so a check can fail and set LastError
    /// in one return statement.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FailWithError(NodeProperty t, Error e)
    {
        t.LastError = e;
        return false;
    }

    /// <summary>
    /// Returns the object as a NodeProperty, or null.
    /// </summary>
    internal static NodeProperty AsNodeProperty(object pObj)
    {
        NodeProperty result;
        try
        {
            result = (pObj as NodeProperty);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Same null-or-DBNull test as IsNullValue. UpdateBroadcastAddress and the DHCP helpers use it
    /// to detect empty property values.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNullOrDBNull(object obj)
    {
        bool result;
        if (!(obj == null || obj == DBNull.Value))
        {
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Thin wrapper over string.Format with one argument.
    /// </summary>
    internal static string FormatString(string format, object arg1)
    {
        string result = string.Format(format, arg1);
        return result;
    }

    internal static string FormatString(string format, object arg1, object arg2)
    {
        string result = string.Format(format, arg1, arg2);
        return result;
    }

    /// <summary>
    /// Unboxing needs a boxed bool. Any other boxed type throws InvalidCastException, and null
    /// throws NullReferenceException.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool UnboxBool(ValueType b)
    {
        bool result = (bool)b;
        return result;
    }

    /// <summary>
    /// Same exact-int unboxing rule as UnboxInt.
    /// </summary>
    internal static int GetIntValue(ValueType i)
    {
        int result = (int)i;
        return result;
    }

    /// <summary>
    /// When high availability is enabled for the node's set, this sets a validation error naming
    /// the node's class and returns false. Otherwise it returns true and leaves ValidationError as
    /// it was.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CheckNotInHA(Node node)
    {
        bool result;
        if (HA.HighAvailEnabled(node.NS))
        {
            node.ValidationError = Err.NotSupportedInHA(node.Class.NameFromResource);
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Reference lookup is allowed only for a node that is not removed, not disabled and not being
    /// edited, and only if its NodeSet exists and has lookup enabled. The checks run in that order
    /// and each one short-circuits to false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldLookupReferences(Node node)
    {
        if (node.State == NodeState.Removed)
        {
            return false;
        }
        if (node.IsDisabled())
        {
            return false;
        }
        if (node.EditMode)
        {
            return false;
        }
        if (node.NS != null && node.NS.GetLookupReferences())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Creates an IP4Address node with the given name, address text and comment, and attaches it
    /// under InterfaceAddresses.AddressFolder, or under the root if that folder is missing. Every
    /// failure (null set, unknown class, failed creation, failed attach) returns null. The attach
    /// error is discarded through Error.Ignore.
    /// </summary>
    internal static Node CreateIP4Address(NodeSet ns, string strName, string strAddress, string strComments)
    {
        NodeBase nodeBase = null;
        if (ns == null)
        {
            return null;
        }
        NodeClass nodeClass = ns.FindClass("IP4Address");
        if (nodeClass == null)
        {
            return null;
        }
        Node node = Node.NewNode(strName, nodeClass);
        if (node == null)
        {
            return null;
        }
        // Values are set before the node is attached to the tree.
        node.SetValue("Address", strAddress);
        node.SetValue("Comments", strComments);
        nodeBase = ns.FindNodeByPath("InterfaceAddresses.AddressFolder");
        if (nodeBase == null)
        {
            nodeBase = ns.Root;
        }
        Error ignore = Error.Ignore;
        if (!nodeBase.AttachChild(node, ref ignore))
        {
            return null;
        }
        return node;
    }

    /// <summary>
    /// Same as CreateIP4Address but with the IP6Address class. Callers pass IPv6 text such as "::".
    /// </summary>
    internal static Node CreateIP6Address(NodeSet ns, string strName, string strAddress, string strComments)
    {
        NodeBase nodeBase = null;
        if (ns == null)
        {
            return null;
        }
        NodeClass nodeClass = ns.FindClass("IP6Address");
        if (nodeClass == null)
        {
            return null;
        }
        Node node = Node.NewNode(strName, nodeClass);
        if (node == null)
        {
            return null;
        }
        node.SetValue("Address", strAddress);
        node.SetValue("Comments", strComments);
        nodeBase = ns.FindNodeByPath("InterfaceAddresses.AddressFolder");
        if (nodeBase == null)
        {
            nodeBase = ns.Root;
        }
        Error ignore = Error.Ignore;
        if (!nodeBase.AttachChild(node, ref ignore))
        {
            return null;
        }
        return node;
    }

    /// <summary>
    /// Finds the routing table named "main" by path within the RoutingTable class. Returns null if
    /// the set or the class is missing.
    /// </summary>
    internal static Node FindMainRoutingTable(NodeSet ns)
    {
        if (ns == null)
        {
            return null;
        }
        NodeClass nodeClass = ns.FindClass("RoutingTable");
        if (nodeClass == null)
        {
            return null;
        }
        return ns.FindNodeByPath(nodeClass, "main");
    }

    /// <summary>
    /// Looks up the node at path "DNS". Returns null for a null set.
    /// </summary>
    internal static Node FindDnsNode(NodeSet ns)
    {
        if (ns == null)
        {
            return null;
        }
        return ns.FindNodeByPath("DNS");
    }

    /// <summary>
    /// Builds the default route for an interface. Table, interface, allnets node and route class
    /// are always required, and the gateway only when adding. The route is placed in the
    /// interface's own RoutingTable when MemberOfRoutingTable is set to anything other than "All"
    /// (case-insensitive). Otherwise the given table is used.
    /// </summary>
    internal static Node UpdateDefaultRoute([MarshalAs(UnmanagedType.U1)] bool bAddRoute, string strRouteClass, Node nodeRoutingTable, Node nodeInterface, Node nodeGateway, Node nodeAllnets, ValueType iMetric)
    {
        if (strRouteClass != null && nodeRoutingTable != null && nodeInterface != null && nodeAllnets != null)
        {
            if (bAddRoute)
            {
                if (nodeGateway == null)
                {
                    return null;
                }
            }
            Node nodeTable = nodeRoutingTable;
            string strMemberOfRoutingTable = AsString(nodeInterface.GetValue("MemberOfRoutingTable"));
            // A null MemberOfRoutingTable also keeps the passed table. Only an explicit non-"All"
            // value switches to the interface's table, and if that reference is empty the call
            // returns null.
            if (strMemberOfRoutingTable != null && string.Compare(strMemberOfRoutingTable, "All", true) != 0)
            {
                nodeTable = AsNode(nodeInterface.GetValue("RoutingTable"));
                if (nodeTable == null)
                {
                    return null;
                }
            }
            string strInterfaceName = AsString(nodeInterface.GetValue("Name"));
            if (strInterfaceName == null)
            {
                return null;
            }
            // Example: interface Name "eth0" gives the comment "Default route over interface
            // eth0.".
            string strComment = string.Format("Default route over interface {0}.", strInterfaceName);
            return UpdateRoute(bAddRoute, strRouteClass, nodeTable, nodeInterface, nodeAllnets, nodeGateway, iMetric, "AllnetsRoute", nodeInterface, strComment, null, null);
        }
        return null;
    }

    /// <summary>
    /// Builds the direct route for an interface's network, choosing the table the same way as
    /// UpdateDefaultRoute. A network node is required only when adding. When removing, the comment
    /// stays null and the network may be null.
    /// </summary>
    internal static Node UpdateDirectRoute([MarshalAs(UnmanagedType.U1)] bool bAddRoute, string strRouteClass, Node nodeRoutingTable, Node nodeInterface, Node nodeNetwork, ValueType iMetric, ValueType bAutoSwitchRoute)
    {
        if (strRouteClass != null && nodeRoutingTable != null && nodeInterface != null)
        {
            if (bAddRoute)
            {
                if (nodeNetwork == null)
                {
                    return null;
                }
            }
            string strComment = null;
            Node nodeTable = nodeRoutingTable;
            // Defaults to boxed false. It is replaced by the interface's BroadcastFwd value only
            // when bAutoSwitchRoute is a boxed true.
            ValueType bBroadcastFwd = false;
            string strMemberOfRoutingTable = AsString(nodeInterface.GetValue("MemberOfRoutingTable"));
            if (strMemberOfRoutingTable != null && string.Compare(strMemberOfRoutingTable, "All", true) != 0)
            {
                nodeTable = AsNode(nodeInterface.GetValue("RoutingTable"));
                if (nodeTable == null)
                {
                    return null;
                }
            }
            if (bAddRoute)
            {
                string msg;
                // The class name picks the wording. Example: network "lan" on interface "eth1"
                // gives "Direct route for network lan over interface eth1.", or the
                // transparent-mode text for SwitchRoute.
                if (!strRouteClass.Equals("SwitchRoute"))
                {
                    msg = "Direct route for network {0} over interface {1}.";
                }
                else
                {
                    msg = "Transparent mode enabled for network {0} over interface {1}.";
                }
                string strInterfaceName = AsString(nodeInterface.GetValue("Name"));
                if (strInterfaceName == null)
                {
                    return null;
                }
                string strNetworkName = nodeNetwork.Name;
                if (strNetworkName == null)
                {
                    return null;
                }
                strComment = string.Format(msg, strNetworkName, strInterfaceName);
            }
            // A null bAutoSwitchRoute is treated like false. When it is true and BroadcastFwd
            // cannot be read as a boolean, no route is updated and null is returned.
            if (bAutoSwitchRoute != null && (bool)bAutoSwitchRoute)
            {
                bBroadcastFwd = AsBoolean(nodeInterface.GetValue("BroadcastFwd"));
                if (bBroadcastFwd == null)
                {
                    return null;
                }
            }
            return UpdateRoute(bAddRoute, strRouteClass, nodeTable, nodeInterface, nodeNetwork, null, iMetric, "DirectRoute", nodeInterface, strComment, bAutoSwitchRoute, bBroadcastFwd);
        }
        return null;
    }

    internal static Node UpdateRouterAdvertisement([MarshalAs(UnmanagedType.U1)] bool bAddRA, Node nodeInterface, Node nodeNetworkPrefix)
    {
        Error error = null;
        if (nodeInterface == null)
        {
            return null;
        }
        if (bAddRA)
        {
            if (nodeNetworkPrefix == null)
            {
                return null;
            }
        }
        ArrayList autoGeneratedNodes = nodeInterface.AutoGeneratedNodes;
        Node node = null;
        Node nodePrefix = null;
        NodeClass nodeClass = nodeInterface.NS.FindClass("RouterAdvertisement");
        if (nodeClass == null)
        {
            return null;
        }
        NodeClass ncPrefix = nodeInterface.NS.FindClass("RA_PrefixInformation");
        if (ncPrefix == null)
        {
            return null;
        }
        // The scan does not stop at the first match. When adding, the last matching
        // RouterAdvertisement found is the one reused.
        if (autoGeneratedNodes != null)
        {
            int count = autoGeneratedNodes.Count;
            for (int i = 0; i < count; i++)
            {
                Node nodeAuto = AsNode(autoGeneratedNodes[i]);
                if (nodeAuto != null || autoGeneratedNodes[i] == null)
                {
                    if (nodeAuto.Class == nodeClass)
                    {
                        if (!bAddRA)
                        {
                            nodeAuto.Delete(true, ref error);
                        }
                        else
                        {
                            node = nodeAuto;
                        }
                    }
                }
            }
        }
        if (!bAddRA)
        {
            return null;
        }
        // bNewRA records whether the node still has to be attached to the root, as opposed to
        // closing the edit that was opened on a reused node.
        bool bNewRA = false;
        string msg = "Router Advertisement enabled for network prefix {0} over interface {1}.";
        string strInterfaceName = AsString(nodeInterface.GetValue("Name"));
        if (strInterfaceName == null)
        {
            return null;
        }
        string strPrefixName = nodeNetworkPrefix.Name;
        if (strPrefixName == null)
        {
            return null;
        }
        string strComment = string.Format(msg, strPrefixName, strInterfaceName);
        // Names derive from the interface Name. For "eth2" they are "eth2_AutoRA" and
        // "eth2_AutoPI".
        string strName = string.Format("{0}_AutoRA", strInterfaceName);
        string strPrefixInfoName = string.Format("{0}_AutoPI", strInterfaceName);
        if (node == null)
        {
            node = Node.NewNode(nodeClass);
            if (node == null)
            {
                return null;
            }
            bNewRA = true;
        }
        else
        {
            // A reused node is restored if deleted, unlocked and put in edit mode before its
            // fields change. EndEdit further down closes this edit.
            if (node.State == NodeState.Deleted)
            {
                node.UndoDelete(true, true);
            }
            node.UnlockReadOnly();
            node.BeginEdit();
            ArrayList childNodes = node.AutoGeneratedNodes;
            if (childNodes != null)
            {
                int childCount = childNodes.Count;
                for (int j = 0; j < childCount; j++)
                {
                    Node nodeChild = AsNode(childNodes[j]);
                    if (nodeChild != null || childNodes[j] == null)
                    {
                        // Existing prefix-information children are deleted, and the last one is
                        // kept so it can be undeleted and reused below instead of a new node being
                        // made.
                        if (nodeChild.Class == ncPrefix)
                        {
                            nodeChild.Delete(true, ref error);
                            nodePrefix = nodeChild;
                        }
                    }
                }
            }
        }
        // A prefix node from the scan above is now in Deleted state and gets restored. Otherwise a
        // new prefix node is created.
        if (nodePrefix != null && nodePrefix.State == NodeState.Deleted)
        {
            nodePrefix.UndoDelete(true, true);
        }
        else
        {
            nodePrefix = Node.NewNode(ncPrefix);
        }
        if (nodePrefix == null)
        {
            return null;
        }
        node.SetValue("Name", strName);
        node.SetValue("Interface", nodeInterface);
        node.SetValue("UseGlobalRASettings", true);
        node.SetValue("Comments", strComment);
        Node nodeARPNDSettings = nodeInterface.NS.FindNodeByPath("ARPNDSettings");
        if (nodeARPNDSettings == null)
        {
            return null;
        }
        nodePrefix.SetValue("Name", strPrefixInfoName);
        // The Prefix value is the interface's own IPv6Network reference. nodeNetworkPrefix only
        // supplies the name used in the comment.
        Node nodeIPv6Network = AsNode(nodeInterface.GetValue("IPv6Network"));
        if (nodeIPv6Network == null)
        {
            return null;
        }
        nodePrefix.SetValue("Prefix", nodeIPv6Network);
        // Lifetimes and flags are copied from the global ARPNDSettings node at this moment, not
        // linked to it.
        nodePrefix.SetValue("RAValidLifetime", nodeARPNDSettings.GetValue("RAValidLifetime"));
        nodePrefix.SetValue("RAPreferredLifetime", nodeARPNDSettings.GetValue("RAPreferredLifetime"));
        nodePrefix.SetValue("RAOnLinkFlag", nodeARPNDSettings.GetValue("RAOnLinkFlag"));
        nodePrefix.SetValue("RAAutonomousFlag", nodeARPNDSettings.GetValue("RAAutonomousFlag"));
        nodePrefix.SetAutoGenerated(node);
        node.SetAutoGenerated(nodeInterface);
        if (bNewRA)
        {
            if (!nodeInterface.NS.Root.AttachChild(node, ref error))
            {
                return null;
            }
        }
        else
        {
            node.EndEdit();
        }
        // The prefix is attached only after the RA node is in the tree or its edit is closed.
        if (!node.AttachChild(nodePrefix, ref error))
        {
            return null;
        }
        return node;
    }

    /// <summary>
    /// Searches the whole tree recursively for a node of the given class whose Name equals strName
    /// exactly (case-sensitive) and returns the first match, or null. A null class means the
    /// IP4Address class. The IPv6 helpers pass the IP6Address class here. The view is disposed
    /// before returning.
    /// </summary>
    internal static Node FindAddressNode(string strName, NodeSet ns, NodeClass ncIP4Address)
    {
        ListView listView = null;
        NodeClass nodeClass = ncIP4Address;
        if (ncIP4Address == null)
        {
            nodeClass = ns.FindClass("IP4Address");
            if (nodeClass == null)
            {
                return null;
            }
        }
        listView = new ListView(ns.Root);
        listView.Recursive = true;
        ((NodeView)listView).AddNodeClassFilter(nodeClass, false);
        ((NodeView)listView).InitView();
        Node result = null;
        if (listView != null)
        {
            int count = listView.Count;
            for (int i = 0; i < count; i++)
            {
                Node node = AsNode(listView[i]);
                if ((node != null || listView[i] == null) && strName.Equals(node.Name))
                {
                    result = node;
                    break;
                }
            }
        }
        ((IDisposable)listView).Dispose();
        return result;
    }

    /// <summary>
    /// Recomputes the interface's Broadcast value from its Network node. Only ordinary networks and
    /// hosts qualify. The new address is built from the network address's High value. Returns true
    /// only when the value was changed. In that case the interface is left in edit mode, and the
    /// caller must call EndEdit, as UpdateDHCPAddresses does.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool UpdateBroadcastAddress(Node nodeIface)
    {
        Node node = AsNode(nodeIface.GetValue("Network"));
        if (node == null)
        {
            return false;
        }
        IP4Address iP4Address = AsIP4Address(node.GetValue("Address"));
        if (iP4Address == null)
        {
            return false;
        }
        if (iP4Address.GetType() != IP4AddressType.NormalNet && iP4Address.GetType() != IP4AddressType.NormalHost)
        {
            return false;
        }
        IP4Address broadcast = new IP4Address(iP4Address.High);
        NodeProperty property = nodeIface.GetProperty("Broadcast");
        if (property == null)
        {
            return false;
        }
        object value = property.GetValue();
        // Broadcast can hold a node reference, which is compared by its Address through CompareTo,
        // or a plain value, which is compared by string form. Equal means nothing is written and
        // false is returned.
        if (value != null && (typeof(Node).IsInstanceOfType(value) || value.GetType().IsSubclassOf(typeof(Node))))
        {
            IP4Address currentBroadcast = (value as Node).GetValue("Address") as IP4Address;
            if (broadcast.CompareTo(currentBroadcast) == 0)
            {
                return false;
            }
        }
        else if (!IsNullOrDBNull(value) && value.ToString().Equals(broadcast.ToString()))
        {
            return false;
        }
        nodeIface.UnlockReadOnly();
        if (!nodeIface.EditMode)
        {
            nodeIface.BeginEdit();
        }
        property.SetValue(broadcast.ToString());
        return true;
    }

    /// <summary>
    /// Deletes the auto address node named owner name plus suffix (for example "eth0" + "_br" gives
    /// "eth0_br"). It does so only if the node may be deleted and its Address text still equals
    /// strValue exactly. An address changed away from that placeholder is kept. Errors are ignored.
    /// </summary>
    internal static void DeleteAutoAddress(Node nodeOwner, string strSuffix, string strValue, NodeClass ncIP4Address)
    {
        Error ignore = Error.Ignore;
        Node node = FindAddressNode(nodeOwner.Name + strSuffix, nodeOwner.NS, ncIP4Address);
        if (node != null)
        {
            if (node.CanDelete(ref ignore))
            {
                NodeProperty property = node.GetProperty("Address");
                if (property != null)
                {
                    if (strValue.Equals(property.GetValue().ToString()))
                    {
                        node.Delete(ref ignore);
                    }
                }
            }
        }
    }

    internal static void UpdateIP4AddressReference(Node nodeOwner, string strPropertyName, string strSuffix, string strComment, string strValue, NodeClass ncIP4Address)
    {
        Node node = AsNode(nodeOwner.GetValue(strPropertyName));
        if (node != null && !node.IsAddedByRef)
        {
            if (strValue != null)
            {
                NodeProperty property = node.GetProperty("Address");
                if (property == null)
                {
                    return;
                }
                if (!strValue.Equals(property.GetValue().ToString()))
                {
                    // The edit is closed if this call opened it. It is also closed if the property
                    // had an error before the change and the node has none after, which lets an
                    // edit that was already open end once the change clears the error.
                    bool editMode = node.EditMode;
                    bool hadError = property.LastError != null;
                    if (!editMode)
                    {
                        node.BeginEdit();
                    }
                    property.SetValue(strValue);
                    if (!editMode || (hadError && !node.HasErrors()))
                    {
                        node.EndEdit();
                    }
                }
            }
        }
        else
        {
            string text = nodeOwner.Name + strSuffix;
            node = FindAddressNode(text, nodeOwner.NS, ncIP4Address);
            if (node == null)
            {
                node = CreateIP4Address(nodeOwner.NS, text, "0.0.0.0", strComment);
                if (node == null)
                {
                    return;
                }
            }
            // The owner is unlocked and put in edit mode but not ended here.
            // UpdatePPPClientAddresses and UpdateDHCPAddresses check EditMode afterwards and call
            // EndEdit.
            nodeOwner.UnlockReadOnly();
            if (!nodeOwner.EditMode)
            {
                nodeOwner.BeginEdit();
            }
            nodeOwner.SetValue(strPropertyName, node);
        }
        // A referenced node that was deleted is restored, whichever branch supplied it.
        if (node.IsDeleted)
        {
            node.UndoDelete();
        }
    }

    /// <summary>
    /// IPv6 version of UpdateIP4AddressReference with one extra input. strRefValue, when given,
    /// becomes the address of a newly created node or is written into an existing node found by
    /// name. A new node otherwise gets "::". Unlike the IPv4 version, this one closes the owner's
    /// edit if it opened it.
    /// </summary>
    internal static void UpdateIP6AddressReference(Node nodeOwner, string strPropertyName, string strSuffix, string strComment, string strValue, string strRefValue, NodeClass ncIP6Address)
    {
        Node node = AsNode(nodeOwner.GetValue(strPropertyName));
        if (node != null && !node.IsAddedByRef)
        {
            if (strValue != null)
            {
                NodeProperty property = node.GetProperty("Address");
                if (property == null)
                {
                    return;
                }
                if (!strValue.Equals(property.GetValue().ToString()))
                {
                    bool editMode = node.EditMode;
                    bool hadError = property.LastError != null;
                    if (!editMode)
                    {
                        node.BeginEdit();
                    }
                    property.SetValue(strValue);
                    if (!editMode || (hadError && !node.HasErrors()))
                    {
                        node.EndEdit();
                    }
                }
            }
        }
        else
        {
            string text = nodeOwner.Name + strSuffix;
            node = FindAddressNode(text, nodeOwner.NS, ncIP6Address);
            if (node == null)
            {
                // Example: UpdateIPv6AutoAddresses passes a referenced network's address as
                // strRefValue, so "<interface>_net6" is created holding a copy of that address.
                if (strRefValue != null)
                {
                    node = CreateIP6Address(nodeOwner.NS, text, strRefValue, strComment);
                }
                else
                {
                    node = CreateIP6Address(nodeOwner.NS, text, "::", strComment);
                }
                if (node == null)
                {
                    return;
                }
            }
            else if (strRefValue != null)
            {
                NodeProperty property2 = node.GetProperty("Address");
                if (property2 == null)
                {
                    return;
                }
                if (!strRefValue.Equals(property2.GetValue().ToString()))
                {
                    bool editMode2 = node.EditMode;
                    bool hadError2 = property2.LastError != null;
                    if (!editMode2)
                    {
                        node.BeginEdit();
                    }
                    property2.SetValue(strRefValue);
                    if (!editMode2 || (hadError2 && !node.HasErrors()))
                    {
                        node.EndEdit();
                    }
                }
            }
            // The owner's edit lasts only for this assignment when it was not already open.
            bool editMode3 = nodeOwner.EditMode;
            if (!editMode3)
            {
                nodeOwner.BeginEdit();
            }
            nodeOwner.SetValue(strPropertyName, node);
            if (!editMode3)
            {
                nodeOwner.EndEdit();
            }
        }
        if (node.IsDeleted)
        {
            node.UndoDelete();
        }
    }

    /// <summary>
    /// Refreshes the IP, DNS1 and DNS2 address nodes of a PPP client and, when its edit is closed,
    /// its direct network route. pszClientType must be a null-terminated byte string, and it is
    /// read through the string(sbyte*) constructor. Existing address nodes keep their values,
    /// because the references are updated with a null strValue.
    /// </summary>
    internal unsafe static void UpdatePPPClientAddresses(Node nodePPPClient, sbyte* pszClientType)
    {
        string strName = AsString(nodePPPClient.GetValue("Name"));
        if (strName != null)
        {
            NodeClass nodeClass = nodePPPClient.NS.Schemas.FindClassIgnoreCondition("IP4Address");
            if (nodeClass != null)
            {
                // Example: type text "T" and client Name "wan" give "T client wan.", so the first
                // address comment becomes "IP address received from T client wan.".
                string strClient = string.Format("{0} client {1}.", new string(pszClientType), strName);
                // The first {0} is left open here and filled in per address by
                // UpdatePPPClientAddressReferences, for example "IP address received from ...
                // client X.".
                string strCommentFormat = "{0} received from " + strClient;
                UpdatePPPClientAddressReferences(nodePPPClient, strCommentFormat, nodeClass);
                // Reference updates may have left the client in edit mode. Ending that edit is the
                // whole remaining work, and the route is updated only on a call where no edit was
                // open.
                if (nodePPPClient.EditMode)
                {
                    nodePPPClient.EndEdit();
                }
                else
                {
                    // AutoInterfaceNetworkRoute decides whether the route is added or removed. The
                    // route is built with class "Route" in the main routing table, with no
                    // auto-switch value.
                    ValueType bAutoRoute = AsBoolean(nodePPPClient.GetValue("AutoInterfaceNetworkRoute"));
                    if (bAutoRoute != null)
                    {
                        Node nodeNetwork = AsNode(nodePPPClient.GetValue("Network"));
                        if (nodeNetwork != null)
                        {
                            ValueType iMetric = AsInt32(nodePPPClient.GetValue("Metric"));
                            if (iMetric != null)
                            {
                                Node nodeRoutingTable = FindMainRoutingTable(nodePPPClient.NS);
                                if (nodeRoutingTable != null)
                                {
                                    UpdateDirectRoute((bool)bAutoRoute, "Route", nodeRoutingTable, nodePPPClient, nodeNetwork, iMetric, null);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates the three client properties IP, DNS1 and DNS2 with suffixes "_ip", "_dns1" and
    /// "_dns2" and a comment built from the format. No address value is forced.
    /// </summary>
    private static void UpdatePPPClientAddressReferences(Node nodePPPClient, string strCommentFormat, NodeClass nodeClass)
    {
        UpdateIP4AddressReference(nodePPPClient, "IP", "_ip", string.Format(strCommentFormat, "IP address"), null, nodeClass);
        UpdateIP4AddressReference(nodePPPClient, "DNS1", "_dns1", string.Format(strCommentFormat, "Primary DNS server"), null, nodeClass);
        UpdateIP4AddressReference(nodePPPClient, "DNS2", "_dns2", string.Format(strCommentFormat, "Secondary DNS server"), null, nodeClass);
    }

    /// <summary>
    /// Runs only when high availability is enabled and the HA node ID is 0. Each enabled,
    /// non-deleted Ethernet node that references an EthernetDevice has its HA PCI fields refreshed
    /// through UpdateHAEthernetDevice.
    /// </summary>
    internal static void UpdateHADeviceSettings(Node nodeAny)
    {
        NodeSet nS = nodeAny.NS;
        if (HA.HighAvailEnabled(nS, NodeVersion.High) && HA.GetHighAvailNodeID(nS, NodeVersion.High) == 0u)
        {
            ListView listView = new ListView(nS.Root);
            if (listView != null)
            {
                NodeClass nodeClass = nS.FindClass("Ethernet");
                if (nodeClass != null)
                {
                    ((NodeView)listView).AddNodeClassFilter(nodeClass, false);
                    ((NodeView)listView).ShowDisabled = false;
                    ((NodeView)listView).ShowDeleted = false;
                    ((NodeView)listView).InitView();
                    for (int i = 0; i < listView.Count; i++)
                    {
                        Node node = listView[i];
                        if (node != null)
                        {
                            Node nodeDevice = AsNode(node.GetValue("EthernetDevice"));
                            if (nodeDevice != null)
                            {
                                UpdateHAEthernetDevice(nodeDevice);
                            }
                        }
                    }
                    ((IDisposable)listView).Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Repeats the HA checks so it can be called on its own. Among the device's referrers, only
    /// Ethernet nodes whose EthernetDevice is this very device object are changed. Each one gets
    /// the device's PCIBus, PCIPort and PCISlot copied into HAPCIBus, HAPCIPort and HAPCISlot
    /// inside one edit.
    /// </summary>
    internal static void UpdateHAEthernetDevice(Node nodeEthernetDevice)
    {
        if (nodeEthernetDevice != null)
        {
            NodeSet nS = nodeEthernetDevice.NS;
            if (HA.HighAvailEnabled(nS, NodeVersion.High) && HA.GetHighAvailNodeID(nS, NodeVersion.High) == 0u)
            {
                ArrayList referrerNodes = nodeEthernetDevice.GetReferrerNodes(true, true, false);
                if (referrerNodes != null)
                {
                    int count = referrerNodes.Count;
                    for (int i = 0; i < count; i++)
                    {
                        Node node = AsNode(referrerNodes[i]);
                        if (node != null || referrerNodes[i] == null)
                        {
                            if (node.Class.ToString().Equals("Ethernet") && node.GetValue("EthernetDevice") == (object)nodeEthernetDevice)
                            {
                                node.BeginEdit();
                                node.SetValue("HAPCIBus", nodeEthernetDevice.GetValue("PCIBus"));
                                node.SetValue("HAPCIPort", nodeEthernetDevice.GetValue("PCIPort"));
                                node.SetValue("HAPCISlot", nodeEthernetDevice.GetValue("PCISlot"));
                                node.EndEdit();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Syncs the DHCP-managed IPv4 address nodes of an interface. Returns true on the early exits
    /// (no IP4Address class, edit ended, no DNS node, DHCP DNS references missing) and false
    /// otherwise. strName appears only in comments. Node names come from nodeIf.Name plus suffix.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool UpdateDHCPAddresses(Node nodeIf, string strName, [MarshalAs(UnmanagedType.U1)] bool bDHCPEnabled)
    {
        NodeClass nodeClass = nodeIf.NS.Schemas.FindClassIgnoreCondition("IP4Address");
        if (nodeClass == null)
        {
            return true;
        }
        string strNoAddress = "0.0.0.0";
        if (!bDHCPEnabled)
        {
            if (UpdateBroadcastAddress(nodeIf))
            {
                nodeIf.EndEdit();
            }
            DeleteAutoAddress(nodeIf, "_br", strNoAddress, nodeClass);
        }
        else
        {
            string strAnyNet = "0.0.0.0/0";
            string strCommentFormat = "{0} for interface " + strName + ".";
            // Node names for interface "eth0" are "eth0_ip", "eth0net", "eth0_br", "eth0_gw",
            // "eth0_dns1" and "eth0_dns2". Comments read like "IP address for interface eth0.".
            UpdateIP4AddressReference(nodeIf, "IP", "_ip", string.Format(strCommentFormat, "IP address"), strNoAddress, nodeClass);
            UpdateIP4AddressReference(nodeIf, "Network", "net", string.Format(strCommentFormat, "Network"), strAnyNet, nodeClass);
            UpdateIP4AddressReference(nodeIf, "Broadcast", "_br", string.Format(strCommentFormat, "Broadcast address"), strNoAddress, nodeClass);
            UpdateIP4AddressReference(nodeIf, "DefaultGateway", "_gw", string.Format(strCommentFormat, "Default gateway"), strNoAddress, nodeClass);
            UpdateIP4AddressReference(nodeIf, "DHCPDNS1", "_dns1", string.Format(strCommentFormat, "Primary DNS server"), strNoAddress, nodeClass);
            UpdateIP4AddressReference(nodeIf, "DHCPDNS2", "_dns2", string.Format(strCommentFormat, "Secondary DNS server"), strNoAddress, nodeClass);
            // Edit mode here means a reference was just assigned, or an edit was already open. It
            // is ended and the DNS step is left for a later call.
            if (nodeIf.EditMode)
            {
                nodeIf.EndEdit();
                return true;
            }
            NodeSet nS = nodeIf.NS;
            Node nodeDNS;
            if (nS == null)
            {
                nodeDNS = null;
            }
            else
            {
                nodeDNS = nS.FindNodeByPath("DNS");
            }
            if (nodeDNS == null)
            {
                return true;
            }
            // The global DNS servers are filled from the DHCP ones only when both are empty and
            // both DHCP DNS references exist. One set without the other is never written.
            if (IsNullOrDBNull(nodeDNS.GetValue("DNSServer1")) && IsNullOrDBNull(nodeDNS.GetValue("DNSServer2")))
            {
                Node nodeDNS1 = AsNode(nodeIf.GetValue("DHCPDNS1"));
                Node nodeDNS2 = AsNode(nodeIf.GetValue("DHCPDNS2"));
                if (nodeDNS1 != null && nodeDNS2 != null)
                {
                    bool editMode = nodeDNS.EditMode;
                    if (!editMode)
                    {
                        nodeDNS.BeginEdit();
                    }
                    nodeDNS.SetValue("DNSServer1", nodeDNS1);
                    nodeDNS.SetValue("DNSServer2", nodeDNS2);
                    if (!editMode)
                    {
                        nodeDNS.EndEdit();
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// IPv6 counterpart of UpdateDHCPAddresses for IPv6IP, DHCPv6DNS1 and DHCPv6DNS2 with suffixes
    /// "_ip6", "_dns6_1" and "_dns6_2". With DHCPv6 off, nothing is changed and false is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool UpdateDHCPv6Addresses(Node nodeIf, string strName, [MarshalAs(UnmanagedType.U1)] bool bDHCPv6Enabled)
    {
        NodeClass nodeClass = nodeIf.NS.Schemas.FindClassIgnoreCondition("IP6Address");
        if (nodeClass == null)
        {
            return true;
        }
        string strNoAddress = "::";
        if (bDHCPv6Enabled)
        {
            string strCommentFormat = "{0} for interface " + strName + ".";
            UpdateIP6AddressReference(nodeIf, "IPv6IP", "_ip6", string.Format(strCommentFormat, "IPv6 address"), strNoAddress, null, nodeClass);
            UpdateIP6AddressReference(nodeIf, "DHCPv6DNS1", "_dns6_1", string.Format(strCommentFormat, "Primary IPv6 DNS server"), strNoAddress, null, nodeClass);
            UpdateIP6AddressReference(nodeIf, "DHCPv6DNS2", "_dns6_2", string.Format(strCommentFormat, "Secondary IPv6 DNS server"), strNoAddress, null, nodeClass);
            // UpdateIP6AddressReference closes any owner edit it opened itself, so this branch is
            // taken only when the interface was in edit mode before the call.
            if (nodeIf.EditMode)
            {
                nodeIf.EndEdit();
                return true;
            }
            NodeSet nS = nodeIf.NS;
            Node nodeDNS;
            if (nS == null)
            {
                nodeDNS = null;
            }
            else
            {
                nodeDNS = nS.FindNodeByPath("DNS");
            }
            if (nodeDNS == null)
            {
                return true;
            }
            // As in the IPv4 version, IP6DNSServer1 and IP6DNSServer2 are filled only if both are
            // empty and both DHCPv6 DNS references exist.
            if (IsNullOrDBNull(nodeDNS.GetValue("IP6DNSServer1")) && IsNullOrDBNull(nodeDNS.GetValue("IP6DNSServer2")))
            {
                Node nodeDNS1 = AsNode(nodeIf.GetValue("DHCPv6DNS1"));
                Node nodeDNS2 = AsNode(nodeIf.GetValue("DHCPv6DNS2"));
                if (nodeDNS1 != null && nodeDNS2 != null)
                {
                    bool editMode = nodeDNS.EditMode;
                    if (!editMode)
                    {
                        nodeDNS.BeginEdit();
                    }
                    nodeDNS.SetValue("IP6DNSServer1", nodeDNS1);
                    nodeDNS.SetValue("IP6DNSServer2", nodeDNS2);
                    if (!editMode)
                    {
                        nodeDNS.EndEdit();
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets up automatic IPv6 address nodes and always returns false unless the IP6Address class is
    /// missing. Without DHCPv6 and with auto addressing on, it manages "&lt;name&gt;_ip6" and may
    /// copy a referenced network into "&lt;name&gt;_net6". With router discovery on, it points
    /// IPv6Network at "::/0" and the IPv6 default gateway at "::".
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool UpdateIPv6AutoAddresses(Node nodeIf, string strName, [MarshalAs(UnmanagedType.U1)] bool bDHCPv6Enabled, [MarshalAs(UnmanagedType.U1)] bool bRouterDiscovery, [MarshalAs(UnmanagedType.U1)] bool bAutoIPv6IP)
    {
        NodeClass nodeClass = nodeIf.NS.Schemas.FindClassIgnoreCondition("IP6Address");
        if (nodeClass == null)
        {
            return true;
        }
        string strNoAddress = "::";
        string strAnyNet = "::/0";
        string strCommentFormat = "{0} for interface " + strName + ".";
        if (!bDHCPv6Enabled && bAutoIPv6IP)
        {
            UpdateIP6AddressReference(nodeIf, "IPv6IP", "_ip6", string.Format(strCommentFormat, "IPv6 address"), strNoAddress, null, nodeClass);
            Node node = AsNode(nodeIf.GetValue("IPv6Network"));
            // With no IPv6 network node there is nothing to copy.
            NodeProperty property = node == null ? null : node.GetProperty("Address");
            // Only a network node with IsAddedByRef set is copied. Its address text is passed as
            // strRefValue with a null strValue, so the interface ends up referencing its own
            // "_net6" node carrying the same address.
            if (property != null && node.IsAddedByRef)
            {
                string strNetworkAddress = property.GetValue().ToString();
                UpdateIP6AddressReference(nodeIf, "IPv6Network", "_net6", string.Format(strCommentFormat, "IPv6 network"), null, strNetworkAddress, nodeClass);
            }
        }
        if (bRouterDiscovery)
        {
            UpdateIP6AddressReference(nodeIf, "IPv6Network", "_net6", string.Format(strCommentFormat, "IPv6 network"), strAnyNet, null, nodeClass);
            UpdateIP6AddressReference(nodeIf, "IPv6DefaultGateway", "_gw6", string.Format(strCommentFormat, "IPv6 default gateway"), strNoAddress, null, nodeClass);
        }
        return false;
    }

    /// <summary>
    /// Renumbers SNMPIndex from 1 in view order. Ethernet nodes come first, then every other
    /// Interface node except Ethernet and DefaultInterface. Device.NextSNMPIfIndex is then set to
    /// the next free number. Example: two Ethernet nodes and one other interface get 1, 2 and 3,
    /// and NextSNMPIfIndex becomes 4. Returns 1 on success and 0 on a missing class, node or
    /// property. Nodes numbered before such an exit keep their new indexes.
    /// </summary>
    internal static int RenumberSNMPIndexes(Node node)
    {
        ListView listView = null;
        uint nextIndex = 1u;
        NodeSet nS = node.NS;
        NodeClass nodeClass = nS.FindClass("Ethernet");
        if (nodeClass == null)
        {
            return 0;
        }
        listView = new ListView(nS.Root);
        if (listView == null)
        {
            return 0;
        }
        ((NodeView)listView).AddNodeClassFilter(nodeClass, true);
        ((NodeView)listView).InitView();
        int count = listView.Count;
        for (int i = 0; i < count; i++)
        {
            Node nodeEthernet = AsNode(listView[i]);
            if (nodeEthernet != null || listView[i] == null)
            {
                NodeProperty property = nodeEthernet.GetProperty("SNMPIndex");
                if (property == null)
                {
                    listView.Dispose();
                    return 0;
                }
                // SNMPIndex is read-only. It is made writable just for this write and then locked
                // again, inside a read-only edit.
                nodeEthernet.BeginEditReadOnly();
                property.ReadOnly = false;
                property.SetValue((int)nextIndex++);
                property.ReadOnly = true;
                nodeEthernet.EndEdit();
            }
        }
        listView.Dispose();
        nodeClass = nS.FindClass("Interface");
        if (nodeClass == null)
        {
            return 0;
        }
        listView = new ListView(nS.Root);
        if (listView == null)
        {
            return 0;
        }
        ((NodeView)listView).AddNodeClassFilter(nodeClass, true);
        ((NodeView)listView).InitView();
        count = listView.Count;
        for (int i = 0; i < count; i++)
        {
            Node nodeInterface = AsNode(listView[i]);
            if (nodeInterface != null || listView[i] == null)
            {
                // Ethernet nodes were numbered in the first pass and are skipped so they do not
                // get a second index. DefaultInterface gets no index.
                if (!nodeInterface.Class.Name.Equals("Ethernet") && !nodeInterface.Class.Name.Equals("DefaultInterface"))
                {
                    NodeProperty propertyIndex = nodeInterface.GetProperty("SNMPIndex");
                    if (propertyIndex == null)
                    {
                        listView.Dispose();
                        return 0;
                    }
                    nodeInterface.BeginEditReadOnly();
                    propertyIndex.ReadOnly = false;
                    propertyIndex.SetValue((int)nextIndex++);
                    propertyIndex.ReadOnly = true;
                    nodeInterface.EndEdit();
                }
            }
        }
        listView.Dispose();
        Node nodeDevice = nS.FindNodeByPath("Device");
        if (nodeDevice == null)
        {
            return 0;
        }
        NodeProperty propertyNextIndex = nodeDevice.GetProperty("NextSNMPIfIndex");
        if (propertyNextIndex == null)
        {
            return 0;
        }
        // The Device node is unlocked for the edit and locked read-only again afterwards.
        nodeDevice.UnlockReadOnly();
        nodeDevice.BeginEdit();
        propertyNextIndex.ReadOnly = false;
        propertyNextIndex.SetValue((int)nextIndex);
        propertyNextIndex.EndEdit();
        propertyNextIndex.ReadOnly = true;
        nodeDevice.EndEdit();
        nodeDevice.LockReadOnly();
        return 1;
    }

    /// <summary>
    /// Returns an initialised view of the enabled, non-deleted nodes of the named class across the
    /// tree. The caller owns the view and must dispose it.
    /// </summary>
    internal static ListView CreateClassListView(NodeSet ns, string strNodeClass)
    {
        ListView listView = new ListView(ns.Root);
        if (listView == null)
        {
            return null;
        }
        // If the class is not found the view is disposed and null is returned.
        NodeClass nodeClass = ns.FindClass(strNodeClass);
        if (nodeClass == null)
        {
            listView.Dispose();
            return null;
        }
        ((NodeView)listView).AddNodeClassFilter(nodeClass, false);
        ((NodeView)listView).ShowDisabled = false;
        ((NodeView)listView).ShowDeleted = false;
        ((NodeView)listView).InitView();
        return listView;
    }

    /// <summary>
    /// Returns the first enabled LinkAggregation whose Members references (NodeVersion.High)
    /// include the node, or null. The view is disposed on both exit paths.
    /// </summary>
    internal static Node FindLinkAggregation(Node node)
    {
        ListView listView = CreateClassListView(node.NS, "LinkAggregation");
        if (listView == null)
        {
            return null;
        }
        for (int i = 0; i < listView.Count; i++)
        {
            Node nodeAggregation = listView[i];
            // The aggregation held in suppressLinkAggregationLookup is skipped. Disabled aggregations
            // never count.
            if (nodeAggregation != null && nodeAggregation != suppressLinkAggregationLookup && !nodeAggregation.IsDisabled() && nodeAggregation.GetProperty("Members").GetAllReferences(NodeVersion.High).Contains(node))
            {
                ((IDisposable)listView).Dispose();
                return nodeAggregation;
            }
        }
        ((IDisposable)listView).Dispose();
        return null;
    }

    /// <summary>
    /// Returns the object as a Schema, or null.
    /// </summary>
    internal static Schema AsSchema(object pObj)
    {
        Schema result;
        try
        {
            result = (pObj as Schema);
        }
        catch (Exception)
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Fills s with len random alphanumeric characters followed by a zero terminator, so s must
    /// have room for len+1 bytes. For len 0 only the terminator is written. Random bytes come from
    /// a cryptographic generator that is disposed once the buffer is filled.
    /// </summary>
    internal unsafe static void GenerateRandomSalt(byte* s, int len)
    {
        int i = 0;
        if (0 < len)
        {
            byte[] randomBytes = new byte[len];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            do
            {
                // Each byte is reduced mod 62 and mapped to 'a'..'z', 'A'..'Z' or '0'..'9'.
                // Examples: 200 gives 14, and 14+97 is 'o'. 40 gives 40+39, which is 'O'. 115
                // gives 53, and 53-4 is '1'.
                int num = randomBytes[i] % 62;
                if (num < 26)
                {
                    s[i] = (byte)(num + 97);
                }
                else if (num < 52)
                {
                    s[i] = (byte)(num + 39);
                }
                else
                {
                    s[i] = (byte)(num - 4);
                }
                i++;
            }
            while (i < len);
        }
        s[len] = 0;
    }

    /// <summary>
    /// Returns false, leaving the context untouched, if either pointer is null or the key length is
    /// not exactly 16. Otherwise it hands the context, viewed as uint words, and the key to
    /// SetCastKey and returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool NE_Cast_InitContext(void* pvCipherContext, byte* pachKey, uint dwKeyLen)
    {
        bool result;
        if (pvCipherContext != null && pachKey != null)
        {
            if (dwKeyLen != 16u)
            {
                result = false;
                return result;
            }
            SetCastKey((uint*)pvCipherContext, pachKey);
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }
}
