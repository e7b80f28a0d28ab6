/*
 * Lists every data source in a tree whose rows each hold a data source object, and lets the user
 * add, duplicate, import, edit, delete and export them. Changes only touch the list store and set
 * modified, and DataSources reads the final rows back. Selecting a row sets CurrentDataSource,
 * which Edit, Delete and Duplicate act on, and swaps that data source's view into the right pane.
 * The startup combo writes ReOpenLastDatasource into the live options, so Cancel restores the
 * value captured at construction.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public class DataSourceOptionsWindow : BaseModalDialog
	{
		/// <summary>
		/// Combo store columns are (text, value). List rows are (type image, lock image, name, data
		/// source), so the name sits in column 2 and the object in column 3.
		/// </summary>
		private const int COMBO_COLUMN_NAME = 0;
		private const int COMBO_COLUMN_VALUE = 1;
		private const int TREE_COLUMN_NAME = 2;
		private const int TREE_COLUMN_DATASOURCE = 3;

		[Builder.Object] private readonly Image imgLockUnlock;
		[Builder.Object] private readonly TreeView dataSourceList;
		[Builder.Object] private readonly Paned splitView;
		[Builder.Object] private readonly ComboBox cbOnStartup;

		/// <summary>
		/// The startup option as it was when the dialog opened. OnCancel writes it back because
		/// OnStartUpChanged changes the live option.
		/// </summary>
		private readonly bool originalReOpenDataSource;
		private bool modified;

		public DataSourceOptionsWindow() : this(BuilderHelper.CreateBuilder())
		{
		}

		private DataSourceOptionsWindow(Builder builder) : base(builder.GetRawOwnedObject(nameof(DataSourceOptionsWindow)))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			ListStore model = dataSourceList.Model as ListStore;

			// Rows store the result of Clone() instead of the manager's own instance, and the row
			// matching the current data source starts selected.
			foreach (BaseConnectionDataSource dataSource in DataSourceManager.DataSources)
			{
				Pixbuf lockPixbuf = (Pixbuf) (string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonUnlockSmall : ImageResources.RibbonLockSmall);
				TreeIter iter = model?.AppendValues(dataSource.ImageLarge.ToPixbuf(), lockPixbuf, dataSource.Name, dataSource.Clone()) ?? TreeIter.Zero;

				if (dataSource == DataSourceManager.DataSource)
					dataSourceList.Selection.SelectIter(iter);
			}

			originalReOpenDataSource = OptionManager.Options.ReOpenLastDatasource;

			ListStore startupStore = cbOnStartup.Model as ListStore;
			EnumHelper.EachLocalizedValue<DataSourceStartUpType>((value, text) =>
			{
				TreeIter iter = startupStore?.AppendValues(text, value) ?? TreeIter.Zero;

				// Example: with ReOpenLastDatasource true, only OpenLast matches. With it false,
				// every other listed value matches and each SetActiveIter overrides the previous
				// one, so the last such value appended ends up active.
				if ((value == DataSourceStartUpType.OpenLast) == OptionManager.Options.ReOpenLastDatasource)
					cbOnStartup.SetActiveIter(iter);
			}, DataSourceStartUpType.RemoteDataSource);
		}

		public BaseConnectionDataSource CurrentDataSource { get; private set; }

		/// <summary>
		/// Walks the rows from first to last and returns their data source objects in list order.
		/// An empty model, or one that is not a ListStore, gives an empty array.
		/// </summary>
		public BaseConnectionDataSource[] DataSources
		{
			get
			{
				List<BaseConnectionDataSource> dataSources = new List<BaseConnectionDataSource>();

				ListStore model = dataSourceList.Model as ListStore;
				TreeIter iter = TreeIter.Zero;

				if (model?.GetIterFirst(out iter) == true)
				{
					do
					{
						dataSources.Add((BaseConnectionDataSource) model.GetValue(iter, TREE_COLUMN_DATASOURCE));
					} while (model.IterNext(ref iter));
				}

				return dataSources.ToArray();
			}
		}

		/// <summary>
		/// Runs the editor on dataSource. Only on Accept does it append the object itself (not a
		/// clone) as a row, select it and mark the dialog modified. Editions other than enterprise
		/// are stopped before the editor for enterprise-only types.
		/// </summary>
		private void AddDataSource(BaseConnectionDataSource dataSource)
		{
			if(!RegistrationManager.IsEnterpriseEdition && dataSource.IsEnterpriseDataSource )
			{
				UIService.ShowFeatureNotSupported(String.Format(MsgResources.XDataSourceIsOnlyAvailableInTheYEdition, dataSource.TypeName,RegistrationService.EnterpriseLabel));
				return;
			}

			if (dataSource.DefaultSettingsRequired)
				dataSource.SetDefaultSettings();

			using (DataSourceWindow window = new DataSourceWindow(dataSource))
			{
				int response = window.Run();
				window.Destroy();

				if (response != (int) ResponseType.Accept)
					return;

				ListStore model = dataSourceList.Model as ListStore;

				if (model == null)
					return;

				Pixbuf lockPixbuf = (Pixbuf) (string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonUnlockSmall : ImageResources.RibbonLockSmall);
				TreeIter iter = model.AppendValues(dataSource.ImageLarge.ToPixbuf(), lockPixbuf, dataSource.Name, dataSource);
				dataSourceList.Selection.SelectIter(iter);

				modified = true;
			}
		}

		private BaseConnectionDataSource GetSelectedDataSource()
		{
			if (dataSourceList.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
				return (BaseConnectionDataSource) model.GetValue(iter, TREE_COLUMN_DATASOURCE);

			return null;
		}

		private void OnAdd(object sender, EventArgs args)
		{
			AddDataSourceWindow window = new AddDataSourceWindow();

			if (window.Run() != (int) ResponseType.Accept)
			{
				window.Destroy();
				return;
			}

			// The chosen entry is cloned and given a fresh Guid before the add window is
			// destroyed. AddDataSource then decides whether it is kept.
			BaseConnectionDataSource newDataSource = window.SelectedDataSource.Clone();
			newDataSource.ID = Guid.NewGuid();

			window.Destroy();

			AddDataSource(newDataSource);
		}

		private void OnCancel(object sender, EventArgs args)
		{
			if (modified)
			{
				System.Windows.Forms.DialogResult result = UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouWantToExitAndLooseYourChanges);

				if (result == System.Windows.Forms.DialogResult.No)
				{
					return;
				}
			}
			
			modified = false;

			// The combo may have changed the live option, so the value from construction is
			// restored before responding Cancel.
			OptionManager.Options.ReOpenLastDatasource = this.originalReOpenDataSource;
			Respond(ResponseType.Cancel);
			Destroy();
		}

		private void OnDelete(object sender, EventArgs args)
		{
			// With one row or none, nothing is removed, so this handler never empties the list.
			if (dataSourceList.Model.IterNChildren() <= 1)
				return;

			System.Windows.Forms.DialogResult result = UIManager.ShowYesNoQuestionMessage(String.Format(MsgResources.DoYouReallyWantToDeleteTheDataSourceX, CurrentDataSource.Name));

			if (result != System.Windows.Forms.DialogResult.Yes)
				return;

			ListStore listStore = dataSourceList.Model as ListStore;

			if (listStore != null)
			{
				foreach (TreePath treePath in dataSourceList.Selection.GetSelectedRows())
				{
					if (treePath != null)
					{
						listStore.GetIter(out TreeIter treeIter, treePath);
						listStore.Remove(ref treeIter);
					}
				}

				this.modified = true;
			}
		}

		private void OnDuplicate(object sender, EventArgs args)
		{
			if (CurrentDataSource == null)
				return;

			// Data sources other than the Dropbox type that have a two-factor mode configured must
			// pass ValidateDataSourceMode before being copied. A failed check returns without a
			// message.
			if (CurrentDataSource.DataSourceType != DataSourceType.Dropbox &&
			    CurrentDataSource.TwoFactorInfo != null &&
			    CurrentDataSource.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
			    !TwoFactorService.ValidateDataSourceMode(CurrentDataSource.TwoFactorInfo, CurrentDataSource))
			{
				return;
			}

			BaseConnectionDataSource dataSource = CurrentDataSource.Clone();
			dataSource.ID = Guid.NewGuid();
			// Example: a data source named Main becomes Main followed by " - " and the localized
			// copy label.
			dataSource.Name = $"{dataSource.Name} - {UIResources.mnuCopy}";
			dataSource.IsDefault = false;
			// The copy is not marked as default, and its credential and connection caches are
			// reset before the editor opens on it.
			dataSource.ResetCredentialCache();
			dataSource.ResetConnectionCache();

			AddDataSource(dataSource);
		}

		private void OnEdit(object sender, EventArgs args)
		{
			if (CurrentDataSource.DataSourceType != DataSourceType.Dropbox &&
			    CurrentDataSource.TwoFactorInfo != null &&
			    CurrentDataSource.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
			    !TwoFactorService.ValidateDataSourceMode(CurrentDataSource.TwoFactorInfo, CurrentDataSource))
			{
				return;
			}

			if (!dataSourceList.Selection.GetSelected(out ITreeModel treeModel, out TreeIter treeIter))
				return;

			using (DataSourceWindow window = new DataSourceWindow(CurrentDataSource))
			{
				// A snapshot is taken before editing; on cancel it replaces the row's object and
				// becomes CurrentDataSource, dropping any changes the editor made to the old one.
				BaseConnectionDataSource newDataSource = CurrentDataSource.Clone();

				if (window.Run() != (int) ResponseType.Accept)
				{
					treeModel.SetValue(treeIter, TREE_COLUMN_DATASOURCE, newDataSource);
					OnSelectionChanged(this, EventArgs.Empty);
					window.Destroy();
					return;
				}

				window.Destroy();
			}

			// On Accept the edited object stays in the row. Its credential cache is reset, the
			// name column is refreshed from it, and OnSelectionChanged rebuilds the right-hand
			// view.
			CurrentDataSource.ResetCredentialCache();
			treeModel.SetValue(treeIter, TREE_COLUMN_NAME, CurrentDataSource.Name);
			treeModel.SetValue(treeIter, TREE_COLUMN_DATASOURCE, CurrentDataSource);

			OnSelectionChanged(this, EventArgs.Empty);

			modified = true;
		}

		private void OnExport(object sender, EventArgs args)
		{
			BaseConnectionDataSource dataSource = GetSelectedDataSource();

			if (dataSource == null)
				return;

			if (dataSource.DataSourceType != DataSourceType.Dropbox &&
			    dataSource.TwoFactorInfo != null &&
			    dataSource.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None &&
			    !TwoFactorService.ValidateDataSourceMode(dataSource.TwoFactorInfo, dataSource))
			{
				return;
			}

			// Example: a data source named Prod is offered as Prod.rdd, with "Datasource" passed
			// to ToNotNullOrEmpty for the name part.
			string fileName = $"{dataSource.Name.ToNotNullOrEmpty("Datasource")}.rdd";

			UIManager.ShowSavePanel(FilterConsts.RDD_FILTER, fileName,
									filePath =>
									{
										if (String.IsNullOrEmpty(filePath))
											return;

										// The callback acts only on a non-empty path, and it
										// exports a clone of the selected object.
										ImportExportService.ExportDataSource(filePath, dataSource.Clone());
									});
		}

		private void OnImport(object sender, EventArgs args)
		{
			UIManager.ShowOpenPanel(FilterConsts.RDD_FILTER, false,
									fileNames =>
									{
										if (fileNames.IsNullOrEmpty())
											return;

										string fileName = fileNames[0];

										if (String.IsNullOrEmpty(fileName))
											return;

										BaseConnectionDataSource[] dataSources = ImportExportManager.ImportDataSource(fileName);

										if (dataSources.IsNullOrEmpty())
											return;

										ListStore model = dataSourceList.Model as ListStore;

										foreach (BaseConnectionDataSource dataSource in dataSources)
										{
											// Each imported entry gets a new Guid and loses its
											// default flag before its row is added. Each new row
											// is selected in turn, so the last one imported ends
											// up selected.
											dataSource.ID = Guid.NewGuid();
											dataSource.IsDefault = false;

											Pixbuf lockPixbuf = (Pixbuf) (string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonUnlockSmall : ImageResources.RibbonLockSmall);
											TreeIter iter = model?.AppendValues(dataSource.ImageLarge.ToPixbuf(), lockPixbuf, dataSource.Name, dataSource.Clone()) ?? TreeIter.Zero;
											dataSourceList.Selection.SelectIter(iter);
										}

										modified = true;
									}, null);
		}

		private void OnLockUnlock(object sender, EventArgs args)
		{
		}

		private void OnOK(object sender, EventArgs args)
		{
			Respond(ResponseType.Accept);
			Hide();
		}

		private void OnSelectionChanged(object sender, EventArgs args)
		{
			// An empty selection returns early, so CurrentDataSource keeps the last selected
			// object.
			BaseConnectionDataSource dataSource = GetSelectedDataSource();

			if (dataSource == null)
				return;

			CurrentDataSource = dataSource;

			Widget view = DataSourceConnectionFactory.CreateView(dataSource, true);

			// The old view is removed before the new one is added. A null view leaves the right
			// pane empty and the lock image unchanged.
			if (splitView.Child2 != null)
				splitView.Remove(splitView.Child2);

			if (view == null)
				return;

			splitView.Add2(view);
			imgLockUnlock.Pixbuf = (Pixbuf) (string.IsNullOrEmpty(dataSource.LockUICode) ? ImageResources.RibbonLockSmall : ImageResources.RibbonUnlockSmall);
		}

		private void OnStartUpChanged(object sender, EventArgs args)
		{
			if (!cbOnStartup.GetActiveIter(out TreeIter treeIter))
				return;

			// Reads the enum from column 1 of the active entry. Only OpenLast sets
			// ReOpenLastDatasource to true; every other value clears it.
			DataSourceStartUpType startUpType = (DataSourceStartUpType) ((ListStore) cbOnStartup.Model).GetValue(treeIter, COMBO_COLUMN_VALUE);
			OptionManager.Options.ReOpenLastDatasource = startUpType == DataSourceStartUpType.OpenLast;
		}
	}
}
