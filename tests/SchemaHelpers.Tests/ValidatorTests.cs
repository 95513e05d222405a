/*
 * Tests the validators and defaults of the gateway class helpers. It covers password strength,
 * Validate methods that put their message on one property's LastError, and the IPRule SAT port
 * check. It also covers default values, the run-time reference count of IP4Address, and helpers
 * that pass with default values. LastError reads a property's message back, or null when there is
 * none. Each fact builds its own Config.
 */
using System;
using System.Collections;
using Albetro.NodeEngine;
using Xunit;

public class ValidatorTests
{
	private static string LastError(Node node, string strProperty)
	{
		Error err = node.GetProperty(strProperty).LastError;
		return err == null ? null : err.Message;
	}

	[Fact]
	public void PasswordStrengthAndUserValidate()
	{
		// "Ab1!xyz" has seven characters, one short of the eight the user message asks for.
		Assert.Equal(PasswordErrorType.TooShort, SHCommon.isStrongPassword("Ab1!xyz", "bob"));
		// "xxdmin1A!" holds "dmin" from admin and fails, while the uppercase "DMIN" passes, so the
		// name match depends on case here.
		Assert.Equal(PasswordErrorType.ContainsUserName, SHCommon.isStrongPassword("xxdmin1A!", "admin"));
		Assert.Equal(PasswordErrorType.Ok, SHCommon.isStrongPassword("xxDMIN1A!", "admin"));
		// "abcdefg1" has only lowercase letters and digits, two categories; one uppercase letter
		// or symbol makes three.
		Assert.Equal(PasswordErrorType.NotRequiredCategories, SHCommon.isStrongPassword("abcdefg1", "bob"));
		Assert.Equal(PasswordErrorType.Ok, SHCommon.isStrongPassword("abcdefG1", "bob"));
		Assert.Equal(PasswordErrorType.Ok, SHCommon.isStrongPassword("abcdef1!", "bob"));
		Assert.Equal(String.Empty, SHCommon.GetPasswordErrorString(PasswordErrorType.Ok));
		Assert.StartsWith("Password must contain characters from three out of these four categories",
			SHCommon.GetPasswordErrorString(PasswordErrorType.NotRequiredCategories));

		Config c = new Config();
		NodeClassHelper helper = c.Helper("User");
		Node user = c.Add("User", "admin");
		// A new user with no password fails on the length rule first.
		Assert.False(helper.Validate(user));
		Assert.Equal("Password must be at least 8 characters in length.", LastError(user, "Password"));
		// "Secret-admin1" contains the user name admin, so the name rule fails next.
		Config.Edit(user, "Password", "Secret-admin1");
		Assert.False(helper.Validate(user));
		Assert.Equal("Password must not contain significant portions of the user name.", LastError(user, "Password"));
		Config.Edit(user, "Password", "Secret-42");
		Assert.True(helper.Validate(user));
		Assert.Null(LastError(user, "Password"));
	}

	[Fact]
	public void ValidatorsPutTheirErrorOnTheProperty()
	{
		Config c = new Config();
		// Type E-Mail with no address fails on EMailAddress, while a lowercase e-mail type below
		// passes without any address.
		Node id = c.Add("ID", "id", "Type", "E-Mail");
		Assert.False(c.Helper("ID").Validate(id));
		Assert.Equal("No E-Mail address specified", LastError(id, "EMailAddress"));
		Config.Edit(id, "EMailAddress", "a@example.com");
		Assert.True(c.Helper("ID").Validate(id));
		Assert.True(c.Helper("ID").Validate(c.Add("ID", "id2", "Type", "e-mail")));

		Node ifGroup = c.Add("InterfaceGroup", "ifg");
		// An entry with an IPv6 IP bound to an interface group fails on Interface as ND; with an
		// IPv4 IP the same check says ARP.
		Node arp = c.Add("ARPND", "arp", "Interface", ifGroup, "IP", c.Add("IP6Address", "h6", "Address", "2001:db8::1"));
		Assert.False(c.Helper("ARPND").Validate(arp));
		Assert.Equal("Static ND entries cannot be bound to an interface group.", LastError(arp, "Interface"));
		Config.Edit(arp, "IP", c.Add("IP4Address", "h4", "Address", "10.0.0.1"));
		Assert.False(c.Helper("ARPND").Validate(arp));
		Assert.Equal("Static ARP entries cannot be bound to an interface group.", LastError(arp, "Interface"));
		// Publish mode accepts the group, and Static mode passes once the interface is an
		// Ethernet.
		Config.Edit(arp, "Mode", "Publish");
		Assert.True(c.Helper("ARPND").Validate(arp));
		Config.Edit(arp, "Mode", "Static", "Interface", c.Add("Ethernet", "lan"));
		Assert.True(c.Helper("ARPND").Validate(arp));

		// With RADIUS, an AuditGroups value of one space counts as empty, and the same message
		// lands on both group properties.
		Node mgmt = c.Add("RemoteMgmtSSH", "ssh", "AuthSource", "radius", "AuditGroups", " ");
		Assert.False(c.Helper("RemoteMgmtSSH").Validate(mgmt));
		Assert.Equal("Admin groups and audit groups cannot both be empty when RADIUS authentication is used.", LastError(mgmt, "AdminGroups"));
		Assert.Equal(LastError(mgmt, "AdminGroups"), LastError(mgmt, "AuditGroups"));
		Config.Edit(mgmt, "AuditGroups", "auditors");
		Assert.True(c.Helper("RemoteMgmtSSH").Validate(mgmt));
		// With Local as the source, empty groups pass.
		Config.Edit(mgmt, "AuditGroups", null, "AuthSource", "Local");
		Assert.True(c.Helper("RemoteMgmtSSH").Validate(mgmt));

		Assert.True(c.Helper("DHCPv6Server").Validate(c.Add("DHCPv6Server", "dhcp6")));
		Assert.True(c.Helper("SSHClientKey").Validate(c.Add("SSHClientKey", "key")));
	}

	[Fact]
	public void IPRulePortTranslationNeedsOneTCPUDPPort()
	{
		Config c = new Config();
		NodeClassHelper helper = c.Helper("IPRule");
		Node tcp = c.Add("ServiceTCPUDP", "tcp", "Protocol", "TCP", "DestinationPorts", "80");
		// SAT with a translate-to port but no service fails, yet sets no property error.
		Node rule = c.Add("IPRule", "sat", "Action", "SAT", "SATTranslateToPort", 8080);
		Assert.False(helper.Validate(rule));
		Assert.False(rule.HasErrors());
		Config.Edit(rule, "Service", c.Add("ServiceICMP", "ping"));
		Assert.False(helper.Validate(rule));
		Assert.Equal("SAT port translation needs a TCP/UDP service.", LastError(rule, "Service"));
		Config.Edit(rule, "Service", tcp);
		Assert.True(helper.Validate(rule));
		// A comma list of source ports fails on SATTranslateToPort; a range 1024-2048 is accepted,
		// but then a destination port list fails.
		Config.Edit(tcp, "SourcePorts", "1024,2048");
		Assert.False(helper.Validate(rule));
		Assert.Equal("SAT port translation needs a service with a single source port, not a list.", LastError(rule, "SATTranslateToPort"));
		Config.Edit(tcp, "SourcePorts", "1024-2048", "DestinationPorts", "80,443");
		Assert.False(helper.Validate(rule));
		Assert.Equal("SAT port translation needs a service with a single destination port, not a list.", LastError(rule, "SATTranslateToPort"));

		// Only SAT rules that translate the port are checked.
		Assert.True(helper.Validate(c.Add("IPRule", "sat2", "Action", "SAT", "Service", tcp)));
		Assert.True(helper.Validate(c.Add("IPRule", "allow", "SATTranslateToPort", 8080)));
		Assert.True(helper.Validate(c.Add("IPRule", "none", "Action", null, "Service", tcp)));
	}

	[Fact]
	public void DefaultsOfLogReceiverAndBanners()
	{
		Config c = new Config();
		Node smtp = c.Add("LogReceiverSMTP", "mail");
		Assert.Equal("Log event from Albetro Security Gateway", smtp.GetValue("Subject"));

		// Nodes made without a name and never attached still read the default banner pages.
		Node auth = Node.NewNode(c.NS.FindClass("HTTPAuthBanners"));
		Node alg = Node.NewNode(c.NS.FindClass("HTTPALGBanners"));
		Assert.Null(auth.Name);
		Assert.Null(alg.Name);
		Assert.Contains("<title>Log in</title>", (string)auth.GetValue("LoginPage"));
		Assert.Contains("<title>Login failed</title>", (string)auth.GetValue("LoginFailurePage"));
		Assert.Contains("<title>Restricted site</title>", (string)alg.GetValue("RestrictedSitePage"));
		Assert.Contains("<title>Compression forbidden</title>", (string)alg.GetValue("CompressionForbiddenPage"));
		// The HTTPALGBanners helper answers "(not found)" for a property of another class.
		Assert.Equal("(not found)", c.Helper("HTTPALGBanners").GetDefaultValue(c.NS.FindClass("LogReceiverSMTP").GetProperty("Subject")));
	}

	[Fact]
	public void IP4AddressCountsReferencesFilledAtRunTime()
	{
		Config c = new Config();
		NodeClassHelper helper = c.Helper("IP4Address");
		Node ip = c.Add("IP4Address", "ip", "Address", "10.0.0.1");
		// A plain address has no dynamic value, read as DBNull, and no references filled at run
		// time.
		Assert.Equal(DBNull.Value, helper.GetDynamicValue(ip.GetProperty("Address")));
		Assert.Equal(0, helper.CheckDynamic(ip, null));

		// A static Ethernet and a DHCP VLAN add nothing to the count.
		c.Add("Ethernet", "dmz", "IP", ip);
		c.Add("VLAN", "vlan", "IP", ip, "DHCPEnabled", true);
		Assert.Equal(0, helper.CheckDynamic(ip, null));
		// The DHCP Ethernet wan references ip three times and counts twice; the list below holds
		// it twice.
		Node eth = c.Add("Ethernet", "wan", "IP", ip, "DefaultGateway", ip, "IPv6IP", ip, "DHCPEnabled", true);
		Assert.Equal(2, helper.CheckDynamic(ip, null));
		Node l2tp = c.Add("L2TPClient", "l2tp", "DNS1", ip, "Network", ip);
		Node pppoe = c.Add("PPPoETunnel", "pppoe", "DNS2", ip);
		Node net = c.Add("IP4Address", "net", "Address", "10.0.0.0/24");
		c.Add("Ethernet", "lan", "Network", net, "Broadcast", net, "DHCPDNS1", net, "DHCPDNS2", net, "DHCPEnabled", true);
		c.Add("Route", "r", "Network", ip, "Interface", eth);
		// The L2TP client and PPPoE tunnel add one each, making 4, while the Route adds none; net
		// also counts 4, from lan's four references.
		Assert.Equal(4, helper.CheckDynamic(ip, null));
		Assert.Equal(4, helper.CheckDynamic(net, null));

		ArrayList aRef = new ArrayList { "earlier" };
		// A given list is appended to, and the count includes its earlier entry: 1 + 4 = 5.
		Assert.Equal(5, helper.CheckDynamic(ip, aRef));
		Assert.Equal(new object[] { "earlier", eth, eth, l2tp, pppoe }, aRef.ToArray());

		// An Ethernet whose DHCP setting cannot be read stops the count.
		c.Add("Ethernet", "odd", "IP", ip, "DHCPEnabled", null);
		// With this Ethernet added, the count for ip drops back to 0.
		Assert.Equal(0, helper.CheckDynamic(ip, null));
	}

	[Fact]
	public void SelectOnlyHelpersKeepTheDefaults()
	{
		Config c = new Config();
		// Each of these classes passes Validate after a rename and is deleted with no error set.
		foreach (string strClass in new string[] { "IKEAlgorithms", "IPsecAlgorithms", "LDAPServer", "LDAPDatabase",
			"RemoteMgmtSettings", "DateTime", "UserAuthRule", "IPsecTunnel", "L2TPClient", "Interface", "Device" })
		{
			Node node = c.Add(strClass, "x");
			Config.Edit(node, "Name", strClass);
			Error err = null;
			Assert.True(c.Helper(strClass).Validate(node), strClass);
			Assert.True(node.Delete(ref err) && err == null && node.IsDeleted, strClass);
		}
	}
}
