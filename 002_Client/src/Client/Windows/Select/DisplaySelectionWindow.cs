/*
 * A modal dialog that lists the rows of a data table and hands back the row the user picks. The
 * constructor connects the builder's widgets, fills the view's list store from the table and sets
 * the four column titles from the localization source. Each store row also carries its source row
 * in column 4. A double click or the save handler reads that column for the selected row into
 * SelectedDisplay and responds Apply. With no selection, or on cancel, the dialog responds Cancel,
 * so callers should read SelectedDisplay only after Apply.
 */
using System;
using System.Linq;
using Client.Helpers;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Windows.Select
{
    public class DisplaySelectionWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly TreeView tvDisplays;

        #endregion

        #region Constructors

        public DisplaySelectionWindow(Core.DataTable table) : this(table, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/DisplaySelectionWindow.cs"))
        {
        }

        DisplaySelectionWindow(Core.DataTable table, Builder builder) : base(builder.GetRawOwnedObject("DisplaySelectionWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            // This is an explicit cast, so a model of another type throws here instead of being
            // skipped.
            ReadTable(table, (ListStore) tvDisplays.Model);

            //Translate
            tvDisplays.Columns[0].Title = LocalizationManager.Source.GetTranslation("gbDisplayNo", LocalizationManager.UICulture);
            tvDisplays.Columns[1].Title = LocalizationManager.Source.GetTranslation("gbIsPrimary", LocalizationManager.UICulture);
            tvDisplays.Columns[2].Title = LocalizationManager.Source.GetTranslation("gbHeight", LocalizationManager.UICulture);
            tvDisplays.Columns[3].Title = LocalizationManager.Source.GetTranslation("gbWidth", LocalizationManager.UICulture);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the save path, so it stays null unless a row was chosen and applied.
        /// </summary>
        public Core.DataRow SelectedDisplay { get; private set; }

        #endregion

        #region Private Methods

        private void ReadTable(Core.DataTable table, ListStore store)        
        {
            // A null table leaves the view empty, and the dialog can then only be cancelled.
            if (table != null)
            {
                foreach (var row in table.Rows)
                {
                    // Each row's values fill the leading columns in order, and the row object
                    // itself goes into column 4, which OnSave reads back. The store therefore
                    // needs at least five columns.
                    var iter = store.AppendValues(row.Values.ToArray());
                    store.SetValue(iter, 4, row);
                }
            }
        }
        #endregion

        #region Events

        public void OnButtonClick(object sender, ButtonPressEventArgs args)
        {
            // Only a double click saves; a single click just moves the selection.
            if (args.Event.Type == EventType.TwoButtonPress)
            {
                OnSave(sender, args);
            }
        }

        #endregion

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnSave(object sender, EventArgs args)
        {
            TreeIter iter;
            var store = tvDisplays.Model as ListStore;
            // Without a selected row the dialog closes as cancelled, and SelectedDisplay keeps
            // whatever it held before.
            if (!tvDisplays.Selection.GetSelected(out iter))
            {
                Respond(ResponseType.Cancel);
                Hide();
                return;
            }

            // The model is cast with as, so a model that is not a ListStore yields null here
            // instead of throwing.
            SelectedDisplay = store?.GetValue(iter, 4) as Core.DataRow;

            Respond(ResponseType.Apply);
            Hide();
        }
    }
}
