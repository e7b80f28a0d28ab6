/*
 * Dialog for the options of a new database: the constructor copies each flag of the given settings
 * into a check box, and OK copies the boxes back into the same object and responds Apply.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class CreateDatabaseWindow : BaseModalDialog
    {
        [Builder.Object] private readonly CheckButton chkRestrictVault;
        [Builder.Object] private readonly CheckButton chkAllowTemplates;
        [Builder.Object] private readonly CheckButton chkAllowLocalPasswordTemplates;
        [Builder.Object] private readonly CheckButton chkAllowSubConnections;
        [Builder.Object] private readonly CheckButton chkAllowVirtualFolders;
        [Builder.Object] private readonly CheckButton chkUseLegacySecurity;
        [Builder.Object] private readonly CheckButton chkEnablePwnedCheckByDefault;

        public CreateDatabaseWindow(CreateDatabaseSettings settings)
            : this(settings, BuilderHelper.CreateBuilder())
        {
        }

        private CreateDatabaseWindow(CreateDatabaseSettings settings, Builder builder) : base(builder.GetRawOwnedObject("CreateDatabaseWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Settings holds the caller's own object, not a copy, so the writes in OnOk change
            // that object directly.
            Settings = settings;
            chkRestrictVault.Active = Settings.IsLockedDownByDefault;
            chkAllowTemplates.Active = Settings.AllowLocalTemplates;
            chkAllowLocalPasswordTemplates.Active = Settings.AllowLocalPasswordTemplates;
            chkAllowSubConnections.Active = Settings.AllowSubConnection;
            chkAllowVirtualFolders.Active = Settings.AllowVirtualGroups;
            chkUseLegacySecurity.Active = Settings.UseLegacySecurity;
            chkEnablePwnedCheckByDefault.Active = Settings.EnablePwnedCheckByDefault;
        }

        public CreateDatabaseSettings Settings { get; }

        private void OnCancel(object sender, EventArgs args)
        {
            // Cancel writes nothing back, so the settings object keeps the values it came with.
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Each box writes to the property it was loaded from, so a box left untouched writes
            // back its original value.
            Settings.IsLockedDownByDefault = chkRestrictVault.Active;
            Settings.AllowLocalTemplates = chkAllowTemplates.Active;
            Settings.AllowLocalPasswordTemplates = chkAllowLocalPasswordTemplates.Active;
            Settings.AllowSubConnection = chkAllowSubConnections.Active;
            Settings.AllowVirtualGroups = chkAllowVirtualFolders.Active;
            Settings.UseLegacySecurity = chkUseLegacySecurity.Active;
            Settings.EnablePwnedCheckByDefault = chkEnablePwnedCheckByDefault.Active;

            // Apply, not Ok, is the response that signals acceptance here.
            Respond(ResponseType.Apply);
            Hide();
        }
    }
}
