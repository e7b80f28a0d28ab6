/*
 * Diagnoses SQLite storage, working either on a data source's offline cache or on the SQLite data
 * source itself, chosen by Cache. Analysis, integrity check with reindex, and vacuum run through
 * ThreadManager.Invoke and stream lines into the output view. Delete goes through ActionManager
 * and is offered only in cache mode. Cache and DataSource must be set before the dialog is shown,
 * since showing it starts a repair.
 */
using System;
using Client.Helpers;
using Client.Properties;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class DiagnoseSQLiteOfflineCacheWindow : BaseModalDialog
	{
		public bool Cache { get; set; }
		public BaseConnectionDataSource DataSource { get; set; }

		/// <summary>
		/// In cache mode the string comes from OfflineManager; otherwise it is null unless
		/// DataSource is a SQLiteConnectionDataSource.
		/// </summary>
		private string ConnectionString { get => this.Cache ? OfflineManager.ConnectionString(this.DataSource) : (this.DataSource as SQLiteConnectionDataSource)?.ConnectionString; }

		public DiagnoseSQLiteOfflineCacheWindow() : this(BuilderHelper.CreateBuilder())
		{

		}

		private DiagnoseSQLiteOfflineCacheWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}

		private void ReportStatus(string line)
		{
			this.txtOutput.Buffer.Text += line + Environment.NewLine;
		}

		private void OnAnalyse(object sender, EventArgs args)
		{
			ThreadManager.Invoke(() =>
			{
				SQLiteHelper.PerformCacheAnalysis(this.ConnectionString, this.Cache, (line) => this.ReportStatus(line), DataSource.Engine.SecurityProvider);
			});
		}
		
		private void OnClear(object sender, EventArgs args)
		{
			this.txtOutput.Buffer.Clear();
		}

		private void OnDelete(object sender, EventArgs args)
		{
			if (UIManager.ShowConfirmationMessage(String.Format(MsgResources.AreYouSureYouWantToDeleteTheCacheFile, this.DataSource.OfflineEngine.OfflineFileName)))
			{
				ActionManager.ClearOfflineCache(this.DataSource, (line) => this.ReportStatus(line));
			}
		}
		
		private void OnRepair(object sender, EventArgs args)
		{
			ThreadManager.Invoke(() =>
			{
				SQLiteHelper.IntegrityCheckAndReindex(this.ConnectionString, this.Cache, (line) => this.ReportStatus(line));
			});
		}

		private void OnVacuum(object sender, EventArgs args)
		{
			ThreadManager.Invoke(() =>
			{
				// Unlike analysis and repair, vacuum is not told whether it runs on the cache.
				SQLiteHelper.Vacuum(this.ConnectionString, (line) => this.ReportStatus(line));
			});
		}

		private void OnShown(object sender, EventArgs e)
		{
			this.lblHeader.Text = this.Cache ? UIResources.FrmDiagnoseSQLiteOfflineCache_WizardTitle : UIResources.FrmDiagnoseOfflineCache_WizardTitle_SQLite;
			this.butDelete.Visible = this.Cache;

			// Clicking the button runs OnRepair, so an integrity check starts as soon as the
			// dialog appears.
			this.butRepair.Click();
		}

#pragma warning disable 649
		[Builder.Object] private readonly TextView txtOutput;
		[Builder.Object] private readonly Button butRepair;
		[Builder.Object] private readonly Button butDelete;
		[Builder.Object] private readonly Label lblHeader;
#pragma warning restore 649
	}
}
