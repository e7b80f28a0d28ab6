namespace Client
{
    using System;

    /// <summary>
    /// Holds the old label and the new text for a renamed list item.
    /// </summary>
    public class RenameListItemEventArgs : EventArgs
    {
        public string Label { get; set; }

        public string NewText { get; set; }
    }
}
