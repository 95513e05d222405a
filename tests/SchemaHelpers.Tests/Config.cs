using System;
using System.Collections;
using System.IO;
using Albetro.NodeEngine;
using Xunit;

/// <summary>
/// A configuration in the engine stand-in, with the gateway schema loaded afresh from the
/// schema files, so that no helper state is shared between tests.
/// </summary>
internal class Config
{
	public readonly NodeSet NS;

	public Config()
	{
		NS = new NodeSet(LoadSchema());
	}

	public static Schema LoadSchema()
	{
		return Schema.Load(Path.Combine(AppContext.BaseDirectory, "Schemas", "SecurityGateway.xml"));
	}

	public Node Add(string strClass, string strName, params object[] values)
	{
		return Add(NS.Root, strClass, strName, values);
	}

	/// <summary>
	/// Attaches a new node and sets its values, given as name and value pairs, before it is
	/// attached, so that no helper sees them as an edit.
	/// </summary>
	public Node Add(NodeBase parent, string strClass, string strName, params object[] values)
	{
		Node node = Node.NewNode(strName, NS.FindClass(strClass));
		for (int i = 0; i < values.Length; i += 2)
			Assert.True(node.SetValue((string)values[i], values[i + 1]), (string)values[i]);
		Error err = null;
		Assert.True(parent.AttachChild(node, ref err));
		return node;
	}

	/// <summary>
	/// Sets the values in one edit and commits it, as the engine does.
	/// </summary>
	public static void Edit(Node node, params object[] values)
	{
		node.BeginEdit();
		for (int i = 0; i < values.Length; i += 2)
			Assert.True(node.SetValue((string)values[i], values[i + 1]), (string)values[i]);
		node.EndEdit();
	}

	public NodeClassHelper Helper(string strClass)
	{
		return NS.FindClass(strClass).Helper;
	}

	public object Call(string strFunc, Node node, ref Error err, params object[] args)
	{
		return NS.Schemas.Helper.ConditionParserFunctionCall(strFunc, NS, node == null ? null : node.Class, node,
			new ArrayList(args), false, ref err);
	}
}
