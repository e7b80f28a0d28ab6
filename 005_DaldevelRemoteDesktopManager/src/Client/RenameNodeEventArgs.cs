using System;

namespace Client
{
    public class RenameNodeEventArgs : EventArgs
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
    }
}
