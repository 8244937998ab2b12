/*
 * Handler signature for the ChildNodeAdded and ChildNodeRemoved node events.
 */
using System;

namespace Nap.Event
{
	public delegate void ChildNodeEventHandler(Object sender, ChildNodeEventArgs args);
}
