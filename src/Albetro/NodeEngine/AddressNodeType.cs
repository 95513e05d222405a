using System;

namespace Albetro.NodeEngine
{
	/// <summary>
	/// The kinds of address an address condition asks for. IP, Network, Any and AllowUserAuth are
	/// the same bits as Host, Net, DNS and UserAuth.
	/// </summary>
	[Flags]
	public enum AddressNodeType
	{
		Host = 1,
		Net = 2,
		Range = 4,
		DNS = 8,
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
