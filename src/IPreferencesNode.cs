namespace Nap
{
	using Nap.Event;
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// This interface tries to mirror that of java.util.Preferences with
	/// a few notable exceptions.
	/// </summary>
	/// 
	public interface IPreferencesNode
	{
        /// <summary>
        /// Exposed to other .NET languages as a property named "Value"; the indexer can only set,
        /// not read.
        /// </summary>
        [IndexerName("Value")]
        object this[string key] { set; }

        // 
		// Basic node / store info
		// 

		// the absolute path of this node
		string AbsolutePath { get; }

		// a list of the children names of this node
		string[] ChildrenNames { get; }

		// a list references to the child nodes of this node
		IPreferencesNode[] Children { get; }

		// a list of keys
		string[] Keys { get; }

		// the name of this node
		string Name { get; }

		// the parent node of this node (if this node is the root node of the appropriate type [system|user], returns null)
		IPreferencesNode Parent { get; }

		// the root node of this node
		IPreferencesNode Root { get; }

		// returns true if this node is a system node
		bool IsSystemNode { get; }

		// 
		// preferences access methods
		// 

		string GetString(string key, string def);
		
		/// <summary>
		/// The typed getters take a default that is returned when the key holds no value.
		/// </summary>
		bool GetBoolean(string key, bool def);
		
		byte[] GetByteArray(string key, byte[] def);
		
		double GetDouble(string key, double def);
		
		float GetSingle(string key, float def);
		
		int GetInt32(string key, int def);
		
		long GetInt64(string key, long def);
		
		decimal GetDecimal(string key, decimal def);

		// For example, with an object 'valOb' of type ValueObject:
		// 		valOb = (ValueObject) node.GetSerializedObject(@"ValueObject", typeof(ValueObject),
		// 			new ValueObject());
		// or:
		// 		ValueObject valOb = (ValueObject) 
		// 			node.GetSerializedObject("ValueObject", typeof(ValueObject), null);
		object GetSerializedObject(string key, Type type, object def);

		/// <summary>
		/// Reports the size of the value stored under the key.
		/// </summary>
		long Length(string key);
		
		void Copy(string key, string duplicateKey);

		void Append(string key, string text);

		void RemoveAllPreferences();
		
		void SynchronizeWithStore();

		/// <summary>
		/// Path is relative to this node or absolute when it starts with '/'; missing nodes along
		/// it are created.
		/// </summary>
		IPreferencesNode GetNodeForPath(string pathName);
		
		/// <summary>
		/// Tells whether a node exists at the path.
		/// </summary>
		bool NodeExists(string pathName);
		

		/// <summary>
		/// Removes this node together with all its children from the store.
		/// </summary>
		void RemoveNode();

		/// <summary>
		/// Returns false when the key had no value.
		/// </summary>
		bool RemovePreference(string key);
		// 
		// events
		// 
		#region Event Declarations
		event ChildNodeEventHandler ChildNodeAdded;
		/// <summary>
		/// Raised on the parent when a child node is removed.
		/// </summary>
		event ChildNodeEventHandler ChildNodeRemoved;
		/// <summary>
		/// Raised when a value under a key of this node is set or removed.
		/// </summary>
		event PreferenceChangeEventHandler PreferenceChanged;
		#endregion
	}
}
