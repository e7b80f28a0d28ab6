/*
 * Lists the data source's licenses in a searchable, sortable tree view and lets the user add,
 * edit, assign, delete and refresh them. Licenses are loaded from the security manager into
 * licenseCache and then into a ListStore. That store is wrapped by a builder-defined filter model
 * and a sort model, and the view displays the sort model. Add and edit open a LicenseWindow, save
 * through the manager, log the outcome and then force a reload. The reload captures the selected
 * license ID first and reselects it afterwards. Search works by toggling a visibility column on
 * each store row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DialogResult = System.Windows.Forms.DialogResult;

using Client.Helpers;
using Client.Windows.Management;

using Core.Graphics;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

using Gdk;

using Gtk;

using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using UI = Daldevel.RemoteDesktopManager.Managers.UIManager;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using PWMGR = Daldevel.RemoteDesktopManager.Services;
using System.Data;
namespace Client.Views.Management
{
    public class LicensesView : Grid
    {
        /// <summary>
        /// Mirrors the rows in storeLicenses. AddToList appends to it, and LoadList and
        /// RefreshLicenses clear it before refilling.
        /// </summary>
        private readonly List<DataSourceLicense> licenseCache = new List<DataSourceLicense>();

        /// <summary>
        /// Indices into the store rows built by AddToList: 0 status image, 2 serial, 4 end date
        /// text, 7 the DataSourceLicense object, 8 the visibility flag read by the filter.
        /// </summary>
        private const int MODEL_STATUS_COLUMN_ID = 0;
        private const int MODEL_NAME_COLUMN_ID = 2;
        private const int MODEL_DATE_COLUMN_ID = 4;
        private const int MODEL_VALUE_COLUMN_ID = 7;
        private const int MODEL_VISIBLE_COLUMN_ID = 8;
        
        
        [Builder.Object] private readonly Entry txtSearch = null;
        [Builder.Object] private readonly Button butEditLicense = null;
        [Builder.Object] private readonly Button butAssignLicenseToUser = null;
        [Builder.Object] private readonly Button butDeleteLicense = null;
        [Builder.Object] private readonly TreeView tvLicenses = null;
        [Builder.Object] private readonly TreeModelFilter filteredModel = null;
        [Builder.Object] private readonly ListStore storeLicenses = null;

        /// <summary>
        /// Sits on top of filteredModel, so sorting and selection work on visible rows only, and
        /// iterators from tvLicenses.Model are sorted-model iterators.
        /// </summary>
        private readonly TreeModelSort sortedModel;
        private readonly ISecurityManager manager;

        public LicensesView(ISecurityManager manager) : this(manager, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The licenses are fetched into the cache before the models are set up, but the store is
        /// only filled by LoadList at the end, after the sort functions exist.
        /// </summary>
        private LicensesView(ISecurityManager manager, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.manager = manager;

            FillLists(licenseCache);

            filteredModel.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;

            sortedModel = new TreeModelSort(filteredModel);
            tvLicenses.Model = sortedModel;
            // The initial sort is by serial, ascending.
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);
            // Dates are stored as text, so they are parsed for comparison. If either value fails
            // to parse, the pair counts as equal and keeps its order.
            sortedModel.SetSortFunc(MODEL_DATE_COLUMN_ID, (ITreeModel model, TreeIter iter1, TreeIter iter2) =>
            {
                var expirationDate1 = model.GetValue(iter1, MODEL_DATE_COLUMN_ID) as string;
                var expirationDate2 = model.GetValue(iter2, MODEL_DATE_COLUMN_ID) as string;

                if (!DateTime.TryParse(expirationDate1, out var date1) || !DateTime.TryParse(expirationDate2, out var date2))
                    return 0;

                return date1.CompareTo(date2);
            });

            // Compares the second row's IsExpired to the first's, reversing the usual order. In an
            // ascending sort, expired licenses therefore come before unexpired ones, and a row
            // with no license object sorts first.
            sortedModel.SetSortFunc(MODEL_STATUS_COLUMN_ID, (model, iter1,iter2) =>
            {
                DataSourceLicense dataSourceL1 = model.GetValue(iter1, MODEL_VALUE_COLUMN_ID) as DataSourceLicense;
                DataSourceLicense dataSourceL2 = model.GetValue(iter2, MODEL_VALUE_COLUMN_ID) as DataSourceLicense;

                if (dataSourceL2 == null)
                {
                    return -1;
                }

                return dataSourceL2.IsExpired.CompareTo(dataSourceL1?.IsExpired ?? false);
            });

            // The array copy is needed because LoadList clears licenseCache before re-adding each
            // item through AddToList.
            LoadList(licenseCache.ToArray());
            SelectFirstLicense();
        }

        /// <summary>
        /// License actions need the SecurityLicenses right and apply only when licenses are not
        /// managed through the web UI.
        /// </summary>
        private bool HasLicenseAccess => SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.SecurityLicenses) && !DataSourceManager.IsWebUISupported(SecurityManagementOpenMode.Licenses);

        /// <summary>
        /// Reads the license object from column 7 of the selected row, or returns null when no row
        /// is selected.
        /// </summary>
        private DataSourceLicense GetSelectedLicense()
        {
            if (tvLicenses.Selection.GetSelected(out var model, out var iter))
                return model.GetValue(iter, MODEL_VALUE_COLUMN_ID) as DataSourceLicense;

            return null;
        }

        /// <summary>
        /// Adds the license to the cache and appends a row. The visibility flag starts true, so new
        /// rows show until FilterLicenses runs again.
        /// </summary>
        private void AddToList(DataSourceLicense item)
        {
            licenseCache.Add(item);

            storeLicenses.AppendValues(item.GetStatusImage().ToPixbuf(),
                                       item.SmallImage.ToPixbuf(),
                                       item.Serial,
                                       item.LicenseDescription + (item.IsSubscription ? string.Empty : " - " + UIResources.lblPerpetual),
                                       item.EndDate.ToString(),
                                       item.GetActiveUserCount().ToString(),
                                       item.MaximumUsersLabel,
                                       item,
                                       true
            );
        }

        /// <summary>
        /// Replaces all rows and cache entries with the given licenses. A null array leaves both
        /// empty.
        /// </summary>
        private void LoadList(DataSourceLicense[] groupInfoListItems)
        {
            if (licenseCache == null)
                return;

            storeLicenses.Clear();
            licenseCache.Clear();

            groupInfoListItems?.ForEach(AddToList);
        }

        /// <summary>
        /// Appends every license the manager returns to the given list. A null result is treated as
        /// an empty array, so nothing is added.
        /// </summary>
        private void FillLists(List<DataSourceLicense> source)
        {
            DataSourceLicense[] dataSource = manager.GetLicenses();
            dataSource ??= new DataSourceLicense[0];

            foreach (var item in dataSource)
                source.Add(item);
        }

        /// <summary>
        /// Sets each row's visibility. An empty search shows every row. Otherwise a row stays
        /// visible when its serial or description contains the search text, compared in upper case.
        /// If the selected row becomes hidden, the first visible row is selected.
        /// </summary>
        private void FilterLicenses()
        {
            storeLicenses.Foreach(
                (model, path, iter) =>
                {
                    if (string.IsNullOrEmpty(txtSearch.Text))
                    {
                        model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                    }
                    else
                    {
                        DataSourceLicense dataSourceLicense = (DataSourceLicense) model.GetValue(iter, MODEL_VALUE_COLUMN_ID);
                        bool isVisible = (dataSourceLicense.Serial.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                                          dataSourceLicense.LicenseDescription.ToUpper().Contains(txtSearch.Text.ToUpper()));
                        model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, isVisible);
                    }
                    
                    // Returning false keeps Foreach going, so every row is processed.
                    return false;
                }
            );

            if (GetSelectedLicense() == null)
                SelectFirstLicense();
        }

        /// <summary>
        /// Looks the ID up in the DefaultManager's licenses and then walks the sorted model to
        /// select and scroll to the matching row. It returns early, without re-filtering, when the
        /// ID is null or not found.
        /// </summary>
        private void SelectLicense(string licenseID)
        {
            if (licenseID == null)
                return;

            DataSourceLicense dataSourceLicense = SecurityManager.DefaultManager.GetLicenses().FirstOrDefault(x => string.Equals(x.ID.ToString(), licenseID));

            if (dataSourceLicense == null)
                return;

            if (tvLicenses.Model.GetIterFirst(out var iter))
            {
                do
                {
                    DataSourceLicense dataLicense = (DataSourceLicense)tvLicenses.Model.GetValue(iter, MODEL_VALUE_COLUMN_ID);

                    if (dataLicense.ID == dataSourceLicense.ID)
                    {
                        tvLicenses.Selection.SelectIter(iter);
                        tvLicenses.ScrollToCell(tvLicenses.Model.GetPath(iter), null, true, 0, 0);
                        break;
                    }
                } while (tvLicenses.Model.IterNext(ref iter));
            }

            // Reapplies the search text, because reloading resets every row to visible.
            FilterLicenses();
        }

        private void SelectFirstLicense()
        {
            if (tvLicenses.Model.GetIterFirst(out var iter))
                tvLicenses.Selection.SelectIter(iter);
        }

        /// <summary>
        /// Shows an error and returns false when the save failed. Added and Updated results are
        /// logged through the manager, and any other result is accepted without logging.
        /// </summary>
        private bool ProcessSaveLicense(DataSourceLicense license, SaveDataRowResult saveDataRowResult)
        {
            switch (saveDataRowResult)
            {
                case SaveDataRowResult.Failed:
                    UI.ShowErrorMessage(MsgResources.UnableToSaveLicense);
                    return false;
                case SaveDataRowResult.Added:
                    manager.LogLicenseAdded(license);
                    break;
                case SaveDataRowResult.Updated:
                    manager.LogLicenseEdited(license);
                    break;
            }

            return true;
        }
        
        /// <summary>
        /// A new empty license is filled in by LicenseWindow in Manual mode. It is saved only when
        /// the dialog returns Ok, and its user assignments are updated only after a successful
        /// save.
        /// </summary>
        private void AddLicense()
        {
            if (manager.IsDataSourceExpired)
            {
                UI.ShowExpiredSubscriptionMessage();
                return;
            }

            var license = new DataSourceLicense();
            var window = new LicenseWindow(manager, license, LicenseEditMethod.Manual);

            try
            {
                if (window.Run() != (int) ResponseType.Ok)
                    return;

                var result = manager.SaveLicense(license);

                if (ProcessSaveLicense(license, result))
                    manager.UpdateLicenseUsers(license.Serial, window.ModifiedUsers);
            }
            finally
            {
                // The window is destroyed on every path, including the early return on cancel.
                window.Destroy();
            }

            // This also runs after a cancel, reloading the list and selecting the new license's ID
            // if it was saved.
            RefreshLicenses(true);
            SelectLicense(license.ID.ToString());
        }

        /// <summary>
        /// The window edits the selected license object in place, and the object is saved only when
        /// the dialog returns Ok. The list is reloaded afterwards in either case.
        /// </summary>
        private void EditLicense(LicenseEditMethod licenseEditMethod)
        {
            var license = GetSelectedLicense();

            if (license == null)
                return;

            var window = new LicenseWindow(manager, license, licenseEditMethod);

            try
            {
                if (window.Run() != (int) ResponseType.Ok)
                    return;

                var result = manager.SaveLicense(license);

                if (ProcessSaveLicense(license, result))
                    manager.UpdateLicenseUsers(license.Serial, window.ModifiedUsers);
            }
            finally
            {
                window.Destroy();
            }

            RefreshLicenses(true);
        }

        /// <summary>
        /// Asks for confirmation, then deletes the selected license. On success it logs the
        /// deletion and removes excluded-notification entries that Managed.VerifyPassword matches
        /// against the UTF-8 bytes of the license ID.
        /// </summary>
        private void DeleteLicense()
        {
            var license = GetSelectedLicense();

            if (license == null)
                return;

            if (UI.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToDeleteThisLicense) != DialogResult.Yes)
                return;

            if (manager.DeleteLicense(license))
            {
                manager.LogLicenseDeleted(license);

                OptionExtension.ExcludedLicenseNotifications.RemoveAll(x =>
                    Managed.VerifyPassword(Encoding.UTF8.GetBytes(license.ID.ToString()), x));
            }

            // The cache entry is removed even when the delete failed, but the forced refresh below
            // rebuilds the list from the manager anyway.
            licenseCache.Remove(license);
            RefreshLicenses(true);
            SelectFirstLicense();
        }

        /// <summary>
        /// Reloads licenses when forced or when the cache is not used. A forced refresh first
        /// resets the connection cache and data source settings. Nothing happens without license
        /// access or license support.
        /// </summary>
        private void RefreshLicenses(bool forceRefresh, bool useCache = false)
        {
            if (!HasLicenseAccess)
                return;

            if (!manager.IsLicensesSupported)
                return;

            if (forceRefresh)
            {
                ConnectionManager.ResetCache(null);
                ConnectionManager.RefreshDataSourceSettings(null);
            }

            // The selection is captured before reloading because LoadList clears the store and the
            // selection with it.
            var license = GetSelectedLicense();
            Guid? currentID = license?.ID;

            if (forceRefresh || !useCache)
            {
                licenseCache.Clear();
                FillLists(licenseCache);
                LoadList(licenseCache.ToArray());
            }

            // With no previous selection, the nullable ID formats as an empty string, which
            // matches no license, so nothing is reselected.
            SelectLicense(currentID.ToString());
            SetControlStates();
        }

        /// <summary>
        /// Edit, assign and delete are enabled only while a row is selected.
        /// </summary>
        private void SetControlStates()
        {
            var isLicenseSelected = GetSelectedLicense() != null;

            butDeleteLicense.Sensitive = butEditLicense.Sensitive = butAssignLicenseToUser.Sensitive = isLicenseSelected;
        }

        private void OnAdd(object sender, EventArgs args)
        {
            AddLicense();
        }

        private void OnEdit(object sender, EventArgs args)
        {
            // Both editing and row activation open the window in Serial mode, and OnAssign uses
            // Users mode.
            EditLicense(LicenseEditMethod.Serial);
        }

        private void OnAssign(object sender, EventArgs args)
        {
            EditLicense(LicenseEditMethod.Users);
        }

        private void OnDelete(object sender, EventArgs args)
        {
            DeleteLicense();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            // FilterLicenses is called because RefreshLicenses can reload rows without reapplying
            // the search, which happens when no license was selected.
            RefreshLicenses(true);
            FilterLicenses();
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            EditLicense(LicenseEditMethod.Serial);
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            FilterLicenses();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }
    }
}
