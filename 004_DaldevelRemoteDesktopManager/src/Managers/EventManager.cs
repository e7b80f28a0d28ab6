/*
 * Runs the events configured on a connection at each stage of a remote session: initialization
 * prompt, before-connect, after-connect, before-disconnect and after-disconnect. Each public stage
 * method first checks the global option and policy switches; when events are disabled it logs this
 * and returns true, so callers carry on as if the events had succeeded. The shared Execute helper
 * runs one configured event according to its type. Before-connect can also wake the host and poll
 * its port before port knocking. After-connect schedules a typing macro through a timer subclass
 * that carries the connection to the elapsed handler.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class EventManager
	{

		public static bool ExecuteOnAfterConnect(Connection connection)
		{
			// The disabled check comes before the null check, so a null connection still returns
			// true when events are off.
			if (CannotExecuteCommands())
			{
				LogIgnoredSessionsEvents();
				return true;
			}

			if (connection == null)
				return false;

			// The after-connect event's result does not affect the return value, and the typing
			// macro is scheduled either way.
			Execute(connection.Events.GetAfterConnectEvent(), connection);

			if (connection.Events.AfterConnectionTypingMacroEnabled)
				ExecuteTypingMacro(connection);

			return true;
		}

		public static bool ExecuteOnAfterDisconnect(Connection connection)
		{
			if (CannotExecuteCommands())
			{
				LogIgnoredSessionsEvents();
				return true;
			}

			if (connection == null)
				return false;
	
			var info = connection.Events.GetAfterDisconnectEvent();
			// Check-in runs before the disconnect event executes. It uses the connection looked up
			// again by ID in the data source, not the instance passed in.
			ActionService.CheckInAutomaticallyOnClose(EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID));

			var result = Execute(info, connection);

			if(!ArrayUtils.IsNullOrEmpty(connection.Events.AfterDisconnectionPortKnocks))
			{
				// The knock interval is set in seconds and converted to milliseconds, so 2 becomes
				// 2000. Knocking runs after the event and does not change the returned result.
				PortKnockManager.Knock(new PortKnockInfo()
				{
					Host = connection.Host,
					Knocks = connection.Events.AfterDisconnectionPortKnocks,
					VerboseLevel = connection.Events.AfterDisconnectionPortKnockVerboseLevel,
					Interval = connection.Events.AfterDisconnectionPortKnockInterval * 1000,
					Protocol = connection.Events.AfterDisconnectionPortKnockProtocol,
				});

				UIService.ShowWaitingForPortKnock();
			}

			return result;
		}

		public static bool ExecuteOnBeforeConnect(Connection connection, OpenSessionComment prompt)
		{
			if (CannotExecuteCommands())
			{
				LogIgnoredSessionsEvents();
				return true;
			}

			if (connection == null)
				return false;

			// The before-connect event runs before any power-on step, so it has already run even
			// when wake-on-LAN or the port check later fails and false is returned.
			var result = Execute(connection.Events.GetBeforeConnectEvent(), connection, prompt);

			// Only WakeOnLanThenPortKnock has a case; every other mode goes straight to port
			// knocking.
			switch (connection.Events.BeforeConnectionPowerOnMode)
			{
				case BeforeConnectionPowerOnMode.WakeOnLanThenPortKnock:
					if (!PingManager.WakeUp(connection))
					{
						UIService.ShowErrorMessage(MsgResources.WakeOnLANFailedPleaseVerifyYourSettings);
						return false;
					}
					int port;

					// A HostPort below 1 counts as unset, so the default port for the connection
					// type is used instead.
					if (connection.HostPort < 1)
						port = ConnectionTypeManager.GetDefaultPort(connection);
					else
						port = connection.HostPort;

					// Port listening verification
					bool portScanResult = false;
					// The lambda writes the captured portScanResult, which is read after
					// ShowWaitProgress returns.
					UIService.ShowWaitProgress(String.Format(MsgResources.TryingToReachHostOnPortX, port), () =>
					{
						int i = 0;
						// Makes up to RetryCount + 1 attempts and stops at the first success. With
						// a retry count of 2, i runs 0, 1 and 2, giving at most three scans.
						while (portScanResult == false && i <= connection.Events.BeforeConnectionWOLRetryCount)
						{
							i++;
							portScanResult = PingManager.ExecutePortScan(connection.Host, port, connection.Events.BeforeConnectionWOLPortScanTimeout);
						}
					});

					if (portScanResult == false)
					{
						UIService.ShowErrorMessage(String.Format(MsgResources.TheHostIsUnreachableOnPortX, port));
						return false;
					}
					break;
			}

			if (!ArrayUtils.IsNullOrEmpty(connection.Events.BeforeConnectionPortKnocks))
			{
				PortKnockManager.Knock(new PortKnockInfo()
				{
					Host = connection.Host,
					Knocks = connection.Events.BeforeConnectionPortKnocks,
					VerboseLevel = connection.Events.BeforeConnectionPortKnockVerboseLevel,
					Interval = connection.Events.BeforeConnectionPortKnockInterval * 1000,
					Protocol = connection.Events.BeforeConnectionPortKnockProtocol,
				});

				UIService.ShowWaitingForPortKnock();
			}

			return result;
		}

		public static bool ExecuteOnBeforeDisconnect(Connection connection)
		{
			if (CannotExecuteCommands())
			{
				LogIgnoredSessionsEvents();
				return true;
			}

			if (connection == null)
				return false;

			return Execute(connection.Events.GetBeforeDisconnectEvent(), connection);
		}

		public static bool ExecuteOnConnectionInit(Connection connection)
		{
			if (CannotExecuteCommands())
			{
				LogIgnoredSessionsEvents();
				return true;
			}

			if (connection == null)
				return false;

			// A late prompt setting makes initialization succeed without showing the prompt here.
			if (connection.Events.BeforeConnectionPromptMessageLate == true)
				return true;

			return PromptBeforeConnectionMessage(connection);
		}

		public static void ExecuteTypingMacro(Connection connection)
		{
			// Nothing is scheduled when the selected mode has no source: empty macro text for
			// MacroScript, or an empty macro ID for MacroScriptFile.
			if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.MacroScript && string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacro))
				return;

			if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.MacroScriptFile && string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacroID))
				return;

			var timer = new MacroExecutionTimer(connection);
			timer.Elapsed += ExecuteTimer_Elapsed;
			// The delay is 500 ms plus the initial delay in seconds; an initial delay of 3 gives
			// 3500 ms.
			timer.Interval = 500 + (connection.Events.AfterConnectionTypingMacroInitialDelay * 1000);
			timer.Start();
		}

		public static bool PromptBeforeConnectionMessage(Connection connection)
		{
			if (connection == null)
				return false;

			var events = connection.Events;

			// A message with no pass code is just shown, and the connection continues.
			if (!string.IsNullOrEmpty(events.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(events.BeforeConnectionPassCode))
			{
				UIService.ShowMessage(events.BeforeConnectionPromptMessage);
				return true;
			}
			if (string.IsNullOrEmpty(events.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(events.BeforeConnectionPassCode))
				return true;

			// A pass code is set at this point, so the UI prompt's answer decides whether the
			// connection goes ahead.
			return UIService.PromptBeforeConnectionMessage(events);

		}
		#region Private methods

		/// <summary>
		/// Carries its connection so that the one static elapsed handler knows which session's
		/// macro to run.
		/// </summary>
		class MacroExecutionTimer : System.Timers.Timer
		{
			readonly Connection connection;

			public MacroExecutionTimer(Connection connection)
				: base()
			{
				this.connection = connection;
			}

			public Connection Connection
			{
				get { return connection; }
			}
		}

		static bool CannotExecuteCommands()
		{
			// Either the user option or the enforced policy is enough to disable all session
			// events.
			return OptionManager.Options.DisableAllEvents || PolicyManager.Policy.ForceDisableAllSessionEvents;
		}

		static bool Execute(ConnectionEventInfo info, Connection connection, OpenSessionComment prompt = null)
		{
			// A missing event info returns false, while an Undefined type returns true, meaning
			// there is nothing to run.
			if (info == null)
				return false;

			switch (info.EventType)
			{
				case ConnectionEventType.Undefined:
					return true;
				case ConnectionEventType.ShellCommand:
					// The command's outcome is not inspected; the event counts as a success once
					// RunCommandLine returns.
					BusinessHelper.RunCommandLine(info.CommandLine, info.UseDefaultWorkingDirectory, workingDirectory: null, waitForExit: info.WaitForExit, timeout: info.Timeout, runAsAdmin: info.RunAsAdmin, runIn64Bits: info.RunIn64Bits, useShellExecute: true, pause: info.Pause, waitBeforeStart: info.WaitBeforeStart);
					return true;
				case ConnectionEventType.ScriptFile:
					// Same launch settings as a shell command, but the script file name is what
					// gets run.
					BusinessHelper.RunCommandLine(info.ScriptFileName, info.UseDefaultWorkingDirectory, workingDirectory: null, waitForExit: info.WaitForExit, timeout: info.Timeout, runAsAdmin: info.RunAsAdmin, runIn64Bits: info.RunIn64Bits, useShellExecute: true, pause: info.Pause, waitBeforeStart: info.WaitBeforeStart);
					return true;
				case ConnectionEventType.PromptMessage:
					if (!string.IsNullOrEmpty(info.PromptMessage))
					{
						UIService.ShowMessage(info.PromptMessage);
					}
					return true;
				case ConnectionEventType.MacroScript:
					// A macro connection that cannot be found is treated as nothing to do, whereas
					// a failed permission check returns false.
					var connectionToExecuteMacro = EngineCurrencyManager.DataSourceEngine.FindConnection(info.MacroScriptConnectionID);

					if (connectionToExecuteMacro == null)
						return true;

					var m = SecurityRoleManager.CanExecute(connectionToExecuteMacro);

					if (m != CanExecuteResult.Success)
					{
						return false;
					}
					ActionService.ExecuteMacroScript(connection, connectionToExecuteMacro, ExecuteMacroScriptMode.Normal);
					return true;

				case ConnectionEventType.CopyToClipboard:
					// Variables in the configured text are expanded before it is placed on the
					// clipboard.
					ClipboardManager.Copy(VariableManager.ExpandVariables(info.CopyToClipboard));
					return true;
			}
			// Event types without a case also count as success.
			return true;
		}

		static void ExecuteTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			var timer = sender as System.Timers.Timer;
			// Stopping the timer first makes the macro run once, because System.Timers.Timer
			// repeats by default.
			timer.Stop();

			var macroTimer = timer as MacroExecutionTimer;

			// Only a MacroExecutionTimer carries the connection needed to go on.
			if (macroTimer == null)
				return;

			switch (macroTimer.Connection.Events.AfterConnectionMode)
			{
				case AfterConnectionMacroMode.MacroScript:
					// The status balloon is shown unless the user has turned it off in options.
					if (OptionManager.Options.DisableExecuteTypingMacroBalloon == false)
					{
						var tip = string.Format(MsgResources.ExecutingMacroForX, macroTimer.Connection.NameFormatted);
						UserNotificationService.ShowStatusToolTip(ApplicationService.ApplicationName, tip, ImageResources.RibbonExecuteMacroLarge);
					}
					// Sends the inline macro text with the configured key and command delays, and
					// passes whether sending passwords by keystroke is allowed.
					SendKeyManager.Send(macroTimer.Connection.Events.AfterConnectionTypingMacro, macroTimer.Connection.Events.AfterConnectionTypingMacroDelayValue, macroTimer.Connection.Events.AfterConnectionTypingMacroCommandDelayValue,
						macroTimer.Connection, SecurityManager.AllowSendKeyPassword);
					break;
				case AfterConnectionMacroMode.MacroScriptFile:
					// File mode looks up the macro's own connection by its ID and runs it against
					// the session's connection.
					ActionService.ExecuteTypingMacro(EngineCurrencyManager.DataSourceEngine.FindConnection(macroTimer.Connection.Events.AfterConnectionTypingMacroID), ExecuteMacroScriptMode.Normal, macroTimer.Connection);
					break;
			}
		}

		static void LogIgnoredSessionsEvents()
		{
			// Only a debug entry records that events were skipped; nothing is shown to the user.
			LogManager.LogDebug("Ignored session's events");
		}

		#endregion
	}
}
