namespace Nap.Store
{
	/// <summary>
	/// The storage medium a caller picks; PreferencesFactory asks it for the root nodes, so the
	/// store decides which kind of node is returned.
	/// </summary>
	public abstract class BackingStore
	{
		#region Public Methods
		/// <summary>
		/// Returns the user root node of this store.
		/// </summary>
		public abstract IPreferencesNode GetUserRootNodeFromStorage();

		/// <summary>
		/// Returns the system (machine-wide) root node of this store.
		/// </summary>
		public abstract IPreferencesNode GetSystemRootNodeFromStorage();
		#endregion
	}
}
