// Stand-in for the configuration engine that loads the schema helpers: schemas read from the
// plug-in's schema files, their classes and properties, and the helper base classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Albetro.NodeEngine
{
	public class Schema
	{
		private readonly List<NodeClass> m_classes = new List<NodeClass>();

		public string Name { get; private set; }
		public ArrayList Includes { get; private set; }
		public SchemaHelper Helper { get; private set; }

		/// <summary>
		/// Loads a schema file; each included schema is read from the same folder as
		/// "&lt;name&gt;.xml" and gets its helper first.
		/// </summary>
		public static Schema Load(string strFile)
		{
			XElement xSchema = XDocument.Load(strFile).Root;
			Schema schema = new Schema();
			schema.Name = (string)xSchema.Attribute("Name");
			schema.Includes = new ArrayList();
			string strIncludes = (string)xSchema.Attribute("Include");
			if (strIncludes != null)
			{
				foreach (string strInclude in strIncludes.Split(','))
					schema.Includes.Add(Load(Path.Combine(Path.GetDirectoryName(strFile), strInclude.Trim() + ".xml")));
			}
			foreach (XElement xClass in xSchema.Elements("Class"))
			{
				NodeClass nc = new NodeClass(schema, (string)xClass.Attribute("Name"), (string)xClass.Attribute("Display"));
				string strBase = (string)xClass.Attribute("Base");
				if (strBase != null)
				{
					nc.Base = schema.FindClassIgnoreCondition(strBase);
					if (nc.Base == null)
						throw new InvalidDataException("Unknown base class " + strBase);
				}
				else
					nc.AddProperty(new NodeClassProperty("Name", "String", null, 1, false));
				foreach (XElement xProp in xClass.Elements("Property"))
				{
					nc.AddProperty(new NodeClassProperty((string)xProp.Attribute("Name"),
						(string)xProp.Attribute("Type") ?? "String", (string)xProp.Attribute("Default"),
						(uint?)xProp.Attribute("Instances") ?? 1, (bool?)xProp.Attribute("ReadOnly") ?? false));
				}
				schema.m_classes.Add(nc);
			}
			string strHelper = (string)xSchema.Attribute("Helper");
			if (strHelper != null)
			{
				schema.Helper = (SchemaHelper)Activator.CreateInstance(Type.GetType(strHelper, true));
				schema.Helper.Init(schema);
			}
			return schema;
		}

		public NodeClass FindClassIgnoreCondition(string strName)
		{
			return FindClassIgnoreCondition(strName, true);
		}

		public NodeClass FindClassIgnoreCondition(string strName, bool bSearchIncludes)
		{
			foreach (NodeClass nc in m_classes)
			{
				if (string.Compare(nc.Name, strName, true) == 0)
					return nc;
			}
			if (bSearchIncludes)
			{
				foreach (Schema s in Includes)
				{
					NodeClass nc = s.FindClassIgnoreCondition(strName, true);
					if (nc != null)
						return nc;
				}
			}
			return null;
		}
	}

	public class NodeClass
	{
		private readonly List<NodeClassProperty> m_properties = new List<NodeClassProperty>();
		private readonly string m_strDisplay;
		private NodeClassHelper m_helper;
		private bool m_bHelperAsked;

		internal NodeClass(Schema schema, string strName, string strDisplay)
		{
			Schema = schema;
			Name = strName;
			m_strDisplay = strDisplay;
		}

		public Schema Schema { get; private set; }
		public string Name { get; private set; }
		public NodeClass Base { get; internal set; }

		public string NameFromResource
		{
			get { return m_strDisplay ?? Name; }
		}

		/// <summary>
		/// The helper of the schema that defines the class, asked once and kept.
		/// </summary>
		public NodeClassHelper Helper
		{
			get
			{
				if (!m_bHelperAsked)
				{
					m_bHelperAsked = true;
					if (Schema.Helper != null)
						m_helper = Schema.Helper.GetHelper(this);
				}
				return m_helper;
			}
		}

		/// <summary>
		/// Properties of the base classes first, then the class's own.
		/// </summary>
		public IList<NodeClassProperty> Properties
		{
			get
			{
				List<NodeClassProperty> all = Base == null ? new List<NodeClassProperty>() : new List<NodeClassProperty>(Base.Properties);
				all.AddRange(m_properties);
				return all;
			}
		}

		internal void AddProperty(NodeClassProperty ncp)
		{
			m_properties.Add(ncp);
		}

		public bool IsClass(string strName)
		{
			for (NodeClass nc = this; nc != null; nc = nc.Base)
			{
				if (string.Compare(nc.Name, strName, true) == 0)
					return true;
			}
			return false;
		}

		public NodeClassProperty GetProperty(string strName)
		{
			foreach (NodeClassProperty ncp in Properties)
			{
				if (string.Compare(ncp.Name, strName, true) == 0)
					return ncp;
			}
			return null;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class NodeClassProperty
	{
		private readonly string m_strDefault;

		internal NodeClassProperty(string strName, string strType, string strDefault, uint dwInstances, bool bReadOnly)
		{
			Name = strName;
			Type = strType;
			m_strDefault = strDefault;
			Instances = dwInstances;
			ReadOnly = bReadOnly;
		}

		public string Name { get; private set; }
		public string Type { get; private set; }
		public uint Instances { get; private set; }
		public bool ReadOnly { get; private set; }

		/// <summary>
		/// The default for a node of the given class: its helper's, else the schema's, in the
		/// property's type.
		/// </summary>
		internal object GetDefault(NodeClass ncNode)
		{
			NodeClassHelper helper = ncNode.Helper;
			object value = helper != null ? helper.GetDefaultValue(this) : null;
			return Convert(value ?? m_strDefault);
		}

		/// <summary>
		/// Text set on a typed property is converted; DBNull clears the value. Returns false when
		/// the value does not fit the type.
		/// </summary>
		internal bool TryConvert(object value, out object converted)
		{
			converted = null;
			if (value == null || value == DBNull.Value)
				return true;
			try
			{
				switch (Type)
				{
					case "Boolean":
						converted = System.Convert.ToBoolean(value);
						return true;
					case "Int32":
						converted = System.Convert.ToInt32(value);
						return true;
					case "IP4Address":
						converted = value as IP4Address ?? IP4Address.Parse(value.ToString());
						return converted != null;
					case "IPv6Address":
						converted = value as IPv6Address ?? IPv6Address.Parse(value.ToString());
						return converted != null;
					case "String":
						converted = value.ToString();
						return true;
					default:
						converted = value;
						return true;
				}
			}
			catch (SystemException)
			{
				return false;
			}
		}

		internal object Convert(object value)
		{
			object converted;
			return TryConvert(value, out converted) ? converted : null;
		}
	}

	public abstract class SchemaHelper
	{
		public abstract string Name { get; }
		public abstract string Version { get; }

		public virtual void Init(Schema schema)
		{
		}

		public virtual NodeClassHelper GetHelper(NodeClass nc)
		{
			return null;
		}

		/// <summary>
		/// Null means the function is not handled by this helper.
		/// </summary>
		public virtual object ConditionParserFunctionCall(string strFuncName, NodeSet ns, NodeClass nc, Node node,
			ArrayList collArgs, bool bValidateOnly, ref Error err)
		{
			return null;
		}

		public virtual string GetImageResourceName(NodeClass nc, Node node, string strPrefix, string strSuffix)
		{
			return strPrefix + nc.Name + strSuffix;
		}
	}

	public abstract class NodeClassHelper
	{
		public virtual bool Validate(Node node)
		{
			return true;
		}

		public virtual void PostEndEdit(Node node)
		{
		}

		public virtual object GetDefaultValue(NodeClassProperty ncp)
		{
			return null;
		}

		public virtual uint GetInstanceToUse(NodeSet ns, NodeClassProperty ncp)
		{
			return 0;
		}

		public virtual object GetDynamicValue(NodeProperty np)
		{
			return null;
		}

		public virtual int CheckDynamic(Node node, ArrayList aRef)
		{
			return 0;
		}

		public virtual void OnDelete(Node node)
		{
		}

		public virtual void OnDisable(Node node)
		{
		}

		public virtual bool CanBeAdded(NodeBase nbParent, NodeClass nc, ref Error err)
		{
			return true;
		}

		public virtual bool CanBeDeleted(Node node, ref Error err)
		{
			return true;
		}
	}
}
