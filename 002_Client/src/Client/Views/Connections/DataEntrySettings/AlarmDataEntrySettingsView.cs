/*
 * Edits the list of alarm entries stored on a data entry connection, using a tree view backed by a
 * list store and one popover that serves both adding and editing. The constructor fills the store
 * from the connection's Alarms array. The Add, Edit and View buttons anchor the popover to
 * themselves and fill its fields either blank or from the selected row, and they set editingEntry
 * so the confirm handler knows whether to update that row or append a new one. Each row holds
 * three display strings plus the DataEntryAlarmValue object itself, and Save rebuilds Alarms from
 * those objects in row order.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryAlarmConnectionTypeDescriptor))]
    public class AlarmDataEntrySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Column indexes of the list store: 0 to 2 hold displayed text and 3 holds the
        /// DataEntryAlarmValue object that Save reads back, so this order must match every
        /// AppendValues call.
        /// </summary>
        private const int MODEL_EMPLOYEE_COLUMN_ID = 0;
        private const int MODEL_ALARM_CODE_COLUMN_ID = 1;
        private const int MODEL_EMPLOYEE_CODE_COLUMN_ID = 2;
        private const int MODEL_ITEM_COLUMN_ID = 3;
        /// <summary>
        /// Shown in the alarm code column in place of the real code when an entry is protected; the
        /// real code stays on the object in the item column.
        /// </summary>
        private const string HIDDEN_ALARM_CODE_STRING = "••••••";

        private readonly Client.Views.Controls.PasswordEntry txtPopAlarmCode;

        private readonly Connection dataEntryConnection;
        /// <summary>
        /// True only while the popover was filled from a selected row by Edit or View; OnAddToList
        /// uses it to overwrite that row instead of appending one.
        /// </summary>
        private bool editingEntry;

#pragma warning disable 0649, 0169
		[Builder.Object] private readonly Button butAdd;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butView;
        [Builder.Object] private readonly Button butPopCreate;
		[Builder.Object] private readonly CheckButton chkPopIsHidden;
		[Builder.Object] private readonly Entry txtPopEmployee;
        [Builder.Object] private readonly Entry txtPopEmployeeCode;
        [Builder.Object] private readonly Popover popAddEdit;
		[Builder.Object] private readonly TreeView tvCodes;
        [Builder.Object] private readonly TextView txtPopNote;
#pragma warning restore 0649, 0169

        public AlarmDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder())
        {
        }

        private AlarmDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must run first because it binds the Builder.Object fields used in the
            // rest of the constructor.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(this.popAddEdit);

            this.dataEntryConnection = dataEntryConnection;
            this.editingEntry = false;
            // The alarm code entry is wrapped in a PasswordEntry paired with chkPopIsHidden, so it
            // is read and written through Password rather than Text.
            this.txtPopAlarmCode = new Client.Views.Controls.PasswordEntry(builder.GetRawOwnedObject("txtPopAlarmCode"), this.chkPopIsHidden) { TouchConnection = this.dataEntryConnection };

            this.tvCodes.Columns[0].Title = UIResources.lblName;
            this.tvCodes.Columns[1].Title = UIResources.lblAlarmCode;
            this.tvCodes.Columns[2].Title = UIResources.lblEmployeeCode;
            // When the data source must resolve sensitive properties, the hide checkbox is locked;
            // SetPopOverControls also forces it on in that case, so every entry confirmed through
            // the popover is saved as protected.
            this.chkPopIsHidden.Sensitive = !DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties;
            this.LoadList(dataEntryConnection);
        }

        public override bool Save()
        {
            var values = new List<DataEntryAlarmValue>();

            // Foreach visits rows in display order, and returning false continues the walk, so
            // every row is collected; an empty store gives an empty array rather than null.
            this.tvCodes.Model.Foreach((model, path, iter) =>
            {
                values.Add((DataEntryAlarmValue)model.GetValue(iter, MODEL_ITEM_COLUMN_ID));
                return false;
            });

            // The whole array is replaced, so rows removed in the view vanish from the connection
            // and the order follows the tree view.
            this.dataEntryConnection.DataEntry.Alarms = values.ToArray();
            return true;
        }

        /// <summary>
        /// After the base call, the popover fields become read-only and Create is hidden, while
        /// View and the tree view are made sensitive so a row can still be selected and opened for
        /// reading.
        /// </summary>
        public override void SetViewOnly()
        {
            base.SetViewOnly();
            this.txtPopEmployee.IsEditable = false;
            this.txtPopAlarmCode.IsEditable = false;
            this.txtPopEmployeeCode.IsEditable = false;
            this.txtPopNote.Editable = false;

            this.butPopCreate.Visible = false;
            this.butView.Visible = true;
            this.butView.Sensitive = true;
            this.tvCodes.Sensitive = true;
        }

        private void LoadList(Connection connection)
        {
            // A null Alarms array leaves the list empty, and Save will later store an empty array.
            if (connection.DataEntry.Alarms == null)
            {
                return;
            }

            // Protected entries show the mask in column 1, while the object in column 3 keeps the
            // real code.
            foreach (var item in connection.DataEntry.Alarms)
            {
                ((ListStore)this.tvCodes.Model).AppendValues(
                    item.Employee,
                    item.IsProtected ? AlarmDataEntrySettingsView.HIDDEN_ALARM_CODE_STRING : item.AlarmCode,
                    item.EmployeeCode,
                    item
                );
            }
        }

        /// <summary>
        /// Default is Create mode with an empty value. Edit and View are recognised by comparing
        /// widget names, and they load the selected row's own object and relabel the button OK. If
        /// no row is selected, the method returns before touching the fields, so they keep their
        /// previous contents and editingEntry stays false.
        /// </summary>
        private void SetPopOverControls(Widget sender)
        {
            var alarmValue = new DataEntryAlarmValue();
            this.editingEntry = false;
            this.butPopCreate.Label = UIResources.butCreate;

            if (sender.Name.Equals(this.butEdit.Name) || sender.Name.Equals(this.butView.Name))
            {
                if (!this.tvCodes.Selection.GetSelected(out var model, out var iter))
                {
                    return;
                }

                this.editingEntry = true;
                alarmValue = (DataEntryAlarmValue)model.GetValue(iter, AlarmDataEntrySettingsView.MODEL_ITEM_COLUMN_ID);
                this.butPopCreate.Label = UIResources.butOk;
            }

            this.txtPopEmployee.Text = alarmValue.Employee ?? string.Empty;
            this.txtPopAlarmCode.Password = alarmValue.AlarmCode ?? string.Empty;
            this.txtPopEmployeeCode.Text = alarmValue.EmployeeCode ?? string.Empty;
            // Forced on whenever the data source requires resolving sensitive properties,
            // regardless of the entry's own flag.
            this.chkPopIsHidden.Active = DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties || alarmValue.IsProtected;
            this.txtPopNote.Buffer.Text = alarmValue.Note ?? string.Empty;
        }

        private void OnAddToList(object sender, EventArgs args)
        {
            // Name and alarm code are both required; on failure an error is shown and the popover
            // stays open with its contents.
            if (string.IsNullOrEmpty(this.txtPopEmployee.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheEmployeeNameIsRequiredInAlarmDataEntry);
                return;
            }

            if (string.IsNullOrEmpty(this.txtPopAlarmCode.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.TheAlarmCodeIsRequiredInAlarmDataEntry);
                return;
            }

            var alarmValue = new DataEntryAlarmValue();
            var alarmsIter = TreeIter.Zero;

            // In edit mode the object taken from the selected row is changed in place, so the item
            // column needs no new value.
            if (this.editingEntry && this.tvCodes.Selection.GetSelected(out var model, out alarmsIter))
            {
                this.editingEntry = true;
                alarmValue = (DataEntryAlarmValue)model.GetValue(alarmsIter, AlarmDataEntrySettingsView.MODEL_ITEM_COLUMN_ID);
            }

            alarmValue.Employee = this.txtPopEmployee.Text;
            alarmValue.AlarmCode = this.txtPopAlarmCode.Password;
            alarmValue.IsProtected = this.chkPopIsHidden.Active;
            alarmValue.EmployeeCode = this.txtPopEmployeeCode.Text;
            alarmValue.Note = this.txtPopNote.Buffer.Text;

            // Only the three display columns are refreshed, re-applying the mask if the protected
            // flag changed.
            if (this.editingEntry)
            {
                this.tvCodes.Model.SetValue(alarmsIter, AlarmDataEntrySettingsView.MODEL_EMPLOYEE_COLUMN_ID, alarmValue.Employee);
                this.tvCodes.Model.SetValue(alarmsIter, AlarmDataEntrySettingsView.MODEL_ALARM_CODE_COLUMN_ID, alarmValue.IsProtected ? AlarmDataEntrySettingsView.HIDDEN_ALARM_CODE_STRING : alarmValue.AlarmCode);
                this.tvCodes.Model.SetValue(alarmsIter, AlarmDataEntrySettingsView.MODEL_EMPLOYEE_CODE_COLUMN_ID, alarmValue.EmployeeCode);
            }
            else
            {
                ((ListStore)this.tvCodes.Model).AppendValues(
                    alarmValue.Employee,
                    alarmValue.IsProtected ? AlarmDataEntrySettingsView.HIDDEN_ALARM_CODE_STRING : alarmValue.AlarmCode,
                    alarmValue.EmployeeCode,
                    alarmValue);
            }

            // Reset so the next confirmation without reopening through Edit or View appends
            // instead of overwriting.
            this.editingEntry = false;
            this.popAddEdit.Hide();
        }

        /// <summary>
        /// One handler serves Add, Edit and View; SetPopOverControls tells them apart by the
        /// sender's name.
        /// </summary>
        private void OnAddOrEdit(object sender, EventArgs args)
        {
            this.popAddEdit.RelativeTo = sender as Widget;

            this.SetPopOverControls(sender as Widget);
            this.popAddEdit.Show();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.popAddEdit.Hide();
        }

        /// <summary>
        /// Removes the selected row and does nothing without a selection; the connection changes
        /// only when Save runs.
        /// </summary>
        private void OnRemove(object sender, EventArgs args)
        {
            if (this.tvCodes.Selection.GetSelected(out var model, out var iter))
            {
                ((ListStore)model).Remove(ref iter);
            }
        }

    }
}
