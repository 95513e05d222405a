/*
 * Tests the device-related class helpers of the gateway schema, each fact on its own fresh Config
 * so no helper state carries over. Each fact builds nodes with Config.Add, whose values are set
 * before attach. It then drives a helper by committing one edit through Config.Edit and reads the
 * effect back with GetValue. The asserts show that instance 0 and instance 1 of an Ethernet's
 * EthernetDevice value hold the devices of the two high-availability roles. The facts cover node
 * ID changes, classes refused under high availability, driver media locks, COM-port rules per
 * hardware model and the locked main routing table.
 */
using System;
using Albetro.NodeEngine;
using Xunit;

public class DeviceTests
{
	/// <summary>
	/// Reads one instance of the multi-instance EthernetDevice value in its Public version, so each
	/// role slot can be checked separately; an empty slot reads as null.
	/// </summary>
	static object Dev(Node eth, uint dwInstance)
	{
		return eth.GetValue("EthernetDevice", NodeVersion.Public, dwInstance);
	}

	[Fact]
	public void HighAvailabilityNodeIDMovesDevicesAndCopiesPCI()
	{
		Config cfg = new Config();
		// d1 carries PCI bus 2, port 3 and slot 4, which the later edit back to node ID 0 copies
		// onto lan as HAPCIBus, HAPCIPort and HAPCISlot.
		Node d1 = cfg.Add("EthernetDevice", "d1", "PCIBus", 2, "PCIPort", 3, "PCISlot", 4);
		Node d2 = cfg.Add("EthernetDevice", "d2");
		Node gone = cfg.Add("EthernetDevice", "gone");
		Node lan = cfg.Add("Ethernet", "lan", "EthernetDevice", d1);
		Node wan = cfg.Add("Ethernet", "wan");
		// wan's device sits only in instance 1, the slot that node ID 1 uses, so that edit has
		// nothing to move for wan.
		wan.SetValue("EthernetDevice", 1, d2);
		Node dmz = cfg.Add("Ethernet", "dmz", "EthernetDevice", gone);
		Error err = null;
		// gone is deleted while dmz still references it in instance 0, and the asserts show that
		// reference is left in place by the ID change.
		Assert.True(gone.Delete(ref err));
		Node addr = cfg.Add("IP4HAAddress", "ha_ip", "Address", "10.0.0.1");
		addr.SetValue("Address", 1, "10.0.0.2");
		Node ha = cfg.Add("HighAvailability", "HighAvailability");

		// Enabling with ID 1 moves lan's device from instance 0 to instance 1 and switches the
		// address instance, but copies no PCI values yet.
		Config.Edit(ha, "Enabled", true, "NodeID", 1);
		Assert.Same(d1, Dev(lan, 1));
		Assert.Null(Dev(lan, 0));
		Assert.Same(d1, lan.GetValue("EthernetDevice"));
		Assert.Equal("10.0.0.2", addr.GetValue("Address").ToString());
		Assert.Same(d2, Dev(wan, 1));
		Assert.Null(Dev(wan, 0));
		Assert.Same(gone, Dev(dmz, 0));
		Assert.Null(Dev(dmz, 1));
		Assert.Null(lan.GetValue("HAPCIBus"));

		// The helper remembers ID 1, so going back to 0 moves the devices back.
		Config.Edit(ha, "NodeID", 0);
		Assert.Same(d1, Dev(lan, 0));
		Assert.Null(Dev(lan, 1));
		Assert.Same(d2, Dev(wan, 0));
		Assert.Equal("10.0.0.1", addr.GetValue("Address").ToString());
		// The PCI values of d1 (2, 3, 4) arrive on lan only with the edit back to ID 0.
		Assert.Equal(2, lan.GetValue("HAPCIBus"));
		Assert.Equal(3, lan.GetValue("HAPCIPort"));
		Assert.Equal(4, lan.GetValue("HAPCISlot"));
	}

	[Fact]
	public void SameNodeIDFillsEmptyDevicesFromThePartnerRole()
	{
		Config cfg = new Config();
		// No renumbering, which would close every interface's edit.
		cfg.NS.LookupReferences = false;
		Node d1 = cfg.Add("EthernetDevice", "d1");
		Node d2 = cfg.Add("EthernetDevice", "d2");
		Node d3 = cfg.Add("EthernetDevice", "d3");
		Node lan = cfg.Add("Ethernet", "lan");
		// lan's device is only in instance 1, so role 0 is empty and gets filled from the partner.
		lan.SetValue("EthernetDevice", 1, d1);
		Node wan = cfg.Add("Ethernet", "wan", "EthernetDevice", d3);
		wan.SetValue("EthernetDevice", 1, d1);
		Node dmz = cfg.Add("Ethernet", "dmz");
		dmz.SetValue("EthernetDevice", 1, d1);
		// dmz is left in an open edit whose copy holds d2 in instance 1, while its committed value
		// still holds d1 there.
		dmz.BeginEdit();
		dmz.SetValue("EthernetDevice", 1, d2);
		Node ha = cfg.Add("HighAvailability", "HighAvailability");

		// HA off: the ID stays 0, so role 0 is filled.
		Config.Edit(ha, "NodeID", 1);
		Assert.Same(d1, Dev(lan, 0));
		Assert.Same(d1, Dev(lan, 1));
		Assert.False(lan.EditMode);
		// wan already had d3 in instance 0, so that slot is not overwritten.
		Assert.Same(d3, Dev(wan, 0));
		// An interface being edited gets the edit copy's partner, and stays in its edit.
		Assert.True(dmz.EditMode);
		// The High version is the edit copy: it now has d2 in instance 0, while the committed
		// instance 0 stays empty as long as dmz's edit is open.
		Assert.Same(d2, dmz.GetValue("EthernetDevice", NodeVersion.High, 0));
		Assert.Null(Dev(dmz, 0));
	}

	[Fact]
	public void HighAvailabilityRefusesSwitchRoutePPPoEAndDHCPClient()
	{
		Config cfg = new Config();
		Node sw = cfg.Add("SwitchRoute", "sw");
		Node pppoe = cfg.Add("PPPoETunnel", "pppoe");
		Node dhcp = cfg.Add("DHCPClient", "dhcp");
		Assert.True(cfg.Helper("SwitchRoute").Validate(sw));
		Assert.True(cfg.Helper("PPPoETunnel").Validate(pppoe));
		Assert.True(cfg.Helper("DHCPClient").Validate(dhcp));

		// Adding the node with Enabled true is enough for the three validators to see high
		// availability as on.
		Node ha = cfg.Add("HighAvailability", "HighAvailability", "Enabled", true);
		Assert.False(cfg.Helper("SwitchRoute").Validate(sw));
		Assert.Equal("Switch Route is not supported when high availability is enabled.", sw.ValidationError.Message);
		Assert.False(cfg.Helper("PPPoETunnel").Validate(pppoe));
		Assert.Equal("PPPoE Interface is not supported when high availability is enabled.", pppoe.ValidationError.Message);
		Assert.False(cfg.Helper("DHCPClient").Validate(dhcp));

		// Disabling the HighAvailability node lets the SwitchRoute and DHCPClient checks pass
		// again.
		ha.Disable();
		Assert.True(cfg.Helper("SwitchRoute").Validate(sw));
		Assert.True(cfg.Helper("DHCPClient").Validate(dhcp));
	}

	[Fact]
	public void EthernetDeviceDriverLocksMediaAndGivesPCIToEthernets()
	{
		Config cfg = new Config();
		Node ha = cfg.Add("HighAvailability", "HighAvailability", "Enabled", true);
		Node dev = cfg.Add("EthernetDevice", "d1");
		Node lan = cfg.Add("Ethernet", "lan", "EthernetDevice", dev);

		// With the IXP4NPEEthernetDriver, the Media and Duplex values set in the same edit end up
		// as Auto, and later sets are refused. PCIBus 5 is copied onto lan because the node ID is
		// still 0.
		Config.Edit(dev, "EthernetDriver", "IXP4NPEEthernetDriver", "Media", "100Full", "Duplex", "Full", "PCIBus", 5);
		Assert.Equal("Auto", dev.GetValue("Media"));
		Assert.Equal("Auto", dev.GetValue("Duplex"));
		Assert.False(dev.SetValue("Media", "10Half"));
		Assert.False(dev.SetValue("Duplex", "Half"));
		Assert.Equal(5, lan.GetValue("HAPCIBus"));

		// Another driver lifts the Media and Duplex lock.
		Config.Edit(dev, "EthernetDriver", "E1000EthernetDriver");
		Assert.True(dev.SetValue("Media", "10Half"));
		Assert.True(dev.SetValue("Duplex", "Half"));
		// With no driver set, the edit still goes through.
		Config.Edit(dev, "EthernetDriver", null);

		// Only node 0 copies the PCI values.
		Config.Edit(ha, "NodeID", 1);
		Config.Edit(dev, "PCIBus", 7);
		// The ID is now 1, so the change to bus 7 is not copied and lan keeps 5.
		Assert.Equal(5, lan.GetValue("HAPCIBus"));
	}

	[Fact]
	public void COMPortsAreFixedUnlessSoftware()
	{
		Config cfg = new Config();
		// Under the SOFTWARE model, a COM port can be edited and deleted, and an edit sets its
		// Serialize mode to Always.
		cfg.NS.HardwareModel = "SOFTWARE";
		Node com1 = cfg.Add("COMPortDevice", "com1");
		Config.Edit(com1, "Port", "COM2");
		Assert.Equal(SerializeMode.Always, com1.Serialize);
		Assert.True(com1.SetValue("Port", "COM3"));
		Node com2 = cfg.Add("COMPortDevice", "com2");
		Error err = null;
		Assert.True(com2.Delete(ref err));

		// Under RSG-400, adding or deleting a COM port fails with a message in err.
		cfg.NS.HardwareModel = "RSG-400";
		Assert.False(cfg.NS.Root.AttachChild(Node.NewNode("com3", cfg.NS.FindClass("COMPortDevice")), ref err));
		Assert.Equal("Cannot add new COM-Port devices.", err.Message);
		Assert.False(com1.Delete(ref err));
		Assert.Equal("Cannot delete COM-Port devices.", err.Message);
		// With Error.Ignore passed in, the refusals still return false but err stays Error.Ignore
		// instead of getting a message.
		err = Error.Ignore;
		Assert.False(cfg.NS.Root.AttachChild(Node.NewNode("com3", cfg.NS.FindClass("COMPortDevice")), ref err));
		Assert.False(com1.Delete(ref err));
		Assert.Same(Error.Ignore, err);

		// Under RSG-400, once Port is COM1 a further Port change is refused.
		Config.Edit(com1, "Port", "COM1");
		Assert.False(com1.SetValue("Port", "COM4"));
	}

	[Fact]
	public void MainRoutingTableLocksAllButRouteBalancing()
	{
		Config cfg = new Config();
		Node main = cfg.Add("RoutingTable", "main");
		Node other = cfg.Add("RoutingTable", "vr1");
		Config.Edit(main, "Comments", "x");
		Config.Edit(other, "Comments", "x");

		// Committed Comments edits went through on both tables, but once main is in an open edit,
		// Comments and Name are refused and only RouteBalancing may change; vr1 stays editable.
		main.BeginEdit();
		Assert.False(main.SetValue("Comments", "y"));
		Assert.False(main.SetValue("Name", "main2"));
		Assert.True(main.SetValue("RouteBalancing", "On"));
		main.EndEdit();
		Assert.True(other.SetValue("Comments", "y"));
	}
}
