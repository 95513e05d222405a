/*
 * Evaluates the named functions used in schema condition expressions, and holds static helpers for
 * address-type tests, service options, password strength and high-availability settings.
 * ConditionParserFunctionCall picks a branch by function name, ignoring case, and checks the
 * argument count and types. In validate-only mode it then returns early without reading the node
 * set or node; otherwise it reads the node set, the node class or the node to compute the result.
 * An error comes back as null with err set, while an unhandled name comes back as null with err
 * left alone, which lets SHSecBase try its own names first and fall back here. The HA class reads
 * the HighAvailability node, and NCH_IP4HAAddress uses its node ID as the instance to use.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Net.Sockets;

namespace Albetro.NodeEngine
{
	/// <summary>
	/// Abstract base whose Name and Version both return null; SHSecBase overrides both.
	/// </summary>
	public abstract class SHCommon : SchemaHelper
	{
		/// <summary>
		/// Returns a boxed bool or string for a recognised function, or null. Because names are
		/// compared ignoring case, "supports" reaches the same branch as "Supports". When
		/// evaluating, each branch dereferences the ns, nc or node it needs, so callers must supply
		/// those for the function they call.
		/// </summary>
		public override System.Object ConditionParserFunctionCall(
		  string strFuncName,
		  NodeSet ns, NodeClass nc, Node node, ArrayList collArgs,
		  [MarshalAs(UnmanagedType.U1)] bool bValidateOnly,
		  ref Error err
		)
		{
			// Special case needed since it is used when validating selections
			if (!bValidateOnly && ns == null && string.Compare(strFuncName, "ServiceType", true) == 0)
				return true;

			System.Object oRes;
			NodeClass ncBase;
			string strProto;

			if (string.Compare(strFuncName, "Supports", true) == 0)
			{
				// Argument checks run in both modes, so a wrong call is already reported during
				// validation.
				if (collArgs.Count != 1)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 1);
					return null;
				}

				string strMod = Module1.AsString(collArgs[0]);
				if (strMod == null)
				{
					err = Err.BadParameterType(strFuncName, 1, "String");
					return null;
				}
				// Validate-only mode stops before ns is read, so a null node set is acceptable
				// while validating.
				if (bValidateOnly)
					return true;

				// Evaluation asks the node set whether the named module is present.
				return ns.ContainsModule(strMod);
			}

			if (string.Compare(strFuncName, "GetOEM", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return String.Empty;

				return GetOEM(ns);
			}

			if (string.Compare(strFuncName, "GetPlatform", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return String.Empty;

				return GetPlatform(ns);
			}

			if (string.Compare(strFuncName, "Model", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return string.Empty;

				string strModel = ns.LicenseModel;
				// A missing license model becomes the text Unknown, which keeps null reserved for
				// errors and unhandled names.
				if (strModel == null)
					return "Unknown";

				return strModel;
			}

			if (string.Compare(strFuncName, "HardwareModel", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return string.Empty;

				string strModel = ns.HardwareModel;
				// Same rule as Model: a null hardware model is reported as Unknown.
				if (strModel == null)
					return "Unknown";

				return strModel;
			}

			if (string.Compare(strFuncName, "MinLength", true) == 0)
			{
				if (collArgs.Count != 1)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 1);
					return null;
				}

				System.ValueType vtParamsBits = Module1.AsInt32(collArgs[0]);

				if (vtParamsBits == null)
				{
					err = Err.BadParameterType(strFuncName, 1, "Int32");
					return null;
				}

				int iMinLen = (Int32)vtParamsBits;
				// The argument is a length in bits and must be a whole number of bytes: 128 passes
				// and becomes 16 bytes, while 100 is rejected with the same bad-type error as a
				// non-integer.
				if (iMinLen % 8 != 0)
				{
					err = Err.BadParameterType(strFuncName, 1, "Int32");
					return null;
				}
				iMinLen /= 8; // bits vs. bytes

				if (bValidateOnly)
					return true;

				// Only PSK nodes are measured; any other class, and a PSK with no Type value,
				// satisfies the condition.
				if (nc.Name.Equals("PSK"))
				{
					string strType = Module1.AsString(node.GetValue("Type"));

					if (!Module1.IsNullValue(strType))
					{
						if (strType.Equals("ASCII"))
						{
							if (Module1.AsString(node.GetValue("PSKAscii")).Length >= iMinLen)
								return true;
						}
						else if (strType.Equals("HEX"))
						{
							// Hex keys take two characters per byte, so a 128-bit minimum needs 16
							// << 1 = 32 hex characters. A Type other than ASCII or HEX falls
							// through to false.
							if (Module1.AsString(node.GetValue("PSKHex")).Length >= iMinLen << 1)
								return true;
						}

						return false;
					}
				}

				return true;
			}

			if (string.Compare(strFuncName, "MaxLength", true) == 0)
			{
				if (collArgs.Count != 1)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 1);
					return null;
				}

				System.ValueType vtParamsBits = Module1.AsInt32(collArgs[0]);

				if (vtParamsBits == null)
				{
					err = Err.BadParameterType(strFuncName, 1, "Int32");
					return null;
				}

				int iMaxLen = (Int32)vtParamsBits;
				if (iMaxLen % 8 != 0)
				{
					err = Err.BadParameterType(strFuncName, 1, "Int32");
					return null;
				}
				iMaxLen /= 8; // bits vs. bytes

				if (bValidateOnly)
					return true;

				// Mirrors MinLength with an upper bound: with 256 bits, an ASCII key may have at
				// most 32 characters and a hex key at most 64.
				if (nc.Name.Equals("PSK"))
				{
					string strType = Module1.AsString(node.GetValue("Type"));

					if (!Module1.IsNullValue(strType))
					{
						if (strType.Equals("ASCII"))
						{
							if (Module1.AsString(node.GetValue("PSKAscii")).Length <= iMaxLen)
								return true;
						}
						else if (strType.Equals("HEX"))
						{
							if (Module1.AsString(node.GetValue("PSKHex")).Length <= iMaxLen << 1)
								return true;
						}

						return false;
					}
				}

				return true;
			}

			if (string.Compare(strFuncName, "ServiceType", true) == 0)
			{
				if (collArgs.Count != 1)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 1);
					return null;
				}

				// Validation accepts any single argument; whether it is a string is checked only
				// when evaluating.
				if (bValidateOnly)
					return true;

				strProto = Module1.AsString(collArgs[0]);
				if (strProto == null)
				{
					err = Err.BadParameterType(strFuncName, 1, "String");
					return null;
				}

				// Each lookup that comes back empty (no node, no Service value, no node set, no
				// matching service) counts as compatible and returns true.
				if (Module1.IsNullValue(node))
					return true;

				oRes = node.GetValue("Service");

				if (Module1.IsNullValue(oRes))
					return true;

				if (oRes != null)
				{
					// The Service value is either a path string, resolved under Service in the
					// node set, or a node reference that is used directly.
					if (typeof(string).IsInstanceOfType(oRes) || oRes.GetType().IsSubclassOf(typeof(string)))
					{
						if (Module1.IsNullValue(ns))
							return true;

						Node nodeSrvClass = ns.FindNodeByPath("Service", oRes.ToString());

						if (Module1.IsNullValue(nodeSrvClass))
							return true;

						return IsOptionAvailableForService(nodeSrvClass, strProto);
					}
					else if (typeof(Node).IsInstanceOfType(oRes) || oRes.GetType().IsSubclassOf(typeof(Node)))
					{
						Node nodeService = Module1.AsNode(oRes);

						if (Module1.IsNullValue(nodeService))
							return true;

						return IsOptionAvailableForService(nodeService, strProto);
					}
				}

				// Unknown type, perhaps user-defined service or something, assume it's compatible
				return true;
			}

			if (string.Compare(strFuncName, "ProxyARPAllowed", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				// The node's own class is tested: it must derive from InterfaceBase and be one of
				// the listed interface kinds.
				ncBase = node.Class;

				if (!ncBase.IsClass("InterfaceBase"))
					return false;

				if (string.Compare(ncBase.Name, "Ethernet", true) == 0
				  || string.Compare(ncBase.Name, "VLAN", true) == 0
				  || string.Compare(ncBase.Name, "InterfaceGroup", true) == 0
				  || string.Compare(ncBase.Name, "LinkAggregation", true) == 0
				)
					return true;

				return false;
			}

			if (string.Compare(strFuncName, "IPv6OnlyIf", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				ncBase = node.Class;

				if (!ncBase.IsClass("InterfaceBase"))
					return false;

				// Among InterfaceBase classes, only IP6in4Tunnel satisfies this.
				return string.Compare(ncBase.Name, "IP6in4Tunnel", true) == 0;
			}

			if (string.Compare(strFuncName, "DHCPAllowed", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				ncBase = node.Class;

				if (!ncBase.IsClass("InterfaceBase"))
					return false;

				// Every InterfaceBase class except PPPoETunnel and L2TPClient allows DHCP.
				if (string.Compare(ncBase.Name, "PPPoETunnel", true) == 0
				  || string.Compare(ncBase.Name, "L2TPClient", true) == 0)
					return false;

				return true;
			}

			if (string.Compare(strFuncName, "ARPAllowed", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				// Unlike the neighbouring checks, ARPAllowed and NDAllowed match class names
				// without first requiring InterfaceBase.
				ncBase = node.Class;

				if (string.Compare(ncBase.Name, "Ethernet", true) == 0
				  || string.Compare(ncBase.Name, "LinkAggregation", true) == 0
				  || string.Compare(ncBase.Name, "VLAN", true) == 0
				  || string.Compare(ncBase.Name, "InterfaceGroup", true) == 0
				  || string.Compare(ncBase.Name, "LoopbackInterface", true) == 0
				  || string.Compare(ncBase.Name, "GRETunnel", true) == 0
				)
					return true;

				return false;
			}

			if (string.Compare(strFuncName, "NDAllowed", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				ncBase = node.Class;

				if (string.Compare(ncBase.Name, "Ethernet", true) == 0
				  || string.Compare(ncBase.Name, "LinkAggregation", true) == 0
				  || string.Compare(ncBase.Name, "VLAN", true) == 0
				  || string.Compare(ncBase.Name, "InterfaceGroup", true) == 0
				  || string.Compare(ncBase.Name, "LoopbackInterface", true) == 0
				  || string.Compare(ncBase.Name, "IP6in4Tunnel", true) == 0
				)
					return true;

				return false;
			}

			if (string.Compare(strFuncName, "L2TPServerInterface", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				ncBase = node.Class;

				if (!ncBase.IsClass("InterfaceBase"))
					return false;

				// Inverse test: any InterfaceBase class passes unless it is one of the three L2TP
				// classes listed.
				if (string.Compare(ncBase.Name, "L2TPServer", true) == 0
					|| string.Compare(ncBase.Name, "L2TPClient", true) == 0
					|| string.Compare(ncBase.Name, "L2TPv3Server", true) == 0
					)
					return false;

				return true;
			}

			if (string.Compare(strFuncName, "SSLVPNInterface", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				ncBase = node.Class;

				if (!ncBase.IsClass("InterfaceBase"))
					return false;

				if (string.Compare(ncBase.Name, "Ethernet", true) == 0
				  || string.Compare(ncBase.Name, "VLAN", true) == 0
				  || string.Compare(ncBase.Name, "InterfaceGroup", true) == 0
				  || string.Compare(ncBase.Name, "LoopbackInterface", true) == 0
				  || string.Compare(ncBase.Name, "PPPoETunnel", true) == 0
				  || string.Compare(ncBase.Name, "LinkAggregation", true) == 0
				)
					return true;

				return false;
			}

			if (string.Compare(strFuncName, "VLANInterface", true) == 0)
			{
				if (collArgs.Count != 0)
				{
					err = Err.WrongNumberOfParameters(strFuncName, 0);
					return null;
				}

				if (bValidateOnly)
					return true;

				ncBase = node.Class;

				// This check requires the Interface class, not InterfaceBase.
				if (!ncBase.IsClass("Interface"))
					return false;

				if (string.Compare(ncBase.Name, "Ethernet", true) == 0
					|| string.Compare(ncBase.Name, "L2TPv3Server", true) == 0
					|| string.Compare(ncBase.Name, "LinkAggregation", true) == 0
					|| string.Compare(ncBase.Name, "L2TPv3Client", true) == 0
					|| string.Compare(ncBase.Name, "VLAN", true) == 0
				)
					return true;

				return false;
			}

			// For an unrecognised name, null with err untouched lets the caller fall back to
			// another handler.
			return null;
		}

		public override string Name
		{
			get
			{
				return null;
			}
		}
		public override string Version
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Decides whether an address node is of the kind in flag by choosing a branch from the
		/// node's class name; a null node or an unlisted class gives false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool TestAddressType(Node node, AddressNodeType flag)
		{
			if (node == null)
				return false;

			NodeClass ncBase = node.Class;

			if (string.Compare(ncBase.Name, "IP6Address", true) == 0)
			{
				// A request that includes UserAuth is false for IPv6 addresses; the IPv6 bit is
				// cleared before the type test.
				if ((flag & AddressNodeType.UserAuth) != 0)
					return false;

				return Module1.IsIP6AddressOfType(node, flag & ~AddressNodeType.IPv6);
			}

			if (string.Compare(ncBase.Name, "IP4Address", true) == 0)
			{
				// An IPv4 address that has user authentication matches only when UserAuth is part
				// of the request.
				if ((flag & AddressNodeType.UserAuth) == 0 && Module1.HasUserAuthentication(node))
					return false;

				return Module1.IsIP4AddressOfType(node, flag & ~AddressNodeType.IPv6);
			}

			if (string.Compare(ncBase.Name, "IP4HAAddress", true) == 0)
			{
				if (flag != (AddressNodeType.RangeList | AddressNodeType.UserAuth))
					flag &= ~AddressNodeType.IPv6;

				NodeProperty npAddress = node.GetProperty("Address");

				if (npAddress == null)
					return false;

				// Get value
				System.Object oPrim = npAddress.GetInstanceValue(0);

				// Address element is a dynamic value until HA has been configured
				if (oPrim == null)
					return false;

				Node nodePrim = Module1.AsNode(oPrim);

				if (nodePrim == null)
					return false;

				flag &= ~AddressNodeType.IPv6;

				// Both instance 0 and instance 1 of Address must resolve to nodes of the requested
				// type; a missing or non-node instance gives false.
				if (!Module1.IsIP4AddressOfType(nodePrim, flag))
					return false;

				// Use active value
				System.Object oSec = npAddress.GetInstanceValue(1);

				if (oSec == null)
					return false;

				Node nodeSec = Module1.AsNode(oSec);

				if (nodeSec == null)
					return false;

				return Module1.IsIP4AddressOfType(nodeSec, flag);
			}

			if (string.Compare(ncBase.Name, "IP6HAAddress", true) == 0)
			{
				NodeProperty npAddress = node.GetProperty("Address");

				if (npAddress == null)
					return false;

				flag &= ~AddressNodeType.IPv6;

				// Every active reference must match, so an empty list yields true; an entry that
				// is non-null but not a node is skipped.
				ArrayList pAddresses = npAddress.GetAllReferences(NodeVersion.Active);

				if (pAddresses == null)
					return false;

				int iNumAddresses = pAddresses.Count;

				for (int i = 0; i < iNumAddresses; i++)
				{
					Node anAddress = Module1.AsNode(pAddresses[i]);

					if (anAddress == null && pAddresses[i] != null)
						continue;

					if (!Module1.IsIP6AddressOfType(anAddress, flag))
						return false;
				}

				return true;
			}

			if (string.Compare(ncBase.Name, "IP4Group", true) == 0 ||
				string.Compare(ncBase.Name, "IP6Group", true) == 0)
			{
				// Groups are tested through Module1, with a new empty list passed on each call.
				return Module1.IsGroupOfType(node, flag, new ArrayList());
			}

			if (string.Compare(ncBase.Name, "FQDNAddress", true) == 0 ||
				string.Compare(ncBase.Name, "FQDNGroup", true) == 0)
			{
				// Not supported
				return false;
			}

			return false;
		}

		public static string GetOEM(NodeSet ns)
		{
			// A null OEM becomes Unknown, as in the Model branches.
			string sOEM = ns.OEM;

			if (sOEM == null)
				return "Unknown";

			return sOEM;
		}

		public static string GetPlatform(NodeSet ns)
		{
			// Returns the same text for any node set; ns is not read.
			return "InControl";
		}

		/// <summary>
		/// Only the four listed service classes qualify, and their Protocol must be a string other
		/// than None. An option equal to the protocol matches directly, ignoring case; otherwise
		/// AntiVirus and FileControl accept HTTP, FTP, SMTP, POP3 and IMAP, Email accepts SMTP,
		/// POP3 and IMAP, and VoIP accepts SIP and H323. For example, option Email with protocol
		/// POP3 gives true, and with HTTP gives false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsOptionAvailableForService(Node nodeService, string strOption)
		{
			string strProtocol;

			if (Module1.IsNullValue(nodeService))
				return false;

			if (Module1.IsNullValue(strOption))
				return false;

			string strName = nodeService.Class.Name;

			if (string.Compare(strName, "ServiceTCPUDP", true) != 0
				&& string.Compare(strName, "ServiceICMP", true) != 0
				&& string.Compare(strName, "ServiceICMPv6", true) != 0
				&& string.Compare(strName, "ServiceIPProto", true) != 0
				)
			{
				return false;
			}

			System.Object oProto = nodeService.GetValue("Protocol");

			if (Module1.IsNullValue(oProto))
				return false;
			if ((oProto == null))
				return false;

			if (!(typeof(string).IsInstanceOfType(oProto) || oProto.GetType().IsSubclassOf(typeof(string))))
				return false;

			// Shall have some protocol, or else fail
			if (string.Compare(oProto.ToString(), "None", true) == 0)
				return false;

			strProtocol = oProto as string;

			if (string.Compare(strOption, strProtocol, true) == 0)
				return true;
			if (string.Compare(strOption, "AntiVirus", true) == 0)
			{
				if (string.Compare(strProtocol, "HTTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "FTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "SMTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "POP3", true) == 0)
					return true;
				return string.Compare(strProtocol, "IMAP", true) == 0;
			}
			if (string.Compare(strOption, "FileControl", true) == 0)
			{
				if (string.Compare(strProtocol, "HTTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "FTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "SMTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "POP3", true) == 0)
					return true;
				return string.Compare(strProtocol, "IMAP", true) == 0;
			}
			if (string.Compare(strOption, "Email", true) == 0)
			{
				if (string.Compare(strProtocol, "SMTP", true) == 0)
					return true;
				if (string.Compare(strProtocol, "POP3", true) == 0)
					return true;
				return string.Compare(strProtocol, "IMAP", true) == 0;
			}
			if (string.Compare(strOption, "VoIP", true) == 0)
			{
				if (string.Compare(strProtocol, "SIP", true) == 0)
					return true;
				return string.Compare(strProtocol, "H323", true) == 0;
			}
			return false;
		}

		/// <summary>
		/// Checks length, then overlap with the user name, then character categories, and returns
		/// the first failure found; both arguments must be non-null.
		/// </summary>
		public static PasswordErrorType isStrongPassword(string strPass, string strName)
		{
			int nLower = 0;
			int nUpper = 0;
			int nDigit = 0;
			int nSpecial = 0;

			if (strPass.Length < 8)
				return PasswordErrorType.TooShort;

			// Make sure password does not contain "large chunks" of user name
			for (int i = 0; i <= strName.Length - 4; i++)
			{
				// Each 4-character window of the name is searched for in the password,
				// case-sensitively. For the name admin the windows are admi and dmin; a name
				// shorter than 4 characters checks nothing.
				if (strPass.IndexOf(strName.Substring(i, 4), 0) != -1)
				{
					return PasswordErrorType.ContainsUserName;
				}
			}

			for (int i = 0; i < strPass.Length; i++)
			{
				byte code = (byte)strPass[i];
				// Subtracting the code of a (or A) with byte wrap-around tests a whole letter
				// range in one comparison: for A (65), 65 - 97 wraps to 224, which exceeds 25, so
				// A does not count as lowercase.
				if ((byte)(code - 97) <= 25)
					nLower = 1;
				if ((byte)(code - 65) <= 25)
					nUpper = 1;
				ushort number = code;
				if (Char.IsDigit((Char)number))
					nDigit = 1;
				if (!Char.IsLetterOrDigit((Char)number))
					nSpecial = 1;
			}

			// Each category adds at most 1, so three of the four must appear: Password1 has upper,
			// lower and digit and passes, while password1 has only two.
			if ((nUpper + nSpecial + nLower + nDigit) < 3)
				return PasswordErrorType.NotRequiredCategories;

			return PasswordErrorType.Ok;
		}

		public static string GetPasswordErrorString(PasswordErrorType pwErr)
		{
			// Ok and any unlisted value map to an empty string.
			switch (pwErr)
			{
				case PasswordErrorType.TooShort:
					return "Password must be at least 8 characters in length.";
				case PasswordErrorType.ContainsUserName:
					return "Password must not contain significant portions of the user name.";
				case PasswordErrorType.NotRequiredCategories:
					return "Password must contain characters from three out of these four categories: uppercase characters, lowercase characters, digits, and non-alphanumeric characters (!, $, #, %...).";
			}
			return "";
		}

		/// <summary>
		/// A weak password fails with the reason on the Password property.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool ValidateStrongPassword(Node node)
		{
			NodeProperty npPassword = node.GetProperty("Password");
			// A missing password is treated as empty and fails as too short; the node's own name
			// is the user name checked for overlap.
			PasswordErrorType pwErr = isStrongPassword(Module1.AsString(npPassword.GetValue()) ?? String.Empty, node.Name);
			if (pwErr == PasswordErrorType.Ok)
				return true;

			// The reason is attached to the Password property as its last error.
			npPassword.LastError = Err.Custom(GetPasswordErrorString(pwErr));
			return false;
		}
	}

	/// <summary>
	/// Static helpers around the HighAvailability node; the private constructor prevents instances.
	/// </summary>
	public class HA
	{
		private HA()
		{
		}

		public static Node GetHighAvailNode(NodeSet ns)
		{
			return ns.FindNodeByPath("HighAvailability");
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool HighAvailEnabled(NodeSet ns)
		{
			// Defaults to NodeVersion.High, as does the parameterless node-ID overload.
			return HighAvailEnabled(ns, NodeVersion.High);
		}

		/// <summary>
		/// The HighAvailability node exists, is not disabled, and is enabled at that version.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool HighAvailEnabled(NodeSet ns, NodeVersion version)
		{
			Node nodeHA = GetHighAvailNode(ns);
			if (nodeHA == null || nodeHA.IsDisabled())
				return false;

			// Only a boxed true counts; a missing value or a value of another type reads as
			// disabled.
			return true.Equals(nodeHA.GetValue("Enabled", version, 0));
		}

		public static uint GetHighAvailNodeID(NodeSet ns)
		{
			return GetHighAvailNodeID(ns, NodeVersion.High);
		}

		/// <summary>
		/// The cluster node ID while high availability is enabled, else 0.
		/// </summary>
		public static uint GetHighAvailNodeID(NodeSet ns, NodeVersion version)
		{
			if (!HighAvailEnabled(ns, version))
				return 0;

			// GetHighAvailNode is non-null here because HighAvailEnabled has just returned true; a
			// NodeID that is not an integer gives 0.
			ValueType vtNodeID = Module1.AsInt32(GetHighAvailNode(ns).GetValue("NodeID", version, 0));
			if (vtNodeID == null)
				return 0;

			return (uint)(int)vtNodeID;
		}

		/// <summary>
		/// A value that holds no device node leaves the role to its HA partner's device.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsHaPreferred(object value)
		{
			// True for any value that is not a Node, including null.
			return !(value is Node);
		}
	}
}
