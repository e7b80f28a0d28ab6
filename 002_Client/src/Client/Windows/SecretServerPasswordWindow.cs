/*
 * Asks for the values of a SecretServerCredential, with organization, domain and username
 * prefilled, and returns them through Credential. The useRadius flag decides which password row is
 * visible: widgets grouped in sgPassword show when it is false and those in sgRadiusPassword show
 * when it is true.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Builder = Gtk.Builder;
using Entry = Gtk.Entry;

// ReSharper disable once CheckNamespace
namespace Client.Windows
{

    public class SecretServerPasswordWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtOrganization;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtRadiusPassword;
        [Builder.Object] private readonly Button butOpen;
        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgRadiusPassword;

        public SecretServerPasswordWindow(string organization, string domain, string username, bool useRadius) : this(organization, domain, username, useRadius, BuilderHelper.CreateBuilder())
        {
        }

        private SecretServerPasswordWindow(string organization, string domain, string username, bool useRadius, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtOrganization.Text = organization;
            this.txtDomain.Text = domain;
            this.txtUsername.Text = username;

            this.sgPassword.Widgets.ForEach(widget => widget.Visible = !useRadius);
            this.sgRadiusPassword.Widgets.ForEach(widget => widget.Visible = useRadius);
        }

        /// <summary>
        /// A new credential is built on each read and always carries both password fields,
        /// including the one whose row is hidden.
        /// </summary>
        public SecretServerCredential Credential => new(this.txtOrganization.Text, this.txtDomain.Text, this.txtUsername.Text, this.txtPassword.Text, this.txtRadiusPassword.Text);

        private void OnPasswordChange(object sender, EventArgs args)
        {
            // Enables butOpen only while the entry that changed has text; a sender that is not an
            // Entry disables it.
            this.butOpen.Sensitive = !string.IsNullOrEmpty((sender as Entry)?.Text ?? string.Empty);
        }
    }
}
