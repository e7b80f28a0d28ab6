/*
 * Shows and saves the account preferences page: a connection timeout, an RDMO URL and two staging
 * redirect checkboxes, all read from and written back to OptionManager.Options. The constructor
 * keeps the URL and checkbox values as they were when the page opened, and OnChanged compares the
 * current widgets against them to show or hide lblDODBChanges. None of the widget values reach the
 * options until Save runs.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Preferences.DaldevelAccountPreferences
{
    public partial class DaldevelAccountPreferencesView : BasePreferencesView, Client.Interfaces.ISettingPage
    {
        /// <summary>
        /// This notice is shown only while the URL or one of the redirect checkboxes differs from
        /// its value at open. The timeout value never affects it.
        /// </summary>
        [UI] private readonly Gtk.Label lblDODBChanges = null;
        [UI] private readonly Gtk.SpinButton sbConnectionTimeout = null;
        [UI] private readonly Gtk.Entry txtRDMO = null;
        [UI] private readonly Gtk.CheckButton chkRedirectStoreToStaging = null;
        [UI] private readonly Gtk.CheckButton chkRedirectCrmToStaging = null;
        [UI] private readonly Gtk.SizeGroup sgDev = null;

        public DaldevelAccountPreferencesView() : this(BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Shows the stored values and keeps the ones OnChanged compares against.
        /// </summary>
        private DaldevelAccountPreferencesView(Gtk.Builder builder) : base(builder.GetRawOwnedObject(nameof(DaldevelAccountPreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "cloudPreferences";
            Title = Daldevel.RemoteDesktopManager.Properties.UIResources.lblDaldevelAccount;

            initialRDMO = OptionManager.Options.RDMOUrl;
            initialRedirectStoreToStaging = OptionManager.Options.RedirectStoreToStaging;
            initialRedirectCrmToStaging = OptionManager.Options.RedirectCrmToStaging;

            sbConnectionTimeout.Value = OptionManager.Options.DaldevelAccountConnectionTimeout;
            txtRDMO.Text = initialRDMO;
            chkRedirectStoreToStaging.Active = initialRedirectStoreToStaging;
            chkRedirectCrmToStaging.Active = initialRedirectCrmToStaging;
            // Starts hidden because nothing differs from the stored values yet.
            lblDODBChanges.Visible = false;
        }

        /// <summary>
        /// These hold the values at open. Save does not update them, so later comparisons still use
        /// the opening values.
        /// </summary>
        private string initialRDMO;
        private bool initialRedirectStoreToStaging;
        private bool initialRedirectCrmToStaging;

        /// <summary>
        /// Copies all four widget values into the options and always reports success.
        /// </summary>
        public bool Save()
        {
            OptionManager.Options.DaldevelAccountConnectionTimeout = sbConnectionTimeout.ValueAsInt;
            OptionManager.Options.RDMOUrl = txtRDMO.Text;
            OptionManager.Options.RedirectStoreToStaging = chkRedirectStoreToStaging.Active;
            OptionManager.Options.RedirectCrmToStaging = chkRedirectCrmToStaging.Active;
            return true;
        }

        /// <summary>
        /// Re-evaluates all three comparisons on every call, so undoing an edit hides the label
        /// again.
        /// </summary>
        void OnChanged(object sender, EventArgs args)
        {
            lblDODBChanges.Visible = initialRDMO != txtRDMO.Text ||
                                initialRedirectStoreToStaging != chkRedirectStoreToStaging.Active ||
                                initialRedirectCrmToStaging != chkRedirectCrmToStaging.Active; 
        }
    }
}
