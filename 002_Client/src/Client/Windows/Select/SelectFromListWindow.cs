/*
 * A modal dialog that shows a System.Data table through a set of column bindings and returns the
 * chosen row. The constructor builds the store's column types and the view's columns from the
 * bindings, one of each per binding. Image bindings get a pixbuf renderer and all others a text
 * renderer. A final hidden column holds the DataRow. ReadTable fills one store row per table row,
 * and OK or row activation reads that last column back into Database.
 */
using System;
using Gtk;
using Gdk;
using System.Collections.Generic;
using System.Data;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.Select
{
    public class SelectFromListWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private TreeView tvDatabase;

        #endregion

        #region Constructors

        public SelectFromListWindow(DataTable table, ColumnBinding[] bindings) : this(table, bindings, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectFromListWindow.cs"))
        {
        }

        SelectFromListWindow(DataTable table, ColumnBinding[] bindings, Builder builder) : base(builder.GetRawOwnedObject("SelectFromListWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            int index = 0;
            // The capacity is one per binding plus the trailing DataRow column.
            List<Type> storeTypes = new List<Type>(bindings.Length + 1);
            
            foreach (ColumnBinding binding in bindings)
            {
                // Store column types and view columns are added in the same order, so binding i
                // always shows store column i.
                storeTypes.Add(binding is ImageColumnBinding ? typeof(Gdk.Pixbuf) : typeof(string));

                if (binding is ImageColumnBinding)
                    tvDatabase.AppendColumn(binding.HeaderText, new CellRendererPixbuf(), "pixbuf", index++);
                else
                    tvDatabase.AppendColumn(binding.HeaderText, new CellRendererText(), "text", index++);
            }

            // No view column is bound to this slot, so the row object stays hidden.
            storeTypes.Add(typeof(DataRow));

            tvDatabase.Model = new Gtk.ListStore(storeTypes.ToArray());

            // This equals the index of that trailing column; for example, three bindings put the
            // DataRow at index 3.
            RowColumnIndex = bindings.Length;
            ReadTable(table, bindings);
        }

        #endregion

        #region Properties

        public DataRow Database { get; private set; }

        private int RowColumnIndex { get; }

        #endregion

        #region Private Methods 

        private void ReadTable(DataTable table, ColumnBinding[] bindings)
        {
            var store = tvDatabase.Model as ListStore;

            // With no bindings nothing is loaded, and the view stays empty.
            if (store == null || bindings == null || bindings.Length == 0)
                return;

            foreach (DataRow dataRow in table.Rows)
            {
                var iter = store.Append();
                var idx = 0;

                foreach (var binding in bindings)
                    store.SetValue(iter, idx++, dataRow[binding.DataPropertyName]);

                store.SetValue(iter, idx, dataRow);
            }
        }

        #endregion
        
        #region Events

        private void OnRowActivate(object sender, RowActivatedArgs args)
        {
            OnOk(sender, null);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            ITreeModel model = tvDatabase.Model;

            // With no selection Database keeps its earlier value, but the response is still Ok.
            if (tvDatabase.Selection.GetSelected(out TreeIter selectedIter))
                Database = model?.GetValue(selectedIter, RowColumnIndex) as DataRow;

            Respond(ResponseType.Ok);
            Hide();
        }

        #endregion
    }
}
