/*
 * Logs in to a Keeper vault through the KeeperSecurity SDK, syncs it down and flattens its records
 * into KeeperRecord objects tagged with their folder. It also maps between the SDK's enums and the
 * application's Keeper* enums. GetAccounts runs the login on a background task and pumps UI events
 * on the calling thread. During login the SDK calls back into the nested KeeperAuthUI for a data
 * key, device approval, an SSO token, a two-factor code or a password, and each callback shows
 * dialogs. The callbacks record their task and progress flags in static properties. Those
 * properties are shared by all callers, and GetAccounts sets every flag true and waits briefly on
 * the stored tasks when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using KeeperSecurity.Authentication;
using KeeperSecurity.Authentication.Async;
using KeeperSecurity.Configuration;
using KeeperSecurity.Vault;
using Daldevel.RemoteDesktopManager.Kernel;
using KeeperSecurity.Utils;
using System.Windows.Forms;
using TwoFactorDuration = KeeperSecurity.Authentication.TwoFactorDuration;
using DeviceApprovalChannel = KeeperSecurity.Authentication.DeviceApprovalChannel;
using Daldevel.RemoteDesktopManager.Properties;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class KeeperManager
    {
        /// <summary>
        /// Its ASCII bytes key the AES protector that guards the stored SDK configuration.
        /// </summary>
        private const string ENCRYPTION_KEY = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        /// <summary>
        /// Serves both as the name the protector is registered under and as the SecurityAlgorithm
        /// the cache selects, so the two uses must stay identical.
        /// </summary>
        private const string PROTECTION_NAME = "protection";

        /// <summary>
        /// These three flags are written by the KeeperAuthUI callbacks and forced to true when
        /// GetAccounts finishes, whatever the outcome.
        /// </summary>
        public static bool DataKeyReceived { get; set; }
        public static bool DeviceApprovalDone { get; set; }
        public static bool TwoFactorDone { get; set; }
        /// <summary>
        /// The callbacks keep their background tasks here so GetAccounts can wait up to 2 s on each
        /// before returning.
        /// </summary>
        public static Task<bool> DataKeyTask { get; set; }
        public static Task<bool> DeviceApprovalTask { get; set; }
        public static Task<bool> TwoFactorTask { get; set; }
        /// <summary>
        /// Only KeeperPush maps by name; every other channel becomes AdminApproval.
        /// </summary>
        public static KeeperDataKeyShareChannel ConvertDataKeyShareChannel(DataKeyShareChannel channel)
        {
            switch (channel)
            {
                case DataKeyShareChannel.KeeperPush: return KeeperDataKeyShareChannel.KeeperPush;
                default: return KeeperDataKeyShareChannel.AdminApproval;
            }
        }
        /// <summary>
        /// KeeperPush and TwoFactorAuth map by name; any other value, Email included, falls back to
        /// Email.
        /// </summary>
        public static DeviceApprovalChannel ConvertDeviceApprovalChannel(KeeperDeviceApprovalChannel channel)
        {
            switch (channel)
            {
                case KeeperDeviceApprovalChannel.KeeperPush: return DeviceApprovalChannel.KeeperPush;
                case KeeperDeviceApprovalChannel.TwoFactorAuth: return DeviceApprovalChannel.TwoFactorAuth;
            }
            return DeviceApprovalChannel.Email;
        }
        /// <summary>
        /// This is the inverse of the previous mapping, again with Email as the fallback.
        /// </summary>
        public static KeeperDeviceApprovalChannel ConvertDeviceApprovalChannel(DeviceApprovalChannel channel)
        {
            switch (channel)
            {
                case DeviceApprovalChannel.KeeperPush: return KeeperDeviceApprovalChannel.KeeperPush;
                case DeviceApprovalChannel.TwoFactorAuth: return KeeperDeviceApprovalChannel.TwoFactorAuth;
            }
            return KeeperDeviceApprovalChannel.Email;
        }
        /// <summary>
        /// Every30Days and Forever map by name; any other value becomes EveryLogin.
        /// </summary>
        public static KeeperTwoFactorDuration ConvertDuration(TwoFactorDuration duration)
        {
            switch (duration)
            {
                case TwoFactorDuration.Every30Days: return KeeperTwoFactorDuration.Every30Days;
                case TwoFactorDuration.Forever: return KeeperTwoFactorDuration.Forever;
            }
            return KeeperTwoFactorDuration.EveryLogin;
        }
        /// <summary>
        /// This is the inverse of the previous mapping, again defaulting to EveryLogin.
        /// </summary>
        public static TwoFactorDuration ConvertDuration(KeeperTwoFactorDuration duration)
        {
            switch (duration)
            {
                case KeeperTwoFactorDuration.Every30Days: return TwoFactorDuration.Every30Days;
                case KeeperTwoFactorDuration.Forever: return TwoFactorDuration.Forever;
            }
            return TwoFactorDuration.EveryLogin;
        }
        /// <summary>
        /// Renames three channels: TextMessage to SMS, DuoSecurity to Duo and RSASecurID to
        /// RSAKeyFob. Channels not listed become Unknown.
        /// </summary>
        public static KeeperTwoFactorChannel ConvertTwoFactorChannel(TwoFactorChannel channel)
        {
            switch (channel)
            {
                case TwoFactorChannel.Authenticator: return KeeperTwoFactorChannel.Authenticator;
                case TwoFactorChannel.TextMessage: return KeeperTwoFactorChannel.SMS;
                case TwoFactorChannel.DuoSecurity: return KeeperTwoFactorChannel.Duo;
                case TwoFactorChannel.RSASecurID: return KeeperTwoFactorChannel.RSAKeyFob;
                case TwoFactorChannel.KeeperDNA: return KeeperTwoFactorChannel.KeeperDNA;
                case TwoFactorChannel.SecurityKey: return KeeperTwoFactorChannel.SecurityKey;
            }

            return KeeperTwoFactorChannel.Unknown;
        }
        /// <summary>
        /// On success, returns the synced vault and its records. Returns (null, null) after logging
        /// and showing a message on an unexpected error, or when no vault was produced. Throws
        /// UserCancelConnectionException when the SDK reports that the login was canceled.
        /// </summary>
        public static (VaultOnline, KeeperRecord[]) GetAccounts(string username, string password)
        {
            // The task body catches everything and returns null, so the error travels through this
            // captured variable rather than through a faulted task.
            Exception exception = null;
            var loadTask = Task.Run(async () =>
            {
                try
                {
                    var configLoader = new KeeperJsonConfigurationLoader();
                    var protFactory = new ConfigurationProtectionFactory();
                    // The protector must be registered before the storage is built, because the
                    // cache refers to it by name.
                    protFactory.RegisterProtection(PROTECTION_NAME, new KeeperEncryptionAesV2Protector(Encoding.ASCII.GetBytes(ENCRYPTION_KEY)));
                    var configStorage = new JsonConfigurationStorage(new JsonConfigurationCache(configLoader)
                    {
                        SkipSecurity = false,
                        ConfigurationProtection = protFactory,
                        SecurityAlgorithm = PROTECTION_NAME,
                    });
                    // A new KeeperAuthUI is created per call; its callbacks drive all the login
                    // prompts.
                    var auth = new Auth(new KeeperAuthUI(), configStorage);
                    return await LoadVaultData(auth, username, password);
                }
                catch(Exception ex)
                {
                    exception = ex;
                    return null;
                }
            });

            VaultOnline vaultOnline;
            try
            {
                // The login's prompts run on the main thread: its events go on while it waits.
                while (!loadTask.IsCompleted)
                {
                    UIManager.Sleep(10);
                    ApplicationManager.DoEvents();
                }

                // The task has already completed here, so Result does not block; it is null when
                // the body caught an exception.
                vaultOnline = loadTask.Result;
            }
            finally
            {
                // Runs even when waiting fails. It marks every stage done and then gives each
                // stored callback task up to 2000 ms to finish; a timeout just moves on.
                DeviceApprovalDone = true;
                TwoFactorDone = true;
                DataKeyReceived = true;

                DeviceApprovalTask?.Wait(2000);
                TwoFactorTask?.Wait(2000);
                DataKeyTask?.Wait(2000);
            }
            // Runs after the finally block, so the flags are already set when the cancellation
            // reaches the caller.
            if (exception is KeeperSecurity.Authentication.KeeperCanceled)
            {
                throw new UserCancelConnectionException();
            }

            // A captured UserCancelConnectionException is neither reported nor rethrown. Because
            // the task then returned null, execution ends at the null check below with (null,
            // null).
            if (exception != null && !(exception is UserCancelConnectionException))
            {
                LogManager.LogSilentError(exception);
                UIManager.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return (null, null);
            }

            if (vaultOnline == null)
            {
                LogManager.LogDebug("Keeper: vault is null.");
                return (null, null);
            }
            return (vaultOnline, LoadRecords(vaultOnline).ToArray());
        }
        /// <summary>
        /// Indexes all records by Uid, so a duplicate Uid would make ToDictionary throw. Root
        /// folder records come first, then each folder in order. A Uid listed in a folder but
        /// missing from Records is skipped, and a record listed in two folders yields two
        /// KeeperRecord objects. Records listed in no folder are left out.
        /// </summary>
        private static List<KeeperRecord> LoadRecords(VaultOnline vault)
        {
            var dataRecords = vault.Records.ToDictionary(x => x.Uid);
            var recordList = new List<KeeperRecord>();

            foreach (var rootRecord in vault.RootFolder.Records)
            {
                if (dataRecords.TryGetValue(rootRecord, out var record))
                {
                    var keeperRecord = new KeeperRecord(record)
                    {
                        Folder = vault.RootFolder
                    };
                    recordList.Add(keeperRecord);
                }
            }

            foreach (var folder in vault.Folders)
            {
                foreach (var recordUid in folder.Records)
                {
                    if (dataRecords.TryGetValue(recordUid, out var record))
                    {
                        var keeperRecord = new KeeperRecord(record)
                        {
                            Folder = folder,
                        };
                        recordList.Add(keeperRecord);
                    }
                }
            }
            return recordList;
        }
        private static async Task<VaultOnline> LoadVaultData(IAuthentication auth, string username, string password)
        {
            // The Login call used here is reached through the IAuth cast.
            await ((IAuth)auth).Login(username, password);
            // Login can return without an authenticated session. The exception thrown here is
            // caught in GetAccounts and reported as an unexpected error.
            if (!auth.IsAuthenticated())
            {
                throw new Exception("Keeper: Unable to login.");
            }

            var vaultOnline = new VaultOnline(auth);
            // The vault data is pulled down before returning, so LoadRecords can read it straight
            // away.
            await vaultOnline.SyncDown();
            return vaultOnline;
        }


        /// <summary>
        /// Each callback returns a Task&lt;bool&gt; that yields false when the user cancels a
        /// dialog and true otherwise.
        /// </summary>
        public class KeeperAuthUI : IAuthUI, IAuthSsoUI
        {
            /// <summary>
            /// On its first pass it shows the channel chooser; any result other than OK returns
            /// false. If invoking the chosen channel's action succeeds, that channel becomes the
            /// one waited on; if it fails, the error is logged and the chooser is shown again. The
            /// waiting dialog then returns false on Cancel and true otherwise; the code it returns
            /// is not used.
            /// </summary>
            public Task<bool> WaitForDataKey(IDataKeyChannelInfo[] channels, CancellationToken token)
            {
                DeviceApprovalDone = true;
                DataKeyReceived = false;
                DataKeyTask = Task.Run(async () =>
                {
                    IDataKeyChannelInfo waitingChannel = null;
                    while (true)
                    {
                        if (waitingChannel == null)
                        {
                            var resultDataKey = UIService.ShowWaitingForKeeperDataKeyChannelInfo(channels);
                            if (resultDataKey.Item1 != DialogResult.OK)
                                return false;

                            try
                            {
                                await resultDataKey.Item2.InvokeGetDataKeyAction();
                                waitingChannel = resultDataKey.Item2;
                            }
                            catch (Exception ex)
                            {
                                LogManager.LogDebugErrorWithoutErrorHandling(ex);
                            }
                        }
                        else
                        {
                            var waitingResult =
                                UIService.ShowWaitingForKeeperCodeOrPush(
                                    true,
                                    false,
                                    true, 
                                    false,
                                    false);
                            switch (waitingResult.Item1)
                            {
                                case DialogResult.Cancel:
                                    return false;
                            }
                            return true;
                        }
                    }
                });
                return DataKeyTask;
            }
            /// <summary>
            /// Resets all three flags to false. If the chosen channel is not a push channel,
            /// waitingChannel stays null and the chooser is shown again. If invoking a push channel
            /// fails, the loop exits and the task returns true.
            /// </summary>
            public Task<bool> WaitForDeviceApproval(IDeviceApprovalChannelInfo[] channels, CancellationToken token)
            {
                DeviceApprovalDone = false;
                TwoFactorDone = false;
                DataKeyReceived = false;

                DeviceApprovalTask = Task.Run(async () =>
                {
                    IDeviceApprovalChannelInfo waitingChannel = null;
                    var invalidCode = false;
                    while (true)
                    {
                        if (waitingChannel == null)
                        {
                            var result = UIService.ShowWaitingForKeeperDeviceApprovalChannelInfo(channels);
                            if (result.Item1 == DialogResult.Cancel)
                            {
                                return false;
                            }

                            var channelInfo = result.Item2;
                            if (channelInfo is IDeviceApprovalPushInfo pushInfo)
                            {
                                try
                                {
                                    await pushInfo.InvokeDeviceApprovalPushAction();
                                    waitingChannel = channelInfo;
                                    // Skips straight to the waiting dialog on the next pass.
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    LogManager.LogDebugErrorWithoutErrorHandling(ex);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            var waitingResult = UIService.ShowWaitingForKeeperCodeOrPush(
                                    false, 
                                    invalidCode,
                                    false,
                                    true,
                                    false);
                            switch (waitingResult.Item1)
                            {
                                case DialogResult.Cancel:
                                    return false;
                                case DialogResult.Retry:
                                    return true;
                                case DialogResult.OK:
                                    // Only an OTP-capable channel submits the typed code. A
                                    // KeeperApiException reopens the waiting dialog with
                                    // invalidCode set, and other errors are logged before
                                    // returning true.
                                    if (waitingChannel is IDeviceApprovalOtpInfo deviceApprovalOtp)
                                    {
                                        try
                                        {
                                            await deviceApprovalOtp.InvokeDeviceApprovalOtpAction(waitingResult.Item2);
                                        }
                                        catch (KeeperApiException)
                                        {
                                            invalidCode = true;
                                            continue;
                                        }
                                        catch(Exception ex)
                                        {
                                            LogManager.LogDebugErrorWithoutErrorHandling(ex);
                                        }
                                    }
                                    break;
                            }
                            return true;
                        }
                    }
                    return true;
                });
                return DeviceApprovalTask;
            }
            /// <summary>
            /// The login dialog runs on its own STA thread, which Windows Forms UI requires. Join
            /// blocks the caller until the dialog closes, before any task is returned.
            /// </summary>
            public Task<bool> WaitForSsoToken(ISsoTokenActionInfo actionInfo, CancellationToken token)
            {
                DeviceApprovalDone = true;

                String ssoToken = null;

                Thread staThread = new Thread(
                   delegate ()
                   {
                       ssoToken = UIService.ShowKeeperSSOLogin(actionInfo.SsoLoginUrl);
                   });

                staThread.SetApartmentState(ApartmentState.STA);
                staThread.Start();
                staThread.Join();

                return Task.Run(async () =>
                {
                    // A null token means no token was obtained from the dialog, so the task yields
                    // false.
                    if (ssoToken == null)
                    {
                        return false;
                    }

                    try
                    {
                        await actionInfo.InvokeSsoTokenAction(ssoToken);
                    }
                    catch (Exception ex)
                    {
                        // Errors from submitting the token are only logged, and the task still
                        // yields true.
                        LogManager.LogDebugErrorWithoutErrorHandling(ex);
                    }

                    return true;
                });
            }
            /// <summary>
            /// The chooser shows invalidCode so a rejected code can be flagged. Cancel returns
            /// false, and the chosen duration is copied onto channels that support one. Retry sends
            /// a push: on success that channel is waited on, on failure the chooser returns, and a
            /// channel that is not a push channel returns true. Otherwise a non-empty code on an
            /// app-code channel is submitted. An empty code, or a channel that is not an app-code
            /// channel, brings the chooser back.
            /// </summary>
            public Task<bool> WaitForTwoFactorCode(ITwoFactorChannelInfo[] channels, CancellationToken token)
            {
                DeviceApprovalDone = true;
                TwoFactorDone = false;
                TwoFactorTask = Task.Run(async () =>
                {
                    ITwoFactorChannelInfo waitingChannel = null;
                    bool invalidCode = false;
                    while (true)
                    {
                        if (waitingChannel == null)
                        {
                            var result = UIService.ShowWaitingForKeeperTwoFactor(invalidCode, channels);

                            if (result.DialogResult == DialogResult.Cancel)
                            {
                                return false;
                            }
                            var channelInfo = result.ChannelInfo;

                            if (channelInfo is ITwoFactorDurationInfo twoFactorDurationInfo)
                            {
                                twoFactorDurationInfo.Duration = result.Duration;
                            }

                            if (result.DialogResult == DialogResult.Retry)
                            {
                                if (channelInfo is ITwoFactorPushInfo twoFactorPushInfo)
                                {
                                    try
                                    {
                                        await twoFactorPushInfo.InvokeTwoFactorPushAction(result.PushAction);
                                        waitingChannel = channelInfo;
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.LogDebugErrorWithoutErrorHandling(ex);
                                    }
                                }
                                else
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(result.Code))
                                {
                                    if (channelInfo is ITwoFactorAppCodeInfo appCodeInfo)
                                    {
                                        try
                                        {
                                            await appCodeInfo.InvokeTwoFactorCodeAction(result.Code);
                                        }
                                        catch (KeeperApiException)
                                        {
                                            // A rejected code sets invalidCode and shows the
                                            // chooser again with the warning.
                                            invalidCode = true;
                                            continue;
                                        }
                                        catch (Exception ex)
                                        {
                                            LogManager.LogDebugErrorWithoutErrorHandling(ex);
                                        }
                                        // Exits the loop after a code was accepted or another
                                        // error was logged, so the task returns true.
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This state is reached only after a push was sent. A channel that
                            // cannot take a typed code returns true without showing the waiting
                            // dialog.
                            if (!(waitingChannel is ITwoFactorAppCodeInfo info))
                            {
                                return true;
                            }
                            var waitingResult =
                                UIService.ShowWaitingForKeeperCodeOrPush(false, invalidCode, false, false,true);
                            switch (waitingResult.Item1)
                            {
                                case DialogResult.Cancel:
                                    return false;
                                case DialogResult.Retry:
                                    return true;
                                default:
                                    try
                                    {
                                        // Cancel returns false and Retry returns true; any other
                                        // result submits the typed code. An API rejection loops
                                        // back with invalidCode set, and anything else ends with
                                        // true.
                                        await info.InvokeTwoFactorCodeAction(waitingResult.Item2);
                                    }
                                    catch (KeeperApiException)
                                    {
                                        invalidCode = true;
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.LogDebugErrorWithoutErrorHandling(ex);
                                    }

                                    break;
                            }
                            return true;
                        }
                    }
                    return true;
                });
                return TwoFactorTask;
            }
            /// <summary>
            /// Sets all three flags to true. An empty or null password returns false.
            /// KeeperAuthFailed prompts again, while other errors are logged and the task returns
            /// true.
            /// </summary>
            public Task<bool> WaitForUserPassword(IPasswordInfo passwordInfo, CancellationToken token)
            {
                DeviceApprovalDone = true;
                TwoFactorDone = true;
                DataKeyReceived = true;

                return Task.Run(async () =>
                {
                    while (true)
                    {
                        // The prompt is shown through ThreadManager.InvokeAndReturn rather than
                        // directly from this background task.
                        var password = ThreadManager.InvokeAndReturn(() => UIService.ShowLoginPassword(UIResources.gbKeeperPassword));
                        if (string.IsNullOrEmpty(password))
                        {
                            return false;
                        }

                        try
                        {
                            await passwordInfo.InvokePasswordActionDelegate(password);
                        }
                        catch (KeeperAuthFailed)
                        {
                            continue;
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebugErrorWithoutErrorHandling(ex);
                        }

                        break;
                    }

                    return true;
                });
            }
            /// <summary>
            /// Receives the SSO logout URL and does nothing with it.
            /// </summary>
            public void SsoLogoutUrl(string url)
            {
            }
        }
    }
}
