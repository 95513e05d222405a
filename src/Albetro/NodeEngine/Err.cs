/*
 * Builds the Error objects that the helpers return. Each call wraps a fixed or formatted message
 * in a new Error. Nothing here throws or keeps state, so the same call always gives the same
 * message text.
 */
using System;

namespace Albetro.NodeEngine
{
	/// <summary>
	/// The errors the helpers report, each with its message.
	/// </summary>
	public static class Err
	{
		public static Error Custom(string strText)
		{
			return new Error(strText);
		}

		/// <summary>
		/// The count is printed as given, so ("GetOEM", 0) gives "Function GetOEM takes 0
		/// parameter(s).", the text the tests compare word for word.
		/// </summary>
		public static Error WrongNumberOfParameters(string strFuncName, int iCount)
		{
			return new Error(String.Format("Function {0} takes {1} parameter(s).", strFuncName, iCount));
		}

		/// <summary>
		/// iIndex is printed as given, so callers pass it counting from 1, as in "Parameter 1 of
		/// function Supports must be of type String.".
		/// </summary>
		public static Error BadParameterType(string strFuncName, int iIndex, string strType)
		{
			return new Error(String.Format("Parameter {0} of function {1} must be of type {2}.", iIndex, strFuncName, strType));
		}

		/// <summary>
		/// The class name opens the message, so ("X") gives "X is not supported when high
		/// availability is enabled.".
		/// </summary>
		public static Error NotSupportedInHA(string strClassName)
		{
			return new Error(String.Format("{0} is not supported when high availability is enabled.", strClassName));
		}

		public static Error MgmtAuthGroupsEmpty()
		{
			return new Error("Admin groups and audit groups cannot both be empty when RADIUS authentication is used.");
		}

		public static Error NoInterfaceGroupsForStaticARP()
		{
			return new Error("Static ARP entries cannot be bound to an interface group.");
		}

		public static Error NoInterfaceGroupsForStaticND()
		{
			return new Error("Static ND entries cannot be bound to an interface group.");
		}

		public static Error SATPortRedirOnlyTCPUDP()
		{
			return new Error("SAT port translation needs a TCP/UDP service.");
		}

		public static Error SATNewPortSourceOnlyTCPUDP()
		{
			return new Error("SAT port translation needs a service with a single source port, not a list.");
		}

		public static Error SATNewPortDestOnlyTCPUDP()
		{
			return new Error("SAT port translation needs a service with a single destination port, not a list.");
		}
	}
}
