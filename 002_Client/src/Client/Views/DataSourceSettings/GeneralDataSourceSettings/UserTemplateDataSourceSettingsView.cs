/*
 * Provides a GTK settings page that edits the first user template in a data source's settings. The
 * template holds the user type, the licence type, the offline mode and a set of custom security
 * flags. The constructor fills the widget fields from a builder, loads the stored template into
 * the controls and then applies visibility and sensitivity. The Administrator type forces the
 * permission checkboxes on when loading and when saving, and it greys them out while it is
 * selected. OptionChanged lets a sibling page show or hide the legacy-security grid. Save writes
 * an edited clone back through DataSourceManager.
 */
using Client.Helpers;
using Client.Interfaces;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Linq;

namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;

    // ReSharper disable once InconsistentNaming
    public class UserTemplateDataSourceSettingsView : Frame, ISettingPage, IOptionChangeAware
    {
        /// <summary>
        /// Creates a fresh builder through BuilderHelper and hands it to the private constructor,
        /// so each page instance gets its own widget tree.
        /// </summary>
        public UserTemplateDataSourceSettingsView(BaseConnectionDataSource dataSource)
            : this(dataSource, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The Frame base wraps the builder's "MainWidget" object, so the builder must exist before
        /// the base call runs.
        /// </summary>
        private UserTemplateDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the Builder.Object fields and wires handlers such as
            // OnUserTypeChanged. It has to run before LoadSettings, which writes to those fields;
            // otherwise every widget reference would still be null.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;

            // LoadSettings must come first, because SetControlStates reads CurrentUserType from
            // the combo that LoadSettings populates.
            LoadSettings();
            SetControlStates();
        }

        [Builder.Object]
        private readonly Grid gridLegacySecurity;

        [Builder.Object]
        private readonly Grid gridContainedDatabaseUser;

        [Builder.Object]
        private readonly CheckButton chkAllowDragAndDrop;

        [Builder.Object]
        private readonly CheckButton chkCanViewInformation;

        [Builder.Object]
        private readonly CheckButton chkCanViewGlobalLogs;

        [Builder.Object]
        private readonly CheckButton chkCanImport;

        [Builder.Object]
        private readonly CheckButton chkCanExport;

        [Builder.Object]
        private readonly CheckButton chkContainedDatabaseUser;

        [Builder.Object]
        private readonly ComboBox cbOfflineMode;

        [Builder.Object]
        private readonly ComboBox cbUserType;

        [Builder.Object]
        private readonly ComboBox cbUserLicenseType;

        [Builder.Object]
        private readonly Button butContainedDatabaseUserHelp;

        /// <summary>
        /// Index of the model column where each combo row stores its enum value; the Current*
        /// getters cast that cell back to the enum.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        private readonly BaseConnectionDataSource dataSource;
        /// <summary>
        /// This starts false, so the legacy-security grid stays hidden until OptionChanged receives
        /// a true value.
        /// </summary>
        private bool useLegacySecurity;

        private OfflineMode CurrentOfflineMode
        {
            get
            {
                // When no row is active the getter returns ReadOnly instead of reading the model.
                if (cbOfflineMode.GetActiveIter(out TreeIter iter))
                {
                    return (OfflineMode)cbOfflineMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return OfflineMode.ReadOnly;
            }
        }

        private UserType CurrentUserType
        {
            get
            {
                if (cbUserType.GetActiveIter(out TreeIter iter))
                {
                    return (UserType)cbUserType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return UserType.Basic;
            }
        }

        private UserLicenceTypeMode CurrentUserLicenseType
        {
            get
            {
                if (cbUserLicenseType.GetActiveIter(out TreeIter iter))
                {
                    return (UserLicenceTypeMode)cbUserLicenseType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return UserLicenceTypeMode.MultiUserOnly;
            }
        }

        /// <summary>
        /// Only "UseLegacySecurity" carrying a bool is acted on. Any other option name, or a value
        /// that is not a bool, leaves the page unchanged.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case "UseLegacySecurity":
                {
                    if (option is bool useLegacyLocalSecurity)
                    {
                        this.useLegacySecurity = useLegacyLocalSecurity;
                        SetControlStates();
                    }

                    break;
                }
            }
        }

        public bool Save()
        {
            // Edits go to a clone, so the data source's current settings stay untouched until
            // SaveDataSourceSettings receives the copy.
            DataSourceSettings dataSourceSettings = this.dataSource.GetDataSourceSettings().Clone();
            // Only the first template is edited. If there is none, a new one is created and the
            // array is replaced by a one-element array holding it.
            UserInfoTemplate template = dataSourceSettings.UserTemplatesArray.FirstOrDefault();

            if (template == null)
            {
                template = new UserInfoTemplate();
                dataSourceSettings.UserTemplatesArray = new[] { template };
            }

            template.UserType = CurrentUserType;
            template.UserLicenceType = CurrentUserLicenseType;

            // With Administrator selected, the four permissions below are saved as true whatever
            // their checkboxes show. For example, Import unchecked plus Administrator gives
            // CanImport true.
            bool isAdmin = template.UserType == UserType.Administrator;

            template.CustomSecurity.CanExport = chkCanExport.Active || isAdmin;
            template.CustomSecurity.CanImport = chkCanImport.Active || isAdmin;
            template.CustomSecurity.CanViewGlobalLogs = chkCanViewGlobalLogs.Active || isAdmin;
            template.CustomSecurity.CanViewInformations = chkCanViewInformation.Active || isAdmin;
            template.CustomSecurity.OfflineMode = CurrentOfflineMode;
            template.CustomSecurity.AllowDragAndDrop = chkAllowDragAndDrop.Active;
            template.CustomSecurity.ContainedDatabaseUser = chkContainedDatabaseUser.Active;

            DataSourceManager.SaveDataSourceSettings(this.dataSource, dataSourceSettings);

            // Reports success unconditionally once the settings are handed to DataSourceManager.
            return true;
        }
        
        private void LoadSettings()
        {
            DataSourceSettings dataSourceSettings = this.dataSource.GetDataSourceSettings();
            // With no stored template, the controls are loaded from a default UserInfoTemplate.
            UserInfoTemplate template = dataSourceSettings.UserTemplatesArray.FirstOrDefault() ?? new UserInfoTemplate();

            bool isAdmin = template.UserType == UserType.Administrator;

            // UserType.Vault is left out of the user type choices; offline mode offers none,
            // read-only and read-write.
            EnumHelper.PopulateLocalized<UserType>(cbUserType, value => value == template.UserType, new[] { UserType.Vault });
            // The lambda marks which row becomes active: the one equal to the stored licence type.
            EnumHelper.PopulateLocalized<UserLicenceTypeMode>(cbUserLicenseType, value => value == template.UserLicenceType);
            // Offline mode is copied into a local so the selector lambda below compares against a
            // fixed value.
            OfflineMode offlineMode = template.CustomSecurity.OfflineMode;
            EnumHelper.PopulateLocalizedFromList(cbOfflineMode, new[] { OfflineMode.None, OfflineMode.Enabled, OfflineMode.All }, value => value == offlineMode);

            chkAllowDragAndDrop.Active = template.CustomSecurity.AllowDragAndDrop;
            chkCanViewInformation.Active = template.CustomSecurity.CanViewInformations;
            chkCanViewGlobalLogs.Active = template.CustomSecurity.CanViewGlobalLogs;
            chkCanImport.Active = template.CustomSecurity.CanImport;
            chkCanExport.Active = template.CustomSecurity.CanExport;
            chkContainedDatabaseUser.Active = template.CustomSecurity.ContainedDatabaseUser;

            // For administrators these five boxes show as checked regardless of what the template
            // stored.
            if (isAdmin)
            {
                chkCanImport.Active = true;
                chkCanViewGlobalLogs.Active = true;
                chkCanExport.Active = true;
                chkCanViewInformation.Active = true;
                chkAllowDragAndDrop.Active = true;
            }
        }

        private void SetControlStates()
        {
            // Reads the combo's live selection rather than the template, so a re-run from
            // OnUserTypeChanged reflects the user's current choice.
            bool isAdmin = this.CurrentUserType == UserType.Administrator;

            this.gridLegacySecurity.Visible = this.useLegacySecurity;
            this.chkCanImport.Sensitive = !isAdmin;
            this.chkCanViewGlobalLogs.Sensitive = !isAdmin;
            this.chkCanExport.Sensitive = !isAdmin;
            this.chkCanViewInformation.Sensitive = !isAdmin;
            this.chkAllowDragAndDrop.Sensitive = !isAdmin;

            // Without a data source the contained-database grid keeps whatever visibility the
            // builder gave it.
            if (this.dataSource == null)
            {
                return;
            }

            this.gridContainedDatabaseUser.Visible = this.dataSource.Security.IsContainedDatabaseUserSupported;
        }

        /// <summary>
        /// Opens the help page through TrackingManager under its help campaign.
        /// </summary>
        private void OnContainedDatabaseUserHelp(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl("https://docs.microsoft.com/en-us/sql/relational-databases/security/contained-database-users-making-your-database-portable", TrackingManager.CampaignHelp);
        }

        /// <summary>
        /// Re-evaluates checkbox sensitivity whenever the user type combo changes, so choosing
        /// Administrator greys out the permission boxes at once.
        /// </summary>
        private void OnUserTypeChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }
    }
}
