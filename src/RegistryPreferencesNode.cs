namespace Nap
{
	using Microsoft.Win32;
	using System;
	using System.IO;
	using System.Xml.Serialization;

	/// <summary>
	/// Implementation of the IPreferencesNode interface on the Windows platform.
	/// This implementation uses a Windows registry as a storage medium.
	/// </summary>
	internal class RegistryPreferencesNode : AbstractPreferencesNode
	{
		#region Private Constants
		/// <summary>
		/// Node paths use '/' and are turned into registry paths by swapping each '/' for this
		/// character.
		/// </summary>
		private const char RegistryPathSeparatorChar = '\\';
		#endregion

		#region Private Member Variables
		// These static variables will automatically be initialized when this class is first used
		private static readonly IPreferencesNode registrySystemRootNode;
		private static readonly IPreferencesNode registryUserRootNode;
		private static readonly string appSpecificRegKeyName;

		// this specific instance's Registry.Key
		private readonly RegistryKey registryRepresentative;
		#endregion

		static RegistryPreferencesNode()
		{
			// Every node key sits under this prefix; a node at "/a/b" maps to
			// "Software\talvifen\a\b" (with the separator between prefix and path coming from the
			// absolute path itself).
			appSpecificRegKeyName = @"Software\" + "talvifen" + RegistryPathSeparatorChar;
			try
			{
				// initialize root node instances - build their subtrees of this preference node structure
				registrySystemRootNode = new RegistryPreferencesNode(null, string.Empty, true, true);
				// Root nodes are built with recurse true, so only their direct subkeys become
				// child nodes at startup; deeper levels are built when a child is asked for.
				registryUserRootNode = new RegistryPreferencesNode(null, string.Empty, false, true);
			}
			catch (Exception e)
			{
				// A failure here leaves the type unusable; any later access to this class raises a
				// TypeInitializationException wrapping this one.
				throw new PreferencesStorageException(@"Exception raised while initializing RegistryUserPreferencesNode", e);
			}

		}

		#region Public Constructors
		#endregion

		#region Public Properties
		/// <summary>
		/// Singleton accessor to the system root node instance of
		/// this preferences node sub-system.
		/// </summary>
		internal static IPreferencesNode RegistrySystemRootNode
		{
			get { return registrySystemRootNode; }
		}


		/// <summary>
		/// Singleton accessor to the user root node instance of
		/// this preferences node sub-system.
		/// </summary>
		internal static IPreferencesNode RegistryUserRootNode
		{
			get { return registryUserRootNode; }
		}
		#endregion

		#region Private Constructors
		/// <summary>
		/// Internal constructor for building the specific node structures.
		/// This constructor walks the registry, loading the child nodes.
		/// </summary>
		/// <param name="parent">parent node (null for top-level)</param>
		/// <param name="name">name of the new node</param>
		/// <param name="isSystemNode">true for a system node</param>
		/// <param name="recurse">switch to control whether to build the child nodes, or just individual nodes</param>
		private RegistryPreferencesNode(AbstractPreferencesNode parent, string name, bool isSystemNode, bool recurse)
			: base(parent, name, isSystemNode)
		{
			try
			{
				// create or open our representative key w/in the registry
				if (isSystemNode)
				{
					// CreateSubKey opens the key if it exists and creates it otherwise, so
					// building a node always leaves a key behind in the registry.
					registryRepresentative = Registry.LocalMachine.CreateSubKey(appSpecificRegKeyName + absolutePath.Replace('/', RegistryPathSeparatorChar));
				}
				else
				{
					registryRepresentative = Registry.CurrentUser.CreateSubKey(appSpecificRegKeyName + absolutePath.Replace('/', RegistryPathSeparatorChar));
				}

				// rebuild any sub-nodes
				if (recurse)
				{
					foreach (string childNodeName in registryRepresentative.GetSubKeyNames())
					{
						// The new child registers itself with this node through the base
						// constructor; the instance is not kept here.
						new RegistryPreferencesNode(this, childNodeName, this.isSystemNode, false);
					}
				}
			}
			catch (Exception e)
			{
				// wrap the exception in a PreferencesStorageException
				throw new PreferencesStorageException(@"Exception raised while creating RegistryUserPreferencesNode", e);
			}
		}
		#endregion

		#region Protected Methods
		#region StorageXxxx abstract method implementations
		// for the most part, these just pass-through to the registry representation

		protected override IPreferencesNode StorageGetChildNodeForPath(string childNodeName)
		{
			// Asking for a child creates its key if absent and loads its immediate subkeys.
			return new RegistryPreferencesNode(this, childNodeName, isSystemNode, true);
		}

		protected override void StorageSynchronize()
		{
			// Flush forces pending changes of this key to disk; it is not needed for other readers
			// to see them.
			registryRepresentative.Flush();
		}

		protected override byte[] StorageGetBinary(string key)
		{
			return (byte[])registryRepresentative.GetValue(key);
		}

		protected override object StorageGetSerializedObject(string key, XmlSerializer serializer)
		{
			// The cast fails with InvalidCastException if the value under this key was stored as
			// text rather than bytes.
			byte[] binVal = (byte[])registryRepresentative.GetValue(key);
			if (binVal != null)
			{
				// Deserialize XmlSerializer-written data from the stored bytes
				Stream memoryStream = new MemoryStream(binVal);
				// The serializer must match the type that was written, otherwise Deserialize
				// throws.
				Object resultObject = serializer.Deserialize(memoryStream);
				memoryStream.Close();
				return resultObject;
			}

			return null;
		}
		
		protected override string StorageGetText(string key)
		{
			return (string)registryRepresentative.GetValue(key);
		}

		protected override string[] StorageKeys()
		{
			return registryRepresentative.GetValueNames();
		}
		
		protected override void StoragePutBinary(string key, byte[] val)
		{
			registryRepresentative.SetValue(key, val);
		}
		
		protected override void StoragePutSerializableObject(string key, object val)
		{
			MemoryStream memoryStream = new MemoryStream();
			// The serializer is built from the runtime type of the value, so a null value throws
			// here before anything is written.
			XmlSerializer serializer = new XmlSerializer(val.GetType());
			serializer.Serialize(memoryStream, val);
			// ToArray still works after Close on a MemoryStream, so closing first is harmless.
			memoryStream.Close();
			byte[] serial = memoryStream.ToArray();

			// Store serialized preference locally
			registryRepresentative.SetValue(key, serial);
		}
		
		protected override void StoragePutText(string key, string val)
		{
			registryRepresentative.SetValue(key, val);
		}

		protected override void StorageRemoveAllPreferencesFromNode()
		{
			string[] keyNames = registryRepresentative.GetValueNames();
			// Names are read into an array first so the loop does not enumerate values while
			// deleting them.
			foreach (string keyName in keyNames)
				registryRepresentative.DeleteValue(keyName);
		}
		
		protected override void StorageRemoveNode()
		{
			// Assumes the parent is a registry node; the root has no parent and would fail here.
			RegistryPreferencesNode regParent = (RegistryPreferencesNode)parent;
			// Deletes the key with all its subkeys through the parent, since a key cannot delete
			// itself.
			regParent.registryRepresentative.DeleteSubKeyTree(name);
			
			// also release the key of the removed node
			registryRepresentative.Close();
		}

		protected override bool StorageRemovePreferenceFromNode(string key)
		{
			// A missing value returns null, so false is returned without calling DeleteValue,
			// which would throw on a missing name.
			if (registryRepresentative.GetValue(key) == null)
				return false;

			registryRepresentative.DeleteValue(key);
			return true;
		}
		#endregion
		#endregion
	}
}
