/*
 * Checks a text feed at the address in the options for a newer release and reports the outcome to
 * the user. CheckForUpdate runs the check on the calling thread, and CheckForUpdateAsync runs it
 * on a BackgroundWorker; both then hand off to AfterCheckForUpdate. The check stores its outcome
 * in NewVersion and CheckError, and the reporting step reads only those two properties, so they
 * carry the result from one phase to the next. A flag keeps a second check from starting while one
 * is running.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class UpdateManager
    {
        /// <summary>
        /// Guards CheckForUpdateInternal against a second check starting while one runs. A skipped
        /// call leaves NewVersion and CheckError untouched, so its follow-up report uses the
        /// earlier values.
        /// </summary>
        private static bool checking;

        public static Version NewVersion { get; private set; }

        /// <summary>
        /// Why the last check failed (the feed could not be read), or null.
        /// </summary>
        public static string CheckError { get; private set; }

        public static bool NewVersionFound
        {
            get { return NewVersion != null; }
        }

        public static void CheckForUpdate()
        {
            CheckForUpdateInternal();
            AfterCheckForUpdate(true, true);
        }

        public static void CheckForUpdateAsync(bool isAutoUpdate, bool silent)
        {
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += (sender, args) => { CheckForUpdateInternal(); };
            // RunWorkerCompleted is raised through the synchronization context captured by
            // RunWorkerAsync. When the check is started from the UI thread, the report and its
            // dialogs therefore run there.
            bgw.RunWorkerCompleted += (sender, args) => { AfterCheckForUpdate(isAutoUpdate, silent); };
            bgw.RunWorkerAsync();
        }

        private static void AfterCheckForUpdate(bool isAutoUpdate, bool silent)
        {
            if (isAutoUpdate)
            {
                OptionManager.Options.ForceUpdate = false;

                // If the user declines an update their registration does not cover, startup checks
                // are turned off and nothing else is shown.
                if (NewVersionFound && !RegistrationManager.CanUpdate())
                {
                    if (!UIService.ShowConfirmationMessage(MsgResources.AnUpdateWasFoundBuYourFreeUpgradePeriodIsExpiredDo, false, MessageBoxIcon.Question))
                    {
                        OptionManager.Options.CheckForUpdateAtStartup = false;
                        return;
                    }
                }
            }


            // An error takes precedence, then the no-version case. Silent hides those two messages
            // but never the new-version dialog.
            if (CheckError != null)
            {
                if (!silent)
                {
                    UIService.ShowErrorMessage(MsgResources.ConnectionFailed + "\r\n\r\n" + CheckError);
                }
            }
            else if (!NewVersionFound)
            {
                if (!silent)
                {
                    UIService.ShowMessage(MsgResources.VersionIsUpToDate);
                }
            }
            else
            {
                bool isBetaUpdate = OptionManager.Options.CheckForUpdateIncludeBeta || RegistrationManager.IsBeta || OptionManager.Options.CheckForUpdateType == AutoUpdateType.Beta;

                ShowNewVersionInfo(NewVersion, isBetaUpdate);
            }
        }

        private static void CheckForUpdateInternal()
        {
            if (checking)
                return;

            checking = true;

            try
            {
                NewVersion = null;
                CheckError = null;
                NewVersion = DoCheckForUpdate();
            }
            catch (Exception ex)
            {
                // Any failure becomes the error text shown later, including a network error or a
                // feed line that Version cannot parse.
                CheckError = ex.Message;
                LogManager.LogDebug(ex);
            }
            finally
            {
                checking = false;
            }
        }

        private static Version DoCheckForUpdate()
        {
            Version newVersion = null;
            string currentProductVersion = string.Format(ApplicationManager.Descriptor.UpdateProgramVersion, "Web");

            // check with web feed (the options' address; the maker's server is not reached from here)
            var request = (HttpWebRequest)WebRequest.Create(new Uri(OptionManager.Options.UpdateRepositoryUri));
            request.KeepAlive = false;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                        return null;

                    using (var r = new StreamReader(stream))
                    {
                        // Only CRLF separates lines, so a feed using bare LF line endings is read
                        // as a single line.
                        var versions = r.ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var version in versions)
                        {
                            if (version.ToUpperInvariant().StartsWith(currentProductVersion.ToUpperInvariant()))
                            {
                                newVersion = new Version(version.Substring(currentProductVersion.Length));
                            }
                        }
                    }

                    var isVersionCompatible = IsUpdateVersionMoreRecent(new Version(Application.ProductVersion), newVersion);

                    if (newVersion != null && isVersionCompatible && newVersion.ToString() != OptionManager.Options.CheckForUpdateVersionToSkip)
                    {
                        return newVersion;
                    }
                }
            }

            return null;
        }

        private static bool IsUpdateVersionMoreRecent(Version currentVersion, Version updateVersion)
        {
            return currentVersion < updateVersion;
        }

        private static void ShowNewVersionInfo(Version version, bool includeBeta)
        {
            string uri = includeBeta ? ApplicationManager.Descriptor.ChangeHistoryUpdateBetaUrl : ApplicationManager.Descriptor.ChangeHistoryUpdateUrl;
            UIService.ShowUpdateAvailable(version, uri, includeBeta);
        }
    }
}
