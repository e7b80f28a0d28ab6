/*
 * Modal step for setting up Duo as a second factor. The constructor stores the data source, usage
 * mode and security manager that are passed in. The Duo settings typed by the user are exposed as
 * read-only properties over the entry widgets. Validate closes with Accept only after
 * IsDuoInfoValid returns true, Check runs the same check without closing, and Cancel closes with
 * Cancel.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Windows.TwoFactorAuthentication
{
    public class DuoFactorWindow : TwoFactorWindow
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgDuoFactor;
        [Builder.Object] private readonly Entry txtIntegrationKey;
        [Builder.Object] private readonly Entry txtSecretKey;
        [Builder.Object] private readonly Entry txtApiHostname;
        [Builder.Object] private readonly Entry txtDuoUsername;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butValidate;
        [Builder.Object] private readonly Button butCheck;

        private ISecurityManager manager;

        #endregion

        #region Constructors

        public DuoFactorWindow(bool canConfigureLater, BaseConnectionDataSource dataSource,
            TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager) : this(canConfigureLater, dataSource,
            twoFactorUsageMode, manager, BuilderHelper.CreateBuilder())
        {
        }

        private DuoFactorWindow(bool canConfigureLater, BaseConnectionDataSource dataSource,
            TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager, Builder builder) : base(canConfigureLater,
            builder.GetRawOwnedObject("DuoFactorWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            imgDuoFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardDuoLarge;
            DataSource = dataSource;
            TwoFactorUsageMode = twoFactorUsageMode;
            this.manager = manager;
        }
        #endregion

        #region Properties

        public BaseConnectionDataSource DataSource { get; set; }

        public TwoFactorUsageMode TwoFactorUsageMode { get; set; }

        public string AccountName { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// These four properties read straight from their entries on each access, so callers get
        /// the latest text even after the dialog is hidden.
        /// </summary>
        public string integrationKey { get => txtIntegrationKey.Text; }

        public string secretKey { get => txtSecretKey.Text; }

        public string apiHostname { get => txtApiHostname.Text; }

        public string duoUsername { get => txtDuoUsername.Text; }

        #endregion

        #region Protected & Private Methods

        private void OnValidate(object sender, EventArgs args)
        {
            // When the check fails the method returns early and the dialog stays open for
            // correction.
            if (!IsDuoInfoValid())
            {
                return;
            }
            Respond(ResponseType.Accept);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnCheck(object sender, EventArgs args)
        {
            IsDuoInfoValid();
        }

        private bool IsDuoInfoValid()
        {
            return false;
        }
    }

    #endregion
}
