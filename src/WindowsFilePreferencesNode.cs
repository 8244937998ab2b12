namespace Nap
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Implementation of the IPreferencesNode interface on the Microsoft Windows platform.
    /// This implementation uses the OS file system cum XML files to store the
    /// preference values.
    /// </summary>
    internal class WindowsFilePreferencesNode: AbstractPreferencesNode
    {
        #region Private Member Variables
		
        // These two static variables will automatically be initialized when this class is first constructed or a static member accessed
        private static IPreferencesNode fileSystemRootNode;
		private static IPreferencesNode fileUserRootNode;
		
		private static readonly string appSystemRootDirectory;
		private static readonly string appUserRootDirectory;
		/// <summary>
		/// Both roots end in this folder under the common and the per-user local application data
		/// folders.
		/// </summary>
		private static readonly string appSpecificDirectoryName = "talvifen";

		// this specific instance's persistence directory
		private readonly DirectoryInfo fileSystemRepresentative;
		
        #endregion

		static WindowsFilePreferencesNode()
		{
			// For example "C:\ProgramData" becomes "C:\ProgramData\talvifen"; node "/a" then maps
			// to "C:\ProgramData\talvifen\a".
			appSystemRootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + appSpecificDirectoryName;
			appUserRootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + appSpecificDirectoryName;
			// initialize root node instances - build their subtrees of this preference node structure
			fileSystemRootNode = new WindowsFilePreferencesNode(null, string.Empty, true, true);
			// Unlike the registry roots, whose children are built with recurse false, every level
			// recurses here, so the whole directory tree is loaded at startup.
			fileUserRootNode = new WindowsFilePreferencesNode(null, string.Empty, false, true);
		}

		#region Public Constructors
		#endregion

        #region Public Properties
        /// <summary>
        /// Singleton accessor to the system root node instance of
        /// this preferences node sub-system (<tt>fileSystemRootNode</tt>).
        /// </summary>
        internal static IPreferencesNode WindowsFileSystemRootNode
        {
            get
			{
                return fileSystemRootNode;
            }
        }

        /// <summary>
        /// Singleton accessor to the user root node instance of
        /// this preferences node sub-system (<tt>fileUserRootNode</tt>).
        /// </summary>
         internal static IPreferencesNode WindowsFileUserRootNode
        {
            get
			{
                return fileUserRootNode;
            }
        }

		/// <summary>
		/// Returns a reference to the user root directory of this preferences sub-system.
		/// </summary>
		public override DirectoryInfo FileSystemRepresentative
		{
			get
			{
				// Always the user root directory, whatever node this is called on.
				return new DirectoryInfo(appUserRootDirectory);
			}
		}
        #endregion

        #region Internal Constructors
		/// <summary>
		/// Internal constructor for building the specific node structures.
		/// This constructor recursively walks the file system, loading the tree
		/// bottom-up.
		/// </summary>
		/// <param name="parent">parent node (null for top-level)</param>
		/// <param name="name">name of the new node</param>
		/// <param name="isSystemNode">true for a system node</param>
		/// <param name="recurse">switch to control whether to build the full tree, or just individual nodes</param>
        internal WindowsFilePreferencesNode(AbstractPreferencesNode parent, String name, bool isSystemNode, bool recurse): base(parent, name, isSystemNode)
        {
			try
			{
				// create or open our representative directory in the file system
				if (isSystemNode)
				{
					// CreateDirectory returns the existing directory if present, so building a
					// node always leaves a directory behind.
					fileSystemRepresentative = Directory.CreateDirectory(appSystemRootDirectory + absolutePath.Replace('/', Path.DirectorySeparatorChar));
				}
				else
				{
					fileSystemRepresentative = Directory.CreateDirectory(appUserRootDirectory + absolutePath.Replace('/', Path.DirectorySeparatorChar));
				}

				// rebuild any sub-nodes
				if (recurse)
				{
					foreach (DirectoryInfo childDir in fileSystemRepresentative.GetDirectories())
					{
						// Recursion follows every subdirectory, so a deep tree is read in full on
						// construction.
						new WindowsFilePreferencesNode(this, childDir.Name, isSystemNode, true);
					}
				}
			}
			catch (Exception e)
			{
				// wrap the exception in a PreferencesStorageException
				throw new PreferencesStorageException(@"Exception raised while creating FileUserPreferencesNode", e);
			}
		}
        #endregion

        #region Protected Methods
		#region StorageXxxx abstract method implementations
		// for the most part, these just pass-through to the file system representation
		
		protected override IPreferencesNode StorageGetChildNodeForPath(string childNodeName)
		{
			// Creates the child directory if absent and loads its whole subtree.
			return new WindowsFilePreferencesNode(this, childNodeName, isSystemNode, true);
		}
		
		// file-based preferences simply do nothing with this call
		protected override void StorageSynchronize() {}
		
		protected override byte[] StorageGetBinary(string key)
		{
			// Each key is a file named after the key in the node's directory, so a key must be a
			// valid file name.
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			if (!fileInfo.Exists)
				return null;
			
			Stream fileStream = fileInfo.OpenRead();
			BinaryReader fileBinaryReader = new BinaryReader(fileStream);
			byte[] readBinBuf = new byte[fileInfo.Length];
			// The cast to int limits a value to 2 GB; a single Read call is relied on to fill the
			// buffer.
			fileBinaryReader.Read(readBinBuf, 0, (int) fileInfo.Length);
			fileBinaryReader.Close();
			return readBinBuf;
		}
		
		protected override object StorageGetSerializedObject(string key, XmlSerializer serializer)
		{
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			if (!fileInfo.Exists)
				return null;
			
			// The stream is closed even when Deserialize throws on data it cannot read.
			using (Stream fileStream = fileInfo.OpenRead())
			{
				return serializer.Deserialize(fileStream);
			}
		}
		
		protected override string StorageGetText(string key)
		{
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			if (!fileInfo.Exists)
				return null;
			
			Stream fileStream = fileInfo.OpenRead();
			TextReader fileTextReader = new StreamReader(fileStream);
			string result = fileTextReader.ReadToEnd();
			fileTextReader.Close();
			return result;
		}

		protected override string[] StorageKeys()
		{
			// Every file in the directory counts as a key, including any not written through this
			// class.
			FileInfo[] files = fileSystemRepresentative.GetFiles();
			string[] filenames = new string[files.Length];
			for (int i = 0; i < filenames.Length; i++)
				filenames[i] = files[i].Name;
			return filenames;
		}
		
		protected override void StoragePutBinary(string key, byte[] val)
		{
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			// FileMode.Create truncates an existing file, so a put replaces the old value
			// completely.
			Stream fileStream = fileInfo.Open(FileMode.Create);
			BinaryWriter fileBinaryWriter = new BinaryWriter(fileStream);
			fileBinaryWriter.Write(val);
			fileBinaryWriter.Close();
		}
		
		protected override void StoragePutSerializableObject(string key, object val)
		{
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			// Built before the file is opened, so a type the serializer cannot handle leaves the
			// stored value untouched.
			XmlSerializer serializer = new XmlSerializer(val.GetType());
			using (Stream fileStream = fileInfo.Open(FileMode.Create))
			{
				serializer.Serialize(fileStream, val);
			}
		}
		
		protected override void StoragePutText(string key, string val)
		{
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			// CreateText overwrites an existing file and writes UTF-8.
			TextWriter fileTextWriter = fileInfo.CreateText();
			fileTextWriter.Write(val);
			fileTextWriter.Close();
		}
		
		protected override void StorageRemoveAllPreferencesFromNode()
		{
			FileInfo[] files = fileSystemRepresentative.GetFiles();
			foreach (FileInfo file in files)
				file.Delete();
		}
		
		protected override void StorageRemoveNode()
		{
			// Deletes the directory recursively with all child nodes and values.
			fileSystemRepresentative.Delete(true);
		}

		protected override bool StorageRemovePreferenceFromNode(string key)
		{
			FileInfo fileInfo = new FileInfo(fileSystemRepresentative.FullName + Path.DirectorySeparatorChar + key);
			if (!fileInfo.Exists)
				return false;

			fileInfo.Delete();
			return true;
		}
		#endregion
		#endregion
	}
}
