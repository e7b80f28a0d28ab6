/*
 * Shows a list of alternate host names and lets the user pick one. The constructor loads the given
 * hosts into a one-column store. OK is enabled only while a row is selected, and activating a row
 * presses OK for the user. SelectedItem then reads the host string back from the selected row.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.Utils;
using Gtk;
using Action = System.Action;

namespace Client.Windows.Select
{
	public class SelectAlternateHostWindow : BaseModalDialog
	{
		private const int MODEL_COLUMN_NAME = 0;

		[Builder.ObjectAttribute]
		private readonly TreeView treeAlternateHosts;

		[Builder.ObjectAttribute]
		private readonly TreeStore storeAlternateHosts;

		[Builder.ObjectAttribute]
		private readonly Button butOk;

		public SelectAlternateHostWindow(string[] alternateHosts)
            : this(alternateHosts, BuilderHelper.CreateBuilder())
		{
		}

        private SelectAlternateHostWindow(string[] alternateHosts, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            RefreshTree(alternateHosts.ToList());
        }

        public string SelectedItem
        {
            get
            {
                TreeIter currentIter;
                // Returns null when nothing is selected; otherwise reads the host name stored in
                // the single column.
                return !treeAlternateHosts.Selection.GetSelected(out _, out currentIter) ? null : treeAlternateHosts.Model.GetValue(currentIter, MODEL_COLUMN_NAME) as string;
            }
        }

        private void RefreshTree(List<string> listHosts)
        {
            // Clearing first makes a second call replace the rows rather than append to them.
            storeAlternateHosts.Clear();
            
            if (listHosts == null || listHosts.IsEmpty())
            {
                return;
            }

            foreach (var host in listHosts)
            {
                storeAlternateHosts.AppendValues(host);
            }
        }

		private void OnSelectionChange(object sender, System.EventArgs args)
		{
			butOk.Sensitive = this.SelectedItem != null;
		}
		
		private void OnSelect(object sender, RowActivatedArgs args)
		{
			// A row activation only counts when OK is enabled, so it cannot get past the selection
			// check.
			if (butOk.Sensitive)
			{
				butOk.Click();
			}
		}
	}
}
