/*
 * Edits a connection's purchase and warranty data: vendor, serial number, service tag, support
 * level and two optional dates. Each date lives in a working field that always holds a value,
 * defaulting to the current time when none is stored, and its checkbox decides whether Save writes
 * that value or null. One popover calendar serves both date buttons: OnPurchaseDate and OnWarranty
 * set its RelativeTo, and OnDaySelected uses that to route the picked day. The vendor is either
 * free text or a link to a contact, switched through isVendorLinked. SetControlStates keeps
 * visibility, sensitivity and the age labels in step with these fields.
 */
using System;
using System.Collections.Generic;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Interfaces;
using Gtk;
using Daldevel.RemoteDesktopManager;

namespace Client.Views.Connections.AssetSettings
{
    public class ConnectionAssetSettingsPurchaseView : Grid, ISettingPage
    {
        [Builder.Object]
        readonly Popover popOverDateSelection;
        [Builder.Object]
        readonly Calendar calDateSelection;
        [Builder.Object]
        readonly Label lblHardwareAge;
        [Builder.Object]
        readonly Label lblAge;
        [Builder.Object]
        readonly Entry txtVendor;
        [Builder.Object]
        readonly Entry txtSerialNumber;
        [Builder.Object]
        readonly ComboBox cbVendorMode;
        [Builder.Object]
        readonly ComboBox cbVendorList;
        [Builder.Object]
        readonly CheckButton chkPurchaseDate;
        [Builder.Object]
        readonly Button butBrowseVendorList;
        [Builder.Object]
        readonly Button butPurchaseDate;
        [Builder.Object]
        readonly Label lblRemainingWarranty;
        [Builder.Object]
        readonly Label lblRemaining;
        [Builder.Object]
        readonly Entry txtServiceTag;
        [Builder.Object]
        readonly Entry txtSupportServiceLevel;
        [Builder.Object]
        readonly CheckButton chkWarrantyDate;
        [Builder.Object]
        readonly Button butWarranty;

        readonly Connection connection;
        /// <summary>
        /// Working dates edited through the popover. They are kept while their checkbox is cleared,
        /// so re-checking it restores the last picked day.
        /// </summary>
        DateTime purchaseDateTime;
        DateTime warrantyDateTime;
        /// <summary>
        /// True only while the vendor mode is ExistingContact. It chooses between the vendor combo
        /// and the free-text entry and gates browsing and the saved link ID.
        /// </summary>
        bool isVendorLinked;

        public ConnectionAssetSettingsPurchaseView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsPurchaseView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings();
            // Applies the loaded checkbox states and dates to the date buttons and age labels
            // straight away.
            SetControlStates();
        }

        public bool Save()
        {
            if (connection == null || SecurityManager.CanViewInformations == false)
            {
                return false;
            }

            // An unchecked box stores null even though purchaseDateTime still holds a date. For
            // example, a stored date that the user unchecks is removed on the next Save.
            connection.MetaInformation.PurchaseDate = chkPurchaseDate.Active ? purchaseDateTime : null;
            connection.MetaInformation.Warranty = chkWarrantyDate.Active ? warrantyDateTime : null;
            // The free-text vendor is written in both modes, even while its entry is hidden.
            connection.MetaInformation.Vendor = txtVendor.Text;
            connection.MetaInformation.SerialNumber = txtSerialNumber.Text;
            connection.MetaInformation.ServiceTag = txtServiceTag.Text;
            connection.MetaInformation.SupportServiceLevel = txtSupportServiceLevel.Text;
            connection.MetaInformation.VendorMode = GetVendorMode();
            // In free-text mode the link is cleared to an empty string. In linked mode with no row
            // selected, it becomes null.
            connection.MetaInformation.VendorLinkID = isVendorLinked ? GetVendorList()?.ID.ToString() : string.Empty;

            return true;
        }

        private void LoadSettings()
        {
            if (connection == null || SecurityManager.CanViewInformations == false)
            {
                return;
            }

            if (connection.MetaInformation.PurchaseDate.HasValue)
            {
                purchaseDateTime = connection.MetaInformation.PurchaseDate.GetValueOrDefault();
                chkPurchaseDate.Active = true;
            }
            else
            {
                // With no stored date, the button and calendar start at today, and the cleared
                // checkbox keeps Save writing null unless the user checks it.
                purchaseDateTime = DateTime.Now;
                chkPurchaseDate.Active = false;
            }

            if (connection.MetaInformation.Warranty.HasValue)
            {
                warrantyDateTime = connection.MetaInformation.Warranty.GetValueOrDefault();
                chkWarrantyDate.Active = true;
            }
            else
            {
                warrantyDateTime = DateTime.Now;
                chkWarrantyDate.Active = false;
            }

            txtVendor.Text = connection.MetaInformation.Vendor;
            txtSerialNumber.Text = connection.MetaInformation.SerialNumber;
            butPurchaseDate.Label = purchaseDateTime.ToShortDateString();
            txtServiceTag.Text = connection.MetaInformation.ServiceTag;
            txtSupportServiceLevel.Text = connection.MetaInformation.SupportServiceLevel;
            butWarranty.Label = warrantyDateTime.ToShortDateString();

            FillVendorMode();
            FillVendorList();
        }

        private void FillVendorMode()
        {
            EnumHelper.PopulateLocalized<VendorMode>(cbVendorMode, value => value == connection.MetaInformation.VendorMode);
        }

        private void FillVendorList()
        {
            ListStore store = cbVendorList.Model as ListStore;
            store?.Clear();

            // The vendor choices are the engine's contact entries. Each row holds the display name
            // in column 0 and the Connection in column 1.
            foreach (Connection entry in EngineCurrencyManager.CurrentUIEngine.Contacts)
            {
                TreeIter iter = store?.AppendValues(entry.NameFull, entry) ?? TreeIter.Zero;
                // IDs are matched as strings, so an empty VendorLinkID selects no row.
                if (connection.MetaInformation.VendorLinkID == entry.ID.ToString())
                {
                    cbVendorList.SetActiveIter(iter);
                }
            }
        }

        private VendorMode GetVendorMode()
        {
            if (!cbVendorMode.GetActiveIter(out TreeIter iter))
            {
                return 0;
            }

            return (VendorMode)cbVendorMode.Model.GetValue(iter, 1);
        }

        private Connection GetVendorList()
        {
            if (!cbVendorList.GetActiveIter(out TreeIter iter))
            {
                return null;
            }

            return (Connection)cbVendorList.Model.GetValue(iter, 1);
        }

        private void OnContactModeChanged(object sender, EventArgs args)
        {
            // Despite the method name, this reads the vendor mode, recomputes isVendorLinked and
            // refreshes which vendor controls are shown.
            isVendorLinked = GetVendorMode() == VendorMode.ExistingContact;
            SetControlStates();
        }

        private void SelectVendor(Connection vendorToSelect)
        {
            ListStore store = cbVendorList.Model as ListStore;

            if (store == null || vendorToSelect == null)
            {
                return;
            }

            // Searches the rows in order for the first one with the same ID. A vendor not in the
            // list leaves the current selection as it is.
            if (store.GetIterFirst(out TreeIter iter))
            {
                do
                {
                    Connection entryTemp = (Connection)store.GetValue(iter, 1);
                    if (entryTemp.ID == vendorToSelect.ID)
                    {
                        cbVendorList.SetActiveIter(iter);
                        return;
                    }
                }
                while (store.IterNext(ref iter));
            }
        }

        private void OnBrowseVendor(object sender, EventArgs args)
        {
            if (isVendorLinked == false)
            {
                return;
            }

            // Any connection of Contact content can be picked, but it is selected only if it is
            // already present in the combo.
            Connection[] vendors = EngineCurrencyManager.CurrentUIEngine.FindConnections(ConnectionContent.Contact);
            SelectVendor(UIManager.ShowSelectEntry(vendors, UIResources.gbContactList, ImageResources.RibbonContactLarge));
        }

        private void OnDateChecked(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnPurchaseDate(object sender, EventArgs args)
        {
            calDateSelection.Date = purchaseDateTime;
            // RelativeTo records which button opened the shared popover, and OnDaySelected reads
            // it to route the chosen date back.
            popOverDateSelection.RelativeTo = butPurchaseDate;
            popOverDateSelection.Show();
        }

        private void OnWarranty(object sender, EventArgs args)
        {
            calDateSelection.Date = warrantyDateTime;
            popOverDateSelection.RelativeTo = butWarranty;
            popOverDateSelection.Show();
        }

        private void OnDaySelected(object sender, EventArgs args)
        {
            // Any owner other than the purchase button counts as the warranty button. For example,
            // a day picked after OnWarranty updates warrantyDateTime and the warranty button
            // label.
            if (popOverDateSelection.RelativeTo == butPurchaseDate)
            {
                purchaseDateTime = calDateSelection.Date;
                butPurchaseDate.Label = purchaseDateTime.ToShortDateString();
            }
            else
            {
                warrantyDateTime = calDateSelection.Date;
                butWarranty.Label = warrantyDateTime.ToShortDateString();
            }

            popOverDateSelection.Hide();
            SetControlStates();
        }

        private void SetControlStates()
        {
            cbVendorList.Visible = butBrowseVendorList.Visible = isVendorLinked;
            txtVendor.Visible = !isVendorLinked;

            // Each checkbox enables its date button and caption and shows its value label.
            // Clearing it greys out the button and hides the value.
            butPurchaseDate.Sensitive = lblAge.Sensitive = lblHardwareAge.Visible = chkPurchaseDate.Active;
            butWarranty.Sensitive = lblRemaining.Sensitive = lblRemainingWarranty.Visible = chkWarrantyDate.Active;

            // Both texts are recomputed from the working dates on every call, even when their
            // labels are hidden.
            lblHardwareAge.Text = FormatManager.GetAge(purchaseDateTime, false);
            lblRemainingWarranty.Text = FormatManager.GetRemaining(warrantyDateTime, false);
        }
    }
}
