/*
 * Edits the default tags of a data source as free text, with an Edit button that opens a keyword
 * picker seeded with the current text. LoadSettings copies DefaultTags into the buffer. Save
 * copies the buffer back onto a clone of the settings and saves it through DataSourceManager.
 */
namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    using Client.Helpers;
    using Client.Interfaces;
    using Client.Views.Controls;
    using Client.Windows;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Gtk;
    using System;
    public class TagsDataSourceSettingsView : Frame, ISettingPage
    {
#pragma warning disable 649
        [Builder.Object] private readonly TextView txtTags;
        [Builder.Object] private readonly Button butEditTags;
#pragma warning restore 649

        private readonly BaseConnectionDataSource dataSource;

        public TagsDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private TagsDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource;

            LoadSettings();
        }

        public bool Save()
        {
            var clone = this.dataSource.GetDataSourceSettings().Clone();
            clone.DefaultTags = this.txtTags.Buffer.Text;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.SaveDataSourceSettings(this.dataSource, clone);
            return true;
        }

        private void LoadSettings()
        {
            var settings = this.dataSource.GetDataSourceSettings();

            this.txtTags.Buffer.Text = settings.DefaultTags;
        }

        private void OnEditTags(object sender, EventArgs args)
        {
            // The second argument is passed through to AddKeywordWindow as given.
            AddKeywordWindow addKeywordWindow = new AddKeywordWindow(this.txtTags.Buffer.Text, true);

            try
            {
                // Only an OK response replaces the text; any other response leaves the buffer as
                // it was.
                if (addKeywordWindow.Run() == (int)ResponseType.Ok)
                {
                    var newTags = string.Empty;
                    var keywords = addKeywordWindow.SelectedKeywords;
                    foreach (var keyword in keywords)
                    {
                        // Keywords are joined with a trailing space, which TrimEnd then removes.
                        // "a" and "b" become "a b ", then "a b", and no keywords yields an empty
                        // string.
                        newTags += keyword + " ";
                    }

                    newTags = newTags.TrimEnd();
                    this.txtTags.Buffer.Text = newTags;
                }
            } finally
            {
                // The dialog is destroyed in every case, whether Run returned OK, returned
                // something else or threw.
                addKeywordWindow.Destroy();
            }
        }
    }
}
