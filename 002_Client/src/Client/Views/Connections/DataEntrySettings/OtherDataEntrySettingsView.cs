/*
 * Edits a connection's list of free-form name/value pairs in a GTK tree view, with one popover for
 * adding entries and another for editing or viewing them. Two copies of the list are kept in step:
 * orderList holds the DataEntryOtherValue objects in display order, and storeValues mirrors it as
 * rows of name, display text (a mask for protected values) and the object itself. Adding, editing
 * and removing update both copies directly, while moving up or down reorders orderList and then
 * rebuilds the store through Reload. Save reads the objects back from the store in row order into
 * the connection. SetControlStates runs after every change to enable buttons from the current
 * selection and view mode.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;
using System.Collections.ObjectModel;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Linq;
using Builder = Gtk.Builder;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryOtherConnectionTypeDescriptor))]
    public class OtherDataEntrySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Column indexes of storeValues: every AppendValues and SetValues call passes name,
        /// display text and object in this order.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 0;
        private const int MODEL_VALUE_COLUMN_ID = 1;
        private const int MODEL_OBJECT_COLUMN_ID = 2;
        /// <summary>
        /// Shown in the display column for protected entries; the real value stays on the object in
        /// the object column.
        /// </summary>
        private const string HIDDEN_VALUE = "••••••";

        [Builder.Object] private readonly TreeView tvValues;
        [Builder.Object] private readonly ListStore storeValues;

        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butCopy;
        [Builder.Object] private readonly Button butDelete;
        [Builder.Object] private readonly Button butMoveUp;
        [Builder.Object] private readonly Button butMoveDown;
        [Builder.Object] private readonly Button butView;

        [Builder.Object] private readonly Popover popAdd;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly CheckButton chkIsHidden;
        /// <summary>
        /// Built in the constructor around the raw txtValue widget together with chkIsHidden, so
        /// Autoconnect does not fill it.
        /// </summary>
        private readonly PasswordEntry txtValue;

        [Builder.Object] private readonly Popover popEdit;
        [Builder.Object] private readonly Entry txtNameEdit;
        [Builder.Object] private readonly CheckButton chkIsHiddenEdit;
        private readonly PasswordEntry txtValueEdit;

        /// <summary>
        /// Display-order list used for reordering, duplicate-name checks and button states. It must
        /// hold the same objects, in the same order, as storeValues.
        /// </summary>
        private readonly ObservableCollection<DataEntryOtherValue> orderList = new ObservableCollection<DataEntryOtherValue>();
        private readonly Connection connection;

        public OtherDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect must run first so that chkIsHidden and chkIsHiddenEdit exist before they are
        /// passed to the PasswordEntry wrappers. The list is loaded before the first row is
        /// selected and before button states are computed.
        /// </summary>
        private OtherDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.popAdd.Translate();
            this.popEdit.Translate();

            this.connection = connection;
            this.txtValue = new PasswordEntry(builder.GetRawOwnedObject("txtValue"), this.chkIsHidden) { TouchConnection = this.connection };
            this.txtValueEdit = new PasswordEntry(builder.GetRawOwnedObject("txtValueEdit"), this.chkIsHiddenEdit) { TouchConnection = this.connection };

            this.LoadSettings();
            this.SelectFirstValue();
            this.SetControlStates();
        }

        /// <summary>
        /// Returns true on every path. Row order in the store matches orderList, because moves
        /// rebuild the store from it.
        /// </summary>
        public override bool Save()
        {
            // If the data entry type changed, we move onto the new data entry type...
            if (this.connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo =>
                    typeInfo.DataEntryConnectionType == DataEntryConnectionType.Other) == null)
                return true;

            var otherValues = new System.Collections.Generic.List<DataEntryOtherValue>();

            if (this.storeValues.GetIterFirst(out var iter))
            { 
                do
                {
                    otherValues.Add((DataEntryOtherValue)this.storeValues.GetValue(iter, MODEL_OBJECT_COLUMN_ID));
                } 
                while (this.storeValues.IterNext(ref iter));
            }

            // Replaces the whole array. An empty store gives an empty array, not null.
            this.connection.DataEntry.Others = otherValues.ToArray();
            return true;
        }

        /// <summary>
        /// The edit popover is reused as a read-only viewer anchored to butView, and the tree is
        /// made sensitive again so rows can still be selected.
        /// </summary>
        public override void SetViewOnly()
        {
            base.SetViewOnly();

            this.popEdit.RelativeTo = this.butView;

            this.txtNameEdit.IsEditable = false;
            this.txtValueEdit.IsEditable = false;

            this.butView.Visible = true;
            this.butView.Sensitive = true;
            this.tvValues.Sensitive = true;

            this.SetControlStates();
        }

        private void LoadSettings()
        {
            // The store and orderList receive the same object references, so an edit made to an
            // object through the store row is also seen in orderList.
            var otherValues = this.connection.DataEntry.GetDataEntryOtherValues();

            foreach (var value in otherValues)
            {
                this.storeValues.AppendValues(value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value);
                this.orderList.Add(value);
            }
        }

        /// <summary>
        /// Clears and refills the store from orderList, which drops the selection; callers reselect
        /// by name afterwards.
        /// </summary>
        private void Reload()
        {
            this.storeValues.Clear();

            foreach (var otherValue in this.orderList)
            {
                this.storeValues.AppendValues(otherValue.Name, otherValue.IsProtected ? HIDDEN_VALUE : otherValue.Value, otherValue);
            }
        }

        private void SelectFirstValue()
        {
            if (this.tvValues.Model.GetIterFirst(out var iter))
            {
                this.tvValues.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// Matches on the name column with exact string equality and stops at the first hit.
        /// OnCreate and OnClose keep names unique ignoring case, so at most one row matches. The
        /// matching row is also scrolled into view.
        /// </summary>
        private void SelectValue(string name)
        {
            if (name == null)
                return;

            if (this.tvValues.Model.GetIterFirst(out var iter))
            {
                do 
                {
                    if ((string)this.tvValues.Model.GetValue(iter, MODEL_NAME_COLUMN_ID) == name)
                    {
                        this.tvValues.Selection.SelectIter(iter);
                        this.tvValues.ScrollToCell(this.tvValues.Model.GetPath(iter), null, true, 0.0F, 0.0F);
                        break;
                    }
                }
                while (this.tvValues.Model.IterNext(ref iter));
            }
        }

        /// <summary>
        /// When nothing is selected, the iter is left as TreeIter.Zero and null is returned.
        /// </summary>
        private DataEntryOtherValue GetSelectedValue(out TreeIter selectedIter)
        {
            selectedIter = TreeIter.Zero;

            if (this.tvValues.Selection.GetSelected(out var model, out var iter))
            {
                selectedIter = iter;
                return (DataEntryOtherValue)model.GetValue(iter, MODEL_OBJECT_COLUMN_ID);
            }

            return null;
        }

        private bool HasSelectedValue()
        {
            return this.GetSelectedValue(out _) != null;
        }

        /// <summary>
        /// The fields are cleared before showing, so input from an earlier add does not carry over;
        /// the new entry itself is created in OnCreate.
        /// </summary>
        private void OnAdd(object sender, EventArgs args)
        {
            this.txtName.Text = string.Empty;
            this.txtValue.Password = string.Empty;
            this.chkIsHidden.Active = false;

            this.popAdd.Show();
        }

        /// <summary>
        /// The entry is removed from both the store and orderList, and the first remaining row, if
        /// there is one, becomes selected.
        /// </summary>
        private void OnRemove(object sender, EventArgs args)
        {
            var value = this.GetSelectedValue(out var iter);

            if (value == null)
                return;

            this.storeValues.Remove(ref iter);
            this.orderList.Remove(value);

            this.SelectFirstValue();
            this.SetControlStates();
        }

        /// <summary>
        /// The edit fields get the real value even when it is protected; changes are applied only
        /// in OnClose.
        /// </summary>
        private void OnEdit(object sender, EventArgs args)
        {
            var value = this.GetSelectedValue(out var iter);

            if (value == null)
                return;

            this.txtNameEdit.Text = value.Name;
            this.txtValueEdit.Password = value.Value;
            this.chkIsHiddenEdit.Active = value.IsProtected;

            this.popEdit.Show();
        }

        /// <summary>
        /// A protected value reaches the clipboard only if SecurityManager.AllowRevealPassword
        /// allows it for this connection; otherwise an error is shown.
        /// </summary>
        private void OnCopy(object sender, EventArgs args)
        {
            var value = this.GetSelectedValue(out var iter);

            if (value == null)
                return;

            if (value.IsProtected && !SecurityManager.AllowRevealPassword(this.connection))
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToCopyToTheClipboardTheValueIsProtected);
                return;
            }

            ClipboardManager.SetText(value.Value);
        }

        /// <summary>
        /// ObservableCollection.Move needs both indexes in range, so this relies on
        /// SetControlStates disabling the button at index 0. For example, an entry at index 2 moves
        /// to 1, the store is rebuilt, and the entry is reselected by name.
        /// </summary>
        private void OnMoveUp(object sender, EventArgs args)
        {
            var value = this.GetSelectedValue(out var iter);

            if (value == null)
                return;

            var selectedIndex = this.orderList.IndexOf(value);
            this.orderList.Move(selectedIndex, selectedIndex - 1);

            this.Reload();
            this.SelectValue(value.Name);
            this.SetControlStates();
        }

        /// <summary>
        /// Same as OnMoveUp but toward the end; the button is disabled on the last index.
        /// </summary>
        private void OnMoveDown(object sender, EventArgs args)
        {
            var value = this.GetSelectedValue(out var iter);

            if (value == null)
                return;

            var selectedIndex = this.orderList.IndexOf(value);
            this.orderList.Move(selectedIndex, selectedIndex + 1);

            this.Reload();
            this.SelectValue(value.Name);
            this.SetControlStates();
        }

        /// <summary>
        /// Only hides the add popover; nothing is added.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            this.popAdd.Hide();
        }

        /// <summary>
        /// Both name and value are required. The name is compared ignoring case under the invariant
        /// culture, so "Pin" and "PIN" collide. Appending to the end of both the store and
        /// orderList keeps them aligned.
        /// </summary>
        private void OnCreate(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.txtName.Text) || string.IsNullOrEmpty(this.txtValue.Password))
            {
                UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
                return;
            }

            if (this.orderList.Any(existingValue => this.txtName.Text.Equals(existingValue.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                UIManager.ShowValidationMessage(MsgResources.ThisNameAlreadyExists);
                return;
            }

            var value = new DataEntryOtherValue
            {
                Name = this.txtName.Text,
                Value = this.txtValue.Password,
                IsProtected = this.chkIsHidden.Active
            };

            this.storeValues.AppendValues(value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value);
            this.orderList.Add(value);

            this.SelectValue(value.Name);
            this.popAdd.Hide();
            this.SetControlStates();
        }

        /// <summary>
        /// In view mode this only hides the popover, with no validation and no changes made.
        /// </summary>
        private void OnClose(object sender, EventArgs args)
        {
            if (this.IsViewMode)
            {
                this.popEdit.Hide();
                return;
            }

            if (string.IsNullOrEmpty(this.txtNameEdit.Text) || string.IsNullOrEmpty(this.txtValueEdit.Password))
            {
                UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
                return;
            }

            var value = this.GetSelectedValue(out var iter);

            if (value == null)
                return;

            // The edited object is excluded from the duplicate check, so keeping its own name, or
            // changing only its case, passes.
            if (this.orderList.Any(existingValue => value != existingValue && this.txtNameEdit.Text.Equals(existingValue.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                UIManager.ShowValidationMessage(MsgResources.ThisNameAlreadyExists);
                return;
            }

            // The object is changed in place, so orderList sees the new values; SetValues then
            // refreshes its row, including the mask.
            value.Name = this.txtNameEdit.Text;
            value.Value = this.txtValueEdit.Password;
            value.IsProtected = this.chkIsHiddenEdit.Active;

            this.storeValues.SetValues(iter, value.Name, value.IsProtected ? HIDDEN_VALUE : value.Value, value);
            this.SelectValue(value.Name);

            this.popEdit.Hide();
            this.SetControlStates();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// Example: with three values and index 2 selected, move up is enabled (2 &gt; 0) and move
        /// down is disabled (2 &lt; 2 is false). In view mode only View and Copy are set, both from
        /// whether a row is selected.
        /// </summary>
        private void SetControlStates()
        {
            if (!this.IsViewMode)
            {
                if (this.HasSelectedValue())
                {
                    var value = this.GetSelectedValue(out _);

                    this.butMoveUp.Sensitive = this.orderList.IndexOf(value) > 0;
                    this.butMoveDown.Sensitive = this.orderList.IndexOf(value) < this.orderList.Count - 1;

                    this.butEdit.Sensitive = this.butDelete.Sensitive = this.butCopy.Sensitive = true;

                }
                else
                {
                    this.butMoveUp.Sensitive = this.butMoveDown.Sensitive = this.butEdit.Sensitive = this.butDelete.Sensitive = this.butCopy.Sensitive = false;
                }
            }
            else
            {
                this.butView.Sensitive = this.HasSelectedValue();
                this.butCopy.Sensitive = this.HasSelectedValue();
            }
        }
    }
}
