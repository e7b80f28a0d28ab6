/*
 * Collects a host, optional credentials and a connection type, then starts a quick connection and
 * closes with a response that tells the caller whether it started. The constructor loads the saved
 * host history into cbHosts and builds the type popover, whose items all route to OnItemSelected.
 * The chosen type is written to OptionManager.Options.QuickConnectType and saved at once, and
 * OnConnect reads it back from the options rather than from the widgets. currentItem tracks the
 * selected menu item and starts as the item whose Tag matches the saved type.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Services.Managers;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Builder = Gtk.Builder;
using Image = Daldevel.Drawing.Image;

// ReSharper disable once CheckNamespace
namespace Client.Windows
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

    public class QuickConnectWindow : BaseModalDialog
    {
        [Builder.Object] private readonly ComboBox cbHosts;
        [Builder.Object] private readonly Box boxMenuItems;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butType;
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Gtk.Image imgType;
        [Builder.Object] private readonly Popover popoverType;
        private readonly PasswordEntry txtPassword;
        /// <summary>
        /// The menu item whose icon is shown in imgType; null when no item Tag matches the saved
        /// quick-connect type.
        /// </summary>
        private QuickConnectMenuItem currentItem;

        public QuickConnectWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private QuickConnectWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPassword"));

            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPassword") as Button);

            this.InitializeConnectTypes();

            // Each saved history entry becomes one row of the combo's ListStore, using its
            // ToString text.
            OptionManager.Options.QuickConnect.ForEach(i => ((ListStore)this.cbHosts.Model).AppendValues(i.ToString()));
        }

        /// <summary>
        /// Empties and saves the persisted history, then clears the host text and appends a single
        /// empty row to the combo's model.
        /// </summary>
        private void OnButClearHistory(object sender, EventArgs args)
        {
            OptionManager.Options.QuickConnect.Clear();
            OptionManager.SaveOptions();
            this.txtHost.Text = string.Empty;
            this.cbHosts.Clear();
            ((ListStore)this.cbHosts.Model).AppendValues(string.Empty);
        }

        private void OnButType(object sender, EventArgs args)
        {
            this.popoverType.Popup();
        }

        private void OnItemSelected(object sender, EventArgs args)
        {
            // The popover closes first; the icon and currentItem change only when the sender is a
            // menu item, but the type of currentItem is saved either way.
            this.popoverType.Hide();

            if (sender is QuickConnectMenuItem item)
            {
                this.imgType.Pixbuf = (Pixbuf)item.Image;
                this.currentItem = item;
            }

            OptionManager.Options.QuickConnectType = this.currentItem.Tag;
            OptionManager.SaveOptions();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Help is the response whenever OnConnect returns false, whether the host was empty or
            // the quick connection did not start, so callers can tell it apart from Ok and Cancel.
            base.Respond(this.OnConnect() ? ResponseType.Ok : ResponseType.Help);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            base.Respond(ResponseType.Cancel);
        }

        private void OnBrowseHosts(object sender, EventArgs args)
        {
            UIManager.SelectHost();
        }

        /// <summary>
        /// Returns false without connecting when the host is empty, after saying so. The connection
        /// opens in a tab or a window according to the DefaultOpenEmbedded option.
        /// </summary>
        private bool OnConnect()
        {
            var hostName = this.txtHost.Text;
            var username = this.txtUsername.Text;
            // Username and password are passed as typed and may be empty; only the host is
            // required.
            var password = this.txtPassword.Password;

            if (string.IsNullOrEmpty(hostName))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // The type comes from the saved options, which OnItemSelected keeps in step with the
            // popover choice; the password is handed over as a SecureString.
            if (!QuickConnectManager.QuickConnect(new QuickConnectParameter
            {
                HostName = hostName,
                UserName = username,
                Password = password.ToSecureString(),
                QuickConnectType = OptionManager.Options.QuickConnectType,
                ConnectionMode = OptionManager.Options.DefaultOpenEmbedded ? OpenConnectionMode.Tab : OpenConnectionMode.Window
            })) return false;

            return true;
        }

        /// <summary>
        /// Packs six built-in types and then one item per session template into boxMenuItems, each
        /// with OnItemSelected attached; currentItem is reused as a scratch variable while building
        /// and only gets its real value at the end.
        /// </summary>
        private void InitializeConnectTypes()
        {
            // Default connections types

            currentItem = new QuickConnectMenuItem
            {
                Image = ImageResources.SessionRDPSmall, Name = "RDP", Text = BusinessResources.ConnectionType_RDPConfigured, Tag = "RDP"
            };
            currentItem.Command += this.OnItemSelected;
            this.boxMenuItems.PackStart(this.currentItem, true, false, 0);

            currentItem = new QuickConnectMenuItem
            { 
                Image = ImageResources.SessionWaykSmall, Name = "Wayk", Text = BusinessResources.ConnectionType_Wayk, Tag = "Wayk" 
            };
            currentItem.Command += this.OnItemSelected;

            this.boxMenuItems.PackStart(this.currentItem, true, false, 0);

            currentItem = new QuickConnectMenuItem
            {
                Image = ImageResources.SessionSshShellSmall, Name = "SSH", Text = BusinessResources.ConnectionType_SSHShell, Tag = "SSH"
            };
            currentItem.Command += this.OnItemSelected;

            this.boxMenuItems.PackStart(this.currentItem, true, false, 0);

            currentItem = new QuickConnectMenuItem
            {
                Image = ImageResources.SessionWebBrowserSmall, Name = "WEB", Text = BusinessResources.ConnectionType_WebBrowser, Tag = "WEB"
            };
            currentItem.Command += this.OnItemSelected;

            this.boxMenuItems.PackStart(this.currentItem, true, false, 0);

            currentItem = new QuickConnectMenuItem
            {
                Image = ImageResources.SessionAppleRemoteDesktopSmall, Name = "ARD", Text = BusinessResources.ConnectionType_AppleRemoteDesktop, Tag = "ARD"
            };
            currentItem.Command += this.OnItemSelected;

            this.boxMenuItems.PackStart(this.currentItem, true, false, 0);

            currentItem = new QuickConnectMenuItem
            {
                Image = ImageResources.SessionVNCSmall, Name = "VNC", Text = BusinessResources.ConnectionType_VNC, Tag = "VNC"
            };
            currentItem.Command += this.OnItemSelected;

            this.boxMenuItems.PackStart(this.currentItem, true, false, 0);

            // User Session templates

            var templates = TemplateService.Templates
                .Where(template => ConnectionDefinitionService.IsSessionType(template, false))
                .ToArray();

            // The separator is added only when at least one session template exists, so the
            // built-in list has no trailing divider.
            if (templates.Length != 0)
                boxMenuItems.PackStart(new HSeparator(), true, false, 0);
            
            foreach (var template in templates)
            {
                // Template items use the template ID as Tag, so a saved QuickConnectType may be
                // either a built-in tag such as RDP or a template ID.
                currentItem = new QuickConnectMenuItem
                {
                    Name = template.ID.ToString(),
                    Tag = template.ID.ToString(),
                    Image = (Image)ImageService.GetSmallImage(template).ToPixbuf(),
                    Text = TemplateManager.GetTemplateName(template)
                };
                currentItem.Command += this.OnItemSelected;
                this.boxMenuItems.PackStart(this.currentItem, true, false, 0);
            }

            // ShowAll makes the packed items visible; the saved type is then matched against each
            // item's Tag, and if nothing matches currentItem becomes null and imgType keeps its
            // existing image.
            this.boxMenuItems.ShowAll();
            this.currentItem = (QuickConnectMenuItem)this.boxMenuItems.Children.FirstOrDefault(widget => widget is QuickConnectMenuItem item && OptionManager.Options.QuickConnectType == item.Tag);

            if (this.currentItem != null)
            {
                this.imgType.Pixbuf = (Pixbuf)this.currentItem.Image;
            }
        }
    }
}
