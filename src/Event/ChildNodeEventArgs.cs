/*
 * Carries one preferences node as the payload of child-node events, given at construction and read
 * back through ChildNode.
 */
using System;

namespace Nap.Event
{
    /// <summary>
    /// Event argument object for ...ChildNode... events.
    /// </summary>
    public class ChildNodeEventArgs : EventArgs
    {
        #region Private Constants
        #endregion

        #region Private Static Variables
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Set only in the constructor and readonly, so each instance reports the same node for its
        /// whole life.
        /// </summary>
        private readonly IPreferencesNode childNode;
        #endregion

        #region Private Constructors
        #endregion

        #region Public Constructors
        /// <summary>
        /// Stores the given node as is, with no null check, so a null argument is later returned by
        /// ChildNode.
        /// </summary>
        public ChildNodeEventArgs(IPreferencesNode changedChildNode)
        {
            childNode = changedChildNode;
        }
        #endregion

        #region Public Properties
        public IPreferencesNode ChildNode
        {
            get { return childNode; }
        }
        #endregion

        #region Public Methods
        #endregion

        #region Protected Properties
        #endregion

        #region Protected Methods
        #endregion
    }
}
