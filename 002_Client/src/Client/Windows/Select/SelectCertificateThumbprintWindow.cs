/*
 * A modal dialog that lists certificates from the current user's personal X.509 store and returns
 * the thumbprint of the chosen one. The store is read once in the constructor into
 * storeCertificate. Each row holds display strings plus a CertificateItem in its last column, and
 * the view reaches that store through filterCertificate and sortCertificate. The filter's visible
 * function reads the CertificateItem and the Show invalid box, so toggling the box only refilters.
 * OK becomes enabled when a row holding a CertificateItem is selected, and activating a row
 * presses OK only while it is enabled.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Action = System.Action;
using Builder = Gtk.Builder;

namespace Client.Windows.Select
{
    public partial class SelectCertificateThumbprintWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indices in storeCertificate; the AppendValues call in the constructor must list
        /// the values in this same order.
        /// </summary>
        private const int MODEL_COLUMN_ISSUEE = 0;
        private const int MODEL_COLUMN_ISSUER = 1;
        private const int MODEL_COLUMN_EXPIRATION = 2;
        private const int MODEL_COLUMN_NAME = 3;
        private const int MODEL_COLUMN_SERIAL = 4;
        private const int MODEL_COLUMN_THUMBPRINT = 5;
        private const int MODEL_COLUMN_ITEM = 6;

        [Builder.Object] private readonly TreeView listCertificate;
        [Builder.Object] private readonly TreeModelFilter filterCertificate;
        [Builder.Object] private readonly TreeModelSort sortCertificate;
        [Builder.Object] private readonly ListStore storeCertificate;
        [Builder.Object] private readonly CheckButton chkShowInvalid;
        [Builder.Object] private readonly Button butOk;

        public SelectCertificateThumbprintWindow()
            : this(BuilderHelper.CreateBuilder("/opt/vendor/vendor/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectCertificateThumbprintWindow.cs"))
        {
        }

        /// <summary>
        /// Lists the personal certificates of the current user; one outside its validity dates is
        /// invalid and shows only with Show invalid ticked.
        /// </summary>
        private SelectCertificateThumbprintWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // IsCertificateVisible decides, row by row, what the filter passes on to the sorted
            // model and the list.
            this.filterCertificate.VisibleFunc = this.IsCertificateVisible;
            // Stays disabled until OnSelectionChange sees a selected certificate.
            this.butOk.Sensitive = false;

            // The store is opened read-only and disposed by the using block once every certificate
            // has been copied into a CertificateItem.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var certificate in store.Certificates)
                {
                    // GetNameInfo with false returns the subject's simple name and with true the
                    // issuer's, giving the issued-to and issued-by columns.
                    var item = new CertificateItem(certificate.GetNameInfo(X509NameType.SimpleName, false), certificate.GetNameInfo(X509NameType.SimpleName, true),
                        certificate.NotAfter.ToShortDateString(), certificate.FriendlyName, certificate.Thumbprint, certificate.SerialNumber)
                    {
                        Valid = DateTime.Now >= certificate.NotBefore && DateTime.Now <= certificate.NotAfter
                    };
                    // Serial number goes to column 4 and thumbprint to column 5, the reverse of
                    // the CertificateItem constructor's parameter order, to match the column
                    // constants.
                    this.storeCertificate.AppendValues(item.IssuedTo, item.IssuedBy, item.ExpirationDate, item.FriendlyName, item.SerialNumber, item.Thumbprint, item);
                }
            }
        }

        /// <summary>
        /// Null when no certificate is selected.
        /// </summary>
        public string Thumbprint => this.SelectedCertificate?.Thumbprint;

        private CertificateItem SelectedCertificate
        {
            get
            {
                if (!this.listCertificate.Selection.GetSelected(out var model, out var treeIter))
                {
                    return null;
                }

                // The `as` cast gives null for a row whose item column holds no CertificateItem.
                return model.GetValue(treeIter, MODEL_COLUMN_ITEM) as CertificateItem;
            }
        }

        /// <summary>
        /// Refresh the display of the window's tree.
        /// </summary>
        private void RefreshTree()
        {
            // Refilter reruns IsCertificateVisible on every row; the underlying store is not
            // rebuilt.
            var store = this.filterCertificate;
            store.Refilter();
        }

        private void OnShowInvalidToggle(object sender, EventArgs args)
        {
            this.RefreshTree();
        }

        private void OnSelectionChange(object sender, System.EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedCertificate != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }

        /// <summary>
        /// A row is hidden when it has no CertificateItem; otherwise it shows if the certificate is
        /// valid or Show invalid is ticked.
        /// </summary>
        private bool IsCertificateVisible(ITreeModel model, TreeIter iter)
        {
            var value = model.GetValue(iter, MODEL_COLUMN_ITEM) as CertificateItem;
            return value != null && (value.Valid || this.chkShowInvalid.Active);
        }

        private class CertificateItem
        {
            /// <summary>
            /// Defaults to true; the constructor overwrites it from the current time and the
            /// validity dates, with both ends inclusive.
            /// </summary>
            public bool Valid { get; set; } = true;

            public CertificateItem(string issuedTo, string issuedBy, string expirationDate, string friendlyName, string thumbprint, string serialNumber)
            {
                this.IssuedTo = issuedTo;
                this.IssuedBy = issuedBy;
                this.ExpirationDate = expirationDate;
                this.FriendlyName = friendlyName;
                this.Thumbprint = thumbprint;
                this.SerialNumber = serialNumber;
            }

            public string ExpirationDate { get; set; }

            public string FriendlyName { get; set; }

            public string IssuedBy { get; set; }

            public string IssuedTo { get; set; }

            public string SerialNumber { get; set; }

            public string Thumbprint { get; set; }
        }
    }
}
