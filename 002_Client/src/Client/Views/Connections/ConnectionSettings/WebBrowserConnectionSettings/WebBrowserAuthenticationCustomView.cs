/*
 * Lists a connection's custom auto-fill HTML items as editable widgets in a FlowBox and writes
 * them back. The constructor shows the stored items, OnAddCustomElement appends a blank one, and
 * Save rebuilds the stored array from the widgets.
 */
using System;
using Gtk;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Client.Helpers;
using Client.Views.Controls;

namespace Client.Views.Connections.ConnectionSettings.WebBrowserConnectionSettings
{
    public partial class WebBrowserAuthenticationCustomView : Gtk.Box, ISettingPage
    {
        [Builder.Object] private readonly FlowBox fbCustom;
        private readonly Connection connection;

        public WebBrowserAuthenticationCustomView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Shows one item for each custom field already stored on the entry.
        /// </summary>
        private WebBrowserAuthenticationCustomView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // A null stored array is treated as empty, so the page then starts with no items.
            foreach (var item in connection.Web.CustomAutoFillHtmlItems ?? new WebCustomAutoFillHtmlItem[0])
            {
                this.AddCustomHtmlItem(item);
            }
        }

        public bool Save()
        {
            var res = new System.Collections.Generic.List<WebCustomAutoFillHtmlItem>();

            // Children that are not WebCustomHtmlItem are skipped, and items whose own Save
            // returns false are left out, so they disappear from the connection.
            foreach (var item in fbCustom.Children)
            {
                if (item is WebCustomHtmlItem it)
                {
                    if (it.Save())
                    {
                        res.Add(it.CustomControlItem);
                    }
                }
            }

            // The stored array is replaced rather than merged, and Save reports success whatever
            // was kept.
            connection.Web.CustomAutoFillHtmlItems = res.ToArray();

            return true;
        }

        void OnAddCustomElement(object sender, EventArgs args)
        {
            fbCustom.Add(new WebCustomHtmlItem());
        }

        private void AddCustomHtmlItem(WebCustomAutoFillHtmlItem item)
        {
            fbCustom.Add(new WebCustomHtmlItem(item));
        }
    }
}
