/*
 * Shows the browser-extension linker options from OptionManager as a preferences page and writes
 * them back in Save. The constructor fills the port button, the two check boxes, the application
 * key and the association list from the stored options. The Port setter refreshes the button label
 * and the pending-changes label. Removing an association only hides its row and queues the item in
 * dwlKeyToDelete. The queued keys are taken out of the options when Save runs. Each stored
 * association is a pipe-separated string that DwlKeyItem splits into its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Preferences.BrowserExtensionsPreferences
{
    public class BrowserExtensionsPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private Button butPort;
        [Builder.Object] private CheckButton chkHttpListener;
        [Builder.Object] private CheckButton chkNativeMessaging;
        [Builder.Object] private CheckButton chkUserVault;
        [Builder.Object] private Label lblChanges;
        [Builder.Object] private Menu mnuAssociations;
        [Builder.Object] private SizeGroup sgListener;
        [Builder.Object] private TreeView tvDwlAssociations;
        [Builder.Object] private Entry txtApplicationKey;

        /// <summary>
        /// Index of the DwlKeyItem in each list row, matching the order LoadDwlKeys appends: name,
        /// masked key, creation date, last used date, then the item itself at 4.
        /// </summary>
        private const int COLUMN_VALUE = 4;
        /// <summary>
        /// A port equal to this shows the localized default label on the button, and Save falls
        /// back to it for ports below 1024.
        /// </summary>
        private const int DEFAULT_EXTENSION_PORT = 19443;

        /// <summary>
        /// Backing field for Port; OnPortGenerator writes it directly, so that path skips the
        /// pending-changes check the setter runs.
        /// </summary>
        private int port;
        
        public BrowserExtensionsPreferencesView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Associations removed from the list but not yet from the options; they are removed only
        /// when Save walks this list, so without Save the stored keys remain.
        /// </summary>
        private readonly List<DwlKeyItem> dwlKeyToDelete = new List<DwlKeyItem>();

        private BrowserExtensionsPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(BrowserExtensionsPreferencesView)))
        {
            // Binds the Builder.Object fields and signal handlers, so every widget field is used
            // only after this call.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(mnuAssociations);

            Name = "browserExtensionsPreferences";
            Title = Daldevel.RemoteDesktopManager.Properties.UIResources.butBrowserExtensions;

            // Assigning through Port rather than the field also sets the button label and runs
            // OnChanges.
            Port = Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.HttpBrowserLinkerRDMPort;
            chkHttpListener.Active = !Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.DisableHttpLinker;
            chkUserVault.Active = !Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.DisableHttpLinkerPrivateVault;
            txtApplicationKey.Text = Daldevel.RemoteDesktopManager.Managers.OptionManager.OptionExtension.HttpBrowserLinkerApplicationKey;

            LoadDwlKeys();
        }

        private int Port
        {
            get => port;
            set
            {
                port = value;
                // For example, 19443 shows the localized default text and 20000 shows "20000".
                butPort.Label = (port == DEFAULT_EXTENSION_PORT) ? Daldevel.RemoteDesktopManager.Properties.UIResources.lblDefault : port.ToString();
                OnChanges(null, EventArgs.Empty);
            }
        }
        
        public bool Save()
        {
            // A port below 1024, for example 80, is stored as 19443; the Port value on the page is
            // left as it was.
            Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.HttpBrowserLinkerRDMPort = (Port < 1024) ? DEFAULT_EXTENSION_PORT : Port;
            Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.DisableHttpLinker = !chkHttpListener.Active;
            Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.DisableHttpLinkerPrivateVault = !chkUserVault.Active;
            
            // Queued removals from OnRemoveKey reach the options only here.
            foreach (var dwlKey in dwlKeyToDelete)
            {
                Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.RemoveDwlKey(dwlKey.Id);
            }
            Daldevel.RemoteDesktopManager.Managers.OptionManager.OptionExtension.HttpBrowserLinkerApplicationKey = txtApplicationKey.Text;
            // Persists the extension options, which hold the application key set on the line
            // above.
            Daldevel.RemoteDesktopManager.Managers.OptionManager.SaveOptionExtension();
            
            return true;
        }

        private void LoadDwlKeys()
        {
            // If the model is not a ListStore, store is null and the null-conditional call below
            // adds no rows.
            var store = (tvDwlAssociations.Model as ListStore);

            // Each raw entry becomes a DwlKeyItem; entries that did not split into exactly five
            // fields keep a null Id and are dropped.
            OptionManager.Options.GetDwlData()
                .Select(x => new DwlKeyItem(x)).Where(x => x.Id != null)
                .ForEach(item => store?.AppendValues(item.FriendlyName, item.Key, item.CreationDate, item.LastUsedDate, item));
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A result of -1 keeps the current port. The label here comes from the translation of
            // the button's name rather than from lblDefault.
            var newPort = UIManager.GeneratePort(port);
            port = (newPort == -1) ? port : newPort;

            butPort.Label = (port == DEFAULT_EXTENSION_PORT) ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString();
        }
        
        private void OnSelectPort(object sender, EventArgs args)
        {
            // The dialog gets the default and the current port. Apply takes the chosen port,
            // Accept resets to the default, and any other response leaves Port unchanged.
            var window = new PortSelectionWindow(DEFAULT_EXTENSION_PORT, port);
            var retValue = window.Run();

            if (retValue == (int) ResponseType.Apply) Port = window.Port;
            else if (retValue == (int) ResponseType.Accept) Port = window.DefaultPort;

            // Runs whatever response Run returned, so the dialog is always released once it
            // closes.
            window.Destroy();
        }

        private void OnEnableHttpListenerToggle(object sender, EventArgs args)
        {
            // Every widget in the sgListener size group follows the listener check box, enabled
            // when checked and disabled otherwise.
            sgListener.Widgets.ForEach(w => w.Sensitive = chkHttpListener.Active);
        }

        private void OnChanges(object sender, EventArgs args)
        {
            // Shown only when the listener state or the port differs from the stored options; the
            // user vault box, the key and removed associations do not affect it.
            lblChanges.Visible = (chkHttpListener.Active != !OptionManager.Options.DisableHttpLinker) ||
                                 (Port != OptionManager.Options.HttpBrowserLinkerRDMPort);
        }

        private void OnButtonReleased(object sender, ButtonReleaseEventArgs args)
        {
            // Button 3 is the secondary mouse button, so the associations menu opens on
            // right-click.
            if (args.Event.Button == 3)
                mnuAssociations.Popup();
        }

        private void OnRemoveKey(object sender, EventArgs args)
        {
            // With no selected row there is nothing to remove.
            if (!tvDwlAssociations.Selection.GetSelected(out var model, out var iter))
                return;

            if (!(model is ListStore store))
                return;

            // Reads the DwlKeyItem stored in column 4 so its Id can be removed at Save.
            var value = store.GetValue(iter, COLUMN_VALUE) as DwlKeyItem;
            
            // The row disappears at once, while the stored key is kept until Save.
            store.Remove(ref iter);
            dwlKeyToDelete.Add(value);
        }

        /// <summary>
        /// Parses one stored association string of the form id|key|name|created|last used.
        /// </summary>
        public class DwlKeyItem
        {
            private readonly string key;
        
            public DwlKeyItem(string data)
            {
                var values = data.Split('|');

                // Any other field count leaves every property null, so LoadDwlKeys filters the
                // item out and Key returns an empty string.
                if (values.Length != 5) return;

                Id = values[0];
                key = values[1];
                FriendlyName = values[2];
                CreationDate = values[3];
                LastUsedDate = values[4];
            }

            public string CreationDate { get; private set; }
            public string FriendlyName { get; private set; }
            public string Id { get; private set; }
            /// <summary>
            /// Masks the key to its first four characters padded with '*' to eight, for example
            /// "abcdefgh" becomes "abcd****".
            /// </summary>
            public string Key => key?.Substring(0, 4).PadRight(8, '*') ?? string.Empty;
            public string LastUsedDate { get; private set; }

            /// <summary>
            /// Removes this entry from the options at once, unlike the deferred removal through
            /// dwlKeyToDelete in Save.
            /// </summary>
            public void Delete()
            {
                Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.RemoveDwlKey(Id);
            }
        }
    }
}
