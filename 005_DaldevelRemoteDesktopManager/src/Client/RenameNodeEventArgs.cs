using System;

namespace Client
{
    /// <summary>
    /// Represents the method that allow nodes to manually rename the selected node.
    /// </summary>
    public partial class RenameNodeEventArgs : EventArgs
    {
        /// <summary>
        /// The cancel flag is fixed when the event is raised, because the property has no setter
        /// and handlers cannot change it.
        /// </summary>
        public RenameNodeEventArgs(ITreeListNode editedNode, bool cancel)
        {
            EditedNode = editedNode;
            Cancel = cancel;
        }

        public bool Cancel { get; }
        public ITreeListNode EditedNode { get; }

        /// <summary>
        /// The text requested to change. If it was a node's item, the node of the parentNode.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The new text to save on the node.
        /// </summary>
        public string NewText { get; set; }
    }
}
