/*
 * Edits the security settings of one Connection in a GTK form loaded from a builder definition,
 * and writes them back to that same object. The constructor binds the widgets, then LoadSettings
 * fills each combo box from an enum with the current value selected, loads the authorizer list,
 * sets checkboxes and spin buttons, and hides frames the data source or entry type does not
 * support. The change handlers keep related widgets enabled or visible to match the combo
 * selections. The authorizer ListStore is shared state: LoadSettings fills it, OnButAdd and
 * OnButRemove edit it, and Save reads it through CurrentAuthorizers. Save copies every widget
 * value back into connection.Security and connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionSecuritySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Column 1 of each combo store holds the enum value; Save and the change handlers read it
        /// from there and cast it back to the enum type.
        /// </summary>
        private const int COMBOBOX_STORE_OBJECT = 1;
        /// <summary>
        /// Column 1 of the authorizer store holds the UserEntity itself, matching the order in
        /// which AddAuthorizer appends values: display text, entity, type label.
        /// </summary>
        private const int TREEVIEW_STORE_OBJECT = 1;

        [Builder.Object]
        private readonly Frame frameGeneral = null;

        [Builder.Object]
        private readonly ComboBox cbCheckoutMode = null;

        [Builder.Object]
        private readonly ListStore storeCheckoutMode = null;

        [Builder.Object]
        private readonly ComboBox cbCheckoutPrompt = null;

        [Builder.Object]
        private readonly ListStore storeCheckoutPrompt = null;

        [Builder.Object]
        private readonly ComboBox cbAllowOffline = null;

        [Builder.Object]
        private readonly ListStore storeAllowOffline = null;

        [Builder.Object]
        private readonly ComboBox cbTemporaryAccessMode = null;

        [Builder.Object]
        private readonly ComboBox cbTemporaryAccessAuthorizers = null;

        [Builder.Object]
        private readonly Frame frameTemporaryAccess = null;

        [Builder.Object]
        private readonly ListStore storeCurrentAuthorizers = null;

        [Builder.Object]
        private readonly SizeGroup sgCurrentAuthorizers = null;

        [Builder.Object]
        private readonly TreeView tvCurrentAuthorizers = null;

        [Builder.Object]
        private readonly Frame frameTimeBasedUsage = null;

        [Builder.Object]
        private readonly ComboBox cbDays = null;

        [Builder.Object]
        private readonly ListStore storeDays = null;

        [Builder.Object]
        private readonly Grid gridDays = null;

        [Builder.Object]
        private readonly CheckButton chkMonday = null;

        [Builder.Object]
        private readonly CheckButton chkTuesday = null;

        [Builder.Object]
        private readonly CheckButton chkWednesday = null;

        [Builder.Object]
        private readonly CheckButton chkThursday = null;

        [Builder.Object]
        private readonly CheckButton chkFriday = null;

        [Builder.Object]
        private readonly CheckButton chkSaturday = null;

        [Builder.Object]
        private readonly CheckButton chkSunday = null;

        [Builder.Object]
        private readonly ComboBox cbTime = null;

        [Builder.Object]
        private readonly ListStore storeTime = null;

        [Builder.Object]
        private readonly Grid gridTime = null;

        [Builder.Object]
        private readonly SpinButton spinStartHour = null;

        [Builder.Object]
        private readonly SpinButton spinStartMinute = null;

        [Builder.Object]
        private readonly SpinButton spinEndHour = null;

        [Builder.Object]
        private readonly SpinButton spinEndMinute = null;

        [Builder.Object]
        private readonly Frame frameOther = null;

        [Builder.Object]
        private readonly CheckButton chkAllowPasswordInVariable = null;

        [Builder.Object]
        private readonly CheckButton chkAllowRevealCredentials = null;
        
        /// <summary>
        /// The entity is edited in place: Save assigns straight into it, with no copy to discard.
        /// </summary>
        private readonly Connection connection;

        public ConnectionSecuritySettingsView(Connection connection) :
            this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect has to run first, because every [Builder.Object] field stays null until it
        /// binds them. The connection must be assigned before LoadSettings, which reads it
        /// throughout.
        /// </summary>
        private ConnectionSecuritySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            LoadSettings();
        }

        /// <summary>
        /// Lazy iterator: the store is walked on the first MoveNext, not when the property is read.
        /// Rows are copied into a list before anything is yielded, so callers never run inside the
        /// Foreach callback. The callback returns false so that Foreach goes on to the next row.
        /// </summary>
        private IEnumerable<UserEntity> CurrentAuthorizers
        {
            get
            {
                List<UserEntity> authorizers = new List<UserEntity> ();
                storeCurrentAuthorizers.Foreach((model, path, iter) =>
                {
                    authorizers.Add (model.GetValue(iter, TREEVIEW_STORE_OBJECT) as UserEntity);
                    return false;
                });
                foreach (var authorizer in authorizers)
                {
                    yield return authorizer;
                }
            }
        }

        /// <summary>
        /// TimeSpan.ToString gives "hh:mm:ss"; hour 9 and minute 5 become "09:05:00", which
        /// LoadSettings parses back with DateTime.TryParse.
        /// </summary>
        private string StartTime => new TimeSpan (spinStartHour.ValueAsInt, spinStartMinute.ValueAsInt, 0).ToString ();

        private string EndTime => new TimeSpan (spinEndHour.ValueAsInt, spinEndMinute.ValueAsInt, 0).ToString ();

        /// <summary>
        /// Each combo value is written only when that combo has an active row; otherwise the stored
        /// value is left unchanged. The method always returns true.
        /// </summary>
        public override bool Save()
        {
            if (cbCheckoutMode.GetActiveIter(out var iter))
            {
                connection.Security.CheckOutMode = (CheckOutMode) storeCheckoutMode.GetValue(iter, COMBOBOX_STORE_OBJECT);
            }
            if (cbCheckoutPrompt.GetActiveIter(out var iterPrompt))
            {
                connection.Security.CheckOutCommentMode = (CheckOutCommentMode)storeCheckoutPrompt.GetValue(iterPrompt, COMBOBOX_STORE_OBJECT);
            }
            if (cbAllowOffline.GetActiveIter(out var offlineIter))
            {
                connection.Security.AllowOffline = (AllowOffline)storeAllowOffline.GetValue(offlineIter, COMBOBOX_STORE_OBJECT);
            }
            if (cbTemporaryAccessMode.GetActiveIter(out var accessIter))
            {
                connection.Security.TemporaryAccessMode = (TemporaryAccessMode)((ListStore) cbTemporaryAccessMode.Model).GetValue(accessIter, COMBOBOX_STORE_OBJECT);
            }

            if (cbTemporaryAccessAuthorizers.GetActiveIter(out var authIter))
            {
                connection.Security.TemporaryAccessAuthorizer = (TemporaryAccessAuthorizer) ((ListStore) cbTemporaryAccessAuthorizers.Model).GetValue(authIter, COMBOBOX_STORE_OBJECT);
            }
            // Written on every save, whatever authorizer mode is selected, so the list persists
            // even while its widgets are hidden. Role rows are stored by their ID string as well.
            connection.Security.TemporaryAccessAuthorizerIDs = CurrentAuthorizers?.Select(u => u.ID.ToString ()).ToArray();

            if (cbDays.GetActiveIter(out var dayIter))
            {
                connection.Security.TimeBasedUsageDays = (TimeBasedConnectionUsageDays) storeDays.GetValue(dayIter, COMBOBOX_STORE_OBJECT);
            }
            // Stays 0 unless the day mode is Custom, so picking a preset mode clears any stored
            // day flags. With Monday and Friday checked, the result is Days.Monday | Days.Friday.
            Days selectedDays = 0;
            if (connection.Security.TimeBasedUsageDays == TimeBasedConnectionUsageDays.Custom)
            {
                if (chkMonday.Active)
                {
                    selectedDays |= Days.Monday;
                }
                if (chkTuesday.Active)
                {
                    selectedDays |= Days.Tuesday;
                }
                if (chkWednesday.Active)
                {
                    selectedDays |= Days.Wednesday;
                }
                if (chkThursday.Active)
                {
                    selectedDays |= Days.Thursday;
                }
                if (chkFriday.Active)
                {
                    selectedDays |= Days.Friday;
                }
                if (chkSaturday.Active)
                {
                    selectedDays |= Days.Saturday;
                }
                if (chkSunday.Active)
                {
                    selectedDays |= Days.Sunday;
                }
            }
            connection.Security.SelectedDayOfWeek = (int)selectedDays;

            if (cbTime.GetActiveIter(out var timeIter))
            {
                connection.Security.TimeBasedUsageHours = (TimeBasedConnectionUsageHours) storeTime.GetValue(timeIter, COMBOBOX_STORE_OBJECT);
            }
            // When the mode is not Custom, both times are cleared to empty strings. On the next
            // load these fail to parse, and the spins fall back to 00:00 and 23:59.
            if (connection.Security.TimeBasedUsageHours == TimeBasedConnectionUsageHours.Custom)
            {
                connection.Security.TimeBasedUsageStartTime = StartTime;
                connection.Security.TimeBasedUsageEndTime = EndTime;
            }
            else
            {
                connection.Security.TimeBasedUsageStartTime = string.Empty;
                connection.Security.TimeBasedUsageEndTime = string.Empty;
            }

            connection.AllowPasswordVariable = chkAllowPasswordInVariable.Active;
            // The "reveal credentials" checkbox is the one stored in AllowClipboard.
            connection.AllowClipboard = chkAllowRevealCredentials.Active;

            return true;
        }

        /// <summary>
        /// Only sets widget state, and does so before any user edits. Selection and visibility are
        /// derived from the connection and from global services.
        /// </summary>
        private void LoadSettings()
        {
#pragma warning disable 618
            // The check-out combos are shown only when the connection state feature is supported
            // and the current source is not the private one.
            frameGeneral.Visible = ConnectionStateManager.IsSupported && !PrivateConnectionManager.IsCurrent;
#pragma warning restore 618
            EnumHelper.PopulateLocalized<CheckOutMode>(cbCheckoutMode, value => value == connection.Security.CheckOutMode);
            EnumHelper.PopulateLocalized<CheckOutCommentMode>(cbCheckoutPrompt, value => value == connection.Security.CheckOutCommentMode);
            EnumHelper.PopulateLocalized<AllowOffline>(cbAllowOffline, value => value == connection.Security.AllowOffline);
            // For the private source the three check-out combos stay visible but cannot be
            // changed. Their loaded values are still written back by Save.
            if (PrivateConnectionService.IsCurrent)
            {
                cbCheckoutMode.Sensitive = cbCheckoutPrompt.Sensitive = cbAllowOffline.Sensitive = false;
            }


#pragma warning disable 618
            frameTemporaryAccess.Visible = TemporaryAccessManager.IsSupported;
#pragma warning restore 618
            EnumHelper.PopulateLocalized<TemporaryAccessMode>(cbTemporaryAccessMode, value => value == connection.Security.TemporaryAccessMode);
            EnumHelper.PopulateLocalized<TemporaryAccessAuthorizer>(cbTemporaryAccessAuthorizers, value => value == connection.Security.TemporaryAccessAuthorizer);
            // Cleared first so that rows are not duplicated if the store already has any.
            storeCurrentAuthorizers.Clear ();
            // Each stored ID is tried as a role first and then matched against user ID strings. An
            // ID matching neither is dropped from the list, so the next Save leaves it out.
            // SingleOrDefault throws if more than one user has that ID string.
            foreach (var id in connection.Security.TemporaryAccessAuthorizerIDs)
            {
                if (RoleManager.GetRole(id) is RoleEntity role)
                {
                    AddAuthorizer(role, true);
                }
                else
                {
                    var user = UserManager.GetAllUsers().SingleOrDefault(u => string.Equals(u.ID.ToString (), id));
                    if (user != null)
                    {
                        AddAuthorizer(user, false);
                    }
                }
            }

            // Time-based limits are offered only when the data source supports them and the entry
            // is not a contact, document, credential or data entry type.
            frameTimeBasedUsage.Visible = DataSourceService.DataSource.SupportTimeBasedAccess &&
#pragma warning disable 612
                                          !ConnectionDefinitionManager.IsContactType(connection) &&
                                          !ConnectionDefinitionManager.IsDocumentType(connection) &&
                                          !ConnectionDefinitionManager.IsCredentialType(connection) &&
                                          !ConnectionDefinitionManager.IsDataEntryType(connection);
#pragma warning restore 612
            EnumHelper.PopulateLocalized<TimeBasedConnectionUsageDays>(cbDays, value => value == connection.Security.TimeBasedUsageDays);
            EnumHelper.PopulateLocalized<TimeBasedConnectionUsageHours>(cbTime, value => value == connection.Security.TimeBasedUsageHours);
            // The stored int is read as Days flags, and each checkbox shows its own bit. This is
            // the reverse of the OR-ing in Save.
            var selectedDays = (Days) connection.Security.SelectedDayOfWeek;
            chkMonday.Active = selectedDays.HasFlag(Days.Monday);
            chkTuesday.Active = selectedDays.HasFlag(Days.Tuesday);
            chkWednesday.Active = selectedDays.HasFlag(Days.Wednesday);
            chkThursday.Active = selectedDays.HasFlag(Days.Thursday);
            chkFriday.Active = selectedDays.HasFlag(Days.Friday);
            chkSaturday.Active = selectedDays.HasFlag(Days.Saturday);
            chkSunday.Active = selectedDays.HasFlag(Days.Sunday);

            // A failed parse leaves startTime at DateTime's default, so the start spins show
            // 00:00. Only the hour and minute are used, so the date TryParse fills in does not
            // matter.
            DateTime.TryParse(connection.Security.TimeBasedUsageStartTime, out var startTime);
            spinStartHour.Value = startTime.Hour;
            spinStartMinute.Value = startTime.Minute;
            if (DateTime.TryParse(connection.Security.TimeBasedUsageEndTime, out var endTime))
            {
                spinEndHour.Value = endTime.Hour;
                spinEndMinute.Value = endTime.Minute;
            }
            else
            {
                // With no valid end time, the default window runs from 00:00 to 23:59.
                spinEndHour.Value = 23;
                spinEndMinute.Value = 59;
            }

            // The Other frame is hidden for contacts, documents, data entries, groups and
            // credentials.
            frameOther.Visible = !ConnectionDefinitionManager.IsContactType(connection) &&
                                 !ConnectionDefinitionManager.IsDocumentType(connection) &&
                                 !ConnectionDefinitionManager.IsDataEntryType(connection) &&
                                 !ConnectionDefinitionManager.IsGroupType(connection) &&
                                 connection.ConnectionType != ConnectionType.Credential;

            chkAllowRevealCredentials.Active = connection.AllowClipboard;
            // Shown only when the data source supports security, and editable only in the
            // enterprise edition. Save writes its value in either case.
            chkAllowRevealCredentials.Visible = ConnectionService.DataSource.IsSecuritySupported;
            chkAllowRevealCredentials.Sensitive = RegistrationService.IsEnterpriseEdition;

            chkAllowPasswordInVariable.Active = connection.AllowPasswordVariable;
            chkAllowPasswordInVariable.Visible = connection != null && (connection.IsPrivate || SecurityRoleManager.CanViewPassword(connection));
            // The data source setting DisablePasswordVariable locks this checkbox, but its loaded
            // value is still saved.
            chkAllowPasswordInVariable.Sensitive = !ConnectionService.DataSourceSettings.DisablePasswordVariable;
        }

        /// <summary>
        /// Nothing here checks for duplicates; OnButAdd relies on the browser, which receives the
        /// current IDs, to handle that. The label in column 2 tells roles and users apart in the
        /// list.
        /// </summary>
        private void AddAuthorizer(UserEntity userRole, bool isRole)
        {
            storeCurrentAuthorizers.AppendValues (
                userRole.Display,
                userRole,
                isRole ? UIResources.lblUserGroup : UIResources.lblUser);
        }

        /// <summary>
        /// Does nothing when no row is active. Every widget in the size group is shown only for
        /// OtherUserOrRole, so the list and its buttons hide together.
        /// </summary>
        private void OnAuthorizerChanged(object sender, EventArgs args)
        {
            if (!cbTemporaryAccessAuthorizers.GetActiveIter(out var iter))
            {
                return;
            }
            var authorizer = (TemporaryAccessAuthorizer) ((ListStore) cbTemporaryAccessAuthorizers.Model).GetValue(iter, COMBOBOX_STORE_OBJECT);
            var otherSelected = authorizer == TemporaryAccessAuthorizer.OtherUserOrRole;
            foreach (var widget in sgCurrentAuthorizers.Widgets)
            {
                widget.Visible = otherSelected;
            }
        }

        /// <summary>
        /// The browser gets the IDs already in the list. After OK, an entry containing '|' is
        /// treated as a user, and the text before the first '|' is the display name ("name|x" gives
        /// "name"). An entry without '|' is a role name. Single throws unless exactly one user or
        /// role matches that display name, compared ignoring case. The finally block destroys the
        /// window after OK, cancel or an exception.
        /// </summary>
        private void OnButAdd(object sender, EventArgs args)
        {
            var userManagement = SecurityManager.DefaultManager;
            var users = CurrentAuthorizers?.Select(u => u.ID).ToList();
            var browser = new Windows.SecurityRoleBrowserWindow(userManagement, users);

            try
            {
                if (browser.Run() != (int) ResponseType.Ok)
                {
                    return;
                }
                foreach (var role in browser.Roles)
                {
                    var roleName = role.Contains('|') ? role.Substring(0, role.IndexOf('|')) : role;
                    
                    if (role.Contains('|'))
                    {
                        var user = UserManager.GetAllUsers().Single(u => string.Equals(u.Display, roleName, StringComparison.InvariantCultureIgnoreCase));
                        if(user != null)
                            AddAuthorizer(user, false);
                    }
                    else
                    {
                        var managerCurrentRole = RoleManager.GetAllRoles().Single(r => string.Equals(r.Display, roleName, StringComparison.InvariantCultureIgnoreCase));
                        if (managerCurrentRole != null) AddAuthorizer(managerCurrentRole, true);
                    }
                }
            }
            finally
            {
                browser.Destroy();
            }

        }

        private void OnButRemove(object sender, EventArgs args)
        {
            if (tvCurrentAuthorizers.Selection.CountSelectedRows() < 1)
            {
                return;
            }
            // Rows are removed only after the user confirms with Yes.
            if (UIManager.ShowYesNoQuestionMessage(MsgResources.AreYouSureYouWantToRemoveTheSelectedAuthorizers) == System.Windows.Forms.DialogResult.Yes)
            {
                // Paths are removed last to first so the remaining paths stay valid. With rows 1
                // and 3 selected, removing row 1 first would shift row 3 to row 2, and its old
                // path would then point to the wrong row.
                foreach (var path in Enumerable.Reverse(tvCurrentAuthorizers.Selection.GetSelectedRows()))
                {
                    if (storeCurrentAuthorizers.GetIter(out var iter, path))
                    {
                        storeCurrentAuthorizers.Remove(ref iter);
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when no row is active. Changing the mode only enables or disables widgets
        /// and writes nothing to the connection.
        /// </summary>
        private void OnCheckoutModeChange(object sender, EventArgs args)
        {
            if (!cbCheckoutMode.GetActiveIter(out var iter))
            {
                return;
            }

            var mode = (CheckOutMode)storeCheckoutMode.GetValue(iter, COMBOBOX_STORE_OBJECT);

			// Non-credential entries always keep the prompt combo enabled. Credential entries
			// enable it only when the mode is neither None nor DropClipboard.
			cbCheckoutPrompt.Sensitive = (this.connection.ConnectionType != ConnectionType.Credential) ||
				(mode != CheckOutMode.None && mode != CheckOutMode.DropClipboard);
            // The offline combo is disabled for the AutoIn and AutoCheckIn modes.
            cbAllowOffline.Sensitive = mode != CheckOutMode.AutoIn && mode != CheckOutMode.AutoCheckIn;
        }

        private void OnDaysChange(object sender, EventArgs args)
        {
            if (!cbDays.GetActiveIter(out var iter))
            {
                return;
            }
            // The weekday checkboxes are shown only for Custom, the same case in which Save reads
            // them.
            gridDays.Visible = (TimeBasedConnectionUsageDays)storeDays.GetValue(iter, COMBOBOX_STORE_OBJECT) == TimeBasedConnectionUsageDays.Custom;
        }

        private void OnTimeChange(object sender, EventArgs args)
        {
            if (!cbTime.GetActiveIter(out var iter))
            {
                return;
            }
            // The start and end spins are shown only for Custom, matching Save, which stores their
            // times only in that case.
            gridTime.Visible = (TimeBasedConnectionUsageHours)storeTime.GetValue(iter, COMBOBOX_STORE_OBJECT) == TimeBasedConnectionUsageHours.Custom;
        }
    }
}
