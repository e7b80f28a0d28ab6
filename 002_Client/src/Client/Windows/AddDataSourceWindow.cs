/*
 * Lets the user pick one connection data source type from a grid of tiles that can be filtered. A
 * category tree (All, with Individual and Team beneath it) sets currentCategory. The flow box's
 * filter and sort callbacks then decide which DataSourceEntry tiles show and in what order.
 * Selection changes turn the OK button on or off. OK, tile activation or Cancel answer the dialog
 * with a response and hide it, after which the caller can read SelectedDataSource.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows
{
    public class AddDataSourceWindow : BaseModalDialog
    {
        /// <summary>
        /// These widget fields are bound by builder.Autoconnect in the constructor.
        /// </summary>
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly TreeView tvSources;
        [Builder.Object] private readonly FlowBox fbDataSources;

        /// <summary>
        /// Category number of the selected tree row, read by FilterDataSources: 0 shows all tiles,
        /// 1 only Individual sources, and any other value only Secure sources.
        /// </summary>
        private int currentCategory;
        private readonly BaseConnectionDataSource[] dataSources;

        public AddDataSourceWindow() : this(new BaseConnectionDataSource[0], BuilderHelper.CreateBuilder())
        {
        }

        public AddDataSourceWindow(BaseConnectionDataSource[] supportedDataSources) : this(supportedDataSources, BuilderHelper.CreateBuilder())
        {
        }

        private AddDataSourceWindow(BaseConnectionDataSource[] supportedDataSources, Builder builder) : base(builder.GetRawOwnedObject("AddDataSourceWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // An empty supported list means no restriction, so the parameterless constructor ends
            // up offering DataSourceTypeManager.DataSourceTypes.
            dataSources = supportedDataSources.IsEmpty() ? DataSourceTypeManager.DataSourceTypes : supportedDataSources;

            //Datasource selection
            var model = tvSources.Model as TreeStore;
            // Column 2 of each row carries the category number that GetSelectedCategory reads
            // back: 0 for All, 1 for Individual, 2 for Team. If the model is not a TreeStore, no
            // rows are added and all is TreeIter.Zero.
            var all = model?.AppendValues(ImageResources.NavAllSmall.ToPixbuf(), UIResources.lblAll, 0) ?? TreeIter.Zero;
            model?.AppendValues(all, ImageResources.NavDocumentSmall.ToPixbuf(), UIResources.lblIndividual, 1);
            model?.AppendValues(all, ImageResources.NavDataSourcesSmall.ToPixbuf(), UIResources.lblTeam, 2);
            // Expands All so that both sub-categories are visible from the start.
            tvSources.ExpandRow(tvSources.Model.GetPath(all), false);

            //Datasource available
            fbDataSources.FilterFunc = FilterDataSources;
            fbDataSources.SortFunc = SortDataSources;
            foreach (var dataSource in dataSources)
            {
                var entry = new DataSourceEntry(dataSource);
                fbDataSources.Add(entry);
            }

            // Sorting is invalidated after every tile has been added, so SortDataSources orders
            // the whole set by TypeName.
            fbDataSources.InvalidateSort();
        }

        /// <summary>
        /// Returns the data source of the first selected tile, or null when nothing is selected or
        /// the first selected child is not a DataSourceEntry. Reading it also enables the OK button
        /// whenever a tile is found.
        /// </summary>
        public BaseConnectionDataSource SelectedDataSource
        {
            get
            {
                var selectedChildren = fbDataSources.SelectedChildren;
                if (selectedChildren.Length != 0)
                {
                    if (selectedChildren[0] is DataSourceEntry selectedEntry)
                    {
                        butOk.Sensitive = true;
                        return selectedEntry.DataSource;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Internal types are always hidden, and deprecated types are hidden unless the
        /// ShowDeprecatedDataSource option is on; the category test follows. For example, with the
        /// Team row selected currentCategory is 2, which falls to the default case and keeps only
        /// Secure sources.
        /// </summary>
        private bool FilterDataSources(FlowBoxChild child)
        {
            if (!(child is DataSourceEntry entry))
                return false;

            BaseConnectionDataSource dataSource = entry.DataSource;

            if (dataSource.IsInternal)
                return false;

            if (dataSource.IsDeprecated && !OptionManager.Options.ShowDeprecatedDataSource)
                return false;

            switch (this.currentCategory)
            {
                case 0:
                    return true;
                case 1:
                    return dataSource.DataSourceCategory == Daldevel.RemoteDesktopManager.Business.DataSourceCategory.Individual;
                default:
                    return dataSource.DataSourceCategory == Daldevel.RemoteDesktopManager.Business.DataSourceCategory.Secure;
            }
        }

        /// <summary>
        /// Falls back to 0 (All) when no tree row is selected.
        /// </summary>
        private int GetSelectedCategory()
        {
            if (this.tvSources.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                return (int) model.GetValue(iter, 2);
            }

            return 0;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnCategoryChanged(object sender, EventArgs args)
        {
            // The field must be updated before InvalidateFilter, because refiltering calls
            // FilterDataSources, which reads it.
            this.currentCategory = this.GetSelectedCategory();
            this.fbDataSources.InvalidateFilter();
        }

        private void OnChildActivated(object sender, ChildActivatedArgs args)
        {
            // Activating a tile accepts the dialog exactly as the OK button does.
            this.OnOK(this, EventArgs.Empty);
        }

        private void OnDataSourceChanged(object sender, EventArgs args)
        {
            var selectedChildren = this.fbDataSources.SelectedChildren;
            // OK stays disabled unless the first selected child is a DataSourceEntry.
            if (selectedChildren.Length == 0)
            {
                this.butOk.Sensitive = false;
                return;
            }

            if (!(selectedChildren[0] is DataSourceEntry selected))
            {
                this.butOk.Sensitive = false;
                return;
            }

            ((FlowBox)sender).SelectChild(selected);
            this.butOk.Sensitive = true;
        }

        private void OnOK(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnShowDepricatedToggled(object sender, EventArgs args)
        {
            if (!(sender is CheckButton button))
                return;

            // The choice is written to the shared options and saved, then the filter is rerun so
            // that deprecated tiles appear or disappear at once.
            OptionManager.Options.ShowDeprecatedDataSource = button.Active;
            OptionManager.SaveOptions(false);
            this.fbDataSources.InvalidateFilter();
        }

        private int SortDataSources(FlowBoxChild child1, FlowBoxChild child2)
        {
            // Children that are not entries sort after entries. Entries compare by TypeName with
            // an ordinal comparison, so case matters: "Zeta" sorts before "alpha" because
            // uppercase letters have lower code points.
            if (!(child1 is DataSourceEntry entry1))
                return 1;

            if (!(child2 is DataSourceEntry entry2))
                return -1;

            return string.Compare(entry1.DataSource.TypeName, entry2.DataSource.TypeName, StringComparison.Ordinal);
        }
    }
}
