/*
 * Edits one value, the default template folder of a data source. The constructor loads it into an
 * entry, OnBrowse lets the user pick a folder into that entry, and Save writes the entry text
 * unchanged into a cloned settings object.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;

    public class PathsDataSourceSettingsView : Frame, ISettingPage
    {
#pragma warning disable 0169, 0649
        [Builder.Object] private readonly Entry txtDefaultTemplates;
#pragma warning restore 0169, 0649

        private readonly BaseConnectionDataSource dataSource;

        public PathsDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private PathsDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;
            LoadSettings();
        }

        ///<inheritdoc/>
        public bool Save()
        {
            DataSourceSettings dataSourceSettings = dataSource.GetDataSourceSettings().Clone();
            // Whatever is in the entry is stored, including an empty or hand-typed path; nothing
            // checks that the folder exists.
            dataSourceSettings.DefaultTemplatePath = txtDefaultTemplates.Text;
            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);
            return true;
        }

        private void LoadSettings()
        {
            DataSourceSettings dataSourceSettings = dataSource.GetDataSourceSettings();
            txtDefaultTemplates.Text = dataSourceSettings.DefaultTemplatePath;
        }

        private void OnBrowse(object sender, EventArgs args)
        {
            FileChooserDialog fileChooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.SelectFolder, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Ok);
            // The dialog starts in the user's profile folder, not at the current template path.
            fileChooser.SetCurrentFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
            // Cancel, closing the dialog or a blank selection leaves the entry unchanged.
            if ((ResponseType)fileChooser.Run() == ResponseType.Ok && !string.IsNullOrWhiteSpace(fileChooser.Filename))
                txtDefaultTemplates.Text = fileChooser.Filename;
            // Destroyed after either outcome of Run.
            fileChooser.Destroy();
        }
    }
}
