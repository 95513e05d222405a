/*
 * Rejects a static ARP/ND entry whose Interface is an InterfaceGroup node, and puts the error on
 * the Interface property. Entries whose mode is not Static, and entries whose Interface value is
 * not a node, pass.
 */
using System;
using Albetro.NodeEngine;

class NCH_ARP : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "ARPND", true) == 0)
			return true;

		return false;
	}

	public override bool Validate(Node node)
	{
		if ((node.GetProperty("Mode").GetValue() as string).Equals("Static"))
		{
			NodeProperty prop = node.GetProperty("Interface");
			Object value = prop.GetValue();
			if (value != null)
			{
				if (value is Node || value.GetType().IsSubclassOf(typeof(Node)))
				{
					if ((value as Node).Class.IsClass("InterfaceGroup"))
					{
						// The IP value picks the message: the ND error when IP is an IP6 node,
						// otherwise the ARP error.
						value = node.GetProperty("IP").GetValue();

						if (value != null)
						{
							if (value is Node || value.GetType().IsSubclassOf(typeof(Node)))
							{
								if ((value as Node).Class.IsClass("IP6"))
								{
									Albetro.NodeEngine.Error err = Err.NoInterfaceGroupsForStaticND();
									prop.LastError = err;
									return false;
								}
							}
						}

						Albetro.NodeEngine.Error errArp = Err.NoInterfaceGroupsForStaticARP();
						prop.LastError = errArp;
						return false;
					}
				}
			}
		}

		return true;
	}
}
