/*
 * Edits a connection's contact details in one of two ways: inline through an
 * InformationContactView bound to the connection, or as a link to an existing contact entry picked
 * from a combo box or a browse dialog. After the Builder binds the widgets, the constructor fills
 * the mode and contact combos, but only when a connection is given and
 * SecurityManager.CanViewInformations allows it. The selected mode sets isViewMode, which decides
 * which child view and controls are visible and whether Save writes a link ID. Save writes both
 * child views first, then stores the mode and link on connection.MetaInformation.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections.ContactSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Client.Views.Connections.AssetSettings
{
    public class ConnectionAssetSettingsContactView : Grid, ISettingPage
    {
        [Builder.Object]
        readonly Box boxInfoContact;
        [Builder.Object]
        readonly ComboBox cbContactMode;
        [Builder.Object]
        readonly ComboBox cbContactList;
        [Builder.Object]
        readonly Button butBrowseContactList;

        readonly Connection connection;
        /// <summary>
        /// True only while the selected mode is ExistingContact. It gates the list and browse
        /// handlers and the link ID that Save writes.
        /// </summary>
        bool isViewMode;
        InformationContactView defaultInfoContact;
        InformationContactView referenceInfoContact;

        public ConnectionAssetSettingsContactView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsContactView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            defaultInfoContact = new InformationContactView(this.connection, false);
            // Starts without a connection and is filled from whichever contact
            // OnContactListChanged picks.
            referenceInfoContact = new InformationContactView(null, true);

            boxInfoContact.Add(defaultInfoContact);
            boxInfoContact.Add(referenceInfoContact);

            LoadSettings();
        }

        public bool Save()
        {
            if (connection == null || SecurityManager.CanViewInformations == false)
            {
                return false;
            }

            // Both child views are saved in either mode. The first one to fail makes the page fail
            // before MetaInformation is touched.
            if (referenceInfoContact.Save() == false)
            {
                return false;
            }

            if (defaultInfoContact.Save() == false)
            {
                return false;
            }

            connection.MetaInformation.ContactMode = GetContactMode();
            // In inline mode the link is cleared to an empty string. In linked mode with no row
            // selected, the null-conditional yields null instead.
            connection.MetaInformation.ContactLinkID = isViewMode ? GetContactList()?.ID.ToString() : string.Empty;
            return true;
        }

        public void SetViewMode()
        {
            defaultInfoContact.SetViewMode();
            referenceInfoContact.SetViewMode();
        }

        private void LoadSettings()
        {
            if (connection == null || SecurityManager.CanViewInformations == false)
            {
                return;
            }

            FillContactMode();
            FillContactList();
        }

        private void FillContactMode()
        {
            EnumHelper.PopulateLocalized<ContactMode>(cbContactMode, value => value == connection.MetaInformation.ContactMode);
        }

        private void FillContactList()
        {
            // Rows hold the display name in column 0 and the contact Connection in column 1, which
            // GetContactList and SelectContact read back.
            ListStore store = cbContactList.Model as ListStore;
            store?.Clear();

            foreach (Connection entry in EngineCurrencyManager.CurrentUIEngine.Contacts)
            {
                TreeIter iter = store?.AppendValues(entry.NameFull, entry) ?? TreeIter.Zero;
                // IDs are matched as strings, so a stored empty ContactLinkID leaves no row
                // active.
                if (connection.MetaInformation.ContactLinkID == entry.ID.ToString())
                {
                    cbContactList.SetActiveIter(iter);
                }
            }
        }

        private ContactMode GetContactMode()
        {
            if (!cbContactMode.GetActiveIter(out TreeIter iter))
            {
                // With nothing selected, this falls back to the enum's zero value.
                return 0;
            }

            return (ContactMode)cbContactMode.Model.GetValue(iter, 1);
        }

        private Connection GetContactList()
        {
            if (!cbContactList.GetActiveIter(out TreeIter iter))
            {
                return null;
            }

            return (Connection)cbContactList.Model.GetValue(iter, 1);
        }

        private void OnContactModeChanged(object sender, EventArgs args)
        {
            isViewMode = GetContactMode() == ContactMode.ExistingContact;
            SetControlStates();
        }

        private void OnContactListChanged(object sender, EventArgs args)
        {
            if (isViewMode == false)
            {
                return;
            }

            referenceInfoContact.LoadSettings(EngineCurrencyManager.CurrentUIEngine.FindConnection(GetContactList().ID.ToString()));
        }

        private void SelectContact(Connection contactToSelect)
        {
            ListStore store = cbContactList.Model as ListStore;

            if (store == null || contactToSelect == null)
            {
                return;
            }

            // Walks the rows in order and activates the first one whose ID matches. A contact
            // missing from the list leaves the selection unchanged.
            if (store.GetIterFirst(out TreeIter iter))
            {
                do
                {
                    Connection entryTemp = (Connection)store.GetValue(iter, 1);
                    if (entryTemp.ID == contactToSelect.ID)
                    {
                        cbContactList.SetActiveIter(iter);
                        return;
                    }
                }
                while (store.IterNext(ref iter));
            }
        }

        private void OnBrowseContact(object sender, EventArgs args)
        {
            if (isViewMode == false)
            {
                return;
            }

            // The dialog offers every connection of Contact content, while the combo lists the
            // engine's Contacts. A pick is applied only if SelectContact finds it among the rows.
            Connection[] contacts = EngineCurrencyManager.CurrentUIEngine.FindConnections(ConnectionContent.Contact);
            SelectContact(UIManager.ShowSelectEntry(contacts, UIResources.gbContactList, ImageResources.RibbonContactLarge));
        }

        private void SetControlStates()
        {
            // Linked mode shows the reference view, the contact combo and the browse button and
            // hides the inline view; inline mode does the reverse.
            referenceInfoContact.Visible = cbContactList.Visible = butBrowseContactList.Visible = isViewMode;
            defaultInfoContact.Visible = !isViewMode;
        }
    }
}
