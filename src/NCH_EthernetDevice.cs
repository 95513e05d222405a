using System;
using Albetro.NodeEngine;

/// <summary>
/// After an edit, removes stale multi-links and forces Media and Duplex to Auto, read-only, on IXP4
/// drivers. Other drivers unlock these properties.
/// </summary>
class NCH_EthernetDevice : NodeClassHelper
{
	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "EthernetDevice", true) == 0)
			return true;

		return false;
	}

	public override void PostEndEdit(Node nodeEthernetDevice)
	{
		Module1.UpdateHAEthernetDevice(nodeEthernetDevice);

		// NOTE: In case of IXP 4XX Hardware platform, the media type and duplex are
		// always Auto. We will enforce this by always resetting these values to Auto and
		// making these entries as Read Only

		NodeProperty propMedia = null;
		NodeProperty propDuplex = null;
		bool bModified = false;
		bool bIxp = false;

		// With no driver value set, Media and Duplex are left as they are.
		String driver = nodeEthernetDevice.GetValue("EthernetDriver")?.ToString();

		if (driver != null)
		{
			bIxp = driver.Equals("IXP4NPEEthernetDriver");

			propMedia = nodeEthernetDevice.GetProperty("Media");
			if (propMedia != null)
			{
				if (bIxp)
				{
					if (!(propMedia.GetValue().ToString().Equals("Auto")))
					{
						nodeEthernetDevice.UnlockReadOnly();
						nodeEthernetDevice.BeginEdit();
						propMedia.SetValue("Auto");
						bModified = true;
					}
					propMedia.ReadOnly = true;
				}
				else
				{
					if (propMedia.ReadOnly)
					{
						propMedia.ReadOnly = false;
					}
				}

				propDuplex = nodeEthernetDevice.GetProperty("Duplex");
				if (propDuplex != null)
				{
					if (bIxp)
					{
						if (!(propDuplex.GetValue().ToString().Equals("Auto")))
						{
							nodeEthernetDevice.UnlockReadOnly();
							nodeEthernetDevice.BeginEdit();
							propDuplex.SetValue("Auto");
							bModified = true;
						}
						propDuplex.ReadOnly = true;
					}
					else
					{
						if (propDuplex.ReadOnly)
						{
							propDuplex.ReadOnly = false;
						}
					}
				}

				// The edit is closed only if a value was changed.
				if (bModified)
				{
					nodeEthernetDevice.EndEdit();
				}
				
			}
		}
	}
}
