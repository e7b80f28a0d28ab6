/*
 * Diagnoses a data source's offline cache: it runs a cache analysis, clears its text log, or,
 * after confirmation, deletes the cache file. Each operation streams its progress lines into a
 * text view. DataSource must be set before any button is used.
 */
using System;
using Client.Helpers;
using Client.Properties;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class DiagnoseMCDFOfflineCacheWindow : BaseModalDialog
	{
		public BaseConnectionDataSource DataSource { get; set; }

		public DiagnoseMCDFOfflineCacheWindow() : this(BuilderHelper.CreateBuilder())
		{

		}

		private DiagnoseMCDFOfflineCacheWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}

		private void ReportStatus(string line)
		{
			// Each reported line is appended with a newline, so output from several runs
			// accumulates until Clear.
			this.txtOutput.Buffer.Text += line + Environment.NewLine;
		}

		private void OnAnalyse(object sender, EventArgs args)
		{
			this.DataSource.OfflineEngine.PerformCacheAnalysis((line) => this.ReportStatus(line));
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

#pragma warning disable 649
		[Builder.Object] private readonly TextView txtOutput;
#pragma warning restore 649
	}
}
