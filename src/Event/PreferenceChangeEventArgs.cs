namespace Nap.Event
{
	using System;

	/// <summary>
	/// Event argument object for PreferenceChanged events.
	/// </summary>
	public class PreferenceChangeEventArgs : EventArgs
	{
		#region Private Member Variables
		/// <summary>
		/// The key whose value was set or removed.
		/// </summary>
		private readonly string key;

		/// <summary>
		/// The new value under the key (null when the value was removed).
		/// </summary>
		private readonly object newValue;
		#endregion

		#region Public Constructors
		public PreferenceChangeEventArgs(string changedKey, object changedNewValue)
		{
			key = changedKey;
			newValue = changedNewValue;
		}
		#endregion

		#region Public Properties
		public string Key
		{
			get { return key; }
		}

		public object NewValue
		{
			get { return newValue; }
		}
		#endregion
	}
}
