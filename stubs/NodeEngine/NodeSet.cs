// Stand-in for the configuration engine that loads the schema helpers: a configuration held in
// memory, with the host's settings and the views over its nodes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Albetro.NodeEngine
{
	public class NodeSet
	{
		public NodeSet(Schema schema)
		{
			Schemas = schema;
			Root = new NodeBase(this);
			Modules = new List<string>();
			LookupReferences = true;
		}

		public Schema Schemas { get; private set; }
		public NodeBase Root { get; private set; }

		/// <summary>
		/// Host settings: null while unset.
		/// </summary>
		public string LicenseModel { get; set; }
		public string HardwareModel { get; set; }
		public string OEM { get; set; }

		public List<string> Modules { get; private set; }

		/// <summary>
		/// Off while the host loads a configuration, so that no derived entries are rewritten.
		/// </summary>
		public bool LookupReferences { get; set; }

		public bool GetLookupReferences()
		{
			return LookupReferences;
		}

		public bool ContainsModule(string strModule)
		{
			return Modules.Exists(m => string.Compare(m, strModule, true) == 0);
		}

		public NodeClass FindClass(string strName)
		{
			return Schemas.FindClassIgnoreCondition(strName);
		}

		/// <summary>
		/// Follows the dotted names from the root down, past deleted nodes.
		/// </summary>
		public Node FindNodeByPath(string strPath)
		{
			NodeBase nb = Root;
			foreach (string strName in strPath.Split('.'))
			{
				nb = nb.m_children.Find(n => !n.IsDeleted && string.Compare(n.Name, strName, true) == 0);
				if (nb == null)
					return null;
			}
			return nb as Node;
		}

		public Node FindNodeByPath(string strClass, string strName)
		{
			return FindNodeByPath(FindClass(strClass), strName);
		}

		/// <summary>
		/// A live node of that class, or of a class derived from it, anywhere in the set.
		/// </summary>
		public Node FindNodeByPath(NodeClass nc, string strName)
		{
			if (nc == null)
				return null;
			foreach (Node node in AllNodes())
			{
				if (!node.IsDeleted && node.Class.IsClass(nc.Name) && string.Compare(node.Name, strName, true) == 0)
					return node;
			}
			return null;
		}

		internal IEnumerable<Node> AllNodes()
		{
			ListView view = new ListView(Root);
			view.Recursive = true;
			view.InitView();
			return view.Nodes;
		}
	}

	/// <summary>
	/// The nodes below a root that pass the class filters; deleted and disabled nodes, with what
	/// lies below them, are left out when they are not to be shown.
	/// </summary>
	public abstract class NodeView : IEnumerable, IDisposable
	{
		private readonly NodeBase m_root;
		private readonly List<KeyValuePair<NodeClass, bool>> m_filters = new List<KeyValuePair<NodeClass, bool>>();
		internal readonly List<Node> Nodes = new List<Node>();

		protected NodeView(NodeBase root)
		{
			m_root = root;
			ShowDisabled = true;
			ShowDeleted = true;
		}

		public bool ShowDisabled { get; set; }
		public bool ShowDeleted { get; set; }
		public bool Recursive { get; set; }

		public void AddNodeClassFilter(NodeClass nc, bool bWithSubclasses)
		{
			m_filters.Add(new KeyValuePair<NodeClass, bool>(nc, bWithSubclasses));
		}

		public void InitView()
		{
			Nodes.Clear();
			Collect(m_root);
		}

		private void Collect(NodeBase parent)
		{
			foreach (Node node in parent.Children)
			{
				if ((node.IsDeleted && !ShowDeleted) || (node.IsDisabled() && !ShowDisabled))
					continue;
				if (m_filters.Count == 0 || m_filters.Exists(f => f.Key == node.Class || (f.Value && node.Class.IsClass(f.Key.Name))))
					Nodes.Add(node);
				if (Recursive)
					Collect(node);
			}
		}

		public int Count
		{
			get { return Nodes.Count; }
		}

		public Node this[int iIndex]
		{
			get { return Nodes[iIndex]; }
		}

		public IEnumerator GetEnumerator()
		{
			return Nodes.GetEnumerator();
		}

		public void Dispose()
		{
			Nodes.Clear();
		}
	}

	public class ListView : NodeView
	{
		public ListView(NodeBase root) : base(root)
		{
		}
	}
}
