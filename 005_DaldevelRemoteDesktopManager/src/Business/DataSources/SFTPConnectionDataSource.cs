/*
 * Stores a list of connections as one XML file on an SFTP server and reads, saves and deletes
 * entries by downloading and re-uploading that whole file. Initialize builds the SftpClient from
 * FtpConnection and blocks until the client reports a connection or a minute passes. Each transfer
 * returns a handle that WaitUntilActionCompleted polls until OnCompleted, driven by the client's
 * Completed event, attaches a result to it. The isConnected flag, kept by the Connected and
 * Disconnected handlers, decides whether listings are attempted and how the remote path is formed.
 */
using Core;
using Core.Graphics;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	[Serializable]
	public class SFTPConnectionDataSource : BaseXmlConnectionDataSource
	{
		/// <summary>
		/// Pairs a client transfer handle with the result that OnCompleted fills in later; a null
		/// Result means the transfer is still pending or never reported back.
		/// </summary>
		private class SFTPAction
		{
			public IntPtr Id { get; private set; }
			public SftpResult Result { get; set; }

			public SFTPAction(IntPtr action)
			{
				this.Id = action;
			}
		}
		/// <summary>
		/// Pending transfers awaited by WaitUntilActionCompleted and matched by handle in
		/// OnCompleted.
		/// </summary>
		private readonly List<SFTPAction> currentActions = new List<SFTPAction>();
		private readonly object currentActionsLock = new object();
		private InterruptibleResetEvent resetEvent;
		private SftpClient client;
		/// <summary>
		/// Last list read by GetConnections; Save and Delete refresh it from the server before
		/// editing.
		/// </summary>
		private Connection[] connections = null;
		private bool isConnected = false;
		/// <summary>
		/// Path of a key file written by SetPrivateKey, kept so DeleteTempKeyFile can remove it
		/// after connecting.
		/// </summary>
		private string tempKeyPath;

		public SFTPConnectionDataSource() : base()
		{
			// SFTP starts with the standard SSH port 22 until the user sets another.
			this.FtpConnection = new FtpConnection { Port = 22 };
		}

		public override DataSourceCategory DataSourceCategory => DataSourceCategory.File;
		public override DataSourceType DataSourceType => DataSourceType.SFtp;
		public override DataSourceUsage DataSourceUsage => DataSourceUsage.ReadWrite;
		public string Filename { get; set; }
		public FtpConnection FtpConnection { get; set; }
		public override IImage DashboardImageLarge => ImageResources.DashboardSFtpLarge;
		public override IImage ImageLarge => ImageResources.DataSourceFtpLarge;
		public override IImage ImageSmall => ImageResources.DataSourceFtpSmall;
		public override bool IsDeprecated => true;
		public bool LogEnabled { get; set; }
		public string LogPath { get; set; }
		public override bool SupportMasterKey => true;
		public override string SvgName => SvgNames.SFtp;
		public override string TypeName => BusinessResources.DataSourceType_SFTP;
		public int Verbose { get; set; }
		/// <summary>
		/// Remote folder of Filename with backslashes turned into forward slashes; once connected
		/// it gets a leading and a trailing slash, so "data\conn.xml" gives "/data/", and callers
		/// append the file name to get "/data/conn.xml".
		/// </summary>
		private string GetFileDirectory
		{
			get
			{
				var baseDirectory = Path.GetDirectoryName(this.Filename).NullToEmpty().Trim('/', '\\').Replace('\\', '/');

				if (!this.isConnected)
				{
					return baseDirectory;
				}

				return StringUtils.EnsureTraillingSlash(StringUtils.EnsureLeadingSlash(baseDirectory)).Replace("\\", "/");
			}
		}

		/// <summary>
		/// Copies settings from this instance into the argument, not the other way round; a data
		/// source of another type only receives the base settings.
		/// </summary>
		public override void Assign(BaseConnectionDataSource dataSource)
		{
			base.Assign(dataSource);
			if (!(dataSource is SFTPConnectionDataSource sftpDataSource))
			{
				return;
			}
			sftpDataSource.Filename = this.Filename;
			sftpDataSource.LogEnabled = this.LogEnabled;
			sftpDataSource.LogPath = this.LogPath;
			sftpDataSource.Verbose = this.Verbose;
			sftpDataSource.FtpConnection = this.FtpConnection.Clone();
		}

		/// <summary>
		/// Returns Success at once when already connected. OnConnected, subscribed in
		/// InitializeClient before the temporary handler, sets isConnected before the handler
		/// releases the wait. If neither event arrives within 60 seconds, or the client disconnects
		/// instead, ServerConnectionFailed is returned regardless of what Connect reported. Any
		/// exception becomes GeneralError.
		/// </summary>
		private CompletionCode Connect()
		{
			try
			{
				if (this.isConnected)
				{
					return CompletionCode.Success;
				}

				this.resetEvent = new InterruptibleResetEvent();

				var handler = new EventHandler((sender, e) =>
				{
					this.resetEvent.Set();
				});

				this.client.Connected += handler;
				this.client.Disconnected += handler;

				var result = this.client.Connect();

				using (var message = new WaitProgressHandler(string.Format(MsgResources.ConnectingToX, Managers.ConnectionManager.DataSource.Name)))
				{
					// Credential and host key prompts raised during this wait run through
					// resetEvent, so the wait does not need to end before the user answers them.
					this.resetEvent.WaitOne(60_000);
				}

				// The temporary handler is removed so later disconnects do not signal a reset
				// event that nobody is waiting on.
				this.client.Connected -= handler;
				this.client.Disconnected -= handler;

				if (!this.isConnected)
				{
					return CompletionCode.ServerConnectionFailed;
				}

				return result;
			}
			catch
			{
				return CompletionCode.GeneralError;
			}
		}

		public override bool DeleteConnection(Connection connection)
		{
			// Reloads the list from the server first, so the upload starts from the current remote
			// content rather than a stale copy.
			this.connections = this.GetConnections();

			if (this.connections == null)
			{
				return false;
			}

			// Indexes of entries with a matching ID are collected first and removed afterwards,
			// because the list cannot be changed while the foreach runs over it.
			List<int> itemsToRemove = new List<int>();
			List<Connection> connectionsList = this.connections.ToList();

			foreach (var item in connectionsList)
			{
				int index = -1;
				if (connection.ID == item.ID)
				{
					index = connectionsList.IndexOf(item);
				}

				if (index != -1)
				{
					itemsToRemove.Add(index);
				}
			}

			foreach (var item in itemsToRemove)
			{
				connectionsList.RemoveAt(item);
			}

			var data = this.WriteXml(connectionsList.ToArray());

			if (string.IsNullOrEmpty(data))
			{
				return false;
			}

			// The whole remaining list is uploaded over the file; a failed or timed-out upload
			// returns false.
			var directory = this.GetFileDirectory + Path.GetFileName(this.Filename);
			var action = this.client.Upload(Encoding.UTF8.GetBytes(data), directory);
			var result = this.WaitUntilActionCompleted(action);
			return result?.Result != null && result.Result.Result == CompletionCode.Success;
		}

		public override Connection[] GetConnections()
		{
			// Null, unlike an empty array, signals that there is no live session or that the list
			// or download failed. Save and Delete return false on null.
			if (this.client == null || !this.isConnected)
			{
				return null;
			}

			var windowAction = this.client.List(this.GetFileDirectory);
			var action = this.WaitUntilActionCompleted(windowAction);

			if (action?.Result?.List == null)
			{
				return null;
			}

			// The listing of the folder is searched for the configured file name; a zero size or
			// blank name yields an empty array, which lets Save create the file on first use.
			var list = action.Result.List.FirstOrDefault(x => x.Name == Path.GetFileName(this.Filename));

			if (list.Size == 0 || string.IsNullOrWhiteSpace(list.Name))
			{
				return new Connection[0];
			}

			// The download buffer is sized from the listed file size, so the read covers exactly
			// the bytes the server reported.
			var data = new byte[list.Size];

			var directory = this.GetFileDirectory + Path.GetFileName(this.Filename);
			windowAction = this.client.Download(directory, data);
			var download = this.WaitUntilActionCompleted(windowAction);

			if (download?.Result == null || download.Result.Result != CompletionCode.Success)
			{
				return null;
			}

			// A buffer of only zero bytes is treated as an empty file rather than passed to the
			// XML reader.
			if (!data.Any() || data.All(x => x == 0))
			{
				return new Connection[0];
			}

			return this.connections = this.ReadXml(Encoding.UTF8.GetString(data));
		}

		private void LoadLibrary()
		{

		}

		/// <summary>
		/// Runs the passphrase dialog through resetEvent and returns null if the user cancels; with
		/// no reset event yet, no dialog appears and null is returned.
		/// </summary>
		private SecretString OnNeedKeyPassword(object sender)
		{
			SecretString secretString = null;

			this.resetEvent?.Interrupt(() =>
			{
				var pph = UIService.ShowPrivateKeyPassphrase();

				if (!pph.Canceled)
				{
					secretString = SecretStringUtils.FromString(pph.Passphrase);
				}
			});

			return secretString;
		}

		/// <summary>
		/// A blank password from the dialog is reported as null, the same as no answer.
		/// </summary>
		private SecretString OnNeedPassword(object sender)
		{
			SecretString secretString = null;

			this.resetEvent?.Interrupt(() =>
			{
				var password = UIService.ShowLoginPassword();

				if (!string.IsNullOrEmpty(password))
				{
					secretString = SecretStringUtils.FromString(password);
				}
			});

			return secretString;
		}

		private SecretString OnNeedProxyPassword(object sender)
		{
			SecretString secretString = null;

			this.resetEvent?.Interrupt(() =>
			{
				var password = UIService.ShowLoginPassword(UIResources.FrmProxyPassword_WizardTitle);

				if (!string.IsNullOrEmpty(password))
				{
					secretString = SecretStringUtils.FromString(password);
				}
			});

			return secretString;
		}

		/// <summary>
		/// Unlike OnNeedKeyPassword, the passphrase is returned even when the dialog was cancelled.
		/// </summary>
		private string PromptPrivateKeyPassphrase()
		{
			string passphrase = null;

			this.resetEvent?.Interrupt(() =>
			{
				var result = UIService.ShowPrivateKeyPassphrase();
				passphrase = result.Passphrase;
			});

			return passphrase;
		}

		/// <summary>
		/// Only the first call creates the client and connects; later calls return true without
		/// checking whether the session is still up. The temporary key file is removed after the
		/// connection attempt whether it succeeded or not.
		/// </summary>
		public override bool Initialize()
		{
			this.LoadLibrary();

			if (this.client == null)
			{
				this.InitializeClient();

				var code = this.Connect();
				this.DeleteTempKeyFile();
				if (code == CompletionCode.Success)
					return true;
				else
					return false;
			}

			return true;
		}

		public override bool? SaveConnection(Connection connection)
		{
			this.connections = this.GetConnections();

			if (this.connections == null)
			{
				return false;
			}

			var connectionsList = this.connections.ToList();

			// A null connection rewrites the current remote list unchanged.
			if (connection != null)
			{
				this.ManageConnections(connectionsList, connection);
			}

			var data = this.WriteXml(connectionsList.ToArray());

			if (string.IsNullOrEmpty(data))
			{
				return false;
			}

			var directory = this.GetFileDirectory + Path.GetFileName(this.Filename);
			var action = this.client.Upload(Encoding.UTF8.GetBytes(data), directory);
			var result = this.WaitUntilActionCompleted(action);

			return result?.Result != null && result.Result.Result == CompletionCode.Success;
		}

		/// <summary>
		/// With no FtpConnection the client stays null, so GetConnections returns null and Connect
		/// fails inside its try block. OnConnected and OnDisconnected are subscribed here, before
		/// Connect adds its own handlers, which fixes the order they run in.
		/// </summary>
		private void InitializeClient()
		{
			if (this.FtpConnection == null)
			{
				return;
			}

			this.client = new SftpClient();
			this.client.Completed += this.OnCompleted;
			this.client.Connected += this.OnConnected;
			this.client.Disconnected += this.OnDisconnected;
			this.client.SshServerAuthentication += this.OnSshServerAuthentication;
			this.client.NeedKeyPassword += this.OnNeedKeyPassword;
			this.client.NeedProxyPassword += this.OnNeedProxyPassword;
			this.client.NeedPassword += this.OnNeedPassword;

			if (this.LogEnabled)
			{
				this.client.VerboseLevel = (short)this.Verbose;
				this.client.Log += this.OnLog;
			}

			this.client.Host = this.FtpConnection.Host;
			this.client.Port = this.FtpConnection.Port;
			this.client.User = this.FtpConnection.UserName;

			if (!string.IsNullOrWhiteSpace(this.FtpConnection.Password))
			{
				this.client.Password = SecretStringUtils.FromString(this.FtpConnection.Password);
			}

			this.SetPrivateKey();

			if (!this.FtpConnection.UseProxy)
			{
				return;
			}

			this.client.ProxyHost = this.FtpConnection.ProxyUrl;
			this.client.ProxyPort = this.FtpConnection.ProxyPort;
			this.client.ProxyUser = this.FtpConnection.ProxyUserName;

			if (!string.IsNullOrWhiteSpace(this.FtpConnection.ProxyPassword))
			{
				this.client.ProxyPassword = SecretStringUtils.FromString(this.FtpConnection.ProxyPassword);
			}

			// For each listed proxy kind a port of 0 becomes 80; any other ProxyType leaves the
			// client's proxy type unset.
			switch (this.FtpConnection.ProxyType)
			{
				case FtpProxyType.Socks4:
					this.client.ProxyType = ProxyType.Socks4;
					this.client.ProxyPort = this.FtpConnection.ProxyPort != 0 ? this.FtpConnection.ProxyPort : 80;
					break;
				case FtpProxyType.Transparent:
					this.client.ProxyType = ProxyType.Transparent;
					this.client.ProxyPort = this.FtpConnection.ProxyPort != 0 ? this.FtpConnection.ProxyPort : 80;
					break;
				case FtpProxyType.Socks5:
					this.client.ProxyType = ProxyType.Socks5;
					this.client.ProxyPort = this.FtpConnection.ProxyPort != 0 ? this.FtpConnection.ProxyPort : 80;
					break;
				case FtpProxyType.Socks5WithResolving:
					this.client.ProxyType = ProxyType.Socks5WithResolving;
					this.client.ProxyPort = this.FtpConnection.ProxyPort != 0 ? this.FtpConnection.ProxyPort : 80;
					break;
			}
		}

		/// <summary>
		/// Removes any entry Equal to the connection, then for a template the last other template
		/// in the list, then the last entry with the same ID, and appends the connection at the
		/// end. Saving template T2 into [A, T1] removes T1 and gives [A, T2].
		/// </summary>
		private void ManageConnections(List<Connection> connectionsList, Connection connection)
		{
			int index = -1;
			int indexTemplate = -1;
			connectionsList.Remove(connection);

			if (connection.ConnectionType == ConnectionType.Template)
			{
				foreach (var item in connectionsList)
				{
					if (item.ConnectionType == ConnectionType.Template)
					{
						indexTemplate = connectionsList.IndexOf(item);
					}
				}
			}

			if (indexTemplate != -1)
			{
				connectionsList.RemoveAt(indexTemplate);
			}

			foreach (var item in connectionsList)
			{
				if (item.ID == connection.ID)
				{
					index = connectionsList.IndexOf(item);
				}
			}

			if (index != -1)
			{
				connectionsList.RemoveAt(index);
			}
			connectionsList.Add(connection);
		}

		/// <summary>
		/// Every finished transfer the client reports is matched by handle to pending actions,
		/// which ends their wait; non-success results are also logged without showing the user.
		/// </summary>
		private void OnCompleted(object sender, EventArgs e)
		{
			var results = this.client.CompletedTransfers;

			foreach (var result in results)
			{
				this.currentActions.Where(x => x.Id == result.Id).ForEach(x => x.Result = result);

				if (result.Result != CompletionCode.Success)
				{
					LogManager.LogSilentError("SFTP Error - " + result.Result.ToString(), true);
				}
			}
		}

		private void OnConnected(object sender, EventArgs e)
		{
			this.isConnected = true;
		}

		private void OnDisconnected(object sender, EventArgs eventArgs)
		{
			this.isConnected = false;
		}

		/// <summary>
		/// Lines are appended to LogPath with the current date and time in front; nothing is
		/// written when logging is off or no path is set.
		/// </summary>
		private void OnLog(object sender, LogType type, string message)
		{
			if (!this.LogEnabled || string.IsNullOrEmpty(this.LogPath))
			{
				return;
			}

			var msg = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "] " + message;
			LogManager.LogToFile(this.LogPath, msg);
		}

		/// <summary>
		/// Asks the user on the UI thread and blocks until answered. Yes maps to accepting once, No
		/// to accepting and remembering the server, and any other choice, including closing the
		/// dialog, to Cancel.
		/// </summary>
		private SshServerAuthenticationResponse OnSshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
		{
			var message = UIResources.lblItIsPossibleThatTheHostKeyHasBeenChanged + " " + UIResources.lblTheFingerprintSentByTheRemoteHostIs + " " + fingerprint;
			var response = SshServerAuthenticationResponse.Cancel;

			ThreadManager.Invoke(() =>
			{
				var result = UIManager.ShowYesNoCancelMessage(null, message, UIResources.butResume, UIResources.butResumeAndRememberServer, UIResources.butCancel);

				if (result == DialogResult.Yes)
				{
					response = SshServerAuthenticationResponse.AcceptOnce;
				}
				else if (result == DialogResult.No)
				{
					response = SshServerAuthenticationResponse.AcceptAlways;
				}
				else
				{
					response = SshServerAuthenticationResponse.Cancel;
				}
			}, false, false);

			return response;
		}

		/// <summary>
		/// A stored passphrase is replaced by the prompt's answer when prompting is configured. Key
		/// content held as text is written to a file with a GUID name in the temp folder, since the
		/// client takes a key path.
		/// </summary>
		private void SetPrivateKey()
		{
			var privateKey = this.FtpConnection.ToPrivateKey();

			if (privateKey == null || privateKey.PrivateKeyType == PrivateKeyType.None)
			{
				return;
			}

			string pph = privateKey.PrivateKeyPassPhrase;
			string path = privateKey.PrivateKeyFileName;

			if (this.FtpConnection.PrivateKeyPromptForPassPhrase)
			{
				pph = this.PromptPrivateKeyPassphrase();
			}

			if (privateKey.PrivateKeyType == PrivateKeyType.PrivateKeyContent)
			{
				var tmpPath = FileManager.TempDirectory + "\\" + Guid.NewGuid().ToString();
				this.tempKeyPath = tmpPath;
				System.IO.File.WriteAllText(tmpPath, privateKey.PrivateKeyData);
				this.client.SshKeyPath = tmpPath;
				this.client.SshKeyPassword = SecretStringUtils.FromString(pph);
			}
			else if (privateKey.PrivateKeyType == PrivateKeyType.PrivateKeyFile)
			{
				this.client.SshKeyPath = path;
				this.client.SshKeyPassword = SecretStringUtils.FromString(pph);
			}
		}

		/// <summary>
		/// Failures to delete are ignored and the path is cleared anyway, so a second call does
		/// nothing.
		/// </summary>
		private void DeleteTempKeyFile()
		{
			if (this.tempKeyPath == null)
			{
				return;
			}

			try
			{
				System.IO.File.Delete(this.tempKeyPath);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}

			this.tempKeyPath = null;
		}

		/// <summary>
		/// A zero handle means the client did not start the transfer and returns null. Otherwise it
		/// polls every 100 ms while i counts up by 100 to 10,000, so it waits about 10 seconds at
		/// most. On timeout the action is still returned, with a null Result, which callers treat
		/// as failure.
		/// </summary>
		private SFTPAction WaitUntilActionCompleted(IntPtr action)
		{
			if (action == IntPtr.Zero)
			{
				return null;
			}

			var tmp = new SFTPAction(action);

			lock (this.currentActionsLock)
			{
				this.currentActions.Add(tmp);
			}

			for (int i = 0; this.currentActions.Any(x => x.Id == action && x.Result == null) && i < 10_000; i += 100)
			{
				Task.Delay(100).Wait();
			}

			var result = this.currentActions.FirstOrDefault(x => x.Id == action);

			lock (this.currentActionsLock)
			{
				this.currentActions.Remove(result);
			}

			return result;
		}
	}
}
