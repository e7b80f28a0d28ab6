/*
 * Wraps a lazily created RDMSWebClient for a server data source and sends nearly every public call
 * through one error-handling pipeline. A typical public method opens a profiling stopwatch. It
 * then passes a lambda that reads the WebClient property to ExecuteAction, or to the Data,
 * MultipleData or Result helpers that unwrap the returned entity. Each read of WebClient runs
 * DataSource.Login, up to three times, and then re-applies profiler and client-certificate
 * settings. ExecuteAction inspects results and exceptions and hands session loss, 401 responses
 * and unexpected failures to RetryAction, which logs the data source off and reruns the same
 * delegate once. Calls that must work before a session exists use ExecuteAnonymousAction instead,
 * which only runs PrepareLogin and uses the webClient field directly. State shared across calls is
 * the webClient field, the isLogged flag set by Login, and the cancel flag, which makes
 * ExecuteAction return default without contacting the server.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	#region using directives

	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Net;
	using System.Net.Http;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;
	using Daldevel.RemoteDesktopManager.Business.AzureAD;
	using Daldevel.RemoteDesktopManager.Business.Connections;
	using Daldevel.RemoteDesktopManager.Business.Entities;
	using Daldevel.RemoteDesktopManager.Business.Models;
	using Daldevel.RemoteDesktopManager.Business.Models.DPS;
	using Daldevel.RemoteDesktopManager.Business.Results;
	using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.Server.ApiWrapper;
	using Daldevel.Server.ApiWrapper.Models;
	using Daldevel.Server.ApiWrapper.Models.Gateway;
	using Daldevel.Server.ApiWrapper.Models.Pam.Dto;
	using Daldevel.Server.Models;
	using Daldevel.Server.Pam.Dto;
	using Daldevel.Utils;
	using Microsoft.IdentityModel.Clients.ActiveDirectory;
	using PasswordManagerAccess;

	#endregion

	/// <summary>
	/// Holds at most one RDMSWebClient at a time in the webClient field; it is created by
	/// PrepareLogin and dropped by ResetWebClient, and every request method reaches it either
	/// through the logging-in WebClient property or directly through the field.
	/// </summary>
	[SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
	public sealed class RDMSWebApiClient
	{
		/// <summary>
		/// Appended to DataSource.Server when PrepareLogin builds the client, so the client's base
		/// address is the server value followed by /api/.
		/// </summary>
		const string ApiRoute = "/api/";

		/// <summary>
		/// Prepended to method names for stopwatch labels, so LogOff is profiled as "DVLS - Api -
		/// LogOff".
		/// </summary>
		const string ProfilerLabelPrefix = "DVLS - Api - ";

		/// <summary>
		/// Read only when PrepareLogin constructs the client, so a change after the client exists
		/// takes effect only once ResetWebClient clears it and a new one is built.
		/// </summary>
		public int Timeout { get; set; } = 5;

		/// <summary>
		/// Backing store for the certificate mode; the property setter pushes every change straight
		/// to the current client.
		/// </summary>
		private ClientCertificateAuthentication clientCertificateAuthentication;
		/// <summary>
		/// Set by Login when the server accepts the credentials or asks for a password change or
		/// second factor, and cleared by LogOff and by a failed Login. ExecuteAction retries after
		/// InvalidSessionKey or "Not Found" only while this is true, and GetTodoData returns an
		/// empty array while it is false.
		/// </summary>
		private bool isLogged;
		/// <summary>
		/// Cancel flag used only while no webClient exists; once a client exists, UserCanceled
		/// reads and writes the client's own flag instead.
		/// </summary>
		private bool userCanceled;
		/// <summary>
		/// Re-entry guard for TouchProxy: it is false while TouchProxy is inside the WebClient
		/// property read.
		/// </summary>
		private bool canGetWebClient = true;

		/// <summary>
		/// Shared client instance; null before the first PrepareLogin and after ResetWebClient,
		/// which is why several members check it or read it through null-conditional access.
		/// </summary>
		private RDMSWebClient webClient;

		/// <summary>
		/// The setter applies the new mode to the current client at once; if no client exists yet,
		/// PrepareLogin and ConfigureWebClient apply it later.
		/// </summary>
		public ClientCertificateAuthentication ClientCertificateAuthentication
		{
			get
			{
				return this.clientCertificateAuthentication;
			}
			set
			{
				this.clientCertificateAuthentication = value;
				this.InitialiseClientAuthentication(this.clientCertificateAuthentication, this.ClientCertificateThumbprint);
			}
		}

		/// <summary>
		/// Thumbprint searched for in the current user's personal certificate store when
		/// certificate authentication is Enabled; it is ignored in the other modes.
		/// </summary>
		public string ClientCertificateThumbprint { get; set; }

		/// <summary>
		/// Owning data source that performs the real login and logoff and supplies server address,
		/// server info, offline state and Windows-authentication settings; only
		/// ExecuteAnonymousAction checks it for null.
		/// </summary>
		public RDMSConnectionDataSource DataSource { get; set; }

		/// <summary>
		/// Routes the cancel flag to wherever it currently lives. A value set while webClient is
		/// null stays in the local field and is not copied onto a client created later.
		/// </summary>
		public bool UserCanceled
		{
			get
			{
				if (this.webClient == null)
				{
					return this.userCanceled;
				}

				return this.webClient.UserCanceled;
			}
			set
			{
				if (this.webClient != null)
				{
					this.webClient.UserCanceled = value;
					return;
				}

				this.userCanceled = value;
			}
		}

		/// <summary>
		/// Logs in on every read and returns the shared client, or null when the user cancelled or
		/// three login attempts failed. DataSource.Login is expected to leave webClient ready; this
		/// getter only returns the field.
		/// </summary>
		private RDMSWebClient WebClient
		{
			get
			{
				try
				{
					// In test-login mode a single login is attempted with no retry loop, passing
					// false when a two-factor server is required and true otherwise; exceptions
					// propagate unchanged apart from the finally block.
					if (DataSource.TestLoginMode)
					{
						if (DataSource.IsTwoFactorServerRequired)
						{
							DataSource.Login(false);
						}
						else
						{
							DataSource.Login(true);
						}

						return webClient;
					}

					// Counts down from 2 to 0, so there are at most three login attempts; only the
					// first passes true to Login.
					for (int i = 2; i >= 0; i--)
					{
						try
						{
							DataSource.Login(i == 2);

							// A login that completes but leaves the cancel flag set yields null
							// instead of the client, and callers such as GetData's lambda use
							// null-conditional access for this case.
							if (UserCanceled)
							{
								return null;
							}

							return webClient;
						}
						catch (Exception e)
						{
							// A go-offline request clears the cancel flag and marks the connection
							// manager ready before rethrowing, so the caller can switch to offline
							// mode instead of treating it as a cancellation.
							if (ErrorManager.IsException<TryGoOfflineException>(e))
							{
								UserCanceled = false;
								ConnectionManager.IsReady = true;
								throw;
							}

							// An explicit user cancel sets the flag that makes later ExecuteAction
							// calls return default immediately, then rethrows.
							if (ErrorManager.IsException<UserCancelConnectionException>(e))
							{
								UserCanceled = true;
								ConnectionManager.IsReady = false;
								throw;
							}

							// Every other failure marks the connection manager not ready before
							// deciding between retrying, giving up or rethrowing.
							ConnectionManager.IsReady = false;

							if (UserCanceled)
							{
								return null;
							}

							// Login and retry-request exceptions are retried. For example, three
							// RDMSLoginException failures in a row run i=2 and i=1 with continue,
							// then at i=0 set the cancel flag and return null.
							if (e is RDMSLoginException || e is ActionFailedRetryException)
							{
								if (i != 0)
								{
									continue;
								}

								UserCanceled = true;
								return null;
							}

							// Any other exception type is rethrown on the first occurrence,
							// without using the remaining attempts.
							throw;
						}
					}

					// Not reached in practice: every loop iteration returns, throws or continues,
					// and the i=0 iteration cannot continue.
					return null;
				}
				finally
				{
					// Runs after every read, including failed or cancelled ones, so a client
					// created or replaced during login picks up the current profiler and
					// certificate settings.
					this.ConfigureWebClient();
				}
			}
		}

		/// <summary>
		/// Ends the session locally and remotely. Failures are logged at debug level and not
		/// rethrown, and the client instance is kept for reuse.
		/// </summary>
		public void LogOff()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(LogOff), true, ProfilerLevel.ApiPublic))
			{
				// Cleared before the null check so the session flag is reset even when no client
				// was ever created.
				this.isLogged = false;

				if (this.webClient == null)
				{
					return;
				}

				try
				{
					// The Azure sign-out runs before the server logout; if it throws, the server
					// logout in the same try block is skipped.
					AzureAuthManager.LogOut();

					this.webClient.LogOut();
				}
				catch (Exception e)
				{
					LogManager.LogDebug(e, false, true);
				}
			}
		}

		/// <summary>
		/// Maps the server login entity onto RDMSLoginInfo, renaming Message to ErrorMessage and
		/// UserLicenceType to UserLicenseType; a null source gives null.
		/// </summary>
		public static RDMSLoginInfo ToRDMSLogin(LoginEntity source)
		{
			if (source == null)
			{
				return null;
			}

			return new RDMSLoginInfo(source.SessionKey, source.UserEntity, source.ServerInfo, source.DatabaseVersion)
			{
				DebugInfo = source.DebugInfo,
				Result = source.Result,
				ProfilerLogs = source.ProfilerLogs,
				NeedToChangePasswordID = source.NeedToChangePasswordID,
				TwoFactorEntity = source.TwoFactorEntity,
				ErrorMessage = source.Message,
				ServerVersion = source.ServerVersion,
				UserLicenseType = source.UserLicenceType
			};
		}

		/// <summary>
		/// Covariant result delegate. The BaseResultEntity constraint lets ExecuteAction read
		/// Result and ErrorMessage from any response type, and covariance lets a delegate for a
		/// derived entity stand in where a base-typed delegate is expected.
		/// </summary>
		private delegate T ExecuteActionDelegate<out T>() where T : BaseResultEntity;

		/// <summary>
		/// Calls the client directly rather than through ExecuteAction, so no cancel check, retry
		/// or offline handling applies, and any exception reaches the caller.
		/// </summary>
		public ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
		{
			return WebClient.GetConnectionLastUsageLog().Data;
		}

		/// <summary>
		/// Runs the Azure sign-in for the user and returns the username it reports. It returns an
		/// empty string when the Azure service is not configured and null when sign-in throws. The
		/// finally block copies the access token onto the client whether or not sign-in succeeded,
		/// so webClient must already exist.
		/// </summary>
		public string LoginAzure(string username)
		{
			if (!AzureAuthService.Valid)
			{
				return string.Empty;
			}

			string finalUsername;

			try
			{
				finalUsername = AzureAuthService.Authenticate(username);
			}
			catch (Exception e)
			{
				// Only cancellation exceptions are logged. A cancel that is also recognised as a
				// go-offline exception returns null without setting the cancel flag; all other
				// exceptions also end in null.
				if (ErrorManager.IsException<UserCancelConnectionException>(e))
				{
					BusinessManager.LogService.LogError(e);

					if (ErrorManager.IsException<TryGoOfflineException>(e))
					{
						return null;
					}

					this.UserCanceled = true;
				}

				return null;
			}
			finally
			{
				// Runs on success and failure alike: a non-empty token becomes the client's bearer
				// token, and otherwise the token is cleared and the failure logged, so a stale
				// token never survives a failed sign-in.
				if (AzureAuthService.AuthResult != null && !string.IsNullOrEmpty(AzureAuthService.AuthResult.AccessToken))
				{
					this.webClient.BearerToken = AzureAuthService.AuthResult.AccessToken;
				}
				else
				{
					BusinessManager.LogService.LogError("Failed Office365 login", $"Did not received valid result from Office365 authentication for user: {username}", LogMessageCategory.Error);

					this.webClient.BearerToken = null;
				}
			}

			return finalUsername;
		}

		/// <summary>
		/// Typical request wrapper. The stopwatch brackets the whole call, including any logins
		/// triggered by WebClient and any retries, and ExecuteActionResult turns a null response
		/// into a Failed result.
		/// </summary>
		public BaseResultEntity AddLogEntry(ConnectionLogEntity logEntry)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(AddLogEntry), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.AddLogEntry(logEntry));
			}
		}

		public BaseResultEntity AddUser(UserEntity user, string password)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(AddUser), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.AddUser(user, password));
			}
		}

		public void ApproveAccessRequest(Guid id, string message, string username, DateTime? expirationDate)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ApproveAccessRequest), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.ApproveAccessRequest(id, message, username, expirationDate));
			}
		}

		/// <summary>
		/// Fire-and-forget request: the lambda returns null, so ExecuteAction takes its null-result
		/// branch and returns default. Only the exception handling and retry logic apply; the
		/// InfoDataEntity&lt;bool&gt; type argument just satisfies the delegate constraint.
		/// </summary>
		public void BackupNow()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(BackupNow), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction<InfoDataEntity<bool>>(() =>
				{
					WebClient.BackupNow();
					return null;
				});
			}
		}

		/// <summary>
		/// Changes the password identified by a server-issued change-password ID, such as
		/// RDMSLoginInfo.NeedToChangePasswordID, instead of by the old password.
		/// </summary>
		public BaseResultEntity ChangePassword(Guid changePasswordID, string newPassword)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ChangePassword), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.ChangePassword(changePasswordID, newPassword));
			}
		}

		public BaseResultEntity ChangePassword(string oldPassword, string newPassword)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ChangePassword), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.ChangePassword(oldPassword, newPassword));
			}
		}

		public GatewayHealth CheckGatewayHealth(Guid gatewayId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CheckGatewayHealth), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.CheckGatewayHealth(gatewayId));
			}
		}

		public BaseResultEntity CheckIn(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CheckIn), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.CheckIn(connectionID));
			}
		}

		/// <summary>
		/// Returns false without contacting the server when no current user ID is known. Otherwise
		/// it calls the client directly, without ExecuteAction's retry, and maps only
		/// SaveResult.Succeed to true.
		/// </summary>
		public bool CheckInPamCredential(Guid pamCredentialID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CheckInPamCredential), true, ProfilerLevel.ApiPublic))
			{
				if (!SecurityManager.UserInfoID.HasValue)
				{
					return false;
				}

				return WebClient.PamCheckin(SecurityManager.UserInfoID.Value, pamCredentialID) == SaveResult.Succeed;
			}
		}

		public BaseResultEntity CheckOut(Guid connectionID, string comment, DateTime? expirationDate)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CheckOut), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.CheckOut(connectionID, comment, expirationDate));
			}
		}

		public PamCheckout CheckoutPamCredential(PamCheckout checkout)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CheckoutPamCredential), true, ProfilerLevel.ApiPublic))
			{
				// ExecuteAction returns default when cancelled, so the null-conditional gives null
				// instead of throwing.
				var result = ExecuteAction(() => WebClient.CheckoutPamCredential(checkout));
				return result?.Data;
			}
		}

		public ConnectionHandbookPage CreateConnectionHandbookPage(ConnectionHandbookPage connectionHandbookPage)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CreateConnectionHandbookPage), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.CreateConnectionHandbookPage(connectionHandbookPage));
			}
		}

		/// <summary>
		/// Returns the created configuration's string data only on SaveResult.Succeed; a null or
		/// unsuccessful result both give null.
		/// </summary>
		public string CreatePasswordTemplate(PasswordConfiguration passwordConfiguration)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(CreatePasswordTemplate), true, ProfilerLevel.ApiPublic))
			{
				InfoDataEntity<string> result = ExecuteAction(() => WebClient.CreatePasswordConfiguration(passwordConfiguration));
				return result == null || result.Result != SaveResult.Succeed ? null : result.Data;
			}
		}

		public BaseResultEntity DeleteAttachment(AttachmentItem attachment)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteAttachment), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteAttachment(attachment));
			}
		}

		/// <summary>
		/// Sends the connection ID as a string; true only for a non-null result whose Result is
		/// Succeed.
		/// </summary>
		public bool DeleteConnection(Connection connection)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteConnection), true, ProfilerLevel.ApiPublic))
			{
				DeleteInfoEntity result = ExecuteAction(() => WebClient.DeleteConnection(connection.ID.ToString()));

				return result != null && result.Result == SaveResult.Succeed;
			}
		}

		public bool DeleteConnectionHandbookHistory(string historyID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteConnectionHandbookHistory), true, ProfilerLevel.ApiPublic))
			{
				DeleteInfoEntity result = ExecuteAction(() => WebClient.DeleteConnectionHandbookHistory(historyID));

				return result != null && result.Result == SaveResult.Succeed;
			}
		}

		public bool DeleteConnectionHandbookPage(Guid pageID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteConnectionHandbookPage), true, ProfilerLevel.ApiPublic))
			{
				DeleteInfoEntity result = ExecuteAction(() => WebClient.DeleteConnectionHandbookPage(pageID));

				return result != null && result.Result == SaveResult.Succeed;
			}
		}

		public bool DeleteDataSourceSettingHistory(int historyId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteDataSourceSettingHistory), true, ProfilerLevel.ApiPublic))
			{
				DeleteInfoEntity result = ExecuteAction(() => WebClient.DeleteDataSourceSettingHistory(historyId));

				return result != null && result.Result == SaveResult.Succeed;
			}
		}

		public BaseResultEntity DeleteGroupInfo(Guid securityGroupId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteGroupInfo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteGroupInfo(securityGroupId));
			}
		}

		public BaseResultEntity DeleteGroupInfoHistory(int historyID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteGroupInfoHistory), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteGroupInfoHistory(historyID));
			}
		}

		/// <summary>
		/// The response is discarded; only exceptions thrown by ExecuteAction reach the caller.
		/// </summary>
		public void DeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteHistory), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.DeleteHistory(connectionID, historyID, date));
			}
		}

		public BaseResultEntity DeletePasswordConfiguration(PasswordConfiguration configuration)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeletePasswordConfiguration), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeletePasswordConfiguration(configuration));
			}
		}

		public BaseResultEntity DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteRepository), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteRepository(repositoryId, newRepositoryID));
			}
		}

		public BaseResultEntity DeleteRoleInfo(Guid id)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteRoleInfo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteRoleInfo(id));
			}
		}

		public BaseResultEntity DeleteUserInfo(Guid id)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteUserInfo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteUserInfo(id));
			}
		}

		public BaseResultEntity DeleteUserInfoHistory(int historyID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DeleteUserInfoHistory), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.DeleteUserInfoHistory(historyID));
			}
		}

		public void DenyAccessRequest(Guid id, string message, string username)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DenyAccessRequest), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.DenyAccessRequest(id, message, username));
			}
		}

		/// <summary>
		/// The optional cancellation token is passed through to the client request;
		/// ExecuteActionData returns null if the call yields no result entity.
		/// </summary>
		public byte[] DownloadAttachmentDocument(Guid attachmentID, CancellationToken? cancellationToken = default)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(DownloadAttachmentDocument), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.DownloadAttachmentDocument(attachmentID, cancellationToken));
			}
		}

		/// <summary>
		/// Returns the recording bytes with their extension, or (null, empty string) when the
		/// result is null, not successful, or carries no data.
		/// </summary>
		public (byte[] FileBytes, string Extension) DownloadRecording(Guid recordingId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + "byte", true, ProfilerLevel.ApiPublic))
			{
				InfoDataEntity<RecordingFileModel> result = ExecuteAction(() => WebClient.DownloadRecording(recordingId));

				if (result == null || result.Result != SaveResult.Succeed || result.Data == null)
				{
					return (null, string.Empty);
				}

				return (result.Data.FileBytes, result.Data.Extension);
			}
		}

		/// <summary>
		/// Same deletion request as DeleteHistory, but returns true only for a non-null
		/// SaveInfoEntity with Result Succeed instead of discarding the response.
		/// </summary>
		public bool EntriesDeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(EntriesDeleteHistory), true, ProfilerLevel.ApiPublic))
			{
				SaveInfoEntity result = ExecuteAction(() => WebClient.EntriesDeleteHistory(connectionID, historyID, date));

				return result != null && result.Result == SaveResult.Succeed;
			}
		}

		public RemoteCommandBatchResult ExecuteBatchRemoteCommands(RemoteCommandBatchInput input)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ExecuteBatchRemoteCommands), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.ExecuteBatchRemoteCommands(input));
			}
		}

		public RemoteCommandResult ExecuteRemoteCommand(string commandName, RemoteCommandInput input)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ExecuteRemoteCommand), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.ExecuteRemoteCommand(commandName, input));
			}
		}

		/// <summary>
		/// Returns null rather than an empty array when the server does not report success, so
		/// callers can tell failure from an empty code list.
		/// </summary>
		public string[] GenerateAlternateBackupCodes()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GenerateAlternateBackupCodes), true, ProfilerLevel.ApiPublic))
			{
				InfoDataEntity<string[]> result = ExecuteAction(() => WebClient.GenerateAlternateBackupCodes());

				if (result == null || result.Result != SaveResult.Succeed)
				{
					return null;
				}

				return result.Data;
			}
		}

		public bool GenerateAndSendAlternateEmailValidationCode()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GenerateAndSendAlternateEmailValidationCode), true, ProfilerLevel.ApiPublic))
			{
				// Ensures the client exists before the anonymous call. ExecuteAnonymousAction
				// calls PrepareLogin again, so this first call matters only if its early return on
				// the local cancel flag is relevant to the caller.
				this.PrepareLogin();
				// The inner anonymous action uses the field and skips DataSource.Login. The outer
				// ExecuteActionData still supplies the cancel check, result inspection and retry,
				// and a retry reruns the same anonymous lambda after DataSource.Logoff.
				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.GenerateSendAlternateEmailValidationCode()));
			}
		}

		public TokenContainer GenerateGatewayToken(Guid connectionId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GenerateGatewayToken), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GenerateGatewayToken(connectionId));
			}
		}

		public AccessRequestEntity GetAccessRequest(Guid id)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAccessRequests), true, ProfilerLevel.ApiPublic))
			{
				// The access request ID is sent in string form.
				return ExecuteActionData(() => WebClient.GetAccessRequest(id.ToString()));
			}
		}

		public AccessRequestEntity[] GetAccessRequests()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAccessRequests), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetAllAccessRequests());
			}
		}

		public AccountInfoEntity GetAccountInfo()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAccountInfo), true, ProfilerLevel.ApiPublic))
			{
				// Read without a login through the WebClient property, so it works before a
				// session exists.
				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.GetAccountInfo()));
			}
		}

		public PamCheckout[] GetActivePendingPamCheckouts()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetActivePendingPamCheckouts), true, ProfilerLevel.ApiPublic))
			{
				var result = ExecuteAction(() => WebClient.GetActivePendingPamCheckouts());
				return result?.Data;
			}
		}

		public ConnectionLogEntity[] GetAdministrationLogs(LogAdministrationFilter logFilter)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAdministrationLogs), true, ProfilerLevel.ApiPublic))
			{
				// ExecuteActionMultipleData already turns a null response into an empty array; the
				// null-coalescing also covers a response whose Data array is null.
				return ExecuteActionMultipleData(() => WebClient.GetAdministrationLogs(logFilter)) ?? new ConnectionLogEntity[0];
			}
		}

		public ConnectionStateInformation[] GetAllConnectionStates()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAllConnectionStates), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetAllConnectionStates());
			}
		}

		public AttachmentItem[] GetAttachments(string connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAttachments), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetAttachments(connectionID));
			}
		}

		public AuthAnvilSettingsEntity GetAuthAnvilSettings()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetAuthAnvilSettings), true, ProfilerLevel.ApiPublic))
			{
				// Anonymous call outside ExecuteAction: no retry and no offline conversion.
				// Exceptions propagate, and anything other than SaveResult.Succeed returns null.
				InfoDataEntity<AuthAnvilSettingsEntity> result = ExecuteAnonymousAction(() => this.webClient.GetAuthAnvilSettings());

				if (result != null && result.Result == SaveResult.Succeed)
				{
					return result.Data;
				}

				return null;
			}
		}

		public BackupJobEntity GetBackupJob()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetBackupJob), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetBackupJob());
			}
		}

		public TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetBaseUserTwoFactorEntity), true, ProfilerLevel.ApiPublic))
			{
				InfoDataEntity<TwoFactorEntity> result = ExecuteAction(() => WebClient.GetBaseUserTwoFactorEntity(userInfoId, twoFactorAuthenticationType));

				// Equivalent to returning result?.Data; null covers both a missing response and
				// missing data.
				if (result?.Data != null)
				{
					return result.Data;
				}

				return null;
			}
		}

		public CacheValues GetCacheValues(string repositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetCacheValues), true, ProfilerLevel.ApiPublic))
			{
				// If the WebClient read returns null because login was cancelled or failed, the
				// lambda yields null, ExecuteAction returns default, and ExecuteActionData logs
				// the null and returns default.
				return ExecuteActionData(() => this.WebClient?.GetCacheValues(repositoryID));
			}
		}

		public ConnectionStateInformationDetail GetCheckOut(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetCheckOut), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetCheckOut(connectionID));
			}
		}

		public Connection GetConnectionFromHistory(Guid connectionID, int historyID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetConnectionFromHistory), true, ProfilerLevel.ApiPublic))
			{
				// A null here means the request failed or returned no entity; the entity's Data
				// holds the serialized connection, which is deserialized below.
				ConnectionInfoEntity connectionInfo = ExecuteActionData(() => WebClient.GetConnectionFromHistory(connectionID, historyID));

				if (connectionInfo == null)
				{
					return null;
				}

				// Deserialization may yield null, which is returned as is; RepositoryID and
				// IsPrivate are then copied from the entity wrapper onto the deserialized
				// connection.
				Connection connection = (Connection)SerializationManager.LoadObjectFromString(connectionInfo.Data, typeof(Connection));

				if (connection != null)
				{
					connection.RepositoryID = connectionInfo.RepositoryID.ToString();
					connection.IsPrivate = connectionInfo.IsPrivate;
				}

				return connection;
			}
		}

		public ConnectionHandbookPage[] GetConnectionHandbookPages(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetConnectionHandbookPages), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetConnectionHandbookPages(connectionID));
			}
		}

		public ConnectionHandbookPageHistory[] GetConnectionHandbookPagesHistory(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetConnectionHandbookPagesHistory), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetConnectionHandbookPagesHistory(connectionID));
			}
		}

		public string GetConnectionOverridesHash()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetConnectionOverridesHash), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetConnectionOverridesHash());
			}
		}

		public ConnectionInfoEntity[] GetConnectionsWithMultiVaultFilter(Guid[] repositoryIDs, MultiVaultSearchItemParameters searchParameters)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetConnectionsWithMultiVaultFilter), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetConnectionsWithMultiVaultFilter(repositoryIDs, searchParameters));
			}
		}

		public ConnectionType[] GetConnectionTypes(Guid[] repositoryIDs)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetConnectionTypes), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetConnectionTypes(repositoryIDs));
			}
		}

		public CredentialEntryDetails GetCredentialEntryDetails(Guid connectionId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetCredentialEntryDetails), true, ProfilerLevel.ApiPublic))
			{
				// The details arrive as serialized bytes; null skips deserialization.
				byte[] result = ExecuteActionData(() => WebClient.GetCredentialEntryDetails(connectionId));

				if (result == null)
				{
					return null;
				}

				return (CredentialEntryDetails)SerializationManager.LoadObjectFromBytes(result, typeof(CredentialEntryDetails));
			}
		}

		public EntrySummary GetCredentialsTree(Guid repositoryId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetCredentialsTree), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetCredentialTree(repositoryId));
			}
		}

		public UserEntity GetCurrentUser(string password)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetCurrentUser), true, ProfilerLevel.ApiPublic))
			{
				// Identifies the calling workstation and Windows account alongside the password in
				// the request.
				LoginParameters parameters = new LoginParameters
				{
					Password = password,
					LocalMachineName = Environment.MachineName,
					LocalUserName = SecurityManager.CurrentWindowsUserName
				};

				return ExecuteActionData(() => WebClient.GetCurrentUser(parameters));
			}
		}

		public CustomUserPasswordPolicy GetCustomUserPasswordPolicy()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetCustomUserPasswordPolicy), true, ProfilerLevel.ApiPublic))
			{
				// Uses the field instead of the WebClient property, so no login is triggered; a
				// null client throws inside ExecuteAction and goes through its exception path.
				return ExecuteAction(() => this.webClient.GetCustomUserPasswordPolicy())?.Data;
			}
		}

		public DataSourceSettingsEntity GetData(string proxyConnectionCacheID, byte[] version, string repositoryID)
		{
			// Profiled at the Api level rather than ApiPublic, and the stopwatch handle is kept so
			// the connection count can be recorded on it.
			using (DebugStopwatch log = DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetData), true, ProfilerLevel.Api))
			{
				DataOptionsEntity options = new DataOptionsEntity
				{
					ConnectionCacheID = proxyConnectionCacheID,
					Version = version,
					RepositoryID = repositoryID
				};

				// A cancelled client returns null before any login or request is attempted.
				if (this.UserCanceled)
				{
					return null;
				}

				// Null-conditional because the WebClient read can return null after a cancelled or
				// failed login.
				InfoDataEntity<DataSourceSettingsEntity> result = ExecuteAction(() => this.WebClient?.GetData(options));

				if (result == null)
				{
					LogManager.LogDebug("WebClient.GetData returned null");
					return null;
				}

				if (result.Result != SaveResult.Succeed)
				{
					// Unsuccessful results are logged with their result code and message; the
					// error message falls back to an empty string.
					LogManager.LogDebug($"WebClient.GetData returned error: {result.Result} ({result.ErrorMessage ?? string.Empty})");
					return null;
				}

				// Records how many connections came back, with 0 when the array is null; Data
				// itself is assumed non-null on success.
				log.Count = result.Data.Connections?.Length ?? 0;

				return result.Data;
			}
		}

		public BackupLogEntity[] GetDatabaseBackupLogs(string backupLogId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDatabaseBackupLogs), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetDatabaseBackupLogs(backupLogId));
			}
		}

		public DataSourceInfoEntity GetDataSourceInfo()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDataSourceInfo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetDataSourceInfo());
			}
		}

		public DataSourcePermissionModel GetDataSourcePermissions()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDataSourcePermissions), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetDataSourcePermissions());
			}
		}

		public DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDataSourceSettingHistories), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetDataSourceSettingHistories());
			}
		}

		public string GetDataSourceSettingHistoryData(int historyData)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDataSourceSettingHistoryData), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetDataSourceSettingHistoryData(historyData));
			}
		}

		public GatewaySummary[] GetDaldevelGateways()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDaldevelGateways), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetDaldevelGateways());
			}
		}

		/// <summary>
		/// Tries GetDuoDevicesFromBody first; any exception, including cancellation or offline
		/// exceptions from ExecuteAction, falls back to a second attempt with GetDuoDevices, whose
		/// exceptions propagate.
		/// </summary>
		public DuoDevice[] GetDuoDevices(string username)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetDuoDevices), true, ProfilerLevel.ApiPublic))
			{
				try
				{
					return ExecuteActionMultipleData(() => ExecuteAnonymousAction(() => this.webClient.GetDuoDevicesFromBody(username)));
				}
				catch
				{
					return ExecuteActionMultipleData(() => ExecuteAnonymousAction(() => this.webClient.GetDuoDevices(username)));
				}
			}
		}

		public DataSourceSettings GetEditDataSourceSettings()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetEditDataSourceSettings), true, ProfilerLevel.ApiPublic))
			{
				// The true argument selects the settings used for editing; GetData is the separate
				// path for the full data-source payload.
				return ExecuteActionData(() => WebClient.GetDataSourceSettings(true));
			}
		}

		public string GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateAttachmentType)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetEmbeddedAttachment), true, ProfilerLevel.ApiPublic))
			{
				// The attachment type enum is converted to its string form through
				// AttachmentManager before it is sent.
				return ExecuteActionData(() => WebClient.GetEmbeddedAttachment(connectionID, AttachmentManager.ToPrivateAttachmentTypeString(privateAttachmentType)));
			}
		}

		public bool GetForcePublicIPValidation()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetForcePublicIPValidation), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.GetForcePublicIPValidation()));
			}
		}

		public GroupInfoHistoryEntity[] GetGroupInfoHistories(Guid groupInfoID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetGroupInfoHistories), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetGroupInfoHistories(groupInfoID));
			}
		}

		public string GetGroupInfoHistoryData(int historyID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetGroupInfoHistoryData), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetGroupInfoHistoryData(historyID));
			}
		}

		public GroupInfoEntity[] GetGroupInfos()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetGroupInfos), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetGroupInfos());
			}
		}

		public GroupInfoEntity[] GetGroupInfosByUserInfoId(Guid userInfoId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetGroupInfosByUserInfoId), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetGroupInfos(userInfoId));
			}
		}

		public string[] GetGroupNames()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetGroupNames), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetGroupNames());
			}
		}

		public ConnectionHandbookPage[] GetHandbookPagesWithDataFilter(string filter)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetHandbookPagesWithDataFilter), true, ProfilerLevel.ApiPublic))
			{
				// The server information decides which endpoint is used: servers that support
				// handbook search use SearchHandbookPages, others use the filter endpoint.
				if (this.DataSource.ServerInfo.SupportsSearchHandbookPagesAPI)
				{
					return ExecuteActionMultipleData(() => WebClient.SearchHandbookPages(filter));
				}

				return ExecuteActionMultipleData(() => WebClient.GetHandbookPagesWithDataFilter(filter));
			}
		}

		public ConnectionHistoryEntity[] GetHistory(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetHistory), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetHistory(connectionID));
			}
		}

		public ConnectionHistoryEntity[] GetHistoryDeleted(Guid repositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetHistoryDeleted), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetHistoryDeleted(repositoryID));
			}
		}

		public ConnectionStateInformationDetail GetLockEdit(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetLockEdit), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetLockEdit(connectionID));
			}
		}

		public ConnectionLogEntity[] GetLogEntries(LogFilterEntity logFilter)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetLogEntries), true, ProfilerLevel.ApiPublic))
			{
				// Like GetAdministrationLogs, this always gives an array, empty on failure or when
				// Data is null.
				return ExecuteActionMultipleData(() => WebClient.GetLogEntries(logFilter)) ?? new ConnectionLogEntity[0];
			}
		}

		public LoginAttemptEntity[] GetLoginAttempt(LoginAttemptFilterEntity filter)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetLoginAttempt), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetLoginAttempt(filter));
			}
		}

		public LogMessageEntity[] GetLogMessages(LogServerFilter filter)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetLogMessages), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetLogMessages(filter));
			}
		}

		public string[] GetLogProfilers()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetLogProfilers), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetLogProfilers());
			}
		}

		public string[] GetMachineNames()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetMachineNames), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetMachineNames());
			}
		}

		public byte[] GetMaxSessionVersion(string repositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetMaxSessionVersion), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetMaxSessionVersion(repositoryID));
			}
		}

		public ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetOpenedConnectionInfo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => this.WebClient?.GetOpenedConnectionInfo(connectionID));
			}
		}

		public ConnectionLogEntity[] GetOpenedConnections()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetOpenedConnections), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetOpenedConnections());
			}
		}

		public ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetOpenedConnectionsAllVaults), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetOpenedConnectionsAllVaults());
			}
		}

		public BrokeringTreeItem GetPamBrokeringTree()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetPamBrokeringTree), true, ProfilerLevel.ApiPublic))
			{
				var result = this.ExecuteAction(() => WebClient.GetPamBrokeringTree());
				return result?.Data;
			}
		}

		public PamCredentialForBrokering GetPamCredentialsForBrokeringById(string credentialPAMID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetPamCredentialsForBrokeringById), true, ProfilerLevel.ApiPublic))
			{
				// The string ID is converted with ToGuid inside the delegate, so a conversion
				// failure is handled by ExecuteAction like any other exception.
				var result = this.ExecuteAction(() => WebClient.GetPamCredentialsForBrokeringById(credentialPAMID.ToGuid()));
				return result?.Data;
			}
		}

		public Daldevel.Server.EntryNextAction.EntryNextAction GetPamNextAction(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetPamNextAction), true, ProfilerLevel.ApiPublic))
			{
				InfoDataEntity<Daldevel.Server.EntryNextAction.EntryNextAction> result = this.ExecuteAction(() => WebClient.GetPamNextAction(connectionID));
				return result?.Data;
			}
		}

		public System.Security.SecureString GetPamPassword(string credentialPAMID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetPamPassword), true, ProfilerLevel.ApiPublic))
			{
				// The password is returned as the SecureString the client produced; null when no
				// result entity came back.
				InfoDataEntity<System.Security.SecureString> result = this.ExecuteAction(() => WebClient.GetPamPassword(credentialPAMID.ToGuid()));
				return result?.Data;
			}
		}

		public AttachmentItem[] GetPrivateAttachments(string connectionID, PrivateAttachmentType privateAttachmentType)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetPrivateAttachments), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetPrivateAttachments(connectionID, AttachmentManager.ToPrivateAttachmentTypeString(privateAttachmentType)));
			}
		}

		public RepositoryEntity[] GetRepositories()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRepositories), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => this.WebClient?.GetRepositories());
			}
		}

		public RepositoryEntity GetRepository(Guid repositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRepository), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetRepository(repositoryID));
			}
		}

		public string GetRepositoryName(Guid repositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRepositoryName), true, ProfilerLevel.ApiPublic))
			{
				// Anonymous read wrapped in ExecuteActionData, so it works without a session but
				// still gets ExecuteAction's retry and cancel handling.
				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.GetRepositoryName(repositoryID)));
			}
		}

		public RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRepositoryRoles), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetRepositoryRoles(repositoryId));
			}
		}

		public RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRepositoryUsers), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetRepositoryUsers(repositoryId));
			}
		}

		public RoleAssignment[] GetRoleAssignments(Guid roleId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRoleAssignments), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetRoleAssignments(roleId));
			}
		}

		public RoleEntity[] GetRoles()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetRoles), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetRoles());
			}
		}

		public RoleBaseReference[] GetRoleSummaries()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + "GetRolesBasic", true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetRolesBasic());
			}
		}

		public SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetSecurityGroupAssignments), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetSecurityGroupAssignments(securityGroupId));
			}
		}

		public ServerDiagnostic GetServerDiagnostic()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetServerDiagnostic), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetServerDiagnostic());
			}
		}

		public WebServerInfo GetServerInformation()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetServerInformation), true, ProfilerLevel.ApiPublic))
			{
				// Uses the field directly with no retry; only a successful result returns server
				// information, everything else returns null.
				InfoDataEntity<WebServerInfo> result = ExecuteAnonymousAction(() => this.webClient.GetServerInformation());

				if (result != null && result.Result == SaveResult.Succeed)
				{
					return result.Data;
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the server clock only if the server echoes a fresh GUID, otherwise null. Every
		/// failure, including a null payload, bad Base64 or a payload shorter than 16 bytes, is
		/// caught and turned into null.
		/// </summary>
		public DateTime? GetServerTime()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + "? ", true, ProfilerLevel.ApiPublic))
			{
				try
				{
					// New GUID per call so a response can be matched to this request.
					Guid check = Guid.NewGuid();

					string serverData = ExecuteActionData(() => WebClient.GetServerTime(check));

					// For a 24-byte payload, the first 16 bytes are the echoed GUID and the next 8
					// are the time value; a shorter payload makes the hash array size negative,
					// which throws and is caught.
					byte[] bytes = Convert.FromBase64String(serverData);
					byte[] time = new byte[16];
					byte[] hash = new byte[bytes.Length - time.Length];

					Buffer.BlockCopy(bytes, 0, time, 0, time.Length);
					Buffer.BlockCopy(bytes, time.Length, hash, 0, hash.Length);
					Guid g = new Guid(time);

					// A mismatched echo means the response does not answer this request, so no
					// time is returned.
					if (check != g)
					{
						return null;
					}

					// The first 8 bytes after the GUID are read as Int64 in the machine's byte
					// order and used as DateTime ticks; extra bytes are ignored.
					long val = BitConverter.ToInt64(hash, 0);
					return new DateTime(val);
				}
				catch
				{
					return null;
				}
			}
		}

		public byte[][] GetServerVersions()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + "[][] ", true, ProfilerLevel.ApiPublic))
			{
				try
				{
					// Any exception, including cancellation and offline exceptions, becomes null
					// here, while a null response becomes an empty array through
					// ExecuteActionMultipleData.
					return ExecuteActionMultipleData(() => WebClient.GetServerVersions());
				}
				catch
				{
					return null;
				}
			}
		}

		public TodoEntity[] GetTodoData(RDMSTodoFilter todoFilter)
		{
			// Without a session it returns an empty array at once, skipping the stopwatch and any
			// login attempt.
			if (!this.isLogged)
			{
				return new TodoEntity[0];
			}

			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetTodoData), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetTodoData(todoFilter));
			}
		}

		public int GetTwoFactorEmailInterval()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetTwoFactorEmailInterval), true, ProfilerLevel.ApiPublic))
			{
				// Anonymous call with no retry; exceptions propagate.
				InfoDataEntity<int> result = ExecuteAnonymousAction(() => this.webClient.GetTwoFactorEmailInterval());

				if (result != null && result.Result == SaveResult.Succeed)
				{
					return result.Data;
				}

				// Fallback used whenever the server gives no successful result.
				return 10;
			}
		}

		public TwoFactorInfo GetTwoFactorInfo(string userSecurityEntityID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetTwoFactorInfo), true, ProfilerLevel.ApiPublic))
			{
				// Guid.Parse runs inside the delegate, so a malformed ID fails within
				// ExecuteAction and goes through its exception and retry path.
				return ExecuteActionData(() => WebClient.GetEncrypted2FAInfo(Guid.Parse(userSecurityEntityID)));
			}
		}

		public TwoFactorAuthenticationType[] GetTwoFactorSupportedType()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetTwoFactorSupportedType), true, ProfilerLevel.ApiPublic))
			{
				// Uses the field, so no login is triggered before the request.
				return ExecuteActionMultipleData(() => this.webClient.GetTwoFactorSupportedType());
			}
		}

		public UserEntity GetUser(Guid userId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUser), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetUser(userId));
			}
		}

		public Guid[] GetUserGroupInfos(Guid userInfoId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUserGroupInfos), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUserGroupInfos(userInfoId));
			}
		}

		public UserInfoHistoryEntity[] GetUserInfoHistories(Guid userInfoID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUserInfoHistories), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUserInfoHistories(userInfoID));
			}
		}

		public string GetUserInfoHistoryData(int historyID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUserInfoHistoryData), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetUserInfoHistoryData(historyID));
			}
		}

		public string[] GetUserNames()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUserNames), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUserNames());
			}
		}

		public UserRoamingSettingModel GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUserRoamingSettings), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.GetUserRoamingSettings(settingType, cacheId));
			}
		}

		public UserEntity[] GetUsers()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUsers), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUsers());
			}
		}

		public UserListItem[] GetUsersList()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUsersList), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUsersList());
			}
		}

		public string[] GetUsersLocked()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUsersLocked), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUsersLocked());
			}
		}

		public Guid[] GetUsersWithSubscription()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUsersWithSubscription), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUsersWithSubscription());
			}
		}

		public UserInfoTemplate[] GetUserTemplates()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(GetUserTemplates), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.GetUserTemplates());
			}
		}

		public bool IsRepositoryEmpty(Guid repositoryID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(IsRepositoryEmpty), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.IsRepositoryEmpty(repositoryID));
			}
		}

		public void LockAccessRequest(Guid id)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(LockAccessRequest), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.LockAccessRequest(id));
			}
		}

		public BaseResultEntity LockEdit(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(LockEdit), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.LockEdit(connectionID));
			}
		}

		/// <summary>
		/// Performs the server login through the anonymous path: it sends credentials with this
		/// machine's identity and converts the answer to RDMSLoginInfo. It also sets isLogged,
		/// which controls ExecuteAction's session-expiry retries. No ExecuteAction retry wraps this
		/// call.
		/// </summary>
		public RDMSLoginInfo Login(string userName, LoginParameters parameters, CancellationToken? cancellationToken = default)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(Login), true, ProfilerLevel.ApiPublic))
			{
				WebServerInfo serverInfo = this.DataSource.ServerInfo;

				// A server-info lookup that failed with a stored exception stops the login by
				// rethrowing that exception.
				if (serverInfo.Failed && serverInfo.Exception != null)
				{
					throw serverInfo.Exception;
				}

				// Modifies the caller's LoginParameters object in place.
				parameters.LocalMachineName = Environment.MachineName;
				parameters.LocalUserName = SecurityManager.CurrentWindowsUserName;
				InfoDataEntity<LoginEntity> loginEntity = ExecuteAnonymousAction(() => this.webClient.LoginWithPartial(userName, parameters, cancellationToken));

				// No login entity means failure: isLogged is cleared and a bare Failed info is
				// returned instead of null.
				if (loginEntity.Data == null)
				{
					this.isLogged = false;
					return new RDMSLoginInfo { Result = ServerLoginResult.Failed };
				}

				RDMSLoginInfo rdmsLoginInfo = ToRDMSLogin(loginEntity.Data);
				// Partial outcomes count as logged in. For example, Need2FA sets isLogged, so a
				// later InvalidSessionKey response triggers a retry instead of being returned as
				// is.
				this.isLogged = rdmsLoginInfo.Result == ServerLoginResult.Succeed || rdmsLoginInfo.Result == ServerLoginResult.NeedToChangePassword || rdmsLoginInfo.Result == ServerLoginResult.Need2FA;
				ProcessProfilerLogs(rdmsLoginInfo);

				return rdmsLoginInfo;
			}
		}

		/// <summary>
		/// Forwards server-side profiler lines, each prefixed "Remote: ", to the local profiler
		/// when remote profiling is enabled; null info or an empty log list does nothing.
		/// </summary>
		private static void ProcessProfilerLogs(RDMSLoginInfo loginInfo)
		{
			if (loginInfo == null)
			{
				return;
			}

			if (!ProfileManager.IsRemoteEnabled)
			{
				return;
			}

			if (!ArrayUtils.IsNullOrEmpty(loginInfo.ProfilerLogs))
			{
				loginInfo.ProfilerLogs.ForEach(l => ProfileManager.LogDebug($"Remote: {l}", ProfilerLevel.Remote));
			}
		}

		public BaseResultEntity MarkAsClosed(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(MarkAsClosed), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.MarkAsClosed(connectionID));
			}
		}

		public BaseResultEntity MarkAsClosedRunnings(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(MarkAsClosedRunnings), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.MarkAsClosedRunnings(connectionID));
			}
		}

		/// <summary>
		/// Makes sure a configured client exists without logging in. It is safe to call repeatedly:
		/// the client is created once, but certificate, Windows-authentication and profiler
		/// settings are re-applied on every call.
		/// </summary>
		public void PrepareLogin()
		{
			// Reads the local field, not the property, so the early return applies only to a
			// cancel recorded while no client existed.
			if (this.userCanceled)
			{
				return;
			}

			if (this.webClient == null)
			{
				// Base address is DataSource.Server plus ApiRoute; the Timeout in effect at this
				// moment is fixed for the client's lifetime.
				this.webClient = new RDMSWebClient(this.DataSource.Server + ApiRoute, this.Timeout, "RDM", "9.9", "Generic");
			}

			this.InitialiseClientAuthentication(this.ClientCertificateAuthentication, this.ClientCertificateThumbprint);
			this.webClient.UseWindowsAuthentication = this.DataSource.GetWindowsAuthentication();

			this.webClient.ProfilerEnabled = ProfileManager.IsRemoteEnabled;
			// Runs after the client exists, so this clears the client's own cancel flag.
			UserCanceled = false;
		}

		public BaseResultEntity ReleaseLockEdit(Guid connectionID)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ReleaseLockEdit), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.ReleaseLockEdit(connectionID));
			}
		}

		public bool ResetPassword(UserEntity user, string newPassword)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ResetPassword), true, ProfilerLevel.ApiPublic))
			{
				// Anonymous call outside ExecuteAction; true only for a non-null result with
				// Result Succeed.
				SaveInfoEntity result = ExecuteAnonymousAction(() => this.webClient.ResetPassword(user, newPassword));

				return result != null && result.Result == SaveResult.Succeed;
			}
		}

		public void ResetServerCache(ServerCacheElement cacheElement = ServerCacheElement.All)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ResetServerCache), true, ProfilerLevel.ApiPublic))
			{
				// Calls through the logging-in property but not through ExecuteAction, so
				// exceptions reach the caller unchanged.
				this.WebClient.InvalidateCacheElement(cacheElement);
			}
		}

		/// <summary>
		/// Drops the client so the next PrepareLogin builds a new one with the current server and
		/// Timeout.
		/// </summary>
		public void ResetWebClient()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ResetWebClient), true, ProfilerLevel.ApiPublic))
			{
				// Nulling first makes the following UserCanceled assignment write the local field,
				// so the next PrepareLogin is not blocked by an old cancel.
				this.webClient = null;
				UserCanceled = false;
			}
		}

		public bool SafeNetValidation(string accountName, string passCode)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SafeNetValidation), true, ProfilerLevel.ApiPublic))
			{
				// Anonymous call wrapped in ExecuteActionData, so the account name and pass code
				// are validated without a session and the Data flag is returned.
				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.SafeNetValidation(accountName, passCode)));
			}
		}

		public void SaveAccessRequest(AccessRequestEntity accessRequest)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveAccessRequest), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.SaveAccessRequest(accessRequest));
			}
		}

		public BaseResultEntity SaveAccount(UserProfileModel accountInfo)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveAccount), true, ProfilerLevel.ApiPublic))
			{
				// Anonymous save wrapped in ExecuteActionResult, so a missing response becomes a
				// Failed result instead of null.
				return ExecuteActionResult(() => ExecuteAnonymousAction(() => this.webClient.SaveAccount(accountInfo)));
			}
		}

		public BaseResultEntity SaveAttachment(AttachmentItem attachment, CancellationToken? cancellationToken = default)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveAttachment), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveAttachment(attachment, cancellationToken));
			}
		}

		public BaseResultEntity SaveBackupJob(BackupJobEntity backupJob)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveBackupJob), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveBackupJob(backupJob));
			}
		}

		/// <summary>
		/// Unlike most save methods, this returns ExecuteAction's result directly, so callers may
		/// receive null when cancelled or when no entity came back.
		/// </summary>
		public BaseResultEntity SaveConnection(ConnectionInfoEntity connection)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveConnection), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteAction(() => WebClient.SaveConnection(connection));
			}
		}

		public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveConnectionOverride), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveConnectionOverride(connectionOverride));
			}
		}

		public BaseResultEntity SaveConnections(ConnectionInfoEntity[] connectionInfos)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveConnections), true, ProfilerLevel.ApiPublic))
			{
				// Batch save, also returning ExecuteAction's result directly, so null is possible.
				return ExecuteAction(() => WebClient.SaveConnections(connectionInfos));
			}
		}

		public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveDataSourceSettings), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveDataSourceSettings(dataSourceSettings));
			}
		}

		public BaseResultEntity SaveGroupInfo(string originalName, GroupInfoEntity groupInfo)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveGroupInfo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveGroupInfo(originalName, groupInfo));
			}
		}

		public BaseResultEntity SaveLicenses(DataSourceLicense[] licenses)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveLicenses), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveLicenses(licenses));
			}
		}

		public BaseResultEntity SaveLicenseUsers(LicenseAssignmentEntity[] licenseAssigment)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveLicenseUsers), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveLicenseUsers(licenseAssigment));
			}
		}

		public BaseResultEntity SavePermissions(DataSourcePermissionModel model)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SavePermissions), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveDataSourcePermissions(model));
			}
		}

		public BaseResultEntity SaveRepository(RepositoryEntity repository)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveRepository), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveRepository(repository));
			}
		}

		public BaseResultEntity SaveRepositoryRoles(Guid repositoryId, RepositoryAssignmentEntity[] rolesAssigment)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveRepositoryRoles), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveRepositoryRoles(repositoryId, rolesAssigment));
			}
		}

		public BaseResultEntity SaveRepositoryUsers(Guid repositoryId, RepositoryAssignmentEntity[] usersAssigment)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveRepositoryUsers), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveRepositoryUsers(repositoryId, usersAssigment));
			}
		}

		public BaseResultEntity SaveRole(RoleEntity role, SaveRoleElement saveElement)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveRole), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveRole(role, saveElement));
			}
		}

		public BaseResultEntity SaveRoleAssignments(Guid roleId, RoleAssignment[] assignments)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveRoleAssignments), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveRoleAssignments(roleId, assignments));
			}
		}

		public BaseResultEntity SaveSecurityGroupsAssignments(Guid securityGroupId, SecurityGroupAssignment[] assigments)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveSecurityGroupsAssignments), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveSecurityGroupAssignments(securityGroupId, assigments));
			}
		}

		public BaseResultEntity SaveTodo(TodoEntity todo)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveTodo), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveTodo(todo));
			}
		}

		public BaseResultEntity SaveTwoFactorInfo(TwoFactorInfo twoFactorInfo)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveTwoFactorInfo), true, ProfilerLevel.ApiPublic))
			{
				// Creates the client if needed; the save then uses the field, so it needs no prior
				// login through the property.
				this.PrepareLogin();
				BaseResultEntity result = ExecuteActionResult(() => this.webClient.SaveTwoFactorInfo(twoFactorInfo));

				// ExecuteActionResult never returns null, so Result can be read directly. On
				// success the cached two-factor info is invalidated and the new info stored on the
				// data source.
				if (result.Result == SaveResult.Succeed)
				{
					((RDMSSecuritySubDataSource)DataSource.Security).ResetCachedUserTwoFactorInfo();
					DataSource.TwoFactorInfo = twoFactorInfo;
				}

				return result;
			}
		}

		public BaseResultEntity SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveTwoFactorInfo), true, ProfilerLevel.ApiPublic))
			{
				// No PrepareLogin here, so the client field must already exist.
				BaseResultEntity result = ExecuteActionResult(() => this.webClient.SaveTwoFactorInfo(userSecurityEntityID, twoFactorInfo));

				if (result.Result == SaveResult.Succeed)
				{
					((RDMSSecuritySubDataSource)DataSource.Security).ResetCachedUserTwoFactorInfo();

					// The data source's own two-factor info is replaced only when the edited
					// security entity belongs to the logged-in user; the ID string is parsed only
					// after a successful save.
					if (DataSource.LoginInfo.User.UserSecurity.ID == Guid.Parse(userSecurityEntityID))
					{
						DataSource.TwoFactorInfo = twoFactorInfo;
					}
				}

				return result;
			}
		}

		public BaseResultEntity SaveUser(UserEntity user, SaveUserElement saveElement)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveUser), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveUser(user, saveElement));
			}
		}

		public BaseResultEntity SaveUserRoamingSetting(UserRoamingSettingModel roamingSetting)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveUserRoamingSetting), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveUserRoamingSetting(roamingSetting));
			}
		}

		public BaseResultEntity SaveUserSettings(string xml)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SaveUserSettings), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.SaveUserSettings(xml));
			}
		}

		public BaseResultEntity SendValidationCodeEmail()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SendValidationCodeEmail), true, ProfilerLevel.ApiPublic))
			{
				// All three e-mail overloads prepare the client and use the anonymous path, so a
				// code can be sent during login before a session exists.
				this.PrepareLogin();

				return ExecuteActionResult(() => ExecuteAnonymousAction(() => this.webClient.SendValidationCodeEmail()));
			}
		}

		public BaseResultEntity SendValidationCodeEmail(string receipient, string secretKey)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SendValidationCodeEmail), true, ProfilerLevel.ApiPublic))
			{
				this.PrepareLogin();

				return ExecuteActionResult(() => ExecuteAnonymousAction(() => this.webClient.SendValidationCodeEmail(receipient, secretKey)));
			}
		}

		public BaseResultEntity SendValidationCodeEmail(Guid userID, string receipient, string secretKey)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SendValidationCodeEmail), true, ProfilerLevel.ApiPublic))
			{
				this.PrepareLogin();

				return ExecuteActionResult(() => ExecuteAnonymousAction(() => this.webClient.SendValidationCodeEmail(userID, receipient, secretKey)));
			}
		}

		public Message SendValidationCodeSms()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SendValidationCodeSms), true, ProfilerLevel.ApiPublic))
			{
				this.PrepareLogin();

				// The SMS overloads return the message entity from the response's Data, or null
				// when no response came back.
				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.SendValidationCodeSms()));
			}
		}

		public Message SendValidationCodeSms(string receipient, string secretKey)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SendValidationCodeSms), true, ProfilerLevel.ApiPublic))
			{
				this.PrepareLogin();

				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.SendValidationCodeSms(receipient, secretKey)));
			}
		}

		public Message SendValidationCodeSms(Guid userID, string receipient, string secretKey)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SendValidationCodeSms), true, ProfilerLevel.ApiPublic))
			{
				this.PrepareLogin();

				return ExecuteActionData(() => ExecuteAnonymousAction(() => this.webClient.SendValidationCodeSms(userID, receipient, secretKey)));
			}
		}

		public void SetResetTwoFactor(string userID, bool resetTwoFactor)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SetResetTwoFactor), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.SetResetTwoFactor(userID, resetTwoFactor));
			}
		}

		public ServerUserType[] SupportedServerUserTypes()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(SupportedServerUserTypes), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionMultipleData(() => WebClient.SupportedServerUserTypes());
			}
		}

		/// <summary>
		/// Reports whether a login through the WebClient property yields a client. Any TouchProxy
		/// call that starts while another is still inside that read returns false instead of
		/// starting a second login.
		/// </summary>
		public bool TouchProxy()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(TouchProxy), true, ProfilerLevel.ApiPublic))
			{
				if (this.canGetWebClient)
				{
					this.canGetWebClient = false;

					try
					{
						return this.WebClient != null;
					}
					finally
					{
						// Restored in finally so an exception from the login does not leave
						// TouchProxy permanently returning false.
						this.canGetWebClient = true;
					}
				}

				return false;
			}
		}

		public void UnlockAccessRequest(Guid id)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UnlockAccessRequest), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.UnlockAccessRequest(id));
			}
		}

		public BaseResultEntity UnlockUsers(string[] users)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UnlockUsers), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.UnlockUsers(users));
			}
		}

		public void UpdateAccessRequestStatus(Guid id, AccessRequestStatus status)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdateAccessRequestStatus), true, ProfilerLevel.ApiPublic))
			{
				ExecuteAction(() => WebClient.UpdateAccessRequestStatus(id, status));
			}
		}

		public ConnectionHandbookPage UpdateConnectionHandbookPage(ConnectionHandbookPage connectionHandbookPage)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdateConnectionHandbookPage), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.UpdateConnectionHandbookPage(connectionHandbookPage));
			}
		}

		public BaseResultEntity UpdateConnectionHandbookPageSummaries(ConnectionHandbookPageSummary[] summaries)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdateConnectionHandbookPageSummaries), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.UpdateConnectionHandbookPageSummaries(summaries));
			}
		}

		public BaseResultEntity UpdateLogEntry(ConnectionLogEntity logEntry)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdateLogEntry), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.UpdateLogEntry(logEntry));
			}
		}

		public BaseResultEntity UpdateLogEntryEnd(LogConnectionClosedInfo logEntryId, DateTime endDateTime, string closePrompt)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdateLogEntryEnd), true, ProfilerLevel.ApiPublic))
			{
				// Only the closed-info entity converted by ToEntity is sent with the request.
				return ExecuteActionResult(() => WebClient.UpdateLogEntryEnd(logEntryId.ToEntity()));
			}
		}

		public BaseResultEntity UpdatePasswordConfiguration(PasswordConfiguration passwordConfiguration)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdatePasswordConfiguration), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.UpdatePasswordConfiguration(passwordConfiguration));
			}
		}

		public BaseResultEntity UpdateUserName(UserEntity user)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UpdateUserName), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.UpdateUserName(user));
			}
		}

		public BaseResultEntity UploadAttachmentDocument(Guid attachmentID, byte[] data, CancellationToken? cancellationToken = default)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(UploadAttachmentDocument), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionResult(() => WebClient.UploadAttachmentDocument(attachmentID, data, cancellationToken));
			}
		}

		/// <summary>
		/// A WebException is shown to the user and gives false. Other exceptions propagate, since
		/// this anonymous call is not wrapped in ExecuteAction.
		/// </summary>
		public bool Validate2fa(TwoFactorInfo twoFactorInfo)
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(Validate2fa), true, ProfilerLevel.ApiPublic))
			{
				try
				{
					SaveInfoEntity result = ExecuteAnonymousAction(() => this.webClient.Validate2fa(twoFactorInfo));
					return result != null && result.Result == SaveResult.Succeed;
				}
				catch (WebException e)
				{
					UIManager.ShowErrorMessage(e.Message);
					return false;
				}
			}
		}

		public bool ValidateToken()
		{
			using (DebugStopwatchManager.Create(ProfilerLabelPrefix + nameof(ValidateToken), true, ProfilerLevel.ApiPublic))
			{
				return ExecuteActionData(() => WebClient.ValidateToken());
			}
		}

		/// <summary>
		/// Re-applies the profiler switch and certificate settings to whichever client exists after
		/// a login; without a client it does nothing.
		/// </summary>
		private void ConfigureWebClient()
		{
			if (this.webClient == null)
			{
				return;
			}

			this.webClient.ProfilerEnabled = ProfileManager.IsRemoteEnabled;
			this.InitialiseClientAuthentication(this.ClientCertificateAuthentication, this.ClientCertificateThumbprint);
		}

		/// <summary>
		/// Central request runner: it returns the response, default, or throws a cancel or offline
		/// exception. A normal response is returned after checks for session loss, "Not Found" and
		/// "Service Unavailable". HTTP failures are split into retry, cancel and go-offline cases.
		/// Other exceptions get one retry after a 300 ms pause.
		/// </summary>
		private T ExecuteAction<T>(ExecuteActionDelegate<T> action, ExecuteActionLogMode logMode = ExecuteActionLogMode.SilentError) where T : BaseResultEntity
		{
			// A cancelled client short-circuits every wrapped call, so nothing is sent and default
			// is returned.
			if (this.UserCanceled)
			{
				return default;
			}

			// The label gets the delegate's method name only when profiling is on, which avoids
			// the reflection cost otherwise.
			string log = "WebAPI";

			if (DebugStopwatchManager.IsProfilingEnabled)
			{
				log = $"{log}.{ReflectionUtils.ExtractDelegateMethodName(action)}";
			}

			using (DebugStopwatchManager.Create(log, true, ProfilerLevel.Instruction))
			{
				try
				{
					// Exceptions raised in this block, including those from RetryAction and the
					// throws below, land in the handlers that follow; cancel exceptions are
					// rethrown there.
					T ret = action();

					if (ret == null)
					{
						return default;
					}

					// Session expiry is retried only while this client believes it is logged in.
					// The data source is marked logged out first, so the rerun logs in again
					// through the WebClient property.
					if (this.isLogged && ret.Result == SaveResult.InvalidSessionKey)
					{
						this.DataSource.IsLogged = false;
						return this.RetryAction(action, log);
					}

					// A "Not Found" message before login is treated as a cancellation; after login
					// it triggers a retry.
					if (ret.ErrorMessage == "Not Found")
					{
						if (!this.isLogged)
						{
							throw new UserCancelConnectionException();
						}

						return this.RetryAction(action, log);
					}

					// Both conditions must hold: only an Error result carrying this message
					// becomes a go-offline request.
					if (ret.ErrorMessage == "Service Unavailable" && ret.Result == SaveResult.Error)
					{
						throw new TryGoOfflineException(MsgResources.DVLSIsUnreachableCheckYourConnectionAndMakeSureTheServerIsntOffline);
					}

					return ret;
				}
				catch (WebException serviceError)
				{
					HttpWebResponse httpWebResponse = serviceError.Response as HttpWebResponse;

					// A 401 response is treated like an expired session and retried after a
					// logoff.
					if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
					{
						return this.RetryAction(action, log);
					}

					bool handled = false;

					// Only SilentError, the default, and Debug log the error; any other mode
					// leaves handled false.
					switch (logMode)
					{
						case ExecuteActionLogMode.SilentError:
							handled = LogManager.LogSilentErrorWithoutErrorHandling(serviceError);
							break;
						case ExecuteActionLogMode.Debug:
							handled = LogManager.LogDebug(serviceError, true, true);
							break;
					}

					// A handled error ends the call: in offline mode it becomes a
					// GoOfflineException with the prompt disabled, otherwise a cancel exception
					// carrying the original message.
					if (handled)
					{
						if (this.DataSource.IsOffline)
						{
							throw new GoOfflineException(serviceError.Message) { DisablePrompt = true };
						}

						throw new UserCancelConnectionException(serviceError.Message);
					}

					// An unhandled 503 asks the caller to go offline; any other WebException is
					// retried once.
					if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
					{
						throw new TryGoOfflineException(serviceError.Message);
					}

					return this.RetryAction(action, log);
				}
				catch (Exception e)
				{
					// Cancellations pass through untouched so callers can stop.
					if (ErrorManager.IsException<UserCancelConnectionException>(e))
					{
						throw;
					}

					// Other failures are logged unless the user already cancelled, then the method
					// pauses 300 ms and falls through to the second attempt below.
					if (!this.UserCanceled)
					{
						LogManager.LogSilentError(e, true);
					}

					Thread.Sleep(300);
				}

				// A cancel raised during the first attempt ends the call with default instead of
				// retrying.
				if (UserCanceled)
				{
					return default;
				}

				try
				{
					return RetryAction(action, log);
				}
				catch (WebException serviceError)
				{
					HttpWebResponse httpWebResponse = serviceError.Response as HttpWebResponse;

					if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
					{
						throw new TryGoOfflineException(serviceError.Message);
					}

					throw;
				}
				catch (Exception e)
				{
					// Non-web failures on the retry are rethrown unless they are cancellations,
					// which are rethrown too, or the user cancelled meanwhile, which gives
					// default.
					if (ErrorManager.IsException<UserCancelConnectionException>(e))
					{
						throw;
					}

					if (UserCanceled)
					{
						return default;
					}

					throw;
				}
			}
		}

		/// <summary>
		/// Returns the response's Data, or default when no response came back; the Result code is
		/// not checked, so an unsuccessful response still yields whatever Data it carries.
		/// </summary>
		private T ExecuteActionData<T>(ExecuteActionDelegate<InfoDataEntity<T>> action)
		{
			InfoDataEntity<T> result = ExecuteAction(action);

			if (result == null)
			{
				this.LogActionReturnedNullError(action);
				return default;
			}

			return result.Data;
		}

		private T[] ExecuteActionMultipleData<T>(ExecuteActionDelegate<InfoMultipleDataEntity<T>> action)
		{
			// A null response becomes an empty array; a response whose Data is null is returned as
			// null.
			InfoMultipleDataEntity<T> result = ExecuteAction(action);

			if (result == null)
			{
				this.LogActionReturnedNullError(action);
				// Empty array rather than null, so callers can enumerate without a null check in
				// this case.
				return new T[0];
			}

			return result.Data;
		}

		/// <summary>
		/// Never returns null: a missing response is logged and replaced with a synthetic result
		/// whose Result is Failed.
		/// </summary>
		private BaseResultEntity ExecuteActionResult<T>(ExecuteActionDelegate<T> action) where T : BaseResultEntity
		{
			BaseResultEntity result = ExecuteAction(action);

			if (result == null)
			{
				this.LogActionReturnedNullError(action);

				result = new BaseResultEntity
				{
					Result = SaveResult.Failed
				};
			}

			return result;
		}

		/// <summary>
		/// Runs a request that needs no session. It ensures the client exists through PrepareLogin
		/// and invokes the delegate directly, with no result inspection or retry. Without a data
		/// source it returns default and sends nothing.
		/// </summary>
		private T ExecuteAnonymousAction<T>(ExecuteActionDelegate<T> action) where T : BaseResultEntity
		{
			if (this.DataSource == null)
			{
				return default;
			}

			this.PrepareLogin();
			return action();
		}

		/// <summary>
		/// Applies the certificate mode to the current client, if any.
		/// </summary>
		private void InitialiseClientAuthentication(ClientCertificateAuthentication clientAuthentication, string thumbprint)
		{
			if (this.webClient != null)
			{
				switch (clientAuthentication)
				{
					case ClientCertificateAuthentication.Disabled:
						// Disabled lets the HTTP stack choose any certificate automatically.
						this.webClient.ClientCertificateOption = ClientCertificateOption.Automatic;
						break;
					case ClientCertificateAuthentication.Enabled:
						// Enabled switches to manual selection and looks up the configured
						// thumbprint in the current user's personal store; opening with
						// OpenExistingOnly does not create the store.
						this.webClient.ClientCertificateOption = ClientCertificateOption.Manual;

						var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
						store.Open(OpenFlags.OpenExistingOnly);

						try
						{
							// The false argument returns matching certificates even if they are
							// not valid, for example expired.
							var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

							// With no match the miss is only logged and the client's certificate
							// is left as it was; with several matches the first is used.
							if (certificates.Count < 1)
							{
								LogManager.LogDebug(MsgResources.DPSClientAuthNoMatchingCertificateFound);
							}
							else
							{
								this.webClient.ClientCertificate = certificates[0];
							}
						}
						finally
						{
							// The store is closed even if the search throws; other enum values
							// skip this block entirely.
							store.Close();
						}

						break;
				}
			}
		}

		/// <summary>
		/// Logs a null response with the same WebAPI label scheme as ExecuteAction, including the
		/// delegate's method name only when profiling is on.
		/// </summary>
		private void LogActionReturnedNullError<T>(ExecuteActionDelegate<T> action) where T : BaseResultEntity
		{
			string log = "WebAPI";

			if (DebugStopwatchManager.IsProfilingEnabled)
			{
				log = $"{log}.{ReflectionUtils.ExtractDelegateMethodName(action)}";
			}

			LogManager.LogSilentError($"{log} returned null.", false);
		}

		/// <summary>
		/// Second and last attempt for a request: pause, log the data source off, then rerun the
		/// delegate. Delegates that read the WebClient property log in again during the rerun,
		/// while anonymous delegates reuse the field as is.
		/// </summary>
		private T RetryAction<T>(ExecuteActionDelegate<T> action, string label) where T : BaseResultEntity
		{
			// Waits 300 ms before the logoff and rerun.
			Thread.Sleep(300);
			this.DataSource.Logoff();

			// The rerun may need to prompt, for example for credentials, so on a thread that
			// cannot prompt the request is abandoned with a cancel exception.
			if (!ThreadManager.CanPromptFromCurrentThread)
			{
				throw new UserCancelConnectionException("Request failed on background thread.");
			}

			using (DebugStopwatchManager.Create($"{label} (Retry)", true, ProfilerLevel.Instruction))
			{
				try
				{
					T retryRet = action();

					if (retryRet == null)
					{
						return default;
					}

					// Losing the session again right after a fresh login is treated as a
					// cancellation instead of looping.
					if (retryRet.Result == SaveResult.InvalidSessionKey)
					{
						throw new UserCancelConnectionException();
					}

					return retryRet;
				}
				catch (NullReferenceException)
				{
					// A null reference during the rerun yields default when the client field is
					// null at that point; otherwise it is rethrown.
					if (this.webClient == null)
					{
						return default;
					}

					throw;
				}
			}
		}
	}
}
