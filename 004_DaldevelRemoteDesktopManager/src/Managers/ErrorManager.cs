/*
 * Decides how the application reacts to an exception that reaches it. HandleError runs an ordered
 * chain of checks and stops at the first that matches. Most checks use IsException, which looks
 * for a type and optional message substrings through InnerException chains and AggregateException
 * children. A matched case is logged, shown to the user, or passed to ProcessConnectionException
 * or ProcessSchemaException, and HandleError returns true. ProcessConnectionException chooses
 * between offline mode, a retry prompt and a failure dialog, and sets the
 * ConnectionManager.IsReady and UserCancelled flags. BuildErrorDetails and GetErrorReportContent
 * build the text of error reports.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using MySqlConnector;

#endregion

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

    /// <summary>
    /// Static class, so isHandlingError is one flag shared by every caller. IsException is declared
    /// as an extension, so exception.IsException&lt;T&gt;() also works.
    /// </summary>
    public static class ErrorManager
    {
        /// <summary>
        /// True while HandleError is running. A nested HandleError call, for example from an
        /// exception raised by a dialog shown while handling, sees it set and returns at once.
        /// </summary>
        private static bool isHandlingError = false;

        /// <summary>
        /// Runs before HandleError's main chain. Returns true when it has dealt with the exception,
        /// so HandleError stops there.
        /// </summary>
        private static bool HandleSpecialCases(Exception exception)
        {
            // Matched on the stack trace rather than the message, so any ArgumentException thrown
            // from the socket receive-timeout setter is treated as a network failure. StackTrace
            // can be null for an exception that was never thrown, and then counts as no match.
            if (IsException<ArgumentException>(exception) &&
                exception.StackTrace != null &&
                exception.StackTrace.Contains("Socket.set_ReceiveTimeout"))
            {
                LogManager.LogDebug(exception, false, true);
                // The wrapper keeps the original as InnerException, so later IsException checks
                // still find the ArgumentException. ProcessConnectionException's
                // plain-cancellation exit requires !IsException<TryGoOfflineException>, so this
                // marker makes it skip that exit.
                exception = new TryGoOfflineException(exception.Message, exception);
                ProcessConnectionException(DataSourceManager.DataSource, exception);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds and returns the first exception of type T in the tree, where IsException only
        /// reports whether one exists. The exception itself is tested first. For a non-aggregate,
        /// the search then recurses into InnerException. For an AggregateException, each child is
        /// searched depth-first in order. Returns null when exception is null or nothing matches.
        /// </summary>
        public static T AsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            if (exception == null)
            {
                return default(T);
            }
            
            var strongException = exception as T;
            // With no message filters, a type match alone is enough.
            if (strongException != null && messages.IsNullOrEmpty())
            {
                return strongException;
            }

            // Any one filter may match. Each is an ordinal, case-sensitive substring test, and
            // empty filters are skipped so they can never match everything. Example: filter
            // "Timeout expired" matches the message "Timeout expired. The timeout period elapsed".
            if (strongException != null && messages != null && messages.Any(message => !string.IsNullOrEmpty(message) && strongException.Message.Contains(message)))
            {
                return strongException;
            }

            // A type match whose message fails the filters does not end the search. The walk still
            // goes on into the inner exceptions.
            var aggregateException = exception as AggregateException;
            if (aggregateException == null)
            {
                // Recursion ends when InnerException is null, which the null check above turns
                // into null.
                return ErrorManager.AsException<T>(exception.InnerException, messages);
            }

            // Children are searched in order, and the first child subtree that yields a match
            // wins.
            foreach (Exception innerException in aggregateException.InnerExceptions)
            {
                var strongInnerException = ErrorManager.AsException<T>(innerException, messages);
                if (strongInnerException != null)
                {
                    return strongInnerException;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Builds a plain-text dump of the exception tree, nesting by recursion. extraMessage
        /// appears only at the top level, because the recursive calls never pass it. exception must
        /// not be null, since GetType and Message are read without a check.
        /// </summary>
        public static string BuildErrorDetails(Exception exception, string extraMessage = null)
        {
            string details = string.Empty;

            WebException webException = exception as WebException;
            // The Url line is added only when a response exists. A failure with no server
            // response, such as a DNS error, has no Url line.
            if (webException != null && webException.Response != null)
            {
                details = details + "Url: " + webException.Response.ResponseUri + "\r\n\r\n";
            }

            // Layout is "TypeName - Message", a blank line, then the stack trace, which is empty
            // for an exception that was never thrown.
            details = details + string.Format("{0} - {1}\r\n\r\n{2}", exception.GetType().Name, exception.Message, exception.StackTrace);

            if (!string.IsNullOrEmpty(extraMessage))
            {
                details = details + string.Format("\r\n\r\nExtra: {0}", extraMessage);
            }

            // For an AggregateException, InnerException is its first child. That child therefore
            // appears once under INNER and again under the first AGGREGATE heading below.
            if (exception.InnerException != null)
            {
                details = details + "\r\n\r\n------------------- INNER -----------------------\r\n\r\n" + BuildErrorDetails(exception.InnerException);
            }

            AggregateException aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    details = details + "\r\n\r\n------------------- AGGREGATE -----------------------\r\n\r\n" + BuildErrorDetails(innerException);
                }
            }

            return details;
        }

        /// <summary>
        /// Builds the body of an error report: environment and registration facts first, then the
        /// caller's content, then optional details and a diagnostic report. Reads
        /// ConnectionManager, OptionManager, RegistrationManager and other global services, so it
        /// reflects state at the time of the call.
        /// </summary>
        public static string GetErrorReportContent(string content, bool includeDiagnostic, string details = null)
        {
            string dataSource = string.Empty;
            string errorMessageInformation = string.Empty;

            if (ConnectionManager.DataSource != null)
            {
                dataSource = ConnectionManager.DataSource.DataSourceType.ToString();
                errorMessageInformation = ConnectionManager.DataSource.GetErrorMessageInformation();

                // A newline is added only when there is text, so an empty value leaves no blank
                // line.
                if (!string.IsNullOrEmpty(errorMessageInformation))
                {
                    errorMessageInformation += "\r\n";
                }
            }

            var registration = string.Empty;
            var registrationSerial = string.Empty;
            var registrationExpiration = string.Empty;
            // Outside the enterprise edition, all three registration strings stay empty and add
            // nothing to the report.
            if (RegistrationManager.IsEnterpriseEdition)
            {
                registration = string.Format("Registration name: {0}\r\n", OptionManager.Options.LocalLicenseToken.Name);
                var showSerial = RegistrationManager.Serial;
                // The real serial is shown only when the default registration is in use. Otherwise
                // it is masked.
                if (!OptionManager.Options.UseDefaultRegistration)
                {
                    showSerial = "[Hidden]";
                }
                registrationSerial = string.Format("Serial: {0}\r\n", showSerial);
                // The expiration line is added only when UpgradeExpiration has a value.
                if (RegistrationManager.UpgradeExpiration != null)
                {
                    registrationExpiration = string.Format("{0}\r\n", RegistrationManager.GetExpirationLabel());
                }
            }

            // The format indices are not in argument order. {9} is the open connection count, {10}
            // the terminal-services flag, {11} the content, and {12}–{14} are DPI, install path
            // and proxy. A new line needs the next free index. This is a verbatim string, so its
            // line breaks and leading indentation become part of the report.
            var contentString = string.Format(@"Data source type: {0}
                {1}{2}{3}{4}Culture: {5}
                OS: {6}
                {7} / {8}
                Dpi: {12}%
                Installation path: {13}
                In Terminal Services: {10}
                Proxy: {14}
                Opened connection: {9}

                {11}"
                , dataSource
                , errorMessageInformation
                , registration
                , registrationSerial
                , registrationExpiration
                , System.Windows.Forms.Application.CurrentCulture.Name
                , SystemService.OSInfo
                , ApplicationManager.RunningSinceText
                , ApplicationManager.MemoryUsageText
                , EmbeddedViewService.ConnectionCount
                , SystemUtils.IsRunningInTerminalServices.ToString().ToLower()
                , content
                , DpiManager.ScalePercent
                , FileManager.ApplicationDirectory
                , OptionManager.Options.DefaultProxy.ProxySettingType);
            
            // The DETAILS header goes right after the content, with no separator. It starts on a
            // new line only if the content ends with one.
            if(!string.IsNullOrEmpty(details))
            {
                contentString += "========== DETAILS ========== \r\n\r\n" + details;
            }

            // The diagnostic report is always appended last, after any details.
            if (includeDiagnostic)
            {
                contentString += "\r\n\r\n" + DiagnosticService.CreateDiagnosticReport();
            }

            return contentString;
        }

        /// <summary>
        /// Returns true when the exception has been handled or suppressed, and false when it
        /// matched no rule and its stack passes through application code. Order matters because the
        /// first match wins. For example, IsSqlConnectionTypeException and the numbered
        /// IsSQLException check both run before the general SqlException rule, so those cases get
        /// their own handling.
        /// </summary>
        public static bool HandleError(Exception exception)
        {
            // A nested call is reported as handled and the exception is dropped, with no logging.
            if (isHandlingError)
            {
                return true;
            }

            isHandlingError = true;

            try
            {
                if (HandleSpecialCases(exception))
                {
                    return true;
                }

                // ThreadAbortException is swallowed without any logging.
                if (IsException<System.Threading.ThreadAbortException>(exception))
                {
                    return true;
                }

                if (IsException<ObjectDisposedException>(exception))
                {
                    LogManager.LogDebug(exception, false, true);
                    return true;
                }

                // IsException<Exception> with a message matches an exception of any type in the
                // chain whose message contains the text.
                if (
                    IsException<FileNotFoundException>(exception, "Proxy") || 
                    IsException<Exception>(exception, "Current license or ESXi version prohibits execution of the requested operation.")
                )
                {
                    LogManager.LogDebug(exception, false, true);
                    // Shows the outer exception's message, even when the match was on an inner
                    // one.
                    UIService.ShowErrorMessage(exception.Message, false);
                    return true;
                }

                if (IsException<RDMSLoginException>(exception))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(exception.Message, false);
                    return true;
                }

                // Name-resolution and connect failures are wrapped and sent down the go-offline
                // path, the same way as in HandleSpecialCases.
                if (IsException<WebException>(exception,
                    "The remote name could not be resolved:", // Data Source not found
                    "Error: NameResolutionFailure", //Web Error
                    "Error: ConnectFailure (Network is unreachable)", // Web Error
                    "Unable to connect to the remote server",
                    "Unexpected exception") // Web Error
                    )
                {
                    LogManager.LogDebug(exception, false, true);
                    exception = new TryGoOfflineException(exception.Message, exception);
                    ProcessConnectionException(DataSourceManager.DataSource, exception);
                    return true;
                }

                // Failures loading System.Core, and any MissingMethodException, all produce the
                // framework-requirement message. Unlike most messages here, this call passes true.
                if (IsException<WebException>(exception, "'System.Core") ||
                    IsException<FileNotFoundException>(exception, "'System.Core") ||
                    IsException<MissingMethodException>(exception))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(string.Format(MsgResources.ApplicationRequiredDotNetFrameworkX, "4.7"), true);
                    return true;
                }

                if (IsException<InvalidOperationException>(exception, "Microsoft.Jet.OLEDB.4.0"))
                {
                    UIService.ShowErrorMessage(MsgResources.AccessIn32BitOnly, true);
                    return true;
                }

                // Dropped silently, with no log entry.
                if (IsException<InvalidComObjectException>(exception, "COM object that has been separated from its underlying RCW cannot be used"))
                {
                    return true;
                }

                // Invalid session or token errors are only debug-logged, and nothing is shown to
                // the user.
                if (IsException<SoapException>(exception, "Invalid session provided") || IsException<Exception>(exception, "Invalid token provided"))
                {
                    LogManager.LogDebug(exception, false, true);
                    return true;
                }

                //silent error
                if (IsException<Win32Exception>(exception,
                        "The operation was canceled by the user") || // En
                    IsException<Win32Exception>(exception, "De bewerking is geannuleerd door de gebruiker") || // Nl
                    IsException<Win32Exception>(exception, "L’opération a été annulée par l’utilisateur") || // Fr
                    IsException<Win32Exception>(exception, "A operação foi cancelada pelo usuário") || // Br
                    IsException<Win32Exception>(exception, "Operasjonen ble avbrutt av brukeren") || // No
                    IsException<Win32Exception>(exception, "El usuario ha cancelado la operación") || // Es
                    IsException<Win32Exception>(exception, "Der Vorgang wurde durch den Benutzer abgebrochen") // De
                    )
                {
                    // These are localized texts of one user-cancel message. A cancel message in a
                    // language not listed falls through to the later checks.
                    return true;
                }

                // Matched on English, German and French texts. A different system language reaches
                // the later rules instead.
                if (IsException<AccessViolationException>(exception, "Attempted to read or write protected memory") ||
                    IsException<AccessViolationException>(exception, "Es wurde versucht, im geschützten Speicher zu lesen oder zu schreiben.") ||
                    IsException<AccessViolationException>(exception, "Tentative de lecture ou d'écriture de mémoire protégée.")
                    )
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(exception);
                    return true;
                }

                // A failure loading SqlServerCe is dropped without any logging.
                if (IsException<FileNotFoundException>(exception, "'System.Data.SqlServerCe"))
                {
                    return true;
                }

                if (IsException<SEHException>(exception, "External component has thrown an exception"))
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(exception);
                    return true;
                }

                if (IsException<FileNotFoundException>(exception, "Microsoft.Web.Administration"))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(MsgResources.IISMustBeInstalledToAccessThisFeature, false);
                    return true;
                }

                // This runs before the numbered and general SqlException rules. It adds a message
                // pointing the user at database or VPN access.
                if (IsSqlConnectionTypeException(exception))
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(exception);
                    ErrorManager.ProcessConnectionException(DataSourceManager.DataSource, exception, MsgResources.UnableToAccessDatabaseCheckVPN);
                    return true;
                }

                // Any InvalidOperationException with this text was already taken by the
                // "Microsoft.Jet.OLEDB.4.0" rule above. This rule therefore only sees other
                // exception types with the message.
                if (IsException<Exception>(exception, "The 'Microsoft.Jet.OLEDB.4.0' provider is not registered on the local machine."))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(MsgResources.AccessOnlyIn32Bit, false);
                    return true;
                }

                // Not logged. ProcessConnectionException normally treats this as a plain
                // cancellation.
                if (IsException<UserCancelConnectionException>(exception))
                {
                    ProcessConnectionException(DataSourceManager.DataSource, exception);
                    return true;
                }

                if (IsException<FileNotFoundException>(exception, "System.Management.Automation"))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowRequiredInstall(MsgResources.PleaseInstallPowerShell, @"https://www.microsoft.com/en-us/download/confirmation.aspx?id=54616", ImageResources.SessionPowerShellLarge);
                    return true;
                }

                if (IsException<Exception>(exception, "Windows Platform FIPS"))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(MsgResources.FIPSMustBeEnabled, false);
                    return true;
                }

                if (IsException<FileNotFoundException>(exception, "Could not load file or assembly 'VMware.Vim"))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(MsgResources.PleaseInstallVMwareVSpherePowerCLI, false);
                    return true;
                }

                // Two forms of cast failure are both reported as an add-on installed twice. The
                // raw exception message is appended to the text shown.
                if (IsException<InvalidCastException>(exception, "cannot be cast to [B]")
                    || IsException<InvalidCastException>(exception, "Unable to cast object of type 'RemoteDesktopManager.AddOn.")
                )
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage("This add-on is installed twice. Please delete the file installed in the application folder to resolve the conflict:\r\n\r\n" + exception.Message, false);
                    return true;
                }

                if (IsException<COMException>(exception, "Illegal operation attempted on a registry key that has been marked for deletion"))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(MsgResources.UnableToCompleteOperationPendingRestart, false);
                    return true;
                }

                if (IsException<InvalidOperationException>(exception, "Process has exited"))
                {
                    LogManager.LogDebug(exception, false, true);
                    return true;
                }

                // SqlExceptions with these Number values get the schema dialog instead of
                // connection handling. This only works because this rule comes before the general
                // SqlException rule below.
                if (IsSQLException(exception, 208, 515, 547, 2627, 8152))
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(exception);
                    ProcessSchemaException(DataSourceManager.DataSource, exception);
                    return true;
                }
                
                // Any other SQL Server or MySQL exception, or an InvalidOperationException
                // mentioning a timeout, goes to connection handling.
                if (IsException<System.Data.SqlClient.SqlException>(exception) ||
                    IsException<MySqlException>(exception) ||
                    IsException<InvalidOperationException>(exception, "Timeout expired")
                    )
                {
                    ProcessConnectionException(DataSourceManager.DataSource, exception);
                    return true;
                }

                if (IsException<Exception>(exception, "AADSTS"))
                {
                    // Passes largeMode as true, which is forwarded to
                    // ShowUnableToConnectToDataSource.
                    ProcessConnectionException(DataSourceManager.DataSource, exception, null, true);
                    return true;
                }

                if (IsException<NoInternetException>(exception))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(MsgResources.NoInternetDetected, false);
                    return true;
                }

                if (IsException<UserSecurityConnectionException>(exception))
                {
                    LogManager.LogDebug(exception, false, true);
                    UIService.ShowErrorMessage(exception.Message, false);
                    return true;
                }

                // Last resort. If the exception's own stack trace mentions none of the application
                // names, it is logged silently and treated as handled. Only exceptions thrown
                // through application code return false.
                if (!StackContainsApplicationCode(exception))
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(exception);
                    return true;
                }

                return false;
            }
            finally
            {
                // Runs on every return path and on a throw, so a failure inside a rule cannot
                // leave later calls blocked.
                isHandlingError = false;
            }
        }
        

        /// <summary>
        /// Same search as AsException, but returns a bool. Example:
        /// IsException&lt;WebException&gt;(e, "Unable to connect") where e is a plain Exception
        /// wrapping a WebException("Unable to connect to the remote server"). The outer type fails,
        /// e is not an aggregate, so the search recurses into the inner exception, where type and
        /// substring both match, and the result is true.
        /// </summary>
        public static bool IsException<T>(this Exception exception, params string[] messages) where T : Exception
        {
            if (exception == null)
            {
                return false;
            }

            var strongException = exception as T;
            if (strongException != null && messages.IsNullOrEmpty())
            {
                return true;
            }

            if (strongException != null && messages != null && messages.Any(message => !string.IsNullOrEmpty(message) && strongException.Message.Contains(message)))
            {
                return true;
            }

            var aggregateException = exception as AggregateException;
            if (aggregateException == null)
            {
                // The chain ends when InnerException is null, which the null check above turns
                // into false.
                return IsException<T>(exception.InnerException, messages);
            }

            // Each aggregate child is searched in full. The first child subtree that matches gives
            // true.
            foreach (var innerException in aggregateException.InnerExceptions)
            {
                if (IsException<T>(innerException, messages))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recognizes SQL Server connection and transport failures from their message texts in
        /// English, French and German. It matches only SqlException instances somewhere in the
        /// exception tree.
        /// </summary>
        public static bool IsSqlConnectionTypeException(Exception exception)
        {
            return IsException<System.Data.SqlClient.SqlException>(exception, "A connection was successfully established with the server, but then an error occurred during the login process.") ||
                   IsException<System.Data.SqlClient.SqlException>(exception, "A network-related or instance-specific") ||
                   IsException<System.Data.SqlClient.SqlException>(exception, "A transport-level error has occurred") ||
                   IsException<System.Data.SqlClient.SqlException>(exception, "Une erreur liée au réseau ou spécifique à l'instance s'est produite") ||
                   IsException<System.Data.SqlClient.SqlException>(exception, "Fehler auf Übertragungsebene beim Empfang von Ergebnissen vom Server.") ||
                   IsException<System.Data.SqlClient.SqlException>(exception, "Netzwerkbezogener oder instanzspezifischer Fehler beim Herstellen einer Verbindung mit SQL Server.");
        }

        /// <summary>
        /// Tests SqlException.Number, the number of the first error in the collection, against the
        /// given codes. With no codes, any SqlException matches. It follows only the InnerException
        /// chain and never enumerates AggregateException children the way IsException does.
        /// </summary>
        public static bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            if (exception == null)
            {
                return false;
            }

            var strongException = exception as System.Data.SqlClient.SqlException;
            if (strongException != null && errorCodes.IsNullOrEmpty())
            {
                return true;
            }

            if (strongException != null && errorCodes != null && errorCodes.Any(c => strongException.Number == c))
            {
                return true;
            }

            return IsSQLException(exception.InnerException, errorCodes);
        }

        /// <summary>
        /// The work runs through ThreadManager.Invoke. The outcomes are checked in order:
        /// authentication user mismatch, disconnect with an optional retry, prompt suppressed, then
        /// offline-capable or offline-less handling. Some paths set flags on
        /// ConnectionManager.DataSource rather than the connectionDataSource argument.
        /// </summary>
        public static void ProcessConnectionException(BaseConnectionDataSource connectionDataSource, Exception e, string message = null, bool largeMode = false)
        {
            ThreadManager.Invoke(new Action(() =>
            {
                try
                {
                    var aadException = ErrorManager.AsException<AdalUserMismatchConnectionException>(e);
                    if (aadException != null)
                    {
                        // Marking the connection not ready and user-cancelled lets the mismatch
                        // message stand alone, with no connection-failure dialog.
                        ConnectionManager.IsReady = false;
                        ConnectionManager.DataSource.UserCancelled = true;
                        UIService.ShowErrorMessage(string.Format(MsgResources.ConnectionFailedDueToMismatchOfUsersDuringTheAuthenticationProcess, aadException.RequestedUser, aadException.ReturnedUser), false);
                        return;
                    }

                    if (IsException<DisconnectConnectionException>(e))
                    {
                        ConnectionManager.IsReady = false;
                        ConnectionManager.DataSource.UserCancelled = true;
                        // Only Retry triggers anything. It queues a refresh that first clears
                        // UserCancelled on DataSourceManager.DataSource.
                        if (UIService.ShowSchemaError(e) == DialogResult.Retry)
                        {
                            ThreadManager.Push(new Action(() =>
                            {
                                DataSourceManager.DataSource.UserCancelled = false;
                                ActionService.RefreshConnections(false, false, true);
                            }), 100);
                        }
                        return;
                    }

                    // Returns before any offline logic, but the finally block below still runs.
                    if (UIService.DisablePromptGoOffline)
                    {
                        return;
                    }

                    // Offline security is loaded for this data source before its OfflineEngine is
                    // read.
                    OfflineManager.LoadSecurity(connectionDataSource);
                    var offlineEngine = DataSourceManager.DataSource.OfflineEngine;
                    CustomSecurity offlineSecurity = null;
                    if (offlineEngine != null)
                    {
                        // If the engine has no user or security, a null string is passed to
                        // LoadObjectFromString.
                        offlineSecurity = SerializationManager.LoadObjectFromString<CustomSecurity>(offlineEngine.User?.UserSecurity?.CustomSecurity);
                    }

                    // The offline-capable branch runs when there is no offline security, or its
                    // mode is neither Always nor Backup, and OfflineModeAvailable also agrees.
                    // Otherwise the else branch shows the failure dialog without the offline
                    // option.
                    if ((offlineSecurity == null || (offlineSecurity.OfflineMode != OfflineMode.Always && offlineSecurity.OfflineMode != OfflineMode.Backup)) && OfflineManager.OfflineModeAvailable(connectionDataSource))
                    {
                        // A plain user cancellation exits without a dialog. It falls back to
                        // offline only if the data source was in the middle of going online.
                        if (IsException<UserCancelConnectionException>(e) && !IsException<TryGoOfflineException>(e))
                        {
                            if (connectionDataSource.IsGoingOnline)
                            {
                                OfflineManager.GoOffline(connectionDataSource, true);
                            }

                            ConnectionManager.DataSource.UserCancelled = true;
                            return;
                        }

                        var canGoOffline = ErrorManager.AsException<GoOfflineException>(e);
                        // Going offline automatically: a GoOfflineException anywhere in the tree,
                        // the data source's AutoGoOffline setting, or
                        // RepositoryManager.KeepOfflineMode. If the GoOfflineException has
                        // DisablePrompt set, the GoOffline call is skipped, but IsReady is still
                        // set to true.
                        if (canGoOffline != null || connectionDataSource.AutoGoOffline || RepositoryManager.KeepOfflineMode)
                        {
                            if (canGoOffline == null || !canGoOffline.DisablePrompt)
                            {
                                OfflineManager.GoOffline(connectionDataSource, true);
                            }
                            ConnectionManager.IsReady = true;
                            return;
                        }

                        // The main window is restored before the dialog. If the application is
                        // already offline by this point, no dialog is shown.
                        UIService.RestoreApplication(UIService.FrmMain, false);
                        if (OfflineManager.IsOffline)
                        {
                            return;
                        }

                        // OK makes readiness follow IsLogged. Yes switches to offline mode. Any
                        // other result leaves the flags as they are.
                        switch (UIService.ShowUnableToConnectToDataSource(connectionDataSource, e, message, true, largeMode))
                        {
                            case DialogResult.OK:
                                ConnectionManager.IsReady = connectionDataSource.IsLogged;
                                ConnectionManager.DataSource.UserCancelled = true;
                                break;
                            case DialogResult.Yes:
                                ConnectionManager.IsReady = true;
                                OfflineManager.GoOffline(connectionDataSource, true);
                                break;
                        }
                    }
                    else
                    {
                        // No offline mode in this branch. A plain cancellation only marks the data
                        // source; otherwise the failure dialog is shown and the connection is
                        // marked not ready.
                        if (IsException<UserCancelConnectionException>(e) && !IsException<TryGoOfflineException>(e))
                        {
                            connectionDataSource.UserCancelled = true;
                            return;
                        }

                        UIService.ShowUnableToConnectToDataSource(connectionDataSource, e, message, false, largeMode);
                        ConnectionManager.IsReady = false;
                        connectionDataSource.UserCancelled = true;
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns. The reset is queued with a
                    // delay argument of 100 rather than done at once, so UserCancelled stays set
                    // for the rest of this invocation. Only the argument's flag is cleared here,
                    // not ConnectionManager.DataSource's.
                    ThreadManager.Push(() =>
                    {
                        if (connectionDataSource != null)
                        {
                            connectionDataSource.UserCancelled = false;
                        }
                    }, 100);
                }
            }));
        }

        /// <summary>
        /// Shows the schema error dialog through ThreadManager.Invoke. Unlike the disconnect path
        /// in ProcessConnectionException, the dialog result is ignored and no flags change.
        /// </summary>
        public static void ProcessSchemaException(BaseConnectionDataSource connectionDataSource, Exception e)
        {
            ThreadManager.Invoke(new Action(() =>
              {
                  UIService.ShowSchemaError(e);
              }));
        }

        /// <summary>
        /// The test ignores case because the trace is lowered first. It inspects only this
        /// exception's own stack trace and not its inner exceptions. A null trace becomes empty and
        /// so gives false.
        /// </summary>
        public static bool StackContainsApplicationCode(Exception exception)
        {
            if(exception == null)
            {
                return false;
            }
            
            var stackLower = exception.StackTrace != null ? exception.StackTrace.ToLower() : string.Empty;

            return stackLower.Contains("daldevel") ||
                   stackLower.Contains("remotedesktopmanager") ||
                   stackLower.Contains("passwordvaultmanager");
        }
    }
}
