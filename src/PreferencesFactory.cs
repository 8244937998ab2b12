namespace Nap
{
    using Nap.Store;
    /// <summary>
    /// Static factory providing management operations on preferences node sub-systems.
    /// </summary>
    public abstract class PreferencesFactory
    {
        #region Public Constructors
        #endregion

        #region Public Methods
		/// <summary>
		/// Used internally to access the root node. In the case of a file-based
		/// preferences node, it is imperative that the directory based
		/// preferences node is retrieved from a call to this static method from
		/// the PreferencesFactory.  Calling this method from a specific storage 
		/// type will result in an IO exception.
		/// </summary>
		public static IPreferencesNode GetUserRootNode(BackingStore factory)
		{
			// The backing store chosen by the caller decides which kind of root node is returned.
			return factory.GetUserRootNodeFromStorage();
		}

		/// <summary>
		/// Used internally to access the system root node. In the case of a
		/// file-based preferences node, it is imperative that the directory
		/// based preferences node is retrieved from a call to this static
		/// method from the PreferencesFactory.  Calling this method from a
		/// specific storage type will result in an IO exception.
		/// </summary>
		public static IPreferencesNode GetSystemRootNode(BackingStore factory)
		{
			// Same as the user root, but for the machine-wide tree.
			return factory.GetSystemRootNodeFromStorage();

		}
        #endregion

        #region Protected Constructors
        /// <summary>
        /// Protected so the class serves only as a holder for the static methods.
        /// </summary>
        protected PreferencesFactory()
        {
        }
        #endregion

        #region Protected Methods
        #endregion
    }
}
