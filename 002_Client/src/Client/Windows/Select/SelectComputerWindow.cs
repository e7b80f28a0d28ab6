using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using GtkBuilder = Gtk.Builder;

using System.ComponentModel;

using Client.Helpers;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Windows.Select {
	public class SelectComputerWindow: BaseModalDialog {
		[GtkBuilder.Object] private readonly Button btnOk;
		[GtkBuilder.Object] private readonly Button btnRefresh;
		[GtkBuilder.Object] private readonly ComboBox cbSelectBy;
		[GtkBuilder.Object] private readonly TreeView tvHosts;

		/// <summary>
		/// Holds one row per discovered host, with columns Host, Address, IP and ExistingSessions
		/// in that order. PingResultCallback builds its rows in the same order, and AddHost uses
		/// this table to skip duplicate IPs.
		/// </summary>
		private readonly DataTable localHostsDataTable = new DataTable("Hosts");

		private readonly BackgroundWorker backgroundWorker = new BackgroundWorker {WorkerSupportsCancellation = true};

		/// <summary>
		/// Replaced on each discovery run. Ping callbacks signal it, and DiscoverHosts waits on it.
		/// </summary>
		private System.Threading.CountdownEvent countdown;

		private bool isRefreshing;

		/// <summary>
		/// The builder must be created before the base constructor runs, so this constructor chains
		/// to the private one that receives it.
		/// </summary>
		public SelectComputerWindow(): this(BuilderHelper.CreateBuilder()) { }

		private SelectComputerWindow(Gtk.Builder builder) : base(builder.GetRawOwnedObject("SelectComputerWindow")) {
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);

			this.localHostsDataTable.Columns.Add("Host");
			this.localHostsDataTable.Columns.Add("Address");
			this.localHostsDataTable.Columns.Add("IP");
			this.localHostsDataTable.Columns.Add("ExistingSessions");

			// Discovery starts as soon as the dialog is built, and it runs in the background while
			// LoadSettings fills the combo box and column titles.
			this.OnRefresh(this, new EventArgs());

			this.LoadSettings();
		}

		/// <summary>
		/// Returns the column named by the current select-by option from the DataRow in model
		/// column 4 of the selected row. An option value outside Address, Host and IP yields an
		/// empty string.
		/// </summary>
		public string SelectedHost {
			get {
				TreeIter iter;
				this.tvHosts.Selection.GetSelected(out iter);
				var row = (DataRow) this.tvHosts.Model.GetValue(iter, 4);
				switch (OptionService.SelectHostByOption) {
					case HostValue.Address:
						row.TryGetValue("Address", out var address);
						return (string) address;
					case HostValue.Host:
						row.TryGetValue("Host", out var host);
						return (string) host;
					case HostValue.IP:
						row.TryGetValue("IP", out var ip);
						return (string) ip;
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Write-only. It disables the refresh button while a scan runs, so the button cannot start
		/// a second RunWorkerAsync on a busy worker.
		/// </summary>
		private bool IsRefreshing {
			set {
				this.isRefreshing = value;
				this.btnRefresh.Sensitive = !value;
			}
		}

		private void AddHost(object[] row) {
			// Looks for a row that already holds this IP (row[2]). A host is added only when no
			// existing row matches, so repeated scans do not list the same address twice.
			var matchingRow = this.localHostsDataTable.Rows.Find(match => this.CompareRows(match, row[2] as string));
			if (this.localHostsDataTable.Rows.Count <= 0 || matchingRow == null) {
				this.localHostsDataTable.Rows.Add(row);
				// Fetches the DataRow just appended so that this same object can be stored in
				// model column 4, which SelectedHost reads back.
				var rd = this.localHostsDataTable.Rows.GetRange(this.localHostsDataTable.Rows.Count - 1, 1)[0];
				((ListStore) this.tvHosts.Model).AppendValues((string) row[0], (string) row[1], (string) row[2], (string) row[3], rd);
				Console.WriteLine("Added " + row[0] + " to the list");
			}
		}

		private bool CompareRows(DataRow left, string right) {
			return left.ContainsValue(right);
		}

		/// <summary>
		/// Runs on the BackgroundWorker thread. The pings are started without waiting for replies,
		/// so the scan of all 254 addresses overlaps instead of taking 254 timeouts in a row.
		/// </summary>
		private void DiscoverHosts(object sender, DoWorkEventArgs args) {
			int numberOfAddresses = 254;
			string ipFirstLine = "192.168.1.";
			// The count matches the loop, which runs i from 1 to 254, so each address contributes
			// exactly one expected signal.
			this.countdown = new CountdownEvent(numberOfAddresses);
			for (int i = 1; i < (numberOfAddresses + 1); i++) {
				try {
					string ip = ipFirstLine + i.ToString();
					var ipAddress = System.Net.IPAddress.Parse(ip);
					// Uses a 100 ms timeout and one attempt per address.
					this.ExecutePing(ipAddress, 100, 1);
				}
				catch (Exception e) {
					LogManager.LogSilentError(e);
				}
			}

			// Blocks until every ping callback has signalled, so RunWorkerCompleted (EndRefresh)
			// fires only after the whole scan is done.
			this.countdown.Wait();
		}

		/// <summary>
		/// Also called directly by OnOk and OnCancel with synthetic cancelled arguments. In that
		/// case it re-enables the refresh button and issues CancelAsync on the worker.
		/// </summary>
		private void EndRefresh(object sender, RunWorkerCompletedEventArgs args) {
			this.IsRefreshing = false;
			if (args.Cancelled) {
				this.backgroundWorker.CancelAsync();
			}
			LogManager.LogSilentError("\n\nPings done");
		}

		private void ExecutePing(IPAddress ipAddress, int pingTimeout, int pingCount) {
			try {
				var ipAddr = ipAddress;
				// The PingOptions give a TTL of 128, and false for dontFragment allows
				// fragmentation.
				PingOptions pingOptions = new PingOptions(128, false);
				// Each address gets its own Ping instance so that its SendAsync can run alongside
				// the others.
				Ping pingSender = new Ping();

				// A 32-byte zero-filled payload.
				var buffer = new byte[32];

				for (var pingTry = 0; pingTry < pingCount; pingTry++) {
					LogManager.LogSilentError("\n Pinging " + ipAddr);
					pingSender.PingCompleted += this.PingResultCallback;
					pingSender.SendAsync(ipAddr, pingTimeout, buffer, pingOptions);
				}
			}
			catch (Exception e) {
				LogManager.LogSilentError(e);
			}
		}

		private void LoadSettings() {
			// The predicate preselects the combo entry that equals the stored select-by option.
			EnumHelper.PopulateLocalized<HostValue>(this.cbSelectBy, value => value == OptionService.SelectHostByOption);
			this.tvHosts.Columns[0].Title = UIResources.gbHost;
			this.tvHosts.Columns[1].Title = UIResources.gbAddress;
			this.tvHosts.Columns[2].Title = UIResources.gbIP;
			this.tvHosts.Columns[3].Title = UIResources.gbExistingSessions;
		}

		private void OnButtonPressed(object sender, ButtonPressEventArgs args) {
			// A double-click only acts as OK when the pointer is over a row. Clicks on empty space
			// are ignored.
			if (args.Event.Type == Gdk.EventType.TwoButtonPress) {
				if (this.tvHosts.GetPathAtPos((int) args.Event.X, (int) args.Event.Y, out var tvPath)) {
					this.OnOk(sender, args);
				}
			}
		}

		private void OnCancel(object sender, EventArgs args) {
			this.EndRefresh(this, new RunWorkerCompletedEventArgs(null, null, true));
			this.Hide();
			this.Respond(ResponseType.Cancel);
		}

		private void OnOk(object sender, EventArgs args) {
			this.EndRefresh(this, new RunWorkerCompletedEventArgs(null, null, true));
			this.Hide();
			this.Respond(ResponseType.Accept);
		}

		private void OnRefresh(object sender, EventArgs args) {
			this.IsRefreshing = true;
			this.RefreshHosts();
		}

		private void OnRowActivated(object sender, RowActivatedArgs args) {
			// OK stays disabled until a row is selected.
			this.btnOk.Sensitive = this.tvHosts.Selection.CountSelectedRows() > 0;
		}

		private void OnSelectByChanged(object sender, EventArgs args) {
			if (this.cbSelectBy.GetActiveIter(out var iter)) {
				// Model column 1 of the combo holds the HostValue. Storing it changes what
				// SelectedHost returns from then on.
				OptionService.SelectHostByOption = (HostValue) this.cbSelectBy.Model.GetValue(iter, 1);
			}
		}
		private void PingResultCallback(object sender, PingCompletedEventArgs args) {
			try {
				// Signals before the reply and status checks so reply-less, timed-out and failed
				// pings count toward the 254 as well.
				this.countdown.Signal();
				// A reply-less completion has nothing to list.
				if (args.Reply == null) {
					return;
				}
				switch (args.Reply.Status) {
					case IPStatus.Success: {
						Console.WriteLine("Ping Successful for " + args.Reply.Address);
						// Reverse lookup runs on the ping callback thread; a host without a name
						// record is listed with an empty name.
						string hostName;
						try {
							hostName = Dns.GetHostEntry(args.Reply.Address).HostName;
						}
						catch (System.Net.Sockets.SocketException) {
							hostName = string.Empty;
						}
						// Fields follow the table's column order: Host, Address (empty), IP,
						// ExistingSessions (empty).
						var newRow = new object[] {hostName ?? string.Empty, string.Empty, args.Reply.Address.ToString(), string.Empty};
						// AddHost updates the tree view's ListStore, so it is handed to
						// ThreadManager.BeginInvoke instead of being called on the ping callback
						// thread.
						ThreadManager.BeginInvoke(() => this.AddHost(newRow), true);
						break;
					}
					case IPStatus.TimedOut:
						Console.WriteLine("Ping Timed out for " + args.Reply.Address);
						return;
					default:
						Console.WriteLine("Ping Failed for " + args.Reply.Address);
						break;
				}
			}
			catch (Exception e) {
				Console.WriteLine(e);
			}
		}

		private void RefreshHosts() {
			LogManager.LogSilentError("\n\nPing started");
			// Removing the handlers before adding them keeps exactly one subscription each,
			// however many times the user refreshes.
			this.backgroundWorker.DoWork -= this.DiscoverHosts;
			this.backgroundWorker.DoWork += this.DiscoverHosts;
			this.backgroundWorker.RunWorkerCompleted -= this.EndRefresh;
			this.backgroundWorker.RunWorkerCompleted += this.EndRefresh;
			this.backgroundWorker.RunWorkerAsync();
		}
	}
}
