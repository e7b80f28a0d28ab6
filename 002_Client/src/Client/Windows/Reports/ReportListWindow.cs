/*
 * Lets the user pick one report to generate. A tree view lists report categories, each row holding
 * a display title and a key string, and a flow box holds one item per known report. The flow box
 * filter shows a report only if its category belongs to the selected key and its name contains the
 * search text. Selecting a report stores its descriptor and enables OK, and activating a report
 * clicks OK when it is enabled. Callers read ReportDescriptor after OK.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows.Reports
{
    public partial class ReportListWindow: BaseModalDialog
    {
        #region Defines
        /// <summary>
        /// Category keys, stored in the category model's key column and matched in
        /// GetAvailableCategories.
        /// </summary>
        const string ALL = "All";
        const string EXPIRATION = "Expiration";
        const string ENTRY = "Entry";
        const string LOGS_AND_HISTORY = "LogsAndHistory";
        const string PASSWORD_AND_SECURITY = "PasswordAndSecurity";
        const string CUSTOM = "Custom";
        /// <summary>
        /// Column holding the key; LoadAllCategories puts the translated title before it.
        /// </summary>
        const int COLUMN_REPORT_CATEGORY_TITLE = 1;
        #endregion

        #region Button
        [Builder.Object] Button butOk;
        #endregion

        #region Entry
        [Builder.Object] Entry txtSearchFilter;
        #endregion

        #region FlowBox
        [Builder.Object] FlowBox fbReportTypes;
        #endregion

        #region TreeView
        [Builder.Object] TreeView tvReportCategory;
        #endregion

        #region Constructor
        public ReportListWindow() : this(BuilderHelper.CreateBuilder()) { }
        ReportListWindow(Builder builder) : base(builder.GetRawOwnedObject("GenerateReportDialog"))
        {
            builder.Autoconnect(this);
            this.Translate();

            LoadAllCategories();
            LoadAllReports();
        }
        #endregion

        #region Properies
        public ReportDescriptor ReportDescriptor
        {
            get; private set;
        }
        #endregion

        #region FlowBoxFilterFunc
        /// <summary>
        /// Flow box filter, run once per child. It hides anything that is not a ReportTypeItem, and
        /// every report while no known category row is selected. Otherwise the report's category
        /// must be in the selected set and its name must contain the search text, ignoring case:
        /// with Entry selected and search 'list', a Data report named 'Entry List' is shown.
        /// </summary>
        bool FilterConnections(FlowBoxChild child)
        {
            var reportItem = child as ReportTypeItem;
            if (reportItem == null)
            {
                return false;
            }

            if (GetAvailableCategories() == null)
            {
                return false;
            }

            var correctCategory = false;
            foreach (var availableCategory in GetAvailableCategories())
            {
                var currentReportCategory = reportItem.ReportCategory;
                var currenrAvailableCategory = availableCategory;
                if (currentReportCategory == currenrAvailableCategory)
                {
                    correctCategory = true;
                    break;
                }
            }

            if (!correctCategory)
            {
                return false;
            }

            return reportItem.ReportDescriptor.Name.ToUpper().Contains(this.txtSearchFilter?.Text.ToUpper() ?? string.Empty);
        }
        #endregion

        #region Functions
        void LoadAllCategories()
        {
            var listStore = tvReportCategory.Model as ListStore;
            if (listStore == null)
            {
                return;
            }

            listStore.Clear();
            // Only the All and Entry rows are added, each as title then key.
            listStore.AppendValues(UIResources.gbAll, ALL);
            listStore.AppendValues(BusinessResources.ReportCategory_Entry, ENTRY);
        }
        void LoadAllReports()
        {
            foreach (var report in ReportManager.Reports)
            {
                fbReportTypes.Add(new ReportTypeItem(report));
            }

            // The filter is set after the items are added; later changes need InvalidateFilter to
            // run it again.
            fbReportTypes.FilterFunc = new FlowBoxFilterFunc(FilterConnections);
        }
        /// <summary>
        /// The report categories the selected row stands for; null when no row is selected or its
        /// key is unknown.
        /// </summary>
        ReportCategory[] GetAvailableCategories()
        {
            // Maps a key to its categories, e.g. All to every ReportCategory value and Entry to
            // Data. A key without a case, or no selection, gives null, which hides every report.
            switch (GetSelectedCategory())
            {
                case ALL:
                    return (ReportCategory[])Enum.GetValues(typeof(ReportCategory));
                case ENTRY:
                    return new[] { ReportCategory.Data };
                case EXPIRATION:
                    return new[] { ReportCategory.ConnectionHealtStatus };
                case PASSWORD_AND_SECURITY:
                    return new[] { ReportCategory.Security };
                default:
                    return null;
            }
        }
        string GetSelectedCategory()
        {
            ITreeModel model;
            TreeIter iter;
            if (tvReportCategory.Selection.GetSelected(out model, out iter))
            {
                return (string)model.GetValue(iter, COLUMN_REPORT_CATEGORY_TITLE);
            }
            return null;
        }
        #endregion

        #region Events
        void OnChildActivated(object sender, ChildActivatedArgs args)
        {
            // Activation clicks OK only when a report has already been picked and OK is enabled.
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }
        void OnSearchChanged(object sender, EventArgs args)
        {
            fbReportTypes.InvalidateFilter();
        }
        void OnSelectionChanged(object sender, EventArgs args)
        {
            // Changing the category runs the filter again for every report.
            fbReportTypes.InvalidateFilter();

            SetControlStates();
        }

        void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        void OnReportTypeChanged(object sender, EventArgs args)
        {
            // Uses the first selected child. An empty selection returns early, so ReportDescriptor
            // and the OK state keep their earlier values.
            var selectedChildren = fbReportTypes.SelectedChildren;
            if (selectedChildren.Length == 0)
            {
                return;
            }

            var selectedItem = selectedChildren[0] as ReportTypeItem;
            if (selectedItem == null)
            {
                return;
            }

            this.ReportDescriptor = selectedItem.ReportDescriptor;
            SetControlStates();
        }
        #endregion

        #region Private Methods
        void SetControlStates()
        {
            // OK stays enabled from the first report pick on, even if later filtering hides that
            // report.
            butOk.Sensitive = this.ReportDescriptor != null;
        }
        #endregion
    }
}
