/*
 * Hosts a connection's asset settings as six notebook tabs, each page built on the same
 * connection. Save asks each page, in tab order, to save and stops at the first one that returns
 * false. SetViewOnly passes view mode on to the contact page only. OptionChanged forwards a new
 * host name to the general page.
 */
using System;
using Gtk;

using Client.Helpers;
using Client.Interfaces;

namespace Client.Views.Connections.AssetSettings
{
    public class ConnectionAssetSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        [Builder.Object]
        readonly Notebook notebook;

        readonly Daldevel.RemoteDesktopManager.Business.Connection connection;

        public ConnectionAssetSettingsView(Daldevel.RemoteDesktopManager.Business.Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsView(Daldevel.RemoteDesktopManager.Business.Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Tab order is also save order, because Save walks the notebook's pages in sequence.
            notebook.AppendPage(new ConnectionAssetSettingsGeneralView(this.connection), new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbGeneral));
            notebook.AppendPage(new ConnectionAssetSettingsSoftwareView(this.connection), new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbSoftware));
            notebook.AppendPage(new ConnectionAssetSettingsHardwareView(this.connection), new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbHardware));
            notebook.AppendPage(new ConnectionAssetSettingsContactView(this.connection), new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbContact));
            notebook.AppendPage(new ConnectionAssetSettingsPurchaseView(this.connection), new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbPurchase));
            notebook.AppendPage(new ConnectionAssetSettingsNotesView(this.connection), new Label(Daldevel.RemoteDesktopManager.Properties.UIResources.gbNotes));
        }

        public override bool Save()
        {
            // Pages that are not ISettingPage are skipped, and the first false return ends the
            // loop, so later pages are not saved. For example, with no connection or no
            // CanViewInformations the contact page returns false, so the purchase and notes pages
            // after it are never saved.
            foreach (Widget widget in notebook)
            {
                if (widget is ISettingPage settingPage && settingPage.Save() == false)
                {
                    return false;
                }
            }

            return true;
        }

        public override void SetViewOnly()
        {
            // Of the pages, only the contact page gets a view-mode call here.
            base.SetViewOnly();

            foreach (Widget widget in notebook)
            {
                if (widget is ConnectionAssetSettingsContactView pageConnectionAssetSettingsContactView)
                {
                    pageConnectionAssetSettingsContactView.SetViewMode();
                }
            }
        }

        public void OptionChanged(string optionName, object option)
        {
            // Only the "Host" option is handled. Any other name, or a value that is not a string,
            // is ignored.
            if (optionName != null && optionName == "Host")
            {
                string host = option as string;
                if (host != null)
                {
                    foreach (Widget widget in notebook)
                    {
                        if (widget is ConnectionAssetSettingsGeneralView pageConnectionAssetSettingsGeneralView)
                        {
                            // Every general page in the notebook gets the new host, though the
                            // constructor adds just one.
                            pageConnectionAssetSettingsGeneralView.Host = host;
                        }
                    }
                }
            }
        }
    }
}
