/*
 * Limits changes to COM-port device nodes. After any edit the node is always serialized. Unless
 * the node set's hardware model is SOFTWARE (compared ignoring case), the Port property becomes
 * read-only and the node can be neither added nor deleted.
 */
using System.Xml.Serialization;

using Albetro.NodeEngine;

class NCH_COMPortDevice : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		return (string.Compare(nc.Name, "COMPortDevice", true) == 0);
	}

	public override void PostEndEdit(Node node)
	{
		node.Serialize = SerializeMode.Always;
		
		if (string.Compare(node.NS.HardwareModel, "SOFTWARE", true) != 0)
			node.GetProperty("Port").ReadOnly = true;
	}


	public override bool CanBeAdded(NodeBase nbParent, NodeClass nc, ref Error err)
	{
		if (string.Compare(nbParent.NS.HardwareModel, "SOFTWARE", true) != 0)
		{
			// When err is Error.Ignore it stays unchanged, and only the false result reports the
			// refusal.
			if (err != Error.Ignore)
				err = Err.Custom("Cannot add new COM-Port devices.");
			return false;
		}

		return true;
	}


	public override bool CanBeDeleted(Node node, ref Error err)
	{
		if (string.Compare(node.NS.HardwareModel, "SOFTWARE", true) != 0)
		{
			if (err != Error.Ignore)
				err = Err.Custom("Cannot delete COM-Port devices.");
			return false;
		}

		return true;
	}
}
