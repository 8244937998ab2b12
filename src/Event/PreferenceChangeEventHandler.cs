/*
 * Handler signature for the PreferenceChanged event of preferences nodes.
 */
using System;

namespace Nap.Event
{
	public delegate void PreferenceChangeEventHandler(Object sender, PreferenceChangeEventArgs args);
}
