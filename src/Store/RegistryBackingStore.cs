namespace Nap.Store
{
	/// <summary>
	/// Keeps the preferences in the Windows registry (RegistryPreferencesNode).
	/// </summary>
	public class RegistryBackingStore : BackingStore
	{
		#region Public Methods
		public override IPreferencesNode GetUserRootNodeFromStorage()
		{
			return RegistryPreferencesNode.RegistryUserRootNode;
		}

		public override IPreferencesNode GetSystemRootNodeFromStorage()
		{
			return RegistryPreferencesNode.RegistrySystemRootNode;
		}
		#endregion
	}
}
