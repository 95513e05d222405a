/*
 * Matches node classes named IKEAlgorithms or IPsecAlgorithms, ignoring case, and adds no further
 * behaviour.
 */
using Albetro.NodeEngine;

namespace Albetro.NodeEngine
{
	class NCH_Algorithms : NodeClassHelper
	{
		public static bool AppliesTo(NodeClass nc)
		{	
			if ((string.Compare(nc.Name, "IKEAlgorithms", true) == 0) ||
				(string.Compare(nc.Name, "IPsecAlgorithms", true) == 0))
			{
				return true;
			}
			
			return false;
		}
	}
}
