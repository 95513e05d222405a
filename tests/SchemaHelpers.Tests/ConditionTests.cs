/*
 * Exercises the schema helpers' condition functions against configurations built through Config.
 * The areas covered are host settings, argument errors and validate-only placeholders, PSK key
 * lengths, service types, interface predicates by class, and address kinds on plain addresses, HA
 * address pairs and groups. Most checks go through Config.Call and fail if an error comes back.
 * The SecBase overloads call the first included schema's helper directly, so that helper's own
 * answers and error messages are tested too. Address results are bit strings in s_addressFuncs
 * order, so any change to that list changes every expected string.
 */
using System;
using System.Collections;
using Albetro.NodeEngine;
using Xunit;

public class ConditionTests
{
	/// <summary>
	/// The order of this list fixes each position in the strings that Address returns: position 1
	/// is IsHost and position 9 is IsUA.
	/// </summary>
	private static readonly string[] s_addressFuncs = {
		"IsHost", "IsNet", "IsRange", "IsDNS", "IsHostList", "IsNetList", "IsRangeList", "IsRangeListUA", "IsUA" };

	/// <summary>
	/// Returns the helper of the first schema that the loaded schema includes. Besides the address
	/// conditions it also answers common functions such as GetOEM.
	/// </summary>
	private static SchemaHelper SecBase(Config c)
	{
		return ((Schema)c.NS.Schemas.Includes[0]).Helper;
	}

	/// <summary>
	/// Calls the helper directly. It passes the node's class, or null when there is no node, and
	/// wraps the arguments in an ArrayList. err is left for the caller to read.
	/// </summary>
	private static object Call(SchemaHelper sh, Config c, string strFunc, Node node, bool bValidateOnly, ref Error err, params object[] args)
	{
		return sh.ConditionParserFunctionCall(strFunc, c.NS, node == null ? null : node.Class, node, new ArrayList(args), bValidateOnly, ref err);
	}

	/// <summary>
	/// Goes through Config.Call and fails the test, labelled with the function name, if err is set
	/// afterwards.
	/// </summary>
	private static object Call(Config c, string strFunc, Node node, params object[] args)
	{
		Error err = null;
		object res = c.Call(strFunc, node, ref err, args);
		Assert.True(err == null, strFunc);
		return res;
	}

	/// <summary>
	/// The SecBase helper's address conditions on the node, in s_addressFuncs order: 1 true, 0 false.
	/// </summary>
	private static string Address(Config c, Node node)
	{
		string strRes = String.Empty;
		foreach (string strFunc in s_addressFuncs)
		{
			Error err = null;
			// Each function must answer a bool with no error for every node the tests pass,
			// including groups, HA addresses and FQDN nodes.
			object res = Call(SecBase(c), c, strFunc, node, false, ref err);
			Assert.True(err == null && res is bool, strFunc);
			strRes += (bool)res ? "1" : "0";
		}
		return strRes;
	}

	/// <summary>
	/// A group's members; "!" excludes the member after it.
	/// </summary>
	private static NodePropertyValueCollection Members(params object[] members)
	{
		NodePropertyValueCollection coll = new NodePropertyValueCollection();
		for (int i = 0; i < members.Length; i++)
		{
			// On "!" the index moves past the marker, so the next member is added flagged as
			// excluded and the marker itself is never added. For example, (host, "!", net) adds
			// host unflagged and then net excluded.
			bool bExcluded = "!".Equals(members[i]);
			coll.Add(members[bExcluded ? ++i : i], bExcluded);
		}
		return coll;
	}

	[Fact]
	public void ConditionFunctionsAnswerFromTheNodeSet()
	{
		Config c = new Config();
		// While the host settings are still null, the three text functions answer "Unknown" and
		// Supports answers false.
		Assert.Equal("Unknown", Call(c, "GetOEM", null));
		Assert.Equal("Unknown", Call(c, "Model", null));
		Assert.Equal("Unknown", Call(c, "HardwareModel", null));
		Assert.Equal(false, Call(c, "Supports", null, "IPsec"));
		c.NS.OEM = "Acme";
		c.NS.LicenseModel = "E80";
		c.NS.HardwareModel = "SOFTWARE";
		c.NS.Modules.Add("IPsec");
		Assert.Equal("Acme", Call(c, "GetOEM", null));
		// Function names and module names match regardless of case, so "model" and "ipsec" still
		// find their targets.
		Assert.Equal("E80", Call(c, "model", null));
		Assert.Equal("SOFTWARE", Call(c, "HardwareModel", null));
		Assert.Equal("InControl", Call(c, "GetPlatform", null));
		Assert.Equal(true, Call(c, "Supports", null, "ipsec"));
		Error err = null;
		Assert.Equal("Acme", Call(SecBase(c), c, "GetOEM", null, false, ref err));
	}

	[Fact]
	public void ConditionErrorsPlaceholdersAndUnknownNames()
	{
		Config c = new Config();
		Node eth = c.Add("Ethernet", "lan");
		// Both helpers must give the same answers and the same error messages.
		foreach (SchemaHelper sh in new SchemaHelper[] { c.NS.Schemas.Helper, SecBase(c) })
		{
			Error err = null;
			// An unknown name gives null and leaves err null. A bad call also gives null but sets
			// err, so err is what tells the two apart.
			Assert.Null(Call(sh, c, "NoSuchFunction", eth, false, ref err));
			Assert.Null(err);
			Assert.Null(Call(sh, c, "GetOEM", null, false, ref err, "x"));
			Assert.Equal("Function GetOEM takes 0 parameter(s).", err.Message);
			// err is cleared before each further check, so every message that is compared comes
			// from its own call.
			err = null;
			Assert.Null(Call(sh, c, "Supports", null, false, ref err, 5));
			Assert.Equal("Parameter 1 of function Supports must be of type String.", err.Message);

			// Validate-only checks the arguments and answers a placeholder of the right type.
			err = null;
			// In validate-only mode a call with valid arguments answers a placeholder of the
			// function's result type: an empty string for text, true for a condition.
			Assert.Equal(String.Empty, Call(sh, c, "HardwareModel", null, true, ref err));
			Assert.Equal(true, Call(sh, c, "Supports", null, true, ref err, "x"));
			Assert.Equal(true, Call(sh, c, "MinLength", null, true, ref err, 128));
			Assert.Null(err);
		}
		// Without a node set (validating a selection) ServiceType holds.
		Error err2 = null;
		Assert.Equal(true, c.NS.Schemas.Helper.ConditionParserFunctionCall("ServiceType", null, null, null, new ArrayList(), false, ref err2));
		Assert.Null(err2);
	}

	[Fact]
	public void PSKLengthsCountBytesFromBits()
	{
		Config c = new Config();
		// The ASCII key has 16 characters and the hex key 32 digits, which are both 16 bytes, or
		// 128 bits. So limits of 128 hold, while a minimum of 136 or a maximum of 120 fails.
		Node ascii = c.Add("PSK", "a", "Type", "ASCII", "PSKAscii", "0123456789abcdef");
		Node hex = c.Add("PSK", "h", "Type", "HEX", "PSKHex", "00112233445566778899aabbccddeeff");
		Node other = c.Add("PSK", "o", "Type", "Other", "PSKAscii", "0123456789abcdef");
		Assert.Equal(true, Call(c, "MinLength", ascii, 128));
		Assert.Equal(false, Call(c, "MinLength", ascii, 136));
		Assert.Equal(true, Call(c, "MaxLength", ascii, 128));
		Assert.Equal(false, Call(c, "MaxLength", ascii, 120));
		Assert.Equal(true, Call(c, "MinLength", hex, 128));
		Assert.Equal(false, Call(c, "MinLength", hex, 136));
		Assert.Equal(false, Call(c, "MaxLength", hex, 120));
		// A PSK whose Type is neither ASCII nor HEX fails even a minimum of 8 bits.
		Assert.Equal(false, Call(c, "MinLength", other, 8));
		// Only PSK nodes are measured.
		Assert.Equal(true, Call(c, "MinLength", c.Add("ID", "id"), 1024));

		foreach (string strFunc in new string[] { "MinLength", "MaxLength" })
		{
			Error err = null;
			// 100 is an Int32 but not a whole number of bytes (100 / 8 = 12.5), yet it gets the
			// same type message as the text "128".
			Assert.Null(c.Call(strFunc, ascii, ref err, 100));
			Assert.Equal("Parameter 1 of function " + strFunc + " must be of type Int32.", err.Message);
			err = null;
			Assert.Null(c.Call(strFunc, ascii, ref err, "128"));
			Assert.Equal("Parameter 1 of function " + strFunc + " must be of type Int32.", err.Message);
		}
	}

	[Fact]
	public void ServiceTypeByReferenceAndByName()
	{
		Config c = new Config();
		Node http = c.Add("ServiceTCPUDP", "http", "Protocol", "HTTP");
		c.Add("ServiceTCPUDP", "pop3", "Protocol", "POP3");
		Node sip = c.Add("ServiceTCPUDP", "sip", "Protocol", "SIP");
		Node plain = c.Add("ServiceTCPUDP", "plain");
		Node group = c.Add("ServiceGroup", "grp", "Protocol", "HTTP");
		Node byRef = c.Add("IPRule", "r1", "Service", http);
		Node byName = c.Add("IPRule", "r2", "Service", "pop3");
		Node byVoIP = c.Add("IPRule", "r3", "Service", sip);

		// byRef holds the service node and byName only its name; both forms resolve to the
		// service. An HTTP service also counts as AntiVirus but not Email, POP3 counts as Email,
		// and SIP counts as VoIP.
		Assert.Equal(true, Call(c, "ServiceType", byRef, "http"));
		Assert.Equal(true, Call(c, "ServiceType", byRef, "AntiVirus"));
		Assert.Equal(false, Call(c, "ServiceType", byRef, "Email"));
		Assert.Equal(true, Call(c, "ServiceType", byName, "Email"));
		Assert.Equal(false, Call(c, "ServiceType", byName, "HTTP"));
		Assert.Equal(true, Call(c, "ServiceType", byVoIP, "VoIP"));

		// No service, or a name that finds none, holds; a service without a protocol, or of a
		// class that has none, does not.
		Assert.Equal(true, Call(c, "ServiceType", c.Add("IPRule", "r4"), "HTTP"));
		Assert.Equal(true, Call(c, "ServiceType", c.Add("IPRule", "r5", "Service", "missing"), "HTTP"));
		Assert.Equal(false, Call(c, "ServiceType", c.Add("IPRule", "r6", "Service", plain), "None"));
		Assert.Equal(false, Call(c, "ServiceType", c.Add("IPRule", "r7", "Service", group), "HTTP"));
	}

	[Fact]
	public void InterfacePredicatesByClass()
	{
		string[] funcs = { "ProxyARPAllowed", "IPv6OnlyIf", "DHCPAllowed", "ARPAllowed", "NDAllowed",
			"L2TPServerInterface", "SSLVPNInterface", "VLANInterface" };
		// Each string has one digit per entry of funcs, in order. For example, GRETunnel 00110100
		// means that only DHCPAllowed, ARPAllowed and L2TPServerInterface hold. An IP4Address,
		// which is not an interface, answers 0 for all eight.
		string[,] expected = {
			{ "Ethernet", "10111111" }, { "LinkAggregation", "10111111" }, { "VLAN", "10111111" },
			{ "InterfaceGroup", "10111110" }, { "LoopbackInterface", "00111110" },
			{ "GRETunnel", "00110100" }, { "IP6in4Tunnel", "01101100" }, { "PPPoETunnel", "00000110" },
			{ "L2TPClient", "00000000" }, { "L2TPServer", "00100000" }, { "L2TPv3Server", "00100001" },
			{ "L2TPv3Client", "00100101" }, { "SSLVPNInterface", "00100100" }, { "IP4Address", "00000000" },
		};
		Config c = new Config();
		for (int i = 0; i < expected.GetLength(0); i++)
		{
			// All nodes share one Config, each with its own name n0, n1 and so on, so the names
			// never clash.
			Node node = c.Add(expected[i, 0], "n" + i);
			string strRes = String.Empty;
			foreach (string strFunc in funcs)
				strRes += (bool)Call(c, strFunc, node) ? "1" : "0";
			Assert.True(expected[i, 1] == strRes, expected[i, 0] + " " + strRes);
		}
	}

	[Fact]
	public void AddressConditionsOnAddresses()
	{
		Config c = new Config();
		// IsHost, IsNet, IsRange, IsDNS, IsHostList, IsNetList, IsRangeList, IsRangeListUA, IsUA
		Assert.Equal("110100001", Address(c, c.Add("IP4Address", "host", "Address", "10.0.0.1")));
		// A network counts as IsNet but not IsHost. IsDNS holds for IPv4 and IPv6 hosts and
		// networks but not for ranges or FQDN nodes. IsUA holds for IPv4 hosts and networks,
		// wildcard ones included, but not for ranges or IPv6.
		Assert.Equal("010100001", Address(c, c.Add("IP4Address", "net", "Address", "10.0.0.0/24")));
		// A mask with gaps makes the address neither host nor net, so only IsDNS and IsUA hold.
		Assert.Equal("000100001", Address(c, c.Add("IP4Address", "wild", "Address", "10.0.0.0/255.0.255.0")));
		Assert.Equal("001000000", Address(c, c.Add("IP4Address", "range", "Address", "10.0.0.1-10.0.0.9")));
		Assert.Equal("110100000", Address(c, c.Add("IP6Address", "h6", "Address", "2001:db8::1")));
		Assert.Equal("010100000", Address(c, c.Add("IP6Address", "n6", "Address", "2001:db8::/64")));
		// An IPv4-mapped IPv6 host counts as neither host nor net; only IsDNS holds.
		Assert.Equal("000100000", Address(c, c.Add("IP6Address", "m6", "Address", "::ffff:1.2.3.4")));
		// User authentication hides an address from every condition but IsUA.
		Assert.Equal("000000001", Address(c, c.Add("IP4Address", "ua", "Address", "10.0.0.2", "NoDefinedCredentials", true)));
		Assert.Equal("000000001", Address(c, c.Add("IP4Address", "ua2", "Address", "10.0.0.3", "UserAuthGroups", "staff")));
		Assert.Equal("000000000", Address(c, c.Add("FQDNAddress", "fqdn", "Address", "www.example.com")));

		Error err = null;
		Assert.Null(Call(SecBase(c), c, "IsHost", null, false, ref err, 1));
		Assert.Equal("Function IsHost takes 0 parameter(s).", err.Message);
		err = null;
		// Validate-only with a class and no node answers true for an address group class. For
		// Ethernet it gives null and a type error that names Address.
		Assert.Equal(true, SecBase(c).ConditionParserFunctionCall("IsNet", c.NS, c.NS.FindClass("IP4Group"), null, new ArrayList(), true, ref err));
		Assert.Null(SecBase(c).ConditionParserFunctionCall("IsNet", c.NS, c.NS.FindClass("Ethernet"), null, new ArrayList(), true, ref err));
		Assert.Equal("Parameter 1 of function IsNet must be of type Address.", err.Message);
	}

	[Fact]
	public void AddressConditionsOnHAAddresses()
	{
		Config c = new Config();
		Node host = c.Add("IP4Address", "host", "Address", "10.0.0.1");
		Node host2 = c.Add("IP4Address", "host2", "Address", "10.0.0.2");
		Node net = c.Add("IP4Address", "net", "Address", "10.0.0.0/24");
		Node h6 = c.Add("IP6Address", "h6", "Address", "2001:db8::1");
		Node h6b = c.Add("IP6Address", "h6b", "Address", "2001:db8::2");
		Node n6 = c.Add("IP6Address", "n6", "Address", "2001:db8::/64");

		Node ha = c.Add("IP4HAAddress", "ha");
		// An HA address tests as an address only once both instances, 0 and 1, are set. Until then
		// every position is 0.
		Assert.Equal("000000000", Address(c, ha));
		Assert.True(ha.SetValue("Address", 0, host));
		Assert.Equal("000000000", Address(c, ha));
		Assert.True(ha.SetValue("Address", 1, host2));
		Assert.Equal("110100001", Address(c, ha));
		// With one host and one net, in either instance order, the pair reads as a net.
		Assert.True(ha.SetValue("Address", 1, net));
		Assert.Equal("010100001", Address(c, ha));
		Assert.True(ha.SetValue("Address", 0, net));
		Assert.True(ha.SetValue("Address", 1, host));
		Assert.Equal("010100001", Address(c, ha));
		// Cluster node 1 reads the same two addresses.
		Config.Edit(c.Add("HighAvailability", "HighAvailability"), "Enabled", true, "NodeID", 1);
		// With NodeID 1 a GetValue without an instance returns instance 1, which holds host. The
		// conditions still answer from both instances and read net.
		Assert.Same(host, ha.GetValue("Address"));
		Assert.Equal("010100001", Address(c, ha));

		Node ha6 = c.Add("IP6HAAddress", "ha6");
		Assert.True(ha6.SetValue("Address", 0, h6));
		Assert.True(ha6.SetValue("Address", 1, h6b));
		// IPv6 pairs follow the same rule, except that IsUA never holds. Two hosts read as a host,
		// and a net in either instance reads as a net.
		Assert.Equal("110100000", Address(c, ha6));
		Assert.True(ha6.SetValue("Address", 0, n6));
		Assert.Equal("010100000", Address(c, ha6));
	}

	[Fact]
	public void AddressConditionsOnGroups()
	{
		Config c = new Config();
		Node host = c.Add("IP4Address", "host", "Address", "10.0.0.1");
		Node net = c.Add("IP4Address", "net", "Address", "10.0.0.0/24");
		Node range = c.Add("IP4Address", "range", "Address", "10.0.0.1-10.0.0.9");
		Node uaRange = c.Add("IP4Address", "uarange", "Address", "10.0.1.1-10.0.1.9", "NoDefinedCredentials", true);
		Node h6 = c.Add("IP6Address", "h6", "Address", "2001:db8::1");
		Node n6 = c.Add("IP6Address", "n6", "Address", "2001:db8::/64");

		// One member is tested as that address; a list tests each member.
		Node one = c.Add("IP4Group", "one", "Members", Members(host));
		// A group of one host answers as that host and also as a host list and a net list.
		Assert.Equal("110111001", Address(c, one));
		// A host together with a net makes only a net list. A host list needs every member,
		// followed through nested groups, to be a host.
		Assert.Equal("000001000", Address(c, c.Add("IP4Group", "many", "Members", Members(host, net))));
		// A plain range listed with a user-authenticated range gives IsRangeListUA but not
		// IsRangeList. A plain range group that itself has NoDefinedCredentials gives the same.
		Assert.Equal("000000010", Address(c, c.Add("IP4Group", "ranges", "Members", Members(range, uaRange))));
		Assert.Equal("000000010", Address(c, c.Add("IP4Group", "uagroup", "Members", Members(range), "NoDefinedCredentials", true)));
		Assert.Equal("000011000", Address(c, c.Add("IP4Group", "nested", "Members", Members(host, one))));
		Node hosts = c.Add("IP4Group", "hosts", "Members", Members(host, host));
		Node left = c.Add("IP4Group", "left", "Members", Members(hosts));
		Node right = c.Add("IP4Group", "right", "Members", Members(hosts));
		// left and right both reach hosts, and hosts repeats the same member. Meeting a node twice
		// in this way still counts as a host list, not as a loop.
		Assert.Equal("000011000", Address(c, c.Add("IP4Group", "shared", "Members", Members(left, right))));
		Assert.Equal("000001000", Address(c, c.Add("IP6Group", "g6", "Members", Members(h6, n6))));
		// An excluded member is no single member, but a list still tests it.
		Assert.Equal("000011000", Address(c, c.Add("IP4Group", "excl", "Members", Members("!", host))));
		Assert.Equal("000001000", Address(c, c.Add("IP4Group", "excl2", "Members", Members(host, "!", net))));

		// a starts empty so that b can refer to it. Setting a's members afterwards closes a loop,
		// and every condition on the loop answers false.
		Node a = c.Add("IP4Group", "a");
		Node b = c.Add("IP4Group", "b", "Members", Members(a));
		Assert.True(a.SetValue("Members", Members(host, b)));
		Assert.Equal("000000000", Address(c, a));
	}
}
