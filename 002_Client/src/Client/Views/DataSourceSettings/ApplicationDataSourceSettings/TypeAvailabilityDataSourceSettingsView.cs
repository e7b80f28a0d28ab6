/*
 * Lets the user choose which entry types, session types and application tools are excluded for a
 * data source. The exclusion list is read once into the excludedTypes field. Each edit handler
 * opens a modal options window seeded with that array and replaces the field only when the window
 * returns Ok. Save then writes the field back onto a cloned settings object. Button captions come
 * from BusinessResources, and the handlers are attached by Autoconnect from the builder
 * definition.
 */
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows.Options.ExcludedTypes;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Builder = Gtk.Builder;
using UI = Gtk.Builder.ObjectAttribute;
using Action = System.Action;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    public class TypeAvailabilityDataSourceSettingsView : Frame, ISettingPage
    {
        [UI] private readonly Button butSession = default;
        [UI] private readonly Button butDataEntry = default;

        [UI] private readonly Button butContact = default;

        [UI] private readonly Button butDocument = default;

        [UI] private readonly Button butGroup = default;

        [UI] private readonly Button butCredentials = default;

        [UI] private readonly Button butSynchronizer = default;

        [UI] private readonly Button butVpn = default;

        [UI] private readonly Button butMacroScriptTool = default;

        private readonly BaseConnectionDataSource dataSource;
        /// <summary>
        /// Shared by every editor window and by Save. It holds whatever the last accepted window
        /// returned, so cancelling any window leaves it unchanged.
        /// </summary>
        private string[] excludedTypes;

        public TypeAvailabilityDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource,
            BuilderHelper.CreateBuilder())
        {
        }

        private TypeAvailabilityDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(
            builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            this.dataSource = dataSource;

            // These captions are assigned after Translate, so the BusinessResources type names
            // replace whatever text the builder or the translation step put on the buttons.
            butSession.Label = BusinessResources.ConnectionType_Session;
            butCredentials.Label = BusinessResources.ConnectionType_Credential;
            butGroup.Label = BusinessResources.ConnectionType_Group;
            butDocument.Label = BusinessResources.ConnectionType_Document;
            butContact.Label = BusinessResources.ConnectionType_Contact;
            butDataEntry.Label = BusinessResources.ConnectionType_DataEntry;
            butVpn.Label = BusinessResources.ConnectionType_VPN;
            butMacroScriptTool.Label = BusinessResources.ConnectionType_SessionTool;
            butSynchronizer.Label = BusinessResources.ConnectionType_Sync;

            LoadSettings();
        }

        /// <summary>
        /// Nothing is validated here: the array built up from the editor windows is stored as it
        /// is, and the method always reports success.
        /// </summary>
        public bool Save()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings().Clone();

            dataSourceSettings.ExcludedTypes = excludedTypes;

            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);

            return true;
        }

        private void LoadSettings()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings();

            excludedTypes = dataSourceSettings.ExcludedTypes;
        }

        /// <summary>
        /// Sessions get a dedicated window, and every other type gets the generic window built from
        /// ConnectionManager's descriptors for that type. In both branches the window is destroyed
        /// after Run returns, whether or not the result was Ok.
        /// </summary>
        private void Edit(ItemTypeEnum itemTypeEnum)
        {
            if (itemTypeEnum == ItemTypeEnum.Session)
            {
                var win = new ExcludedSessionOptionsWindow();

                win.ExcludedTypes = excludedTypes;

                if (win.Run() == (int)ResponseType.Ok)
                    excludedTypes = win.ExcludedTypes;

                win.Destroy();
            }
            else
            {
                var win = new ExcludedTypeOptionsWindow(ConnectionManager.GetDescriptors(itemTypeEnum), itemTypeEnum);

                win.ExcludedTypes = excludedTypes;

                if (win.Run() == (int)ResponseType.Ok)
                    excludedTypes = win.ExcludedTypes;

                win.Destroy();
            }
        }

        /// <summary>
        /// Each handler below only chooses which ItemTypeEnum value is passed to Edit.
        /// </summary>
        private void OnSession(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Session);
        }

        private void OnInformation(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Information);
        }

        private void OnContact(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Contact);
        }

        private void OnDocument(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Document);
        }

        private void OnFolder(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Folder);
        }

        private void OnCredential(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Credential);
        }

        private void OnSynchronizer(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.Sync);
        }

        private void OnVPN(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.VPN);
        }

        private void OnMacro(object sender, System.EventArgs args)
        {
            Edit(ItemTypeEnum.SessionTool);
        }

        /// <summary>
        /// Unlike the Edit path, this window lists SessionToolManager's tools sorted by Name. It
        /// follows the same rule: the result is taken on Ok, discarded otherwise, and the window is
        /// always destroyed.
        /// </summary>
        private void OnApplicationTool(object sender, System.EventArgs args)
        {
            var win = new ExcludedApplicationToolOptionsWindow(SessionToolManager.SessionTools
                .OrderBy(tool => tool.Name).ToArray());

            win.ExcludedTypes = excludedTypes;

            if (win.Run() == (int)ResponseType.Ok)
                excludedTypes = win.ExcludedTypes;

            win.Destroy();
        }
    }
}
