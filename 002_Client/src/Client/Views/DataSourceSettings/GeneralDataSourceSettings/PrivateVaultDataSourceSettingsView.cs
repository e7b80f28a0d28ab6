/*
 * Shows four private-vault options of a data source as check boxes and writes them back when the
 * settings dialog saves. The constructor builds the widgets, connects the marked fields,
 * translates the labels and then fills the boxes from the data source's current settings. Save
 * takes a clone of those settings, copies the four box states onto it and passes it to
 * DataSourceManager.SaveDataSourceSettings.
 */
namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gtk;

    public class PrivateVaultDataSourceSettingsView : Frame, ISettingPage
    {
#pragma warning disable 649

        [Builder.Object] private readonly CheckButton chkAllowPrivateVault;
        [Builder.Object] private readonly CheckButton chkAllowCredentialRepositoryInPrivateVault;
        [Builder.Object] private readonly CheckButton chkIncludePrivateVaultLogs;
        [Builder.Object] private readonly CheckButton chkAllowMacroScriptToolUsageFromPrivateVault;

#pragma warning restore 649

        private readonly BaseConnectionDataSource dataSource;

        public PrivateVaultDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        /// <summary>
        /// The frame's native widget is the builder object named after this class. Autoconnect must
        /// run before any field is read, or the check boxes are still null.
        /// </summary>
        private PrivateVaultDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject(nameof(PrivateVaultDataSourceSettingsView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource;

            var settings = dataSource.GetDataSourceSettings();
            // The setting stores "disable" while the box shows "allow", so the value is negated
            // here and negated again in Save. A checked box means DisablePrivateVault is false.
            this.chkAllowPrivateVault.Active = !settings.DisablePrivateVault;
            this.chkAllowCredentialRepositoryInPrivateVault.Active = settings.AllowCredentialRepositoryInPrivateVault;
            this.chkIncludePrivateVaultLogs.Active = settings.IncludePrivateVaultLogs;
            this.chkAllowMacroScriptToolUsageFromPrivateVault.Active = settings.AllowMacroScriptToolUsageFromPrivateVault;
        }

        public bool Save()
        {
            var clone = this.dataSource.GetDataSourceSettings().Clone();

            clone.DisablePrivateVault = !this.chkAllowPrivateVault.Active;
            clone.AllowCredentialRepositoryInPrivateVault = this.chkAllowCredentialRepositoryInPrivateVault.Active;
            clone.IncludePrivateVaultLogs = this.chkIncludePrivateVaultLogs.Active;
            clone.AllowMacroScriptToolUsageFromPrivateVault = this.chkAllowMacroScriptToolUsageFromPrivateVault.Active;
            // This saves against the dataSource field the values were read from.
            DataSourceManager.SaveDataSourceSettings(this.dataSource, clone);

            // Nothing is validated, so this page always reports success.
            return true;
        }
    }
}
