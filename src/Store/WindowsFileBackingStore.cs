namespace Nap.Store
{
	/// <summary>
	/// Keeps the preferences in a folder of files (WindowsFilePreferencesNode).
	/// </summary>
	public class WindowsFileBackingStore : BackingStore
	{
		#region Public Methods
		public override IPreferencesNode GetUserRootNodeFromStorage()
		{
			return WindowsFilePreferencesNode.WindowsFileUserRootNode;
		}

		public override IPreferencesNode GetSystemRootNodeFromStorage()
		{
			return WindowsFilePreferencesNode.WindowsFileSystemRootNode;
		}
		#endregion
	}
}
