/*
 * Provides the gateway schema's helper. Init looks through the schema's included schemas for the
 * first one named SecBase, compared case-insensitively, and keeps that schema's helper.
 * GetImageResourceName passes its calls to that helper, so images resolve only after Init has
 * found SecBase. GetHelper picks a node-class helper by asking each helper's AppliesTo in a fixed
 * order. ConditionParserFunctionCall passes every call straight to the base class.
 */
using System;
using System.Collections;

namespace Albetro.NodeEngine
{
	public class SHSecGate : SHCommon
	{
		/// <summary>
		/// Helper of the included SecBase schema. It is null until Init finds SecBase, and stays
		/// null when no such schema is included.
		/// </summary>
		private SchemaHelper m_shSecBase;

		public SHSecGate()
		{
			m_shSecBase = null;
		}

		public override void Init(Schema schema)
		{
			ArrayList includes = schema.Includes;
			if (includes != null)
			{
				int iCount = includes.Count;
				for (int i = 0; i < iCount; i++)
				{
					Schema s = includes[i] as Schema;
					// Null and non-schema entries are skipped.
					if (s == null)
					{
						continue;
					}

					if (String.Compare(s.Name, "SecBase", true) == 0)
					{
						m_shSecBase = s.Helper;
						// Stopping here means the first matching include wins if several are named
						// SecBase.
						break;
					}
				}
			}
		}

		public override string Name
		{
			get
			{
				return "SecurityGateway";
			}
		}

		public override string Version
		{
			get
			{
				return "11.10.01.06-31274";
			}
		}

		public override Object ConditionParserFunctionCall(
			string strFuncName,
			NodeSet ns,
			NodeClass nc,
			Node node,
			ArrayList collArgs,
			bool bValidateOnly,
			ref Error err
			)
		{
			// No functions are handled here, so every name goes to SHCommon's parser unchanged.
			return base.ConditionParserFunctionCall(
				strFuncName, ns, nc, node, collArgs, bValidateOnly, ref err);
		}

		public override NodeClassHelper GetHelper(NodeClass nc)
		{
			// The first helper whose AppliesTo accepts the class wins, so order decides ties. Each
			// call creates a new instance, so fields held by a helper are not shared between the
			// instances returned.
			if (NCH_RemoteMgmnt.AppliesTo(nc)) {
				return new NCH_RemoteMgmnt();
			} else if (NCH_RoutingTable.AppliesTo(nc)) {
				return new NCH_RoutingTable();
			} else if (NCH_DateTime.AppliesTo(nc)) {
				return new NCH_DateTime();
			} else if (NCH_IPRule.AppliesTo(nc)) {
				return new NCH_IPRule();
			} else if (NCH_HighAvailability.AppliesTo(nc)) {
				return new NCH_HighAvailability();
			} else if (NCH_ARP.AppliesTo(nc)) {
				return new NCH_ARP();
			} else if (NCH_UserAuthRule.AppliesTo(nc)) {
				return new NCH_UserAuthRule();
			} else if (NCH_EthernetDevice.AppliesTo(nc)) {
				return new NCH_EthernetDevice();
			} else if (NCH_SwitchRoute.AppliesTo(nc)) {
				return new NCH_SwitchRoute();
			} else if (NCH_DHCPv6Server.AppliesTo(nc)) {
				return new NCH_DHCPv6Server();
			} else if (NCH_PPPoETunnel.AppliesTo(nc)) {
				return new NCH_PPPoETunnel();
			} else if (NCH_Ethernet.AppliesTo(nc)) {
				return new NCH_Ethernet();
			} else if (NCH_VLAN.AppliesTo(nc)) {
				return new NCH_VLAN();
			} else if (NCH_IPsecTunnel.AppliesTo(nc)) {
				return new NCH_IPsecTunnel();
			} else if (NCH_GRETunnel.AppliesTo(nc)) {
				return new NCH_GRETunnel();
			} else if (NCH_IP6in4Tunnel.AppliesTo(nc)) {
				return new NCH_IP6in4Tunnel();
			} else if (NCH_LoopbackInterface.AppliesTo(nc)) {
				return new NCH_LoopbackInterface();
			} else if (NCH_L2TPClient.AppliesTo(nc)) {
				return new NCH_L2TPClient();
			} else if (NCH_COMPortDevice.AppliesTo(nc)) {
				return new NCH_COMPortDevice();
			} else if (NCH_LDAPDatabase.AppliesTo(nc)) {
				return new NCH_LDAPDatabase();
			} else if (NCH_MiscIntefaces.AppliesTo(nc)) {
				return new NCH_MiscIntefaces();
			} else if (NCH_MgmtAuth.AppliesTo(nc)) {
				return new NCH_MgmtAuth();
			} else if (NCH_DHCPClient.AppliesTo(nc)) {
				return new NCH_DHCPClient();
			} else if (NCH_Interface.AppliesTo(nc)) {
				return new NCH_Interface();
			} else if (NCH_Device.AppliesTo(nc)) {
				return new NCH_Device();
			}
			// Null is returned when no listed helper accepts the class.
			return null;
		}

		public override string GetImageResourceName(NodeClass nc, Node node, string strPrefix, string strSuffix)
		{
			SchemaHelper sh = m_shSecBase;
			// Without a SecBase helper from Init, every image lookup yields an empty name.
			if (sh == null)
				return String.Empty;

			return sh.GetImageResourceName(nc, node, strPrefix, strSuffix);
		}
	}
}
