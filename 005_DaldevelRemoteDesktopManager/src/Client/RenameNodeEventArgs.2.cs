namespace Client
{
    using System;

    /// <summary>
    /// Represents the method that allow nodes to manually rename the selected node.
    /// </summary>
    public class RenameNodeEventArgs : EventArgs
    {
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
