/*
 * Lists candidate import entries in a checkable table and reports which ones the user keeps.
 * LoadItems sorts the items and drops any whose Tag is not a Connection of a valid type. It
 * appends one store row per remaining item, ticked by default. The edit, select-all, select-new
 * and toggle handlers change rows in that same store. SelectedImportItems later walks the store to
 * gather the ticked ImportItem objects, and ChangeID exposes the extra check box. LoadItems has to
 * run before the dialog is shown for the table to have any rows.
 */
using Client.Helpers;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Keys = Gdk.Key;
using Pango;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Windows
{	
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	/// <summary>
	/// Dialog window for select Import items.
	/// </summary>
	public class ImportItemsWindow : BaseModalDialog
	{
		/// <summary>
		/// Store column indexes. The AppendValues and SetValues calls below pass their values in
		/// exactly this order, so a new column has to be added here and to both calls.
		/// </summary>
		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_ENTRYTYPE = 1;
		private const int MODEL_COLUMN_HOST = 2;
		private const int MODEL_COLUMN_FOLDER = 3;
		private const int MODEL_COLUMN_EXISTINGSESSIONS = 4;
		private const int MODEL_COLUMN_SOURCE = 5;
		private const int MODEL_COLUMN_SELECTED = 6;
		private const int MODEL_COLUMN_IMPORTITEM = 7;

		/// <summary>
		/// Tree view column indexes are one higher than the matching store indexes because tree
		/// column 0 holds the selection check box.
		/// </summary>
		private const int TREE_COLUMN_SELECTED = 0;
		private const int TREE_COLUMN_NAME = 1;
		private const int TREE_COLUMN_ENTRYTYPE = 2;
		private const int TREE_COLUMN_HOST = 3;
		private const int TREE_COLUMN_FOLDER = 4;
		private const int TREE_COLUMN_EXISTINGSESSIONS = 5;
		private const int TREE_COLUMN_SOURCE = 6;

		#region Fields
		[Builder.Object] private readonly TreeView treeImports;
		[Builder.Object] private readonly ListStore storeImports;
		[Builder.Object] private readonly Button butSelectAll;
		[Builder.Object] private readonly CheckButton chkChangeID;
		#endregion
	
		#region Constructors
		/// <summary>
		/// Creates a new dialog window instance.
		/// </summary>
		public ImportItemsWindow() : this(BuilderHelper.CreateBuilder()) { }

		private ImportItemsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			treeImports.Columns[TREE_COLUMN_NAME].Title = UIResources.gbName;
			treeImports.Columns[TREE_COLUMN_ENTRYTYPE].Title = UIResources.gbEntryType;
			treeImports.Columns[TREE_COLUMN_HOST].Title = UIResources.gbHost;
			treeImports.Columns[TREE_COLUMN_FOLDER].Title = UIResources.gbFolder;
			treeImports.Columns[TREE_COLUMN_EXISTINGSESSIONS].Title = UIResources.gbExistingSessions;
			treeImports.Columns[TREE_COLUMN_SOURCE].Title = UIResources.gbSource;

			// Set all columns to be Ellipsized and have a default width
			treeImports.Columns.Skip(1).ForEach(column => column.Cells.ForEach(cell =>
			{
				// Only text renderers are changed. The Skip(1) above leaves out tree column 0, the
				// check box column, so only the text columns get a 30-character width and an end
				// ellipsis.
				if (cell is CellRendererText textCell)
				{
					textCell.WidthChars = 30;
					textCell.Ellipsize = EllipsizeMode.End;
				}
			}));
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets import items list
		/// </summary>
		public ImportItem[] SelectedImportItems
		{
			get
			{
				// Rows are visited in store order, which is the sorted order LoadItems gave them.
				// Returning false from the callback keeps the walk going over every row.
				List<ImportItem> items = new List<ImportItem>();
				storeImports.Foreach((model, path, iter) =>
				{
					if ((bool)model.GetValue(iter, MODEL_COLUMN_SELECTED))
					{
						items.Add((ImportItem) model.GetValue(iter, MODEL_COLUMN_IMPORTITEM));
					}
					return false;
				});
				return items.ToArray();
			}
		}
		#endregion

		public bool ChangeID => chkChangeID.Active;

		#region Methods
		/// <summary>
		/// Load import items to list
		/// </summary>
		public void LoadItems(ImportItem[] items)
		{
			// Sorts by Group, then by Name within equal groups, both by ordinal character codes
			// and in the caller's own array. For example, name "db" precedes "web" in the same
			// group, and group "Zeta" precedes "alpha" because upper-case codes are lower.
			Array.Sort(items, (item1, item2) => { return item1.Group == item2.Group ? string.CompareOrdinal(item1.Name, item2.Name) : string.CompareOrdinal(item1.Group, item2.Group); });

			foreach (ImportItem importItem in items)
			{
				// Only items carrying a Connection are shown. Other items are skipped, so
				// SelectedImportItems can never return them.
				if (!(importItem.Tag is Connection connection))
					continue;

				if (!ApplicationManager.Descriptor.IsValidConnectionType(connection.ConnectionType))
					continue;

				// The match result is stored on the item and also shown in the existing-sessions
				// column, which OnSelectNew tests for blank text.
				importItem.ExistList = ImportExportService.ExistList(connection.Host, connection.Host);

				// Values follow MODEL_COLUMN order. The true makes every loaded row start ticked.
				storeImports.AppendValues(importItem.Name, connection.ConnectionTypeName, importItem.Host, connection.Group, importItem.ExistList, connection.ImportSource, true, importItem);
			}
		}
		#endregion

		private void OnEdit(object sender, EventArgs args)
		{
			// Acts on the highlighted row, not the ticked ones. When no row is highlighted, or its
			// item column holds no Connection, nothing happens.
			if (!treeImports.Selection.GetSelected(out ITreeModel model, out TreeIter iter)) return;
			if (!(model.GetValue(iter, MODEL_COLUMN_IMPORTITEM) is ImportItem importItem)) return;
			if (!(importItem.Tag is Connection connection)) return;

			var result = UIService.ShowConnectionEditor(new ConnectionEditorParameters { Connection = connection }) as ConnectionEditorResult;
			if (result == null) return;
			// A null result or an unedited result leaves the row untouched.
			if (!result.Edited) return;

			// The item's fields are read back from the same connection object that was handed to
			// the editor. Web connections show their data-entry URL as the host instead of Host.
			importItem.Group = connection.Group;
			importItem.Name = connection.Name;
			importItem.Host = connection.ConnectionType == ConnectionType.Web ? connection.DataEntry.Url : connection.Host;
			importItem.ExistList = ImportExportService.ExistList(connection.Host, connection.Host);
			importItem.Tag = connection;

			// Rewrites every column of the row but keeps its current tick state.
			storeImports.SetValues(iter, importItem.Name, connection.ConnectionTypeName, importItem.Host, 
				connection.Group, importItem.ExistList, connection.ImportSource, (bool)model.GetValue(iter, MODEL_COLUMN_SELECTED), importItem);
		}

		/// <summary>
		/// Shared handler: when the sender is butSelectAll every row is ticked, and any other
		/// sender clears every row.
		/// </summary>
		private void OnSelectAll(object sender, EventArgs args)
		{
			storeImports.Foreach((model, path, iter) =>
			{
				model.SetValue(iter, MODEL_COLUMN_SELECTED, sender == butSelectAll);
				return false;
			});
		}

		private void OnSelectNew(object sender, EventArgs args)
		{
			storeImports.Foreach((model, path, iter) =>
			{
				// Ticks rows whose existing-sessions text is null, empty or whitespace and clears
				// all the others, so rows that matched existing entries end up unticked.
				model.SetValue(iter, MODEL_COLUMN_SELECTED, string.IsNullOrWhiteSpace((string)model.GetValue(iter, MODEL_COLUMN_EXISTINGSESSIONS)));
				return false;
			});
		}

		private void OnSelectItem(object sender, ToggledArgs args)
		{
			// args.Path is the row path string from the toggled check box renderer. A path with no
			// matching row is ignored.
			if (!storeImports.GetIterFromString(out TreeIter iter, args.Path)) return;
			storeImports.SetValue(iter, MODEL_COLUMN_SELECTED, !(bool)storeImports.GetValue(iter, MODEL_COLUMN_SELECTED));
		}

	}
}
