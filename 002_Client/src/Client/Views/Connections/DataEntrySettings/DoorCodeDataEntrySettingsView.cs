/*
 * Edits the list of door codes on a connection's data entry, using a GTK tree view backed by a
 * three-column list store that holds the location, the displayed code and the
 * DataEntryDoorCodeValue object. The constructor fills the store from the connection and selects
 * the first row. The add popover builds a new value object and appends a row. The edit popover
 * writes the selected row's object in place and refreshes its row. Save walks the store in row
 * order and replaces the connection's DoorCodes array with the objects from the third column, so
 * adds and removals reach the connection only through Save.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryDoorCodeConnectionTypeDescriptor))]
    public class DoorCodeDataEntrySettingsView : BaseConnectionSettingsView
    {
        #region Constants

        /// <summary>
        /// Column indexes into storeCodes; AppendValues and SetValues pass values in this same
        /// order, and SelectedCode and Save read the object from column 2.
        /// </summary>
        private const int MODEL_LOCATION_COLUMN_ID = 0;
        private const int MODEL_CODE_COLUMN_ID = 1;
        private const int MODEL_OBJECT_COLUMN_ID = 2;
        /// <summary>
        /// Shown in the code column for protected entries; the real code is still kept on the
        /// object in column 2 and is what Save writes back.
        /// </summary>
        private const string HIDDEN_VALUE = "••••••";

        #endregion

        #region Fields

        [Builder.Object] private readonly TreeView tvCodes;
        [Builder.Object] private readonly ListStore storeCodes;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butDelete;
        [Builder.Object] private readonly Button butView;

        [Builder.Object] private readonly Popover popAdd;
        [Builder.Object] private readonly Entry txtLocation;
        [Builder.Object] private readonly CheckButton chkIsHidden;
        [Builder.Object] private readonly TextView txtNote;
        /// <summary>
        /// Created in the constructor from a raw builder object and tied to chkIsHidden, so it has
        /// no Builder.Object attribute.
        /// </summary>
        private readonly PasswordEntry txtCode;

        [Builder.Object] private readonly Popover popEdit;
        [Builder.Object] private readonly Entry txtLocationEdit;
        [Builder.Object] private readonly CheckButton chkIsHiddenEdit;
        [Builder.Object] private readonly TextView txtNoteEdit;
        private readonly PasswordEntry txtCodeEdit;

        private readonly Connection connection;

        #endregion

        public DoorCodeDataEntrySettingsView(Connection connection) : this(connection,
            BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect has to run first: the PasswordEntry constructors below read chkIsHidden and
        /// chkIsHiddenEdit, which it fills in.
        /// </summary>
        private DoorCodeDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(popAdd);
            BuilderHelper.Translate(popEdit);

            this.connection = connection;
            this.txtCode = new PasswordEntry(builder.GetRawOwnedObject("txtCode"), this.chkIsHidden) { TouchConnection = connection };
            this.txtCodeEdit = new PasswordEntry(builder.GetRawOwnedObject("txtCodeEdit"), this.chkIsHiddenEdit) { TouchConnection = connection };
            // When the current data source must resolve sensitive properties, both hide checkboxes
            // are locked, and OnEdit forces the edit one on.
            this.chkIsHidden.Sensitive = this.chkIsHiddenEdit.Sensitive = !DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties;

            // Loading must come before selecting, or the store has no first row to select.
            LoadSettings();
            SelectFirstValue();
        }

        /// <summary>
        /// Null when no row is selected or when column 2 does not hold a DataEntryDoorCodeValue.
        /// </summary>
        private DataEntryDoorCodeValue SelectedCode
        {
            get
            {
                return this.tvCodes.Selection.GetSelected(out ITreeModel model, out TreeIter iter) ? model.GetValue(iter, MODEL_OBJECT_COLUMN_ID) as DataEntryDoorCodeValue : null;
            }
        }

        /// <summary>
        /// Collects every row's object in display order; for example, three rows become a
        /// three-element array, and an empty store becomes an empty array. Always reports success.
        /// </summary>
        public override bool Save()
        {
            var doorCodes = new System.Collections.Generic.List<DataEntryDoorCodeValue>();

            if (this.storeCodes.GetIterFirst(out TreeIter iter))
            {
                do
                {
                    doorCodes.Add((DataEntryDoorCodeValue)this.storeCodes.GetValue(iter, MODEL_OBJECT_COLUMN_ID));
                }
                while (this.storeCodes.IterNext(ref iter));
            }

            this.connection.DataEntry.DoorCodes = doorCodes.ToArray();

            return true;
        }

        /// <summary>
        /// In view-only mode the edit popover doubles as a viewer anchored to butView with
        /// read-only fields, and the tree stays sensitive so rows can still be picked.
        /// </summary>
        public override void SetViewOnly()
        {
            base.SetViewOnly();

            this.popEdit.RelativeTo = this.butView;
            this.txtLocationEdit.IsEditable = false;
            this.txtCodeEdit.IsEditable = false;
            this.txtNoteEdit.Editable = false;
            this.butView.Visible = true;
            this.butView.Sensitive = true;
            this.tvCodes.Sensitive = true;
        }

        private void LoadSettings()
        {
            foreach (var value in this.connection.DataEntry.GetDataEntryDoorCodeValues())
            {
                // Protected codes are masked in the list; the unmasked value stays on the object.
                this.storeCodes.AppendValues(value.DoorLocation, value.IsProtected ? HIDDEN_VALUE : value.DoorCode, value);
            }
        }

        private void SelectFirstValue()
        {
            if (this.tvCodes.Model.GetIterFirst(out TreeIter iter))
            {
                this.tvCodes.Selection.SelectIter(iter);
            }
        }

        private void OnAdd(object sender, EventArgs args)
        {
            this.txtLocation.Text = string.Empty;
            this.txtCode.Password = string.Empty;
            // New codes start as hidden.
            this.chkIsHidden.Active = true;
            this.txtNote.Buffer.Text = string.Empty;

            this.popAdd.Show();
            this.txtLocation.GrabFocus();
        }
        private void OnEdit(object sender, EventArgs args)
        {
            var doorCode = this.SelectedCode;

            if (doorCode == null)
            {
                return;
            }

            this.txtLocationEdit.Text = doorCode.DoorLocation;
            this.txtCodeEdit.Password = doorCode.DoorCode;
            // Shows as hidden when the data source forces resolution of sensitive properties, even
            // if this entry is not protected.
            this.chkIsHiddenEdit.Active = DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties || doorCode.IsProtected;
            this.txtNoteEdit.Buffer.Text = doorCode.Note;

            this.popEdit.Show();
            this.txtLocationEdit.GrabFocus();
        }
        private void OnRemove(object sender, EventArgs args)
        {
            if (this.tvCodes.Selection.GetSelected(out TreeIter iter))
            {
                this.storeCodes.Remove(ref iter);
                // After a removal the selection moves back to the first row; if the store is now
                // empty, nothing is selected.
                SelectFirstValue();
            }
        }
        private void OnCancel(object sender, EventArgs args)
        {
            this.popAdd.Hide();
        }
        /// <summary>
        /// Location and code are both required; the note may be empty.
        /// </summary>
        private void OnCreate(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.txtLocation.Text) || string.IsNullOrEmpty(this.txtCode.Password))
            {
                UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
                return;
            }

            var doorCode = new DataEntryDoorCodeValue
            {
                DoorLocation = this.txtLocation.Text,
                DoorCode = this.txtCode.Password,
                IsProtected = this.chkIsHidden.Active,
                Note = this.txtNote.Buffer.Text
            };

            var iter = this.storeCodes.AppendValues(doorCode.DoorLocation, doorCode.IsProtected ? HIDDEN_VALUE : doorCode.DoorCode, doorCode);
            // Selecting the new row lets Edit and Delete act on it straight away.
            this.tvCodes.Selection.SelectIter(iter);

            this.popAdd.Hide();
        }
        private void OnClose(object sender, EventArgs args)
        {
            // In view mode closing only hides the popover; nothing is validated or written.
            if (this.IsViewMode)
            {
                this.popEdit.Hide();
                return;
            }

            if (string.IsNullOrEmpty(this.txtLocationEdit.Text) || string.IsNullOrEmpty(this.txtCodeEdit.Password))
            {
                UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
                return;
            }

            // The object is changed in place and its row rewritten so the masked column follows
            // IsProtected; with no selection the popover just closes.
            if (this.tvCodes.Selection.GetSelected(out TreeIter iter) && this.storeCodes.GetValue(iter, MODEL_OBJECT_COLUMN_ID) is DataEntryDoorCodeValue doorCode)
            {
                doorCode.DoorLocation = this.txtLocationEdit.Text;
                doorCode.DoorCode = this.txtCodeEdit.Password;
                doorCode.IsProtected = this.chkIsHiddenEdit.Active;
                doorCode.Note = this.txtNoteEdit.Buffer.Text;

                this.storeCodes.SetValues(iter, doorCode.DoorLocation, doorCode.IsProtected ? HIDDEN_VALUE : doorCode.DoorCode, doorCode);
                this.tvCodes.Selection.SelectIter(iter);
            }

            this.popEdit.Hide();
        }
        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // In view mode the buttons keep the state that SetViewOnly and the base class gave
            // them.
            if (!this.IsViewMode)
            {
                this.butEdit.Sensitive = this.butDelete.Sensitive = this.SelectedCode != null;
            }
        }
    }
}
