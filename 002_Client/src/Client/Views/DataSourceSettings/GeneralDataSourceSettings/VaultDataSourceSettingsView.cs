/*
 * Provides a GTK settings page for data-source-wide vault options: how entries are added, the root
 * label, sub-connections, several allow flags, log-comment and auto-close rules, automatic
 * check-in and the maximum file size. The constructor wires widgets from a builder, copies the
 * stored settings into the controls, then applies visibility and sensitivity. OnToggle re-runs
 * SetControlStates so dependent spin buttons and labels follow their checkboxes. Save copies the
 * control values onto a clone of the settings and passes it to DataSourceManager. The file-size
 * spin button's upper limit is derived from a byte maximum converted to megabytes.
 */
using Client.Helpers;
using Client.Interfaces;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;

    // ReSharper disable once InconsistentNaming
    public class VaultDataSourceSettingsView : Frame, ISettingPage
    {
        /// <summary>
        /// Creates a fresh builder through BuilderHelper for this instance and delegates to the
        /// private constructor.
        /// </summary>
        public VaultDataSourceSettingsView(BaseConnectionDataSource dataSource)
            : this(dataSource, BuilderHelper.CreateBuilder())
        {
        }

        private VaultDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must precede LoadSettings, since it assigns the Builder.Object fields
            // and connects OnToggle.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;

            // LoadSettings sets the checkbox states that SetControlStates then uses to enable or
            // disable the spin buttons.
            LoadSettings();
            SetControlStates();
        }

        [Builder.Object]
        private readonly Grid gridLogs;

        [Builder.Object]
        private readonly Label lblCheckInMinutes;

        [Builder.Object]
        private readonly Label lblDays;

        [Builder.Object]
        private readonly Label lblMinimumLengthChar;

        [Builder.Object]
        private readonly SpinButton sbAutomaticCheckInAfter;

        [Builder.Object]
        private readonly SpinButton sbMinimumCommentLength;

        [Builder.Object]
        private readonly SpinButton sbFileSize;

        [Builder.Object]
        private readonly SpinButton sbFlagAsClosedDays;

        [Builder.Object]
        private readonly CheckButton chkAllowUserSpecificSettings;

        [Builder.Object]
        private readonly CheckButton chkAllowDatabaseCleanUp;

        [Builder.Object]
        private readonly CheckButton chkAllowShortcuts;

        [Builder.Object]
        private readonly CheckButton chkAllowConnectionStates;

        [Builder.Object]
        private readonly CheckButton chkAllowVirtualFolders;

        [Builder.Object]
        private readonly CheckButton chkAutomaticCheckInAfter;
        
        [Builder.Object]
        private readonly CheckButton chkAllowLocalFavorites;

        [Builder.Object]
        private readonly CheckButton chkAllowLogCommentsEditing;

        [Builder.Object]
        private readonly CheckButton chkAutomaticFlagAsClosedAfter;

        [Builder.Object]
        private readonly ComboBox cbAllowSubConnections;

        [Builder.Object]
        private readonly ComboBox cbAddEntryMode;

        [Builder.Object]
        private readonly ComboBox cbDefaultVaultRootLabel;

        /// <summary>
        /// Index of the model column holding the enum value of each combo row, read by the Current*
        /// getters.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        private readonly BaseConnectionDataSource dataSource;

        /// <summary>
        /// Each Current* getter casts the active row's value and falls back to a fixed default when
        /// no row is active.
        /// </summary>
        private DefaultBoolean CurrentAllowSubConnections
        {
            get
            {
                if (cbAllowSubConnections.GetActiveIter(out TreeIter iter))
                {
                    return (DefaultBoolean)cbAllowSubConnections.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return DefaultBoolean.Default;
            }
        }

        private AddEntryMode CurrentAddEntryMode
        {
            get
            {
                if (cbAddEntryMode.GetActiveIter(out TreeIter iter))
                {
                    return (AddEntryMode)cbAddEntryMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return AddEntryMode.PromptWhenNecessary;
            }
        }

        private VaultRootLabel CurrentDefaultVaultRootLabel
        {
            get
            {
                if (cbDefaultVaultRootLabel.GetActiveIter(out TreeIter iter))
                {
                    return (VaultRootLabel)cbDefaultVaultRootLabel.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return VaultRootLabel.Connection;
            }
        }

        public bool Save()
        {
            // Works on a clone, so the live settings change only when SaveDataSourceSettings
            // stores the copy.
            DataSourceSettings dataSourceSettings = this.dataSource.GetDataSourceSettings().Clone();

            dataSourceSettings.AddEntryMode = this.CurrentAddEntryMode;
            dataSourceSettings.DefaultVaultRootLabel = this.CurrentDefaultVaultRootLabel;

            dataSourceSettings.AllowVirtualGroups = chkAllowVirtualFolders.Active;
            dataSourceSettings.AllowConnectionStates = chkAllowConnectionStates.Active;
            dataSourceSettings.AllowLogCommentsEditing = chkAllowLogCommentsEditing.Active;
            dataSourceSettings.CommentMinimumLength = sbMinimumCommentLength.ValueAsInt;
            // The checkbox means "allow" while the setting stores "disable", hence the inversion;
            // LoadSettings inverts it back.
            dataSourceSettings.DisableLocalFavorites = !chkAllowLocalFavorites.Active;
            dataSourceSettings.FlagAsClosedAutomatically = chkAutomaticFlagAsClosedAfter.Active;
            dataSourceSettings.FlagAsClosedAutomaticallyDays = sbFlagAsClosedDays.ValueAsInt;
            dataSourceSettings.AllowUserSpecificSettings = chkAllowUserSpecificSettings.Active;
            dataSourceSettings.AllowShortcuts = chkAllowShortcuts.Active;
            dataSourceSettings.AllowDatabaseCleanUp = chkAllowDatabaseCleanUp.Active;
            dataSourceSettings.AllowSubConnection = this.CurrentAllowSubConnections;

            // Auto check-in is saved as on only when the checkbox is both sensitive and checked.
            // For example, checked with the spin at 30 stores true and 30; otherwise the interval
            // is stored as 60.
            dataSourceSettings.IsAutoCheckIn = chkAutomaticCheckInAfter.Sensitive && chkAutomaticCheckInAfter.Active;

            if (dataSourceSettings.IsAutoCheckIn)
            {
                dataSourceSettings.AutoCheckInAfter = sbAutomaticCheckInAfter.ValueAsInt;
            }
            else
            {
                dataSourceSettings.AutoCheckInAfter = 60;
            }

            // The stored value is in megabytes; LoadSettings caps the spin button's range.
            dataSourceSettings.MaxFileSizeMByte = sbFileSize.ValueAsInt;
            DataSourceManager.SaveDataSourceSettings(this.dataSource, dataSourceSettings);
            return true;
        }

        private void LoadSettings()
        {
            DataSourceSettings dataSourceSettings = this.dataSource.GetDataSourceSettings();

            chkAllowVirtualFolders.Active = dataSourceSettings.AllowVirtualGroups;
            chkAllowConnectionStates.Active = dataSourceSettings.AllowConnectionStates;
            chkAllowLogCommentsEditing.Active = dataSourceSettings.AllowLogCommentsEditing;
            sbMinimumCommentLength.Value = dataSourceSettings.CommentMinimumLength;
            chkAutomaticFlagAsClosedAfter.Active = dataSourceSettings.FlagAsClosedAutomatically;
            sbFlagAsClosedDays.Value = dataSourceSettings.FlagAsClosedAutomaticallyDays;
            chkAllowLocalFavorites.Active = !dataSourceSettings.DisableLocalFavorites;
            chkAllowUserSpecificSettings.Active = dataSourceSettings.AllowUserSpecificSettings;

            chkAllowShortcuts.Active = dataSourceSettings.AllowShortcuts;
            // The shortcuts checkbox is hidden when the data source's security does not support
            // it, but its value is still loaded and saved.
            this.chkAllowShortcuts.Visible = this.dataSource.Security.IsAllowShortcutSupported;

            chkAllowDatabaseCleanUp.Active = dataSourceSettings.AllowDatabaseCleanUp;

            // Each lambda selects the combo row that matches the stored enum value.
            EnumHelper.PopulateLocalized<AddEntryMode>(cbAddEntryMode, value => value == dataSourceSettings.AddEntryMode);
            EnumHelper.PopulateLocalized<VaultRootLabel>(cbDefaultVaultRootLabel, value => value == dataSourceSettings.DefaultVaultRootLabel);
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbAllowSubConnections, value => value == dataSourceSettings.AllowSubConnection);

            chkAutomaticCheckInAfter.Active = dataSourceSettings.IsAutoCheckIn;

            // The interval is loaded only when auto check-in is on; otherwise the spin button
            // keeps its builder value.
            if (dataSourceSettings.IsAutoCheckIn)
            {
                sbAutomaticCheckInAfter.Value = dataSourceSettings.AutoCheckInAfter;
            }

            sbFileSize.Value = dataSourceSettings.MaxFileSizeMByte;

            // RDMS sources take the limit from the server info, and all other sources from the
            // settings. Integer division by 1024 twice converts bytes to megabytes and truncates,
            // so 104857600 bytes gives 100 and 1572864 bytes gives 1.
            long fileSizeAbsoluteMaximum = (this.dataSource.DataSourceType == DataSourceType.RDMS
                ? ((RDMSConnectionDataSource)this.dataSource).ServerInfo.MaxUploadSizeByte
                : dataSourceSettings.FileSizeAboluteMaxBytes) / 1024 / 1024;

            // The bound is set after sbFileSize.Value was already assigned from the stored
            // setting.
            sbFileSize.Adjustment.Upper = fileSizeAbsoluteMaximum;
        }

        private void SetControlStates()
        {
            this.chkAllowVirtualFolders.Visible = VirtualFolderAllowed();
            // Connection states are offered only with a data source whose state feature reports
            // support.
            this.chkAllowConnectionStates.Visible = this.dataSource != null && this.dataSource.State.IsSupported;
            // Each spin button follows its checkbox, and its unit label follows the spin button.
            this.sbAutomaticCheckInAfter.Sensitive = this.chkAutomaticCheckInAfter.Active;
            this.lblCheckInMinutes.Sensitive = this.sbAutomaticCheckInAfter.Sensitive;
            this.sbMinimumCommentLength.Sensitive = this.chkAllowLogCommentsEditing.Active;
            this.lblMinimumLengthChar.Sensitive = this.sbMinimumCommentLength.Sensitive;
            // Uses ConnectionManager.DataSource, the globally current data source, rather than
            // this page's dataSource field.
            this.gridLogs.Visible = ConnectionManager.DataSource.Log.IsFlagAsClosedAutomaticallySupported;
            this.sbFlagAsClosedDays.Sensitive = this.chkAutomaticFlagAsClosedAfter.Active;
            this.lblDays.Sensitive = this.sbFlagAsClosedDays.Sensitive;
        }

        /// <summary>
        /// Virtual folders are allowed only for a non-null data source that is neither RDMS nor SQL
        /// Server in RDMS mode.
        /// </summary>
        private bool VirtualFolderAllowed()
        {
            if (this.dataSource == null)
            {
                return false;
            }

            if (this.dataSource.DataSourceType == DataSourceType.SqlServer && ((SQLServerConnectionDataSource)this.dataSource).IsRDMSMode)
            {
                return false;
            }

            return this.dataSource.DataSourceType != DataSourceType.RDMS;
        }

        /// <summary>
        /// Shared toggle handler; recomputing all states keeps every dependent control in step with
        /// its checkbox.
        /// </summary>
        private void OnToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }
    }
}
