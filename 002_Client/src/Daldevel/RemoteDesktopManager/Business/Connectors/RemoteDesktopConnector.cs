using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Client;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using ResponseType = Gtk.ResponseType;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	[ConnectorForConnectionTypeDescriptor(typeof(RDPConnectionTypeDescriptor), false)]
	public class RemoteDesktopConnector : BaseConnector
	{
		/// <summary>
		/// Null connection is ignored. Console forces the console flag, FullScreen sets the screen
		/// size, Tab clears the console flag; other modes change only what the base method changes.
		/// </summary>
		public override void ApplyOpenConnectionMode(Connection connection, OpenConnectionMode openConnectionMode)
		{
			if (connection == null)
			{
				return;
			}

			base.ApplyOpenConnectionMode(connection, openConnectionMode);

			switch (openConnectionMode)
			{
				case OpenConnectionMode.Console:
					connection.Console = true;
					break;
				case OpenConnectionMode.FullScreen:
					connection.ScreenSize = ScreenSize.FullScreen;
					break;
				case OpenConnectionMode.Tab:
					connection.Console = false;
					break;
			}
		}


		public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
		{
			// Null means the user cancelled the client selection.
			var process = CreateProcess(connection, out string appName, out string rdpFileName, openConnectionMode);
			if (process == null)
			{
				return null;
			}

			// A client named without a path is looked for under /usr/bin or /bin; a custom client's
			// full path is taken as it is.
			if (!CheckForApp(process.StartInfo.FileName))
			{
				return null;
			}

			// A cancelled prompt leaves the started client waiting for the password: it is stopped
			// and its temporary RDP file deleted. Its exit events are turned off first, so its exit
			// closes no other open session of the same entry.
			void StopClient()
			{
				process.EnableRaisingEvents = false;
				if (!process.HasExited)
				{
					process.Kill();
				}

				if (string.IsNullOrEmpty(connection.RDPFileName))
				{
					File.Delete(rdpFileName);
				}
			}

			try
			{
				process.Start();
				// Waits until the client is ready before its standard input is written.
				process.WaitForInputIdle();

				var password = connection.RDP.Password;

				//if connection option RDPDisableExternalSessionPasswordAutoFill is true always show the login window
				if (OptionManager.Options.RDPDisableExternalSessionPasswordAutoFill)
				{
					var externalCredentialsPomptWindow = new ExternalCredentialsPomptWindow(connection.RDP.UserName);
					try
					{
						if (externalCredentialsPomptWindow.Run() == (int)ResponseType.Cancel)
						{
							StopClient();
							return null;
						}

						password = externalCredentialsPomptWindow.Password;
					}
					finally
					{
						externalCredentialsPomptWindow.Destroy();
					}
				}
				else
				{
					// With an explicit or embedded RDP file the password is prompted for instead
					// of taken from the connection; an empty answer cancels, and the client is
					// stopped.
					if (!string.IsNullOrEmpty((connection.RDPFileName)) || !string.IsNullOrEmpty(connection.Data))
					{
						password = UIService.ShowLoginPassword(UIResources.mnuRemoteDesktop, ImageResources.RibbonRDPLarge);
						if (string.IsNullOrEmpty(password))
						{
							StopClient();
							return null;
						}
					}
				}

				// The password goes to the client via standard input, matching the /from-stdin
				// argument.
				process.StandardInput.WriteLine(password);


				// The temporary RDP file is deleted once the client has exited; only a file this
				// method created is deleted, never the user's own file.
				if (string.IsNullOrEmpty(connection.RDPFileName))
				{
					process.Exited += (sender, e) => File.Delete(rdpFileName);
				}

				return new ConnectionResult(ConnectionType.RemoteDesktop, connection, openConnectionMode, process);
			}
			catch (Exception ex)
			{
				LogManager.LogError(ex);
				UIManager.ShowErrorMessage(ex.Message);
				return null;
			}
		}



		/// <summary>
		/// This function will create a connection temporary text file base on the type of rdp connection.
		/// </summary>
		private static string CreateTempConnection(Connection connection, string name, OpenConnectionMode openConnectionMode)
		{
			// Embedded RDP data is used verbatim when present; otherwise the file content is
			// generated from the connection. The temp file is written as UTF-16.
			string filecontent = !string.IsNullOrEmpty(connection.Data) ? Encoding.UTF8.GetString(connection.EmbeddedData) : ImportExportService.WriteToRDP(connection, openConnectionMode);

			return CreateTempConnectionConfigurationFile(filecontent, name, ".rdp", Encoding.Unicode);
		}

		/// <summary>
		/// This function will create the Process object for this client process.
		/// </summary>
		private static Process CreateProcess(Connection connection, out string appName, out string rdpFileName, OpenConnectionMode openConnectionMode)
		{
			StringBuilder args = new StringBuilder();
			SelectExternalClientWindow<RDPType> formRdpSelectClient = new SelectExternalClientWindow<RDPType>(RDPType.None, connection, ImageResources.RibbonRDPLarge, RDPType.Remmina, RDPType.Custom);
			// The RDP file is created before the client dialog, so cancelling still leaves the
			// temporary file on disk.
			rdpFileName = string.IsNullOrEmpty(connection.RDPFileName) ? CreateTempConnection(connection, connection.Name, openConnectionMode) : FileUtils.GetFullPath(connection.RDPFileName);

		
			appName = "xfreerdp"; //rdp client default app


			if (formRdpSelectClient.Run() == (int)ResponseType.Cancel)
			{
				return null;
			}


			var startInfo = new ProcessStartInfo
			{
				UseShellExecute = false,
                RedirectStandardInput = true,
				RedirectStandardOutput = true,

			};

			// Every built-in choice opens the RDP file with the default xfreerdp; a custom client
			// gets its own command and arguments.
			if (!formRdpSelectClient.IsCustom)
			{
				startInfo.FileName = appName;

				args.Append(" \"" + rdpFileName + "\"");
				
				
				args.Append(" /from-stdin");

				startInfo.Arguments = args.ToString();
			}
			else
			{
				startInfo.FileName = formRdpSelectClient.CustomClient;
				// Variables in the custom arguments are expanded before the client starts.
				startInfo.Arguments = VariableManager.ExpandVariables(" " + formRdpSelectClient.CustomArguments);
			}

			formRdpSelectClient.Destroy();
			var process = new Process() { StartInfo = startInfo, EnableRaisingEvents = true };
			// When the client process exits the connection is closed in the application.
			process.Exited += (sender, e) => ActionManager.CloseConnection(connection);
			return process;
		}

		private bool CheckForApp(string clientName)
		{
			if (Path.IsPathRooted(clientName) ? File.Exists(clientName) : File.Exists("/usr/bin/" + clientName) || File.Exists("/bin/" + clientName))
			{
				return true;
			}

			return false;
		}
	}
}
