/*
 * Edits the settings of an online-database connection data source in a GTK form loaded from a
 * builder definition. The constructor wires the widgets, adds a private-vault page and copies the
 * data source's values into the widgets. Save writes the widget values back and then hands a
 * pre-edit clone to OfflineCacheDirty. Two values live in fields rather than widgets between load
 * and save: the two-factor settings and the subscription type, which the two-factor dialog and the
 * database picker change. ValidateDataSource is separate from Save and checks required fields, the
 * edition and the private-vault page.
 */
using System;
using System.Data;
using Client.Helpers;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using EnumHelper = Client.Helpers.EnumHelper;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class RDMOConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Columns shown by the database picker in OnDatabaseSelect; each DataPropertyName must be
        /// a column of the DataTable returned by GetDataSources, and OnDatabaseSelect reads the
        /// same names from the chosen row.
        /// </summary>
        private static readonly ColumnBinding[] selectListBinding = new[]
        {
            new ColumnBinding
            {
                Name = "colDatabaseName",
                HeaderText = UIResources.gbDatabaseName,
                DataPropertyName = "DataSourceName"
            },
            new ColumnBinding
            {
                Name = "colDatabaseDescription",
                HeaderText = UIResources.gbDescription,
                DataPropertyName = "DataSourceDescription"
            },
            new ColumnBinding
            {
                Name = "colDatabaseSubscriptionType",
                HeaderText = UIResources.gbSubscriptionType,
                DataPropertyName = "DataSourceSubscriptionType"
            }
        };

        /// <summary>
        /// The caching and ping list stores keep the enum value in column 1, which
        /// CurrentCachingMode and CurrentPingMethod read back.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        #region Variables

        /// <summary>
        /// Builder-bound widgets are assigned by builder.Autoconnect in the private constructor, so
        /// they are null before that call.
        /// </summary>
        [Gtk.Builder.Object] readonly Gtk.Image imgGeneral;
        [Gtk.Builder.Object] readonly Gtk.Image imgAdvanced;
        [Gtk.Builder.Object] readonly Gtk.Label createFreeAccount;
        [Gtk.Builder.Object] readonly Gtk.Label lblTwoFactor;
        [Gtk.Builder.Object] readonly Gtk.Label lblServer;
        [Gtk.Builder.Object] readonly Gtk.Entry txtName;
        [Gtk.Builder.Object] readonly Gtk.Entry txtUsername;
        [Gtk.Builder.Object] readonly Gtk.Entry txtDatabase;
        [Gtk.Builder.Object] readonly Gtk.Entry txtDatabaseId;
        [Gtk.Builder.Object] readonly Gtk.Button butTwoFactor;
        [Gtk.Builder.Object] readonly Gtk.Button butManageCache;
        [Gtk.Builder.Object] readonly Gtk.CheckButton ckbPromptForCredentials;
        [Gtk.Builder.Object] readonly Gtk.CheckButton ckbPromptOfflineMode;
        [Gtk.Builder.Object] readonly Gtk.CheckButton chkAutoOffline;
        [Gtk.Builder.Object] readonly Gtk.SpinButton sbAutoRefresh;
        [Gtk.Builder.Object] readonly Gtk.ComboBox cbCachingMode;
        [Gtk.Builder.Object] readonly Gtk.ComboBox cbPingOnlineMethod;
        [Gtk.Builder.Object] readonly Gtk.ComboBox cbServer;
        [Gtk.Builder.Object] readonly Gtk.ListStore cachingModeStore;
        [Gtk.Builder.Object] readonly Gtk.ListStore pingOnlineMethodStore;
        [Gtk.Builder.Object] readonly Gtk.ListStore serverStore;
        [Gtk.Builder.Object] readonly Gtk.Notebook notebook;

        /// <summary>
        /// Inserted as notebook page 1; ValidateDataSource switches to that page when this view
        /// fails validation.
        /// </summary>
        private readonly PrivateVaultDataSourceView privateVaultView;
        /// <summary>
        /// Working copy of the two-factor settings, cloned at load so dialog edits reach the data
        /// source only through SaveDataSourceObject.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;
        /// <summary>
        /// Set at load or by the database picker, saved as SubscriptionType, and checked against
        /// the edition in ValidateDataSource.
        /// </summary>
        private RDMOSubscriptionType rdmoSubscriptionType;

        #endregion

        public RDMOConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/DataSources/RDMOConnectionView.cs"))
        {
        }

        /// <summary>
        /// Autoconnect must run before any widget field is used. A null data source returns early:
        /// no private-vault page is added, nothing is translated and no values are loaded.
        /// </summary>
        private RDMOConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Gtk.Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            this.ConnectionDataSource = dataSource;

            if (this.ConnectionDataSource == null)
                return;

            this.privateVaultView = new PrivateVaultDataSourceView(dataSource);
            // The tab label gets a Name as well as placeholder text, and index 1 puts the page
            // after the first tab.
            this.notebook.InsertPage(this.privateVaultView, new Gtk.Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 1);

            this.Translate();

            // Read-only mode is applied before the values are loaded.
            if (isReadOnly)
                this.SetReadOnly();

            // Wrapping the label text in a link makes the label raise activate-link, which
            // OnCreateFreeAccount handles.
            var text = this.createFreeAccount.Text;
            this.createFreeAccount.Markup = "<a href=\"dummy\">" + text + "</a>";

            this.LoadDataSource(this.ConnectionDataSource);
        }


        public override DataSourceType DataSourceType => DataSourceType.RDMO;

        /// <summary>
        /// Null when ConnectionDataSource is some other data source type.
        /// </summary>
        private RDMOConnectionDataSource DataSource => this.ConnectionDataSource as RDMOConnectionDataSource;

        /// <summary>
        /// Reads the value column of the active combo row; with no active row it falls back to the
        /// data source's stored caching type.
        /// </summary>
        private SessionCachingType CurrentCachingMode
        {
            get
            {
                if (this.cbCachingMode.GetActiveIter(out var iter))
                {
                    return (SessionCachingType)this.cachingModeStore.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return this.DataSource.SessionCachingType;
            }
        }

        /// <summary>
        /// Same pattern as CurrentCachingMode, for the ping method combo.
        /// </summary>
        private PingOnlineMethod CurrentPingMethod
        {
            get
            {
                if (this.cbPingOnlineMethod.GetActiveIter(out var iter))
                {
                    return (PingOnlineMethod)this.pingOnlineMethodStore.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return this.DataSource.PingOnlineMethod;
            }
        }
        
        #region Public methods

        /// <summary>
        /// The clone is taken before SaveDataSource changes the object, so OfflineCacheDirty
        /// receives the settings as they were before the edit.
        /// </summary>
        public override void Save()
        {
            var original = this.DataSource.Clone();

            this.SaveDataSource(this.DataSource);
            this.DataSource.OfflineCacheDirty(original);
        }

        /// <summary>
        /// Returns null for any other data source type; otherwise it copies the widget values into
        /// the given object and returns that same instance.
        /// </summary>
        public override BaseConnectionDataSource SaveDataSourceObject(BaseConnectionDataSource dataSource)
        {
            RDMOConnectionDataSource rdmoConnectionDataSource = dataSource as RDMOConnectionDataSource;
            if (rdmoConnectionDataSource == null)
            {
                return null;
            }

            rdmoConnectionDataSource.Name = this.txtName.Text;
            rdmoConnectionDataSource.UserName = this.txtUsername.Text;
            rdmoConnectionDataSource.DataSourceName = this.txtDatabase.Text;
            rdmoConnectionDataSource.DataSourceID = this.txtDatabaseId.Text;
            rdmoConnectionDataSource.AlwaysAskForPassword = this.ckbPromptForCredentials.Active;
            rdmoConnectionDataSource.SessionCachingType = this.CurrentCachingMode;
            // OfflineMode is derived from the caching mode: Nothing gives None, and any other
            // caching mode gives Both.
            rdmoConnectionDataSource.OfflineMode = (this.CurrentCachingMode == SessionCachingType.Nothing) ? OfflineMode.None : OfflineMode.Both;
            rdmoConnectionDataSource.AutoGoOffline = this.chkAutoOffline.Active;
            rdmoConnectionDataSource.PingOnlineMethod = this.CurrentPingMethod;
            // When the checkbox is insensitive (caching mode Nothing), false is saved even if it
            // is ticked.
            rdmoConnectionDataSource.PromptForOfflineMode = this.ckbPromptOfflineMode.Sensitive && this.ckbPromptOfflineMode.Active;
            // The server is read from the combo entry even when the combo is hidden.
            rdmoConnectionDataSource.Server = cbServer.Entry.Text;
            // The spin value is cast to int, so any fractional part is dropped.
            rdmoConnectionDataSource.AutoRefreshInterval = (int)this.sbAutoRefresh.Value;
            rdmoConnectionDataSource.SubscriptionType = this.rdmoSubscriptionType;

            rdmoConnectionDataSource.TwoFactorInfo = this.twoFactorInfo;

            return rdmoConnectionDataSource;
        }

        #region Validations

        /// <summary>
        /// Checks run in order, and the first failure shows its message and returns false. Only the
        /// name rejects whitespace: a name of "  " fails, but a database name of " " passes.
        /// </summary>
        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(this.cbServer.Entry.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(this.txtDatabase.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDatabaseNameIsRequired);
                return false;
            }

            if (!RegistrationManager.IsEnterpriseEdition)
            {
                // Outside the enterprise edition, only Pro and Enterprise subscriptions are
                // refused; Basic, None and Unknown pass.
                if ((this.rdmoSubscriptionType == RDMOSubscriptionType.Enterprise ||
                     this.rdmoSubscriptionType == RDMOSubscriptionType.Pro))
                {
                    RegistrationManager.ShowFeatureNotSupported(string.Format(MsgResources.EnterpriseAndProRDMODatabasesAreOnlySupportedInTheXEdition,
                        RegistrationManager.EnterpriseLabel));

                    return false;
                }
            }

            if (!this.privateVaultView.ValidateDataSource())
            {
                this.notebook.Page = 1;

                return false;
            }

            return true;
        }
        #endregion

        #endregion

        /// <summary>
        /// Fills the widgets from this.DataSource, the typed view of ConnectionDataSource, rather
        /// than from the parameter.
        /// </summary>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            this.imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.RDMO).ToPixbuf();
            this.imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.RDMO).ToPixbuf();

            var rdmodataSource = this.DataSource;

            if (rdmodataSource != null)
            {
                // A clone, so the two-factor dialog never edits the stored object directly.
                this.twoFactorInfo = rdmodataSource.TwoFactorInfo.Clone();
                this.SetTwoFactorButtonLabel();

                this.txtName.Text = rdmodataSource.Name;

                this.txtUsername.Text = rdmodataSource.UserName;
                this.ckbPromptForCredentials.Active = rdmodataSource.AlwaysAskForPassword;

                // Fills the ping combo with the Tcp and Icmp choices and selects the entry equal
                // to the stored method.
                EnumHelper.PopulateLocalized(this.cbPingOnlineMethod,
                    value => value == rdmodataSource.PingOnlineMethod,
                    PingOnlineMethod.Tcp,
                    PingOnlineMethod.Icmp);
                this.ckbPromptOfflineMode.Active = rdmodataSource.PromptForOfflineMode;

                this.txtDatabase.Text = rdmodataSource.DataSourceName;

                this.txtDatabaseId.Text = rdmodataSource.DataSourceID;

                EnumHelper.PopulateLocalized<SessionCachingType>(this.cbCachingMode,
                    value => value == rdmodataSource.SessionCachingType,
                    SessionCachingType.ThreadOnly);

                // serverStore may be null, in which case TreeIter.Zero is used as the "nothing
                // appended" marker. Each load appends one more row to the store.
                var iter = this.serverStore?.AppendValues(rdmodataSource.Server) ?? Gtk.TreeIter.Zero;
                if (!iter.Equals(Gtk.TreeIter.Zero))
                {
                    this.cbServer.SetActiveIter(iter);
                }

                this.sbAutoRefresh.Value = rdmodataSource.AutoRefreshInterval;
                this.chkAutoOffline.Active = rdmodataSource.AutoGoOffline;

                // An Unknown subscription with a known database ID is looked up from the server
                // during load, and the result is written into the data source object itself before
                // any save.
                if (rdmodataSource.SubscriptionType == RDMOSubscriptionType.Unknown && !string.IsNullOrEmpty(rdmodataSource.DataSourceID))
                {
                    rdmodataSource.SubscriptionType = rdmodataSource.GetDataSourceSubscriptionType(this.cbServer.Entry.Text, string.Empty, rdmodataSource.DataSourceID);
                }
                this.rdmoSubscriptionType = rdmodataSource.SubscriptionType;
            }
            else
            {
                // Reached when the data source is not an RDMOConnectionDataSource. Defaults are
                // caching mode Both, the default ping value and an auto-refresh of 0, and
                // twoFactorInfo is not set here.
                this.txtName.Text = string.Empty;
                this.ckbPromptForCredentials.Active = false;

                EnumHelper.PopulateLocalized(this.cbPingOnlineMethod,
                    value => value == default(PingOnlineMethod),
                    PingOnlineMethod.Tcp,
                    PingOnlineMethod.Icmp);

                this.txtDatabase.Text = string.Empty;

                this.txtDatabaseId.Text = string.Empty;

                var iter = this.serverStore?.AppendValues("https://cloud.vendor.example") ?? Gtk.TreeIter.Zero;
                if (!iter.Equals(Gtk.TreeIter.Zero))
                {
                    this.cbServer.SetActiveIter(iter);
                }

                this.ckbPromptOfflineMode.Active = false;

                EnumHelper.PopulateLocalized<SessionCachingType>(this.cbCachingMode,
                    value => value == SessionCachingType.Both,
                    SessionCachingType.ThreadOnly);

                this.sbAutoRefresh.Value = 0;
                this.chkAutoOffline.Active = false;
            }

            // Receives null in the default branch.
            this.privateVaultView.LoadDataSource(rdmodataSource);

            // Runs after the combos are populated, so CurrentCachingMode reads the selected row
            // rather than the fallback.
            this.SetControlStates();
        }

        private void SaveDataSource(RDMOConnectionDataSource dataSource)
        {
            // The result is either the same object or null, and null skips the private-vault save.
            dataSource = SaveDataSourceObject(dataSource) as RDMOConnectionDataSource;
            if (dataSource == null)
            {
                return;
            }

            this.privateVaultView.SaveDataSource(dataSource);
        }

        /// <summary>
        /// Example: with caching mode Nothing, the offline prompt is insensitive and the cache
        /// button is hidden. Otherwise the cache button also needs the local-cache offline engine
        /// option. The server controls appear only on a development computer.
        /// </summary>
        private void SetControlStates()
        {
            this.butTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;
            this.lblTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;
            this.ckbPromptOfflineMode.Sensitive = this.CurrentCachingMode != SessionCachingType.Nothing;
            this.lblServer.Visible = SystemService.IsDevelopmentComputer;
            this.cbServer.Visible = SystemService.IsDevelopmentComputer;
            this.butManageCache.Visible = this.CurrentCachingMode != SessionCachingType.Nothing && OptionManager.Options.OfflineEngineType == OfflineEngineType.RemoteDesktopManagerLocalCache;
            this.privateVaultView.SetControlStates();
        }

        /// <summary>
        /// Maps the two-factor type to a translated button label; any type not listed falls to the
        /// None text. twoFactorInfo must be set before this is called.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Resources.LastPassTwoFactorAuthenticationType_GoogleAuthenticator),
                        LocalizationManager.UICulture);
                    break;
                case TwoFactorAuthenticationType.Yubikey:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Resources.LastPassTwoFactorAuthenticationType_Yubikey),
                        LocalizationManager.UICulture);
                    break;
                case TwoFactorAuthenticationType.Duo:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Resources.LastPassTwoFactorAuthenticationType_Duo),
                        LocalizationManager.UICulture);
                    break;
                default:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(nameof(Resources.LastPassTwoFactorAuthenticationType_None),
                        LocalizationManager.UICulture);
                    break;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Re-evaluates the widget states because the offline prompt and the cache button both
        /// depend on the caching mode.
        /// </summary>
        private void OnCachingModeChange(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// ConnectBefore runs this before the label's default link handling. Setting RetVal to true
        /// in the else branch marks the link as handled, which the first branch does not do.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCreateFreeAccount(object sender, Gtk.ActivateLinkArgs args)
        {
            // On a development computer pointed at a server other than the built-in default, a web
            // page is opened; in every other case the account-creation action runs.
            if (SystemService.IsDevelopmentComputer && this.cbServer.Entry.Text != "https://cloud.vendor.example")
            {
                TrackingManager.OpenUrl("https://cloud.vendor.example/default.aspx");
            }
            else
            {
                ActionManager.CreateRDMOAccount();
                args.RetVal = true;
            }
        }

        private void OnDatabaseAdd(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl("https://cloud.vendor.example/default.aspx");
        }

        /// <summary>
        /// Flow: a username is required, and with no internet connection the handler returns
        /// silently. A throwaway data source logs in, and a cancelled login stops here. An empty or
        /// null table shows an error; otherwise the user picks a row. Only the fields change, and
        /// nothing is stored until Save.
        /// </summary>
        private void OnDatabaseSelect(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
            }
            else
            {
                if (!NetworkHelper.IsInternetConnected) return;

                var rdmoConnectionDataSource = new RDMOConnectionDataSource
                {
                    Server = this.cbServer.Entry.Text, UserName = this.txtUsername.Text,
                };

                rdmoConnectionDataSource.DoLogin(false);

                DataTable dt;
                if(!rdmoConnectionDataSource.UserCancelled)
                    dt = rdmoConnectionDataSource.GetDataSources(this.cbServer.Entry.Text, this.txtUsername.Text);
                else
                    return;

                if (dt == null || dt.Rows.Count == 0)
                {
                    UIManager.ShowErrorMessage(MsgResources.NoDataSourceFoundOrInvalidUserNameEntered);
                    return;
                }

                var frm = new SelectFromListWindow(dt, selectListBinding);

                // A result of -6 from the picker ends the handler without changing any field.
                if (frm.Run() == -6) return;

                DataRow row = frm.Database;

                if (row == null) return;

                var value = row["DataSourceSubscriptionType"].ToString();

                // A string matching none of these cases leaves the previous subscription type
                // unchanged.
                switch (value)
                {
                    case "Unknown":
                        this.rdmoSubscriptionType = RDMOSubscriptionType.Unknown;
                        break;
                    case "None":
                        this.rdmoSubscriptionType = RDMOSubscriptionType.None;
                        break;
                    case "Basic":
                        this.rdmoSubscriptionType = RDMOSubscriptionType.Basic;
                        break;
                    case "Pro":
                        this.rdmoSubscriptionType = RDMOSubscriptionType.Pro;
                        break;
                    case "Enterprise":
                        this.rdmoSubscriptionType = RDMOSubscriptionType.Enterprise;
                        break;
                }

                // These widgets and rdmoSubscriptionType are what SaveDataSourceObject later
                // writes back.
                this.txtDatabase.Text = row["DataSourceName"].ToString();
                this.txtDatabaseId.Text = row["DataSourceID"].ToString();
            }
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            // Passes the stored data source, not the unsaved widget values.
            ActionService.DiagnoseOfflineCache(this.ConnectionDataSource);
        }

        private void OnTwoFactor(object sender, EventArgs args)
        {
            // twoFactorInfo is replaced with the dialog's info only when it was applied or closed
            // with Close, so cancelling it keeps the earlier value.
            var dialog = new TwoFactorConfigurationWindow(this.DataSource, this.twoFactorInfo);

            var response = (Gtk.ResponseType)dialog.Run();

            if (response == Gtk.ResponseType.Apply || response == Gtk.ResponseType.Close)
                this.twoFactorInfo = dialog.Info;

            // The dialog is destroyed only after its Info has been read.
            dialog.Destroy();

            // Runs on every response, so the label always matches the current twoFactorInfo.
            this.SetTwoFactorButtonLabel();
        }

        #endregion
    }
}
