/*
 * Carries the list item being renamed and a Cancel flag, both fixed at construction, plus Label
 * and NewText strings that handlers can set.
 */
using System;

namespace Client
{
    public partial class RenameListItemEventArgs : EventArgs
    {
        public RenameListItemEventArgs(IListItem listItem, bool cancel)
        {
            ListItem = listItem;
            Cancel = cancel;
        }

        public bool Cancel { get; }
        public IListItem ListItem { get; }

        public string Label { get; set; }

        public string NewText { get; set; }
    }
}
