/*
 * Keeps each Ethernet interface's per-node EthernetDevice values in step after a high-availability
 * settings node is edited. PostEndEdit reads the current HA node ID and compares it with the ID
 * saved by this helper instance's last call. If the ID changed, UpdateEthernetNodes swaps the old
 * and new slots. If it is the same, UpdateEthernetDeviceProperty fills a missing value for the
 * current slot. It then saves the ID and calls Module1.UpdateHADeviceSettings.
 */
using System;
using Albetro.NodeEngine;


class NCH_HighAvailability : NodeClassHelper
{
	/// <summary>
	/// HA node ID from the last PostEndEdit. It starts at 0, so a first call that sees ID 1 is
	/// handled as a switch from slot 0 to slot 1.
	/// </summary>
	public uint m_dwPreviousNodeID;

	/// <summary>
	/// Visits the enabled, non-deleted Ethernet nodes under the root. A swap happens only when the
	/// published to-slot holds no Node and the from-slot holds a non-deleted Node. Example: from 0
	/// to 1, with slot 0 = devA and slot 1 = DBNull, ends with slot 1 = devA and slot 0 = DBNull.
	/// </summary>
	void UpdateEthernetNodes(NodeSet ns, UInt32 dwCopyFrom, UInt32 dwCopyTo)
	{
		if (ns != null && (object)ns != System.DBNull.Value)
		if (dwCopyTo != dwCopyFrom)
		{
			ListView ethView = new ListView(ns.Root);

			if (ethView != null)
			{
				NodeClass classEth = ns.FindClass("Ethernet");
				if (classEth != null)
				{
					ethView.AddNodeClassFilter(classEth, false);
					ethView.ShowDisabled = false;
					ethView.ShowDeleted = false;
					ethView.InitView();

					for (int i = 0; i < ethView.Count; i++)
					{
						Node nodeEth = ethView[i];
						if (nodeEth != null)
						{
							Object oToValue = nodeEth.GetValue(
								"EthernetDevice",
								NodeVersion.Public,
								dwCopyTo);

							Object oFromValue = nodeEth.GetValue(
								"EthernetDevice",
								NodeVersion.Public,
								dwCopyFrom);

							if (oToValue == null ||
								oToValue == System.DBNull.Value ||
								!(oToValue is Node || oToValue.GetType().IsSubclassOf(typeof(Node))))
							{
								if (oFromValue != null &&
									oFromValue != System.DBNull.Value)
								{
									if (oFromValue is Node || oFromValue.GetType().IsSubclassOf(typeof(Node)))
									{
										Node nodeTo = oFromValue as Node;
										if (nodeTo != null && !nodeTo.IsDeleted)
										{
											nodeEth.BeginEdit();

											// Each slot is first cleared to DBNull, and the new
											// value is written only if that clear returns true.
											if (nodeEth.SetValue(
												"EthernetDevice",
												dwCopyTo,
												System.DBNull.Value))
											{
												nodeEth.SetValue("EthernetDevice", dwCopyTo, nodeTo);
											}

											if (nodeEth.SetValue(
												"EthernetDevice",
												dwCopyFrom,
												System.DBNull.Value))
											{
												nodeEth.SetValue("EthernetDevice", dwCopyFrom, oToValue);
											}

											nodeEth.EndEdit();
										}
									}
								}
							}
						}
					}
				}
				ethView.Dispose();
			}
		}
	}


	/// <summary>
	/// For each Ethernet node whose dwRole slot does not hold a Node, this finds a replacement. It
	/// tries that slot's ActiveObject (only during an edit), then its Public value, then its
	/// Default. Next it tries the other slot, which is 1 when dwRole is 0 and 0 otherwise. Example:
	/// with role 1 empty everywhere, role 0's Public value is copied in.
	/// </summary>
	void UpdateEthernetDeviceProperty(NodeSet ns, UInt32 dwRole)
	{
		Object value;

		if (ns != null && (object)ns != System.DBNull.Value)
		{
			ListView ethView = new ListView(ns.Root);

			if (ethView != null)
			{
				NodeClass classEth = ns.FindClass("Ethernet");
				if (classEth != null)
				{
					ethView.AddNodeClassFilter(classEth, false);
					ethView.ShowDisabled = false;
					ethView.ShowDeleted = false;
					ethView.InitView();

					for (int i = 0; i < ethView.Count; i++)
					{
						Node nodeEth = ethView[i];
						if (nodeEth != null)
						{
							bool IsInEdit = nodeEth.EditMode;
							value = null;

							Object oFromValue;
							// While the node is already being edited, the uncommitted ActiveObject
							// value is read instead of the published one.
							if (IsInEdit)
							{
								oFromValue = nodeEth.GetValue(
									"EthernetDevice",
									NodeVersion.ActiveObject,
									dwRole);
							}
							else
							{
								oFromValue = nodeEth.GetValue(
									"EthernetDevice",
									NodeVersion.Public,
									dwRole);
							}

							if (oFromValue == null ||
								oFromValue == System.DBNull.Value ||
								!(oFromValue is Node || oFromValue.GetType().IsSubclassOf(typeof(Node))))
							{
								if (IsInEdit)
								{
									if (value == null ||
										value == System.DBNull.Value ||
										!(value is Node || value.GetType().IsSubclassOf(typeof(Node))))
									{

										value = nodeEth.GetValue(
											"EthernetDevice",
											NodeVersion.ActiveObject,
											dwRole);
									}
								}

								if (value == null ||
									value == System.DBNull.Value ||
									!(value is Node || value.GetType().IsSubclassOf(typeof(Node))))
								{

									value = nodeEth.GetValue(
										"EthernetDevice",
										NodeVersion.Public,
										dwRole);
								}

								if (value == null ||
									value == System.DBNull.Value ||
									!(value is Node || value.GetType().IsSubclassOf(typeof(Node))))
								{

									value = nodeEth.GetValue(
										"EthernetDevice",
										NodeVersion.Default,
										dwRole);
								}

								// During an edit, a value that HA.IsHaPreferred accepts is
								// replaced by the other slot's ActiveObject value.
								if ((IsInEdit == true) && HA.IsHaPreferred(value))
								{
									// Change role...
									value = nodeEth.GetValue("EthernetDevice", NodeVersion.ActiveObject,
										(UInt32)((dwRole == 0 ? 1 : 0)));
								}

								// From here on only null and DBNull trigger a fallback, so a
								// non-Node value found earlier is kept.
								if (value == null ||
									value == System.DBNull.Value)
								{
									value = nodeEth.GetValue(
										"EthernetDevice",
										NodeVersion.Public,
										(UInt32)((dwRole == 0 ? 1 : 0)));
								}

								if (value == null ||
									value == System.DBNull.Value)
								{
									value = nodeEth.GetValue(
										"EthernetDevice",
										NodeVersion.Default,
										(UInt32)((dwRole == 0 ? 1 : 0)));
								}

								if (value != null && value != System.DBNull.Value)
								{
									// The node's own edit is opened and closed only when no edit
									// was already open, so an existing edit stays with its owner.
									if (!IsInEdit)
										nodeEth.BeginEdit();

									if (nodeEth.SetValue(
										"EthernetDevice",
										dwRole,
										System.DBNull.Value))
									{
										nodeEth.SetValue(
											"EthernetDevice",
											dwRole,
											value);
									}

									if (!IsInEdit)
										nodeEth.EndEdit();
								}
							}
						}
					}
				}
				ethView.Dispose();
			}
		}
	}

	public NCH_HighAvailability()
	{
		m_dwPreviousNodeID = 0;
	}

	public static bool AppliesTo(NodeClass nc)
	{
		if (String.Compare(nc.Name, "HighAvailability", true) == 0)
			return true;

		return false;
	}

	public override void PostEndEdit(Node nodeHA)
	{
		if (nodeHA != null)
		{
			NodeSet ns = nodeHA.NS;

			if (ns != null)
			{
				NodeClass classEth = ns.FindClass("Ethernet");
				if (classEth != null)
				{ 
					NodeClassProperty propEth = classEth.GetProperty("EthernetDevice");
					// Runs only when EthernetDevice has a number of instances other than one,
					// because the HA node ID is used as the instance index.
					if (propEth != null && propEth.Instances != 1)
					{
						uint dwNodeId = HA.GetHighAvailNodeID(ns, NodeVersion.Public);

						uint dwPreviousId = m_dwPreviousNodeID;
						if (dwPreviousId != dwNodeId)
						{
							UpdateEthernetNodes(ns, dwPreviousId, dwNodeId);
						}
						else
						{
							UpdateEthernetDeviceProperty(ns, dwNodeId);
						}
						// The ID is saved after either branch, so the next edit compares against
						// it.
						m_dwPreviousNodeID = dwNodeId;

						Module1.UpdateHADeviceSettings(nodeHA);
					}
				}
			}
		}
	}
}
