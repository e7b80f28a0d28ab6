/*
 * Collects the edition, service objective and maximum size for a new Azure SQL database and
 * returns them as fixed strings through Edition, ServiceObjective and MaxSize. The edition combo
 * drives the other two: each edition change clears both lists and refills them from the full enum
 * lists minus that edition's exclusion array, then preselects a default. Each getter reads the
 * enum value from its combo's active row and maps it to text, returning an empty string when no
 * row is active.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public partial class DataSourceAzureDatabaseCreationWindow : BaseModalDialog
    {
        [Builder.Object] private readonly ComboBox cbEdition;
        [Builder.Object] private readonly ComboBox cbServiceObjective;
        [Builder.Object] private readonly ComboBox cbMaxSize;

        /// <summary>
        /// Exclusion arrays list the enum values removed from a combo for one edition; they are
        /// built once in the constructor and not changed afterwards.
        /// </summary>
        private readonly AzureDatabaseMaxSize[] basicMaxSizeExclusion;
        private readonly AzureDatabaseServiceObjective[] basicServiceObjectiveExclusion;
        private readonly AzureDatabaseServiceObjective[] premiumServiceObjectiveExclusion;
        private readonly AzureDatabaseMaxSize[] standardMaxSizeExclusion;
        private readonly AzureDatabaseServiceObjective[] standardServiceObjectiveExclusion;
        /// <summary>
        /// Model column that holds the enum value of each combo row; every getter and
        /// SetControlStates read this column.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        public DataSourceAzureDatabaseCreationWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Each edition offers its own service objectives and sizes: Basic only the Basic
        /// objective and up to 2 GB, Standard S0 to S3 and up to 250 GB, Premium P1 to P3 and
        /// every size. The Basic edition is selected first.
        /// </summary>
        private DataSourceAzureDatabaseCreationWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            basicServiceObjectiveExclusion = new[] { AzureDatabaseServiceObjective.S0, AzureDatabaseServiceObjective.S1, AzureDatabaseServiceObjective.S2, AzureDatabaseServiceObjective.S3, AzureDatabaseServiceObjective.P1, AzureDatabaseServiceObjective.P2, AzureDatabaseServiceObjective.P3 };
            standardServiceObjectiveExclusion = new[] { AzureDatabaseServiceObjective.Basic, AzureDatabaseServiceObjective.P1, AzureDatabaseServiceObjective.P2, AzureDatabaseServiceObjective.P3 };
            premiumServiceObjectiveExclusion = new[] { AzureDatabaseServiceObjective.Basic, AzureDatabaseServiceObjective.S0, AzureDatabaseServiceObjective.S1, AzureDatabaseServiceObjective.S2, AzureDatabaseServiceObjective.S3 };
            basicMaxSizeExclusion = new[] { AzureDatabaseMaxSize._5GB, AzureDatabaseMaxSize._10GB, AzureDatabaseMaxSize._20GB, AzureDatabaseMaxSize._30GB, AzureDatabaseMaxSize._40GB, AzureDatabaseMaxSize._50GB, AzureDatabaseMaxSize._100GB, AzureDatabaseMaxSize._150GB, AzureDatabaseMaxSize._200GB, AzureDatabaseMaxSize._250GB, AzureDatabaseMaxSize._300GB, AzureDatabaseMaxSize._400GB, AzureDatabaseMaxSize._500GB };
            standardMaxSizeExclusion = new[] { AzureDatabaseMaxSize._300GB, AzureDatabaseMaxSize._400GB, AzureDatabaseMaxSize._500GB };

            // The lambda marks the value to preselect, and SetControlStates is called directly so
            // the dependent combos are filled for that edition from the start.
            cbEdition.PopulateLocalized<AzureDatabaseEdition>(value => value == AzureDatabaseEdition.Basic);
            SetControlStates();
        }

        public string Edition
        {
            get
            {
                // No active row, or an edition outside the three cases, yields an empty string;
                // the names are returned lowercase.
                if (cbEdition.GetActiveIter(out TreeIter iter))
                {
                    switch ((AzureDatabaseEdition)cbEdition.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE))
                    {
                        case AzureDatabaseEdition.Basic:
                            return "basic";
                        case AzureDatabaseEdition.Standard:
                            return "standard";
                        case AzureDatabaseEdition.Premium:
                            return "premium";
                    }
                }
                return string.Empty;
            }
        }

        public string MaxSize
        {
            get
            {
                if (cbMaxSize.GetActiveIter(out TreeIter iter))
                {
                    switch ((AzureDatabaseMaxSize)cbMaxSize.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE))
                    {
                        // Each size maps to its number and unit with a space between, for example
                        // _250GB becomes "250 GB".
                        case AzureDatabaseMaxSize._100MB:
                            return "100 MB";
                        case AzureDatabaseMaxSize._500MB:
                            return "500 MB";
                        case AzureDatabaseMaxSize._1GB:
                            return "1 GB";
                        case AzureDatabaseMaxSize._2GB:
                            return "2 GB";
                        case AzureDatabaseMaxSize._5GB:
                            return "5 GB";
                        case AzureDatabaseMaxSize._10GB:
                            return "10 GB";
                        case AzureDatabaseMaxSize._20GB:
                            return "20 GB";
                        case AzureDatabaseMaxSize._30GB:
                            return "30 GB";
                        case AzureDatabaseMaxSize._40GB:
                            return "40 GB";
                        case AzureDatabaseMaxSize._50GB:
                            return "50 GB";
                        case AzureDatabaseMaxSize._100GB:
                            return "100 GB";
                        case AzureDatabaseMaxSize._150GB:
                            return "150 GB";
                        case AzureDatabaseMaxSize._200GB:
                            return "200 GB";
                        case AzureDatabaseMaxSize._250GB:
                            return "250 GB";
                        case AzureDatabaseMaxSize._300GB:
                            return "300 GB";
                        case AzureDatabaseMaxSize._400GB:
                            return "400 GB";
                        case AzureDatabaseMaxSize._500GB:
                            return "500 GB";
                    }
                }
                return string.Empty;
            }
        }

        public string ServiceObjective
        {
            get
            {
                if (cbServiceObjective.GetActiveIter(out TreeIter iter))
                {
                    switch ((AzureDatabaseServiceObjective)cbServiceObjective.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE))
                    {
                        // The Basic objective maps to lowercase "basic" while the S and P
                        // objectives keep their uppercase codes.
                        case AzureDatabaseServiceObjective.Basic:
                            return "basic";
                        case AzureDatabaseServiceObjective.S0:
                            return "S0";
                        case AzureDatabaseServiceObjective.S1:
                            return "S1";
                        case AzureDatabaseServiceObjective.S2:
                            return "S2";
                        case AzureDatabaseServiceObjective.S3:
                            return "S3";
                        case AzureDatabaseServiceObjective.P1:
                            return "P1";
                        case AzureDatabaseServiceObjective.P2:
                            return "P2";
                        case AzureDatabaseServiceObjective.P3:
                            return "P3";
                    }
                }
                return string.Empty;
            }
        }

        private void SetControlStates()
        {
            // Without an active edition, the dependent combos are left as they are.
            if (!cbEdition.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            // Both stores are emptied before refilling so entries from the previous edition do not
            // pile up; a model that is not a ListStore is skipped by the null-conditional call.
            AzureDatabaseEdition edition = (AzureDatabaseEdition)cbEdition.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);

            (cbServiceObjective.Model as ListStore)?.Clear();
            (cbMaxSize.Model as ListStore)?.Clear();

            // An edition outside these three cases leaves both dependent combos empty.
            switch (edition)
            {
                // For example, choosing Standard refills the objectives with S0 to S3 with S0
                // preselected, and the sizes with 100 MB up to 250 GB with 100 MB preselected.
                case AzureDatabaseEdition.Basic:
                    cbServiceObjective.PopulateLocalized<AzureDatabaseServiceObjective>(value => value == AzureDatabaseServiceObjective.Basic, basicServiceObjectiveExclusion);
                    cbMaxSize.PopulateLocalized<AzureDatabaseMaxSize>(value => value == AzureDatabaseMaxSize._100MB, basicMaxSizeExclusion);
                    break;
                case AzureDatabaseEdition.Standard:
                    cbServiceObjective.PopulateLocalized<AzureDatabaseServiceObjective>(value => value == AzureDatabaseServiceObjective.S0, standardServiceObjectiveExclusion);
                    cbMaxSize.PopulateLocalized<AzureDatabaseMaxSize>(value => value == AzureDatabaseMaxSize._100MB, standardMaxSizeExclusion);
                    break;
                case AzureDatabaseEdition.Premium:
                    cbServiceObjective.PopulateLocalized<AzureDatabaseServiceObjective>(value => value == AzureDatabaseServiceObjective.P1, premiumServiceObjectiveExclusion);
                    // A null exclusion list lets every size through for Premium.
                    cbMaxSize.PopulateLocalized<AzureDatabaseMaxSize>(value => value == AzureDatabaseMaxSize._100MB, null);
                    break;
            }
        }

        private void OnEditionChanged(object sender, EventArgs args)
        {
            // Runs on each edition change, so the objective and size choices reset to the new
            // edition's defaults.
            SetControlStates();
        }

        private void OnAzurePricingInformation(object sender, EventArgs args)
        {
            // xdg-open hands the pricing page to the desktop's default handler; Process.Start
            // returns without waiting for it.
            System.Diagnostics.Process.Start("xdg-open", "https://azure.microsoft.com/en-us/pricing/details/sql-database/");
        }
    }
}
