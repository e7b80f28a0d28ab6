/*
 * Starts an external program for VNC connections that are not embedded. Connect sends Java applet
 * entries to start their configuration file directly, either the configured file name or a .vnc
 * file written from the embedded configuration, and every other viewer type to vncviewer with the
 * host address. Both paths end in DoConnectToConfigFileName, which returns an ExternalApp result
 * holding the started process, or logs, shows an error and returns null when starting throws.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Reflection.Emit;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Client.Windows;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
	[ConnectorForConnectionTypeDescriptor(typeof(VNCConnectionTypeDescriptor), false)]
	public partial class VNCConnector : BaseConnector
	{
		private string filename = null;

		#region Connect




		public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
		{


			VNCType type = connection.VNC.VNCType;
			if (type == VNCType.JavaApplet)
			{
				// A null executable makes the helper pass the configuration file name itself to
				// Process.Start.
				return DoConnectToConfigFileName(connection, null, GetConfigurationFile(connection), openConnectionMode);
			}
			else
			{
				return DoConnect(connection, type, openConnectionMode);
			}
		}
		#endregion


		#region Check if app is present

		private bool ChecklForVNCApp(string clientName)
		{
			return true;
		}

		#endregion



		/// <summary>
		/// Every viewer type opens in the desktop's VNC viewer (vncviewer), given the host and
		/// port as host::port.
		/// </summary>
		private static ConnectionResult DoConnect(Connection connection, VNCType type, OpenConnectionMode openConnectionMode)
		{
			var host = ConnectionTypeManager.GetHost(connection, true);
			// A port of 0 or less leaves the bare host; for example host srv with port 5901 gives
			// srv::5901.
			var address = connection.VNC.Port > 0 ? host + "::" + connection.VNC.Port : host;
			return DoConnectToConfigFileName(connection, "vncviewer", address, openConnectionMode);
		}

		private static ConnectionResult DoConnectToConfigFileName(Connection connection, string executable, string configFileName, OpenConnectionMode openConnectionMode)
		{

			try
			{
				Process process;
				if (string.IsNullOrEmpty(executable))
				{
					process = Process.Start(configFileName);
				}
				else
				{
					process = Process.Start(executable, configFileName);
				}

				return new ConnectionResult(ConnectionType.ExternalApp, connection, openConnectionMode, process);

			}
			catch (Exception ex)
			{
				LogManager.LogInfo(ex.ToString());
				// The message is formatted with the executable, which is null on the Java applet
				// path and so shows an empty name.
				UIManager.ShowErrorMessage(string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToExecuteTheVNCApplicationX, executable));
				return null;
			}
		}

		private static string GetConfigurationFile(Connection connection)
		{
			if (!string.IsNullOrEmpty(connection.VNC.ConfigFileName))
			{
				return connection.VNC.ConfigFileName;
			}



			// Without a configured file, the embedded configuration is written as ASCII to a .vnc
			// file named after the connection.
			return CreateTempConnectionConfigurationFile(connection.VNC.EmbeddedConfiguration, connection.Name, ".vnc", Encoding.ASCII);


		}
	}
}
