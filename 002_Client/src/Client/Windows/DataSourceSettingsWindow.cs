/*
 * Builds the modal dialog that edits one connection data source's settings: each settings area is
 * a view added as a titled page of a GTK Stack, and some pages are added only when the data
 * source's security object supports them. The dialog also acts as a dispatcher for
 * OptionChangeManager. It is registered while the pages are built, signalled ready once
 * construction ends, and unregistered on Destroy. While it is registered, DispatchSignal passes an
 * option change from one page to every other page that listens. OK asks each page to save, and it
 * closes the dialog only when all saves succeed.
 */
using System.Linq;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.DataSourceSettings.ApplicationDataSourceSettings;
using Client.Views.DataSourceSettings.GeneralDataSourceSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Builder = Gtk.Builder;

namespace Client.Windows
{
    public class DataSourceSettingsWindow : BaseModalDialog, IOptionChangeDispatcher
    {
        #region Constants

        private const string GENERAL = "general";
        private const string FAVORITES = "favorites";
        private const string VAULT = "vault";
        private const string PRIVATE_VAULT = "privateVault";
        private const string SECURITY = "security";
        private const string SYSTEM_MESSAGE = "systemMessage";
        private const string TAGS = "tags";
        private const string USER_TEMPLATE = "userTemplate";
        private const string CUSTOM_USER = "customUser";
        private const string APPLICATIONS = "applications";
        private const string OFFLINE = "offline";
        private const string CUSTOM_VARIABLES = "customVariables";
        private const string PATHS = "paths";
        private const string SERIAL_NUMBER = "serialNumber";
        private const string TYPE_SETTINGS = "typeSettings";
        private const string TYPE_AVAILABILITY = "typeAvailability";
        private const string VERSION_MANAGEMENT = "versionManagement";

        #endregion

        #region Fields

        [Builder.Object] private readonly Stack stack;

        #endregion

        #region Constructors

        public DataSourceSettingsWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder())
        {
            OptionChangeManager.SignalDispatcherReady(this);
        }

        /// <summary>
        /// Autoconnect must run first because it fills the [Builder.Object] stack field that every
        /// AddTitled call below uses.
        /// </summary>
        private DataSourceSettingsWindow(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("SystemSettingsDialog"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Registration comes before the pages are created, while the public constructor sends
            // the ready signal only after this constructor has added every page.
            OptionChangeManager.RegisterDispatcher(this);

            // Each flag is false when dataSource or its Security is null, so the Tags, User
            // Template and Custom User pages are left out. The other pages are still built, and
            // they receive dataSource as it is, even when it is null.
            var hasSecurity = (dataSource?.Security != null) && (dataSource.Security.IsInstalledAddOnsSupported || dataSource.Security.IsDefaultTagsSupported);
            // All three conditions must hold: Security is present, Custom is among the supported
            // server user types, and the custom password policy is supported.
            var hasCustomUserPasswordPolicy = (dataSource?.Security != null) && dataSource.Security.SupportedServerUserTypes().Contains(ServerUserType.Custom) && dataSource.Security.IsCustomUserPasswordPolicySupported;
            var hasUserTemplate = (dataSource?.Security != null) && dataSource.Security.IsUserTemplateSupported;

            // The order of the AddTitled calls sets the order of the pages. The second argument is
            // the page's name in the stack, and the third is the title shown for it.
            stack.AddTitled(new VaultDataSourceSettingsView(dataSource), VAULT, UIResources.gbVault);
            stack.AddTitled(new PrivateVaultDataSourceSettingsView(dataSource), PRIVATE_VAULT, UIResources.gbPrivateVault);
            stack.AddTitled(new SecurityDataSourceSettingsView(dataSource), SECURITY, UIResources.gbSecurity);
            stack.AddTitled(new SystemMessageDataSourceSettingsView(dataSource), SYSTEM_MESSAGE, UIResources.gbSystemMessage);

            if (hasSecurity)
            {
                stack.AddTitled(new TagsDataSourceSettingsView(dataSource), TAGS, UIResources.gbTags);
            }

            if (hasUserTemplate)
            {
                stack.AddTitled(new UserTemplateDataSourceSettingsView(dataSource), USER_TEMPLATE, UIResources.gbUserTemplate);
            }

            if (hasCustomUserPasswordPolicy)
            {
                stack.AddTitled(new CustomUserDataSourceSettingsView(dataSource), CUSTOM_USER, UIResources.gbCustomUser);
            }

            stack.AddTitled(new ApplicationsDataSourceSettingsView(dataSource), APPLICATIONS, UIResources.lblApplications);
            stack.AddTitled(new OfflineDataSourceSettingsView(dataSource), OFFLINE, UIResources.lblOffline);
            stack.AddTitled(new CustomVariablesDataSourceSettingsView(dataSource), CUSTOM_VARIABLES, UIResources.gbCustomVariables);
            stack.AddTitled(new PathsDataSourceSettingsView(dataSource), PATHS, UIResources.butPaths);
            stack.AddTitled(new SerialNumberDataSourceSettingsView(dataSource), SERIAL_NUMBER, UIResources.gbSerialNumber);
            stack.AddTitled(new TypeSettingsDataSourceSettingsView(dataSource), TYPE_SETTINGS, UIResources.gbTypeSettings);
            stack.AddTitled(new TypeAvailabilityDataSourceSettingsView(dataSource), TYPE_AVAILABILITY, UIResources.gbTypeAvailability);
            stack.AddTitled(new VersionManagementDataSourceSettingsView(dataSource), VERSION_MANAGEMENT, UIResources.gbVersionManagement);
        }

        #endregion

        #region Properties

        public bool IsReady { get; set; }

        #endregion

        /// <summary>
        /// The dispatcher is unregistered after the base destroy, so the manager can no longer
        /// reach this window once it is torn down.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            OptionChangeManager.UnregisterDispatcher(this);
        }

        /// <summary>
        /// Relays a change to each stack page except the sender that implements IOptionChangeAware.
        /// Pages without that interface are skipped, so a page is never told about its own change.
        /// </summary>
        public void DispatchSignal(object sender, string optionName, object option)
        {
            foreach (var child in stack.Children)
            {
                if (child != sender)
                {
                    if (child is IOptionChangeAware optionChange)
                    {
                        optionChange.OptionChanged(optionName, option);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the pages in stack order and stops at the first one that fails, leaving the dialog
        /// open. A child that is not an ISettingPage also stops the loop, because the
        /// null-conditional falls back to false. Pages before the failing one have already saved by
        /// then.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            foreach (var child in stack.Children)
            {
                if (!((child as ISettingPage)?.Save() ?? false))
                {
                    return;
                }    
            }

            // The main view is refreshed only after every page has saved, and the Ok response is
            // sent after that.
            UIManager.FrmMain.RefreshView(false);

            Respond(ResponseType.Ok);
        }
    }
}
