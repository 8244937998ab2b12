/*
 * Builds a preferences tree in memory and forwards every value operation to the abstract
 * StorageXxxx methods of a concrete store. Each node registers itself in its parent's children
 * dictionary from its constructor, so GetNodeForPath finds nodes already built and asks the store
 * only for missing ones. The indexer turns a typed value into text, bytes or an XML-serialized
 * object, and the typed getters parse stored text back with the invariant culture. Value changes
 * raise PreferenceChanged on the node; adding or removing a child raises an event on the parent.
 */
namespace Nap
{
	using Nap.Event;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;

	/// <summary>
	/// Implements IPreferencesNode on top of the StorageXxxx methods that each backing store
	/// overrides; it holds the node tree, resolves paths and raises the events.
	/// </summary>
	public abstract class AbstractPreferencesNode : IPreferencesNode
	{
		#region Private Constants
		private const char PathSeparatorChar = '/';
		#endregion

		#region Private Member Variables
		// the child nodes this node holds, by name
		private readonly Dictionary<string, AbstractPreferencesNode> children = new Dictionary<string, AbstractPreferencesNode>();
		#endregion

		#region Protected Member Variables
		protected readonly AbstractPreferencesNode parent;
		protected readonly string name;
		// "/" for a root, "/a", "/a/b" below it
		protected readonly string absolutePath;
		protected readonly bool isSystemNode;
		#endregion

		#region Protected Constructors
		/// <summary>
		/// Sets up the node and registers it as a child of its parent.
		/// </summary>
		/// <param name="parent">parent node (null for top-level)</param>
		/// <param name="name">name of the new node</param>
		/// <param name="isSystemNode">true for a system node</param>
		protected AbstractPreferencesNode(AbstractPreferencesNode parent, string name, bool isSystemNode)
		{
			this.parent = parent;
			this.name = name;
			this.isSystemNode = isSystemNode;
			if (parent == null)
			{
				absolutePath = PathSeparatorChar.ToString();
			}
			else
			{
				// Children of a root take no prefix, so the root's child a gets /a rather than
				// //a, and a's child b gets /a/b. The dictionary assignment replaces any earlier
				// child of the same name.
				absolutePath = (parent.parent == null ? string.Empty : parent.absolutePath) + PathSeparatorChar + name;
				parent.children[name] = this;
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// IndexerName makes the indexer compile to a property named Value instead of the default
		/// Item.
		/// </summary>
		[IndexerName("Value")]
		public object this[string key]
		{
			set
			{
				// byte[] is tested first and goes to binary storage; double and float use the
				// round-trip R format so parsing gives back the same value, e.g. 0.1 + 0.2 is kept
				// as 0.30000000000000004; any type outside the listed ones goes to XML
				// serialization.
				if (value is byte[])
					StoragePutBinary(key, (byte[])value);
				else if (value is double)
					StoragePutText(key, ((double)value).ToString("R", CultureInfo.InvariantCulture));
				else if (value is float)
					StoragePutText(key, ((float)value).ToString("R", CultureInfo.InvariantCulture));
				else if (value is string || value is bool || value is int || value is long || value is decimal)
					StoragePutText(key, Convert.ToString(value, CultureInfo.InvariantCulture));
				else
					StoragePutSerializableObject(key, value);
				// The event carries the object as given, not the text that was stored.
				OnPreferenceChanged(key, value);
			}
		}

		public string AbsolutePath
		{
			get { return absolutePath; }
		}

		public string[] ChildrenNames
		{
			// Both this and Children return a fresh array, so callers cannot change the
			// dictionary; order follows dictionary enumeration.
			get { return new List<string>(children.Keys).ToArray(); }
		}

		public IPreferencesNode[] Children
		{
			get { return new List<IPreferencesNode>(children.Values).ToArray(); }
		}

		public string[] Keys
		{
			get { return StorageKeys(); }
		}

		public string Name
		{
			get { return name; }
		}

		public IPreferencesNode Parent
		{
			get { return parent; }
		}

		public IPreferencesNode Root
		{
			get
			{
				AbstractPreferencesNode node = this;
				while (node.parent != null)
					node = node.parent;
				return node;
			}
		}

		public bool IsSystemNode
		{
			get { return isSystemNode; }
		}

		/// <summary>
		/// The directory that holds this node's values; null where the store keeps no directory.
		/// </summary>
		public virtual DirectoryInfo FileSystemRepresentative
		{
			get { return null; }
		}
		#endregion

		#region Public Methods
		public string GetString(string key, string def)
		{
			string text = StorageGetText(key);
			return text == null ? def : text;
		}

		public bool GetBoolean(string key, bool def)
		{
			string text = StorageGetText(key);
			// A missing key yields the default; stored text that does not parse, such as a
			// non-boolean string here, makes the Parse call throw.
			return text == null ? def : bool.Parse(text);
		}

		public byte[] GetByteArray(string key, byte[] def)
		{
			byte[] binary = StorageGetBinary(key);
			return binary == null ? def : binary;
		}

		public double GetDouble(string key, double def)
		{
			string text = StorageGetText(key);
			return text == null ? def : double.Parse(text, CultureInfo.InvariantCulture);
		}

		public float GetSingle(string key, float def)
		{
			string text = StorageGetText(key);
			return text == null ? def : float.Parse(text, CultureInfo.InvariantCulture);
		}

		public int GetInt32(string key, int def)
		{
			string text = StorageGetText(key);
			return text == null ? def : int.Parse(text, CultureInfo.InvariantCulture);
		}

		public long GetInt64(string key, long def)
		{
			string text = StorageGetText(key);
			return text == null ? def : long.Parse(text, CultureInfo.InvariantCulture);
		}

		public decimal GetDecimal(string key, decimal def)
		{
			string text = StorageGetText(key);
			return text == null ? def : decimal.Parse(text, CultureInfo.InvariantCulture);
		}

		public object GetSerializedObject(string key, Type type, object def)
		{
			// A new XmlSerializer is built for the requested type on every call.
			object result = StorageGetSerializedObject(key, new XmlSerializer(type));
			return result == null ? def : result;
		}

		public long Length(string key)
		{
			string text = StorageGetText(key);
			// Length is the character count of the stored text, 0 when there is none.
			return text == null ? 0 : text.Length;
		}

		public void Copy(string key, string duplicateKey)
		{
			string text = StorageGetText(key);
			StoragePutText(duplicateKey, text);
			OnPreferenceChanged(duplicateKey, text);
		}

		public void Append(string key, string text)
		{
			// Concatenating null with text gives the text, so appending to a missing key stores
			// only the appended part, e.g. Append("new", "x") stores x.
			string newText = StorageGetText(key) + text;
			StoragePutText(key, newText);
			OnPreferenceChanged(key, newText);
		}

		public bool RemovePreference(string key)
		{
			bool removed = StorageRemovePreferenceFromNode(key);
			if (removed)
				OnPreferenceChanged(key, null);
			return removed;
		}

		public void RemoveAllPreferences()
		{
			// Keys are read before the store is cleared so that one removal event can be raised
			// per former key.
			string[] keys = StorageKeys();
			StorageRemoveAllPreferencesFromNode();
			foreach (string key in keys)
				OnPreferenceChanged(key, null);
		}

		public void SynchronizeWithStore()
		{
			// Recursion covers only children already registered in this node's dictionary.
			StorageSynchronize();
			foreach (AbstractPreferencesNode child in children.Values)
				child.SynchronizeWithStore();
		}

		public IPreferencesNode GetNodeForPath(string pathName)
		{
			// A leading slash starts from the root, anything else from this node; empty segments
			// are dropped, so b//c/ walks b then c, and / or an empty path returns the start node
			// itself.
			AbstractPreferencesNode node = pathName.StartsWith(PathSeparatorChar.ToString()) ? (AbstractPreferencesNode)Root : this;
			foreach (string childName in pathName.Split(new char[] { PathSeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
			{
				AbstractPreferencesNode child;
				if (!node.children.TryGetValue(childName, out child))
				{
					// the store creates the child, which registers itself with node
					child = (AbstractPreferencesNode)node.StorageGetChildNodeForPath(childName);
					// ChildNodeAdded fires on the parent only for a child newly obtained from the
					// store, never for one already in the dictionary.
					if (node.ChildNodeAdded != null)
						node.ChildNodeAdded(node, new ChildNodeEventArgs(child));
				}
				node = child;
			}
			return node;
		}

		public bool NodeExists(string pathName)
		{
			AbstractPreferencesNode node = pathName.StartsWith(PathSeparatorChar.ToString()) ? (AbstractPreferencesNode)Root : this;
			foreach (string childName in pathName.Split(new char[] { PathSeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Only the in-memory dictionary is consulted; nothing is created or read from the
				// store, and the first missing segment returns false.
				if (!node.children.TryGetValue(childName, out node))
					return false;
			}
			return true;
		}

		public void RemoveNode()
		{
			// The store removal runs first; only then is the node detached from its parent and
			// ChildNodeRemoved raised on the parent. A root has no parent, so nothing is detached
			// or raised.
			StorageRemoveNode();
			if (parent != null)
			{
				parent.children.Remove(name);
				if (parent.ChildNodeRemoved != null)
					parent.ChildNodeRemoved(parent, new ChildNodeEventArgs(this));
			}
		}
		#endregion

		#region Event Declarations
		public event ChildNodeEventHandler ChildNodeAdded;
		public event ChildNodeEventHandler ChildNodeRemoved;
		public event PreferenceChangeEventHandler PreferenceChanged;
		#endregion

		#region Protected Methods
		#region StorageXxxx abstract methods
		// each backing store implements these against its own medium

		/// <summary>
		/// Creates (or opens) the child node in the store; the new node registers itself with
		/// this node.
		/// </summary>
		protected abstract IPreferencesNode StorageGetChildNodeForPath(string childNodeName);

		protected abstract void StorageSynchronize();

		protected abstract byte[] StorageGetBinary(string key);

		protected abstract object StorageGetSerializedObject(string key, XmlSerializer serializer);

		protected abstract string StorageGetText(string key);

		protected abstract string[] StorageKeys();

		protected abstract void StoragePutBinary(string key, byte[] val);

		protected abstract void StoragePutSerializableObject(string key, object val);

		protected abstract void StoragePutText(string key, string val);

		protected abstract void StorageRemoveAllPreferencesFromNode();

		protected abstract void StorageRemoveNode();

		protected abstract bool StorageRemovePreferenceFromNode(string key);
		#endregion
		#endregion

		#region Private Methods
		private void OnPreferenceChanged(string key, object newValue)
		{
			if (PreferenceChanged != null)
				PreferenceChanged(this, new PreferenceChangeEventArgs(key, newValue));
		}
		#endregion
	}
}
