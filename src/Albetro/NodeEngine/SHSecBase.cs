// The code follows the class helper architecture.  A class helper takes
// a specific node and emulates operations on this node.  For example,
// if a class helper wants to override the GetDynamicValue of some node,
// it writes:
// 	public override object GetDynamicValue(NodeProperty np)
//	{	
//     ... do stuff ...
//     return novel_value;   // return the dynamic value it computed
//  }

// When the ConfigEd asks for a dynamic value, the GetDynamicValue
// method of this class-helper object will be called instead

// To that end, the schema helper (this class) should create the class
// helper objects whenever the user request it




using System;
using System.Runtime.InteropServices;
using System.Collections;


namespace Albetro.NodeEngine
{
	public class SHSecBase : SHCommon
	{
		/**
		 * Validates and evaluates the methods IsHost, IsNet etc.
		 *
		 **/
		object PrivateConditionParserFunctionCall(
			string				strFuncName,
			NodeClass			ncValidate,
			Node					node,
			System.Collections.ArrayList collArgs,
			[MarshalAs(UnmanagedType.U1)] bool					bValidateOnly,
			ref Error			err
			)
		{
			AddressNodeType type;

			if (string.Compare(strFuncName, "IsUA", true) == 0)
				type = AddressNodeType.UserAuth;
			else if (string.Compare(strFuncName, "IsHost", true) == 0)
				type = AddressNodeType.Host;
			else if (string.Compare(strFuncName, "IsDNS", true) == 0)
				type = AddressNodeType.DNS;
			else if (string.Compare(strFuncName, "IsRange", true) == 0)
				type = AddressNodeType.Range;
			else if (string.Compare(strFuncName, "IsNet", true) == 0)
				type = AddressNodeType.Net;
			else if (string.Compare(strFuncName, "IsHostList", true) == 0)
				type = AddressNodeType.IP4List;
			else if (string.Compare(strFuncName, "IsRangeList", true) == 0)
				type = AddressNodeType.RangeList;
			else if (string.Compare(strFuncName, "IsRangeListUA", true) == 0)
				type = AddressNodeType.RangeList | AddressNodeType.UserAuth;
			else if (string.Compare(strFuncName, "IsNetList", true) == 0)
				type = AddressNodeType.NetList;
			else
				return null;

			/* Check number of arguments */
			if (collArgs.Count != 0)
			{
				err = Err.WrongNumberOfParameters(strFuncName, 0);
				return null;
			}

			if (bValidateOnly)
			{
				// Reports a type error only when the class is known and is not an Address.
				if (ncValidate != null && ncValidate.IsClass("Address") == false)
				{
					err = Err.BadParameterType(strFuncName, 1, "Address");
					return null;	// Error only should be returned when the node is known
				}
				else
				{
					// Validation only requested, return assumed value
					return true;
				}
			}

			return SHSecBase.TestAddressType(node, type);
		}

		public override object ConditionParserFunctionCall(
			string strFuncName,
			NodeSet ns, NodeClass nc, Node node, ArrayList collArgs,
			[MarshalAs(UnmanagedType.U1)] bool bValidateOnly,
			ref Error err
			)
		{
			object res;

			/* First check for "special functions" */
			res = PrivateConditionParserFunctionCall(strFuncName, nc, node,
				collArgs, bValidateOnly, ref err);
			// A null result means either an error (err is set) or a name not handled here.
			if (res == null)
			{
				if (err != null)
					return null;	/* Error */
			}
			else
				return res;	/* Function has been properly evaluated */

			/* Function is defined in parent */
			return base.ConditionParserFunctionCall(strFuncName, ns, nc, node,
				collArgs, bValidateOnly, ref err);
		}

		private NodeClass m_ncIP4;
		private NodeClass m_ncIP4Address;
		private NodeClass m_ncSettings;

		public override void Init(Schema schema)
		{
			// Schema classes are looked up once at Init and cached for later use.
			m_ncIP4 = schema.FindClassIgnoreCondition("IP4", true);
			m_ncIP4Address = schema.FindClassIgnoreCondition("IP4Address", true);
			m_ncSettings = schema.FindClassIgnoreCondition("Settings", true);
		}


		// Return a class helper for a given class
		public override NodeClassHelper GetHelper(NodeClass nc)
		{
			if (NCH_ID.AppliesTo(nc)) return new NCH_ID();
			if (NCH_IKEAlgorithms.AppliesTo(nc)) return new NCH_IKEAlgorithms();
			if (NCH_IPsecAlgorithms.AppliesTo(nc)) return new NCH_IPsecAlgorithms();
			if (NCH_IP4HAAddress.AppliesTo(nc)) return new NCH_IP4HAAddress();
			if (NCH_IP4Address.AppliesTo(nc)) return new NCH_IP4Address();
			if (NCH_LDAPServer.AppliesTo(nc)) return new NCH_LDAPServer();
			if (NCH_Banners.AppliesTo(nc)) return new NCH_Banners();
			if (NCH_LogReceiverSMTP.AppliesTo(nc)) return new NCH_LogReceiverSMTP();
			if (NCH_SSHClientKey.AppliesTo(nc)) return new NCH_SSHClientKey();
			if (NCH_User.AppliesTo(nc)) return new NCH_User();

			return null;
		}

		public override string Name { get { return "SecBase"; } }
		public override string Version { get { return "11.10.01.06-31274"; } }
	}

}
