/*
 * Edits advanced web auto-fill settings in a modal dialog: the target browser, a form ID, the
 * username, domain, password, one-time password and submit entries, and a list of custom HTML
 * rows. The text properties read and write their entries directly, so the caller sets them before
 * running the dialog and reads them after. The browser combo is filled with localized
 * WebBrowserApplication values. CustomControlItems rebuilds the custom list from the flow box rows
 * each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public partial class WebDataEntryAdvancedSettingsWindow : BaseModalDialog
    {
#pragma warning disable CS0649
#pragma warning disable CS0169

        [Builder.Object] readonly Button butAdd;
        [Builder.Object] readonly Button butOk;
        [Builder.Object] readonly ComboBox cbBrowser;
        [Builder.Object] readonly ComboBox cbSubmit;
        [Builder.Object] readonly ListStore browserStore;
        [Builder.Object] readonly Label lblNotSupported;
        [Builder.Object] readonly Entry txtFormID;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtDomain;
        [Builder.Object] readonly Entry txtPassword;
        [Builder.Object] readonly Entry txtOTP;
        [Builder.Object] readonly Entry txtSubmit;
        [Builder.Object] readonly FlowBox fbCustom;
        
        public WebDataEntryAdvancedSettingsWindow(WebCustomAutoFillHtmlItem[] customControlItems = null, Connection connection = null, bool isViewMode = false) : this(customControlItems, connection, isViewMode, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The browser list starts on Default; the stored custom fields are shown, and in view
        /// mode nothing can be added or accepted.
        /// </summary>
        private WebDataEntryAdvancedSettingsWindow(WebCustomAutoFillHtmlItem[] customControlItems, Connection connection, bool isViewMode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // WebBrowser and OnBrowserChanged read the enum value back from column 1 of
            // browserStore.
            EnumHelper.PopulateLocalized<WebBrowserApplication>(cbBrowser, value => value == WebBrowserApplication.Default);

            // A null array counts as empty; each stored item becomes one editable row.
            foreach (var item in customControlItems ?? new WebCustomAutoFillHtmlItem[0])
            {
                fbCustom.Add(new WebCustomHtmlItem(item));
            }

            butAdd.Sensitive = !isViewMode;
            butOk.Sensitive = !isViewMode;
        }

        /// <summary>
        /// The getter returns Default when no row is active. The setter walks the store from the
        /// first row and activates the first row whose column 1 equals the value; if none matches,
        /// the selection is left unchanged.
        /// </summary>
        public WebBrowserApplication WebBrowser
        {
            get
            {
                if (cbBrowser.GetActiveIter(out TreeIter iter))
                {
                    return (WebBrowserApplication)browserStore.GetValue(iter, 1);
                }

                return WebBrowserApplication.Default;
            }
            set
            {
                if (browserStore.GetIterFirst(out TreeIter iter))
                {
                    do
                    {
                        if ((WebBrowserApplication)browserStore.GetValue(iter, 1) == value)
                        {
                            cbBrowser.SetActiveIter(iter);
                            break;
                        }
                    } while (browserStore.IterNext(ref iter));
                }
            }
        }

        public string FormID
        {
            get => txtFormID.Text;
            set => txtFormID.Text = value;
        }

        public string Username
        {
            get => txtUsername.Text;
            set => txtUsername.Text = value;
        }

        public string Domain
        {
            get => txtDomain.Text;
            set => txtDomain.Text = value;
        }

        public string Password
        {
            get => txtPassword.Text;
            set => txtPassword.Text = value;
        }

        public string OneTimePassword
        {
            get => txtOTP.Text;
            set => txtOTP.Text = value;
        }

        public string Submit
        {
            get => txtSubmit.Text;
            set => txtSubmit.Text = value;
        }

        /// <summary>
        /// Calls Save on every custom row and keeps, in flow box order, only the rows whose Save
        /// returns true; other children are skipped. Each read builds a new array.
        /// </summary>
        public WebCustomAutoFillHtmlItem[] CustomControlItems
        {
            get
            {
                var items = new List<WebCustomAutoFillHtmlItem>();

                foreach (Widget child in fbCustom.Children)
                {
                    if (child is WebCustomHtmlItem customItem && customItem.Save())
                    {
                        items.Add(customItem.CustomControlItem);
                    }
                }

                return items.ToArray();
            }
        }

        /// <summary>
        /// Shows the not-supported label for the three browsers listed in the switch and hides it
        /// for any other value, Default included; with no active row it changes nothing.
        /// </summary>
        private void OnBrowserChanged(object sender, EventArgs args)
        {
            if (!cbBrowser.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            switch ((WebBrowserApplication)browserStore.GetValue(iter, 1))
            {
                case WebBrowserApplication.Chrome:
                case WebBrowserApplication.Firefox:
                case WebBrowserApplication.Microsoft_Edge_Chromium:
                    lblNotSupported.Visible = true;
                    break;

                default:
                    lblNotSupported.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Adds a blank row, which CustomControlItems includes once that row's Save succeeds.
        /// </summary>
        private void OnAddCustomElement(object sender, EventArgs args)
        {
            fbCustom.Add(new WebCustomHtmlItem());
        }
    }
}
