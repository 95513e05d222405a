using System;

namespace Albetro.NodeEngine
{
	/// <summary>
	/// The kinds of address an address condition asks for. DNS and Any are the empty value 0, no
	/// restriction on the kind; IP, Network and AllowUserAuth are the same bits as Host, Net and
	/// UserAuth.
	/// </summary>
	[Flags]
	public enum AddressNodeType
	{
		Host = 1,
		Net = 2,
		Range = 4,
		DNS = 0,
		UserAuth = 16,
		Group = 32,
		IPv6 = 64,

		IP4List = Host | Group,
		NetList = Net | Group,
		RangeList = Range | Group,

		IP = Host,
		Network = Net,
		Any = DNS,
		AllowUserAuth = UserAuth
	}
}
