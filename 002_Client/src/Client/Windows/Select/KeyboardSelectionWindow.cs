/*
 * A modal dialog that lists the rows of a data table, sorted by name, and returns the chosen row.
 * Each store row holds the table's values plus its source row in column 3. OK, or activating a
 * row, stores that row in Keyboard and responds Ok. The default button responds None and cancel
 * responds Cancel; both leave Keyboard unchanged.
 */
using Gtk;
using Gdk;
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.Select
{
    public class KeyboardSelectionWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private TreeView tvKeyboards;

        #endregion

        #region Constructors

        public KeyboardSelectionWindow(Core.DataTable table) : this(table, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/KeyboardSelectionWindow.cs"))
        {
        }

        KeyboardSelectionWindow(Core.DataTable table, Builder builder) : base(builder.GetRawOwnedObject("KeyboardSelectionWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            ReadTable(table, tvKeyboards.Model as ListStore);
        }
        #endregion

        #region Properties

        public Core.DataRow Keyboard { get; private set; }

        #endregion

        #region Events

        private void OnRowActivate(object sender, RowActivatedArgs args)
        {
            // Activating a row takes the same path as the OK button.
            OnOk(sender, null);
        }

        private void OnDefault(object sender, EventArgs args)
        {
            // None is the answer that callers can tell apart from Ok and Cancel as the choice of
            // the default.
            Respond(ResponseType.None);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            TreeIter iter;

            var store = tvKeyboards.Model as ListStore;

            tvKeyboards.Selection.GetSelected(out iter);
            // Column 3 holds the DataRow placed there by ReadTable.
            Keyboard = store?.GetValue(iter, 3) as Core.DataRow;

            Respond(ResponseType.Ok);
            Hide();
        }
        #endregion

        private void ReadTable(Core.DataTable table, ListStore store) 
        {
            if (store == null)
                return;

            // The table's own row list is sorted in place, ignoring case, so the caller's table
            // comes back reordered. Every row needs a string Name value.
            table.Rows.Sort((x, y) => { return string.Compare((string)x["Name"], (string)y["Name"], StringComparison.OrdinalIgnoreCase); });

            foreach (var row in table.Rows)
            {
                var iter = store.AppendValues(row.Values.ToArray());
                // The source row goes after the displayed values, so the store needs a fourth
                // column for it.
                store.SetValue(iter, 3, row);
            }
        }
    }
}
