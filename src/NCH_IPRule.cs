/*
 * Checks IP rules whose Action is SAT and that set SATTranslateToPort. For such rules, the Service
 * must be a ServiceTCPUDP node, and neither its source ports nor its destination ports may be a
 * comma-separated list. Other rules pass.
 */
using System;
using Albetro.NodeEngine;

class NCH_IPRule : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "IPRule", true) == 0)
			return true;

		return false;
	}

	public override bool Validate(Node node)
	{
		NodeProperty propAction = node.GetProperty("Action");
		NodeProperty propSATTranslate = node.GetProperty("SATTranslateToPort");
		string action = null;
		// A null or DBNull Action leaves action null, so the rule passes unchecked.
		if (propAction.GetValue() != null && propAction.GetValue() != System.DBNull.Value)
			action = propAction.GetValue() as string;
		// Only a SAT rule that sets a translate-to port is checked.
		if (action != null && action.Equals("SAT") && propSATTranslate.GetValue() != null && propSATTranslate.GetValue() != System.DBNull.Value)
		{
			NodeProperty prop = node.GetProperty("Service");
			Node serv = null;
			if (prop.GetValue() != null && prop.GetValue() != System.DBNull.Value)
				serv = prop.GetValue() as Node;
			// A missing or non-node service fails without an error being set on any property.
			if (serv == null)
				return false;
			if (!serv.Class.Name.Equals("ServiceTCPUDP"))
			{
				Albetro.NodeEngine.Error err = Err.SATPortRedirOnlyTCPUDP();
				prop.LastError = err;

				return false;
			}
			NodeProperty sourcePort = serv.GetProperty("SourcePorts");
			NodeProperty destPort = serv.GetProperty("DestinationPorts");
			// Source ports are checked first, so only one error is reported. For example, a source
			// port value of "80,443" fails with the source error before the destination ports are
			// looked at.
			if (sourcePort.ToString().IndexOf(',') != -1)
			{
				Albetro.NodeEngine.Error err = Err.SATNewPortSourceOnlyTCPUDP();
				propSATTranslate.LastError = err;

				return false;
			}
			else if (destPort.ToString().IndexOf(',') != -1)
			{
				Albetro.NodeEngine.Error err = Err.SATNewPortDestOnlyTCPUDP();
				propSATTranslate.LastError = err;

				return false;
			}
		}

		return true;
	}
}
