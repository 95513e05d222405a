// Stand-in for the configuration engine that loads the schema helpers: the IPv4 and IPv6 address
// values that address properties hold.
using System;
using System.Net;
using System.Net.Sockets;

namespace Albetro.NodeEngine
{
	public enum IP4AddressType
	{
		NormalHost,
		NormalNet,
		WildcardNet,
		Range
	}

	/// <summary>
	/// "a.b.c.d", "a.b.c.d/n", "a.b.c.d/m.m.m.m" (a mask with gaps is a wildcard network) or
	/// "a.b.c.d-e.f.g.h".
	/// </summary>
	public class IP4Address : IComparable
	{
		private readonly IP4AddressType m_type;
		private readonly uint m_dwAddress;
		private readonly uint m_dwSecond;

		public IP4Address(uint dwAddress) : this(IP4AddressType.NormalHost, dwAddress, 0)
		{
		}

		private IP4Address(IP4AddressType type, uint dwAddress, uint dwSecond)
		{
			m_type = type;
			m_dwAddress = dwAddress;
			m_dwSecond = dwSecond;
		}

		public static IP4Address Parse(string strText)
		{
			int iDash = strText.IndexOf('-');
			if (iDash != -1)
				return new IP4Address(IP4AddressType.Range, ParseHost(strText.Substring(0, iDash)), ParseHost(strText.Substring(iDash + 1)));

			int iSlash = strText.IndexOf('/');
			if (iSlash == -1)
				return new IP4Address(ParseHost(strText));

			uint dwAddress = ParseHost(strText.Substring(0, iSlash));
			string strMask = strText.Substring(iSlash + 1);
			if (strMask.IndexOf('.') == -1)
			{
				int iBits = int.Parse(strMask);
				if (iBits < 0 || iBits > 32)
					throw new FormatException("Bad prefix length " + strMask);
				return new IP4Address(IP4AddressType.NormalNet, dwAddress, iBits == 0 ? 0 : uint.MaxValue << (32 - iBits));
			}
			uint dwMask = ParseHost(strMask);
			uint dwHostBits = ~dwMask;
			bool bContiguous = (dwHostBits & (dwHostBits + 1)) == 0;
			return new IP4Address(bContiguous ? IP4AddressType.NormalNet : IP4AddressType.WildcardNet, dwAddress, dwMask);
		}

		private static uint ParseHost(string strText)
		{
			string[] parts = strText.Trim().Split('.');
			if (parts.Length != 4)
				throw new FormatException("Bad IPv4 address " + strText);
			uint dwAddress = 0;
			foreach (string part in parts)
				dwAddress = (dwAddress << 8) | byte.Parse(part);
			return dwAddress;
		}

		private static string FormatHost(uint dwAddress)
		{
			return String.Format("{0}.{1}.{2}.{3}", dwAddress >> 24, (dwAddress >> 16) & 255, (dwAddress >> 8) & 255, dwAddress & 255);
		}

		public new IP4AddressType GetType()
		{
			return m_type;
		}

		private uint Low
		{
			get
			{
				if (m_type == IP4AddressType.NormalNet || m_type == IP4AddressType.WildcardNet)
					return m_dwAddress & m_dwSecond;
				return m_dwAddress;
			}
		}

		/// <summary>
		/// The last address: a network's broadcast address, a range's end.
		/// </summary>
		public uint High
		{
			get
			{
				switch (m_type)
				{
					case IP4AddressType.NormalNet:
					case IP4AddressType.WildcardNet:
						return m_dwAddress | ~m_dwSecond;
					case IP4AddressType.Range:
						return m_dwSecond;
					default:
						return m_dwAddress;
				}
			}
		}

		public int CompareTo(object obj)
		{
			IP4Address other = obj as IP4Address;
			if (other == null)
				return 1;
			int iResult = Low.CompareTo(other.Low);
			return iResult != 0 ? iResult : High.CompareTo(other.High);
		}

		public override bool Equals(object obj)
		{
			return obj is IP4Address && ToString() == obj.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			switch (m_type)
			{
				case IP4AddressType.NormalNet:
					int iBits = 0;
					for (uint dwMask = m_dwSecond; dwMask != 0; dwMask <<= 1)
						iBits++;
					return FormatHost(m_dwAddress) + "/" + iBits;
				case IP4AddressType.WildcardNet:
					return FormatHost(m_dwAddress) + "/" + FormatHost(m_dwSecond);
				case IP4AddressType.Range:
					return FormatHost(m_dwAddress) + "-" + FormatHost(m_dwSecond);
				default:
					return FormatHost(m_dwAddress);
			}
		}
	}

	public enum IPAddressType
	{
		Host,
		Net,
		IPv4MappedHost
	}

	/// <summary>
	/// An IPv6 address, or a network with its prefix length.
	/// </summary>
	public class IPv6Address
	{
		private readonly IPAddress m_address;
		private readonly int m_iPrefix;

		private IPv6Address(IPAddress address, int iPrefix)
		{
			m_address = address;
			m_iPrefix = iPrefix;
		}

		public static IPv6Address Parse(string strText)
		{
			int iSlash = strText.IndexOf('/');
			IPAddress address = IPAddress.Parse(iSlash == -1 ? strText : strText.Substring(0, iSlash));
			int iPrefix = iSlash == -1 ? 128 : int.Parse(strText.Substring(iSlash + 1));
			if (address.AddressFamily != AddressFamily.InterNetworkV6 || iPrefix < 0 || iPrefix > 128)
				throw new FormatException("Bad IPv6 address " + strText);
			return new IPv6Address(address, iPrefix);
		}

		public new IPAddressType GetType()
		{
			if (m_iPrefix < 128)
				return IPAddressType.Net;
			return m_address.IsIPv4MappedToIPv6 ? IPAddressType.IPv4MappedHost : IPAddressType.Host;
		}

		public override bool Equals(object obj)
		{
			return obj is IPv6Address && ToString() == obj.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			return m_iPrefix < 128 ? m_address + "/" + m_iPrefix : m_address.ToString();
		}
	}
}
