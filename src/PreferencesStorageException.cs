namespace Nap
{
	using System;

	/// <summary>
	/// Raised when the backing store of a preferences node fails; the store's own exception is
	/// kept as the inner exception.
	/// </summary>
	public class PreferencesStorageException : Exception
	{
		#region Public Constructors
		public PreferencesStorageException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		#endregion
	}
}
