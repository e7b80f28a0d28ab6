/*
 * Edits the system message of a data source in a text view. A warning line is added in code to the
 * warning box at construction, and a Clear button empties the text. Save stores the buffer text on
 * a clone of the settings and passes it to DataSourceManager.
 */
namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    using Client.Helpers;
    using Client.Interfaces;
    using Client.Views.Controls;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;
    using Gtk;
    using System;

    public class SystemMessageDataSourceSettingsView : Frame, ISettingPage
    {
#pragma warning disable 649
        [Builder.Object] private readonly Box boxWarning;
        [Builder.Object] private readonly TextView txtSystemMessage;
        [Builder.Object] private readonly Button butClear;
#pragma warning restore 649

        private readonly BaseConnectionDataSource dataSource;
        private readonly InfoTextView infoTextViewWarning;

        public SystemMessageDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private SystemMessageDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource;

            // The warning widget is created here rather than in the UI definition and is placed in
            // boxWarning, with its text taken from the resources.
            this.infoTextViewWarning = new InfoTextView { Text = UIResources.lblTheMessageWillDisplayOnEveryOpenOfTheDataSourceAndWhenTheMessageHasChanged };
            boxWarning.Add(this.infoTextViewWarning);

            LoadSettings();
        }

        public bool Save()
        {
            var clone = this.dataSource.GetDataSourceSettings().Clone();
            // The buffer is saved as typed. Loading passes the stored text through ReplaceXmlLine,
            // but nothing reverses that step here.
            clone.SystemMessage = this.txtSystemMessage.Buffer.Text;
            DataSourceManager.SaveDataSourceSettings(this.dataSource, clone);
            return true;
        }

        private void LoadSettings()
        {
            var settings = this.dataSource.GetDataSourceSettings();

            this.txtSystemMessage.Buffer.Text = settings.SystemMessage.ReplaceXmlLine();
        }

        private void OnClear(object sender, EventArgs args)
        {
            // Clearing only empties the buffer; the stored message changes only when Save runs.
            this.txtSystemMessage.Buffer.Text = string.Empty;
        }
    }
}
