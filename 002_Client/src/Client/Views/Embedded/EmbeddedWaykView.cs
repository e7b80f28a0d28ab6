/*
 * Embeds a remote-control session widget in a GTK view and connects its native callbacks to the
 * application's dialogs and activity window. Setup works out the auth type, the server URI and the
 * target host, which may come from an HTTP key lookup, then prepares the control. Because
 * UseAsyncConnect is true, OnConnect subscribes the sharee events and stores the connect result,
 * and OnConnectCompleted then either reports the error or starts the control. Disconnect stops the
 * control and removes the same handlers. The transfer and command lists and the lazily created
 * activity window are shared by the callbacks and the menu actions, and UI work from callbacks
 * mostly goes through ThreadManager.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Client.Views.Controls.Sessions;
using Daldevel.Wayk.Native;
using Client.Views.Controls.WaykNow;
using Daldevel.Wayk.Net;
using Logger = Daldevel.RemoteDesktopManager.Managers.LogManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Properties;
using Newtonsoft.Json.Linq;
using RestSharp;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Services;
using Client.Interfaces;
using Client.Views.Embedded;
using Gtk;

namespace Client.Views.Embedded
{
    /// <summary>
    /// Implements the IWaykMenu actions that the embedded menu calls back into.
    /// </summary>
    public class EmbeddedWaykView : BaseEmbeddedView, IWaykMenu
    {
        /// <summary>
        /// Created in Setup, so every other member assumes Setup has already run.
        /// </summary>
        private WaykControl control;

        /// <summary>
        /// Tells the base view to split connecting into OnConnect and OnConnectCompleted, with the
        /// result passed between them through the result field.
        /// </summary>
        protected override bool UseAsyncConnect { get { return true; } }
        /// <summary>
        /// This flag and the two below track the remote side's access-control state as reported
        /// through OnAccessControlStateChanged.
        /// </summary>
        public bool FileTransferEnabled { get; set; }
        public bool ChatEnabled { get; set; }
        public bool RemoteExecutionEnabled { get; set; }

        /// <summary>
        /// Every known transfer, outgoing or remote, looked up by Id from the native callbacks and
        /// the list-item menus. It persists while the activity window is closed so the window can
        /// be refilled when reopened.
        /// </summary>
        private readonly List<Transfer> fileTransferSessions = new List<Transfer>();


        public EmbeddedWaykView(EmbeddedConnectionResult result) : base(result)
        {
        }

        /// <summary>
        /// Returns false without connecting when the host is given as a key-service link, when the
        /// key lookup fails or points to another server, or when the control rejects the settings.
        /// Only in the last case is the control's error message shown.
        /// </summary>
        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            control = new WaykControl();

            // Credentials is the default, and only the Password and Certificate preferences change
            // it.
            NowAuthType authType = NowAuthType.Credentials;

            if (connection.Wayk.PreferredAuthType == WaykAuthType.Password)
            {
                authType = NowAuthType.Otp;
            }
            else if (connection.Wayk.PreferredAuthType == WaykAuthType.Certificate)
            {
                authType = NowAuthType.Certificate;
            }

            // The stored address is the server URI unless a linked server entry overrides it
            // below.
            Uri denUri = new Uri(connection.Wayk.DenAddress);
            Guid? denAuthContextId = null;


            // A linked server entry, when it exists, has the right type and an absolute host URI,
            // supplies both the URI and the auth context id.
            if (!string.IsNullOrEmpty(connection.Wayk.WaykDenConnectionId))
            {
                Connection denConnection = EngineCurrencyManager.CurrentUIEngine.FindConnection(connection.Wayk.WaykDenConnectionId);

                Uri uri;
                if (denConnection != null 
                    && denConnection.ConnectionType == ConnectionType.WaykDen 
                    && Uri.TryCreate(denConnection.WaykDen.Host, UriKind.Absolute, out uri))
                {
                    // For this one public host the scheme is forced to wss while the rest of the
                    // URI is kept. Any other host is used as parsed.
                    if (string.Compare(uri.Host, "den.wayk.net", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        var uriBuilder = new UriBuilder(uri);
                        uriBuilder.Scheme = "wss";

                        denUri = uriBuilder.Uri;
                    }
                    else
                    {
                        denUri = uri;
                    }

                    denAuthContextId = denConnection.ID;
                }
            }

            // Strips all spaces, not only the outer ones, so " my host " becomes "myhost".
            string hostName = connection.Wayk.Host.Trim().Replace(" ", string.Empty);
            string username = connection.Wayk.Username;
            string password = connection.Wayk.Password;


            if (hostName.StartsWith("https://wayk.link"))
                return false;

            // A UniqueID replaces the typed host with the targetId returned by the key service for
            // "key/{UniqueID}".
            if (!string.IsNullOrEmpty(connection.Wayk.UniqueID))
            {
                try
                {
                    RestClient client = new RestClient("https://wayk.link/");
                    RestRequest request = new RestRequest("key/" + connection.Wayk.UniqueID, Method.GET);

                    IRestResponse response = client.Execute(request);

                    if (response == null || response.StatusCode != System.Net.HttpStatusCode.OK)
                        return false;

                    JObject json = JObject.Parse(response.Content);
                    string targetId = json.GetValue("targetId").Value<string>();
                    string denUrl = json.GetValue("denUrl").Value<string>();

                    Uri uri;
                    // Fails when either field is null. It also fails when denUrl parses as an
                    // absolute URI whose host differs from the current server host, ignoring case.
                    // A denUrl that does not parse is accepted.
                    if (targetId == null || denUrl == null || (Uri.TryCreate(denUrl, UriKind.Absolute, out uri) && string.Compare(denUri.Host, uri.Host, ignoreCase: true) != 0))
                        return false;

                    hostName = targetId;
                }
                catch (Exception ex)
                {
                    // Any exception during the lookup is logged without a dialog and makes Setup
                    // fail.
                    Logger.LogSilentError("failed to get updated Wayk ID from wayk.link");
                    Logger.LogSilentError(ex);
                    return false;
                }
            }

            // Kept in a field because OnConnect later reads AuthType from it.
            settings = new WaykShareeSettings
            {
                AuthType = (int)authType,
                Hostname = hostName,
                Denuri = denUri,
                DenAuthContextId = denAuthContextId,
                UseWaykDen = connection.Wayk.UseWaykDen,
                Username = username,
                Password = password,
                AuthTimeout = connection.Wayk.AuthTimeout,
                DisableWallpaper = connection.Wayk.DisableWallpaper,
                DisableFullWindowDrag = connection.Wayk.DisableFullWindowDrag,
                DisableMenuAnimation = connection.Wayk.DisableMenuAnimation,
                LoginSessionType = (uint)connection.Wayk.WaykLoginSessionType,
                Language = LocalizationManager.CurrentCulture.TwoLetterISOLanguageName == "fr" ? "fr" : "en",
            };


            // A port of 0 leaves the port at the settings' default.
            if (connection.Wayk.Port != 0)
                settings.Port = connection.Wayk.Port;

            Result res = control.Setup(settings, connection.Wayk.Scaled);
            if (!res.Succeeded)
            {
                if (!string.IsNullOrEmpty(res.Error?.Message))
                    UIManager.ShowErrorMessage(res.Error.Message);

                return false;
            }

            // Copied so that Attach can restore the same display style after a detach.
            DisplayStyle = control.DisplayStyle;

            return true;
        }

        /// <summary>
        /// Re-hosts the control after Detach by restoring its display style, resetting its view
        /// size and sizing it to this container before adding it back.
        /// </summary>
        public override void Attach()
        {
            control.SessionView.SwitchDisplayStyle(DisplayStyle);
            control.ResetSessionViewSize();
            control.SizeAllocate(new Gdk.Rectangle(0, 0, Allocation.Width, Allocation.Height));
            Add(control);

            IsDetached = false;
        }

        /// <summary>
        /// Hands the control to the caller for hosting elsewhere. GetThumbnail then returns a
        /// placeholder until Attach runs.
        /// </summary>
        public override Widget Detach()
        {
            control.Detach();
            Remove(control);
            IsDetachRequested = false;
            IsDetached = true;
            return control;
        }

        public override Menu GetEmbeddedMenu()
        {
            return new WaykEmbeddedMenu(this);
        }

        /// <summary>
        /// Output is matched to the sent command by native session handle. Output for unknown
        /// sessions is dropped, and empty output still refreshes the list item.
        /// </summary>
        private void OnOutputted(IntPtr session, string output)
        {
            RemoteCommand command = commands.FirstOrDefault(s => s.Session == session);
            if (command == null)
                return;
            if (!string.IsNullOrEmpty(output))
                command.Output += output;

            UpdateCommand(command);
        }


        /// <summary>
        /// Rebuilds the list row for a command with progress fixed at 100 of 100, so it always
        /// shows as complete. Clicking its button opens the accumulated output.
        /// </summary>
        private void UpdateCommand(RemoteCommand command)
        {
            WaykCustomListItem item = new WaykCustomListItem()
            {
                Filename = command.CommandName,
                Length = 100,
                TransferProgress = 100,
                ImgAction = ImageResources.RibbonCommandLineSmall.ToPixbuf(),
                ImgStopTransfer = ImageResources.RibbonViewSmall.ToPixbuf(),
                MaxValueProgress = 100,
                Name = command.Session.ToString()
            };


            item.ButAction.Clicked += (o, args) =>
            {
                WaykRemoteExecutionResultDialog dlg = new WaykRemoteExecutionResultDialog(command);
                dlg.Run();
            };


            // The row is pushed on the UI thread, opening the activity window on its file-transfer
            // side if needed.
            ThreadManager.Invoke(() =>
            {
                ShowActivityWindow(true);
                activityWindow.UpdateRemoteCommand(item);
            });
        }

        /// <summary>
        /// Falls back to the localized "remote" label until OnNameChanged has supplied the peer's
        /// name.
        /// </summary>
        private void OnTexted(string msg, uint timestamp)
        {
            ThreadManager.Invoke(() =>
            {
                WriteMessage(msg, remoteFriendlyName ?? UIResources.lblRemote, UnixTimeStampToDateTime(timestamp).ToString(System.Globalization.CultureInfo.InvariantCulture));
            });
        }

        /// <summary>
        /// Requires activityWindow to be non-null.
        /// </summary>
        private void WriteMessage(string text, string from, string time)
        {
            activityWindow.WriteMessage(text, from, time);
        }

        /// <summary>
        /// The seconds are added to the UTC epoch and then converted, so 3600 gives one hour after
        /// the epoch, shown in local time.
        /// </summary>
        System.DateTime UnixTimeStampToDateTime(uint unixTimeStamp)
        {
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// Answers the sharee's sync request with the name chosen in OnConnect.
        /// </summary>
        private string OnSynced()
        {
            return localFriendlyName;
        }

        private void OnNameChanged(string friendlyname)
        {
            remoteFriendlyName = friendlyname;
        }

        /// <summary>
        /// A passive termination only shows the message, queued to the UI thread, and returns
        /// false. Otherwise the user is asked, and only Yes closes this view and returns true.
        /// </summary>
        private bool OnShareeTerminated(bool passive, string msg)
        {
            bool result = false;

            if (!passive)
            {
                if (UIManager.ShowYesNoCancelMessage(null, msg, UIResources.butYes, UIResources.butNo, UIResources.butCancel) == System.Windows.Forms.DialogResult.Yes)
                {
                    result = true;
                }
            }
            else
            {
                ThreadManager.Invoke(() =>
                {
                    UIManager.ShowMessage(msg);
                });
            }

            if (result)
            {
                EmbeddedViewManager.Close(this);
            }

            return result;
        }

        /// <summary>
        /// Unknown ids are ignored. The UI row is not updated here, so it refreshes on the next
        /// progress update.
        /// </summary>
        private void OnFileTransferResumed(ushort id)
        {
            Transfer transfer = fileTransferSessions.FirstOrDefault(s => s.Id == id);
            if (transfer != null)
            {
                transfer.State = WaykFileTransferState.InProgress;
            }
        }

        /// <summary>
        /// This handler and the three below look up the transfer, stamp FinishedTime and push the
        /// state and elapsed time to the window only if it exists and lists the id. Unknown ids are
        /// ignored.
        /// </summary>
        private void OnFileTransferCancelled(ushort id)
        {
            Transfer transfer = fileTransferSessions.FirstOrDefault(s => s.Id == id);
            if (transfer == null)
                return;

            transfer.State = WaykFileTransferState.Cancelled;
            transfer.FinishedTime = DateTime.Now;

            if (activityWindow != null && activityWindow.ContainsTransfer(id))
            {
                ThreadManager.Invoke(() =>
                {
                    activityWindow.SetTransferState(id, transfer.FinishedTime - transfer.StartTime, WaykFileTransferState.Cancelled, (int)transfer.Length);
                });
            }
        }

        private void OnFileTransferSuspended(ushort id)
        {
            Transfer transfer = fileTransferSessions.FirstOrDefault(s => s.Id == id);
            if (transfer == null)
                return;

            transfer.State = WaykFileTransferState.Paused;
            // FinishedTime is also stamped on pause, so the elapsed time shown covers the transfer
            // up to the pause.
            transfer.FinishedTime = DateTime.Now;

            if (activityWindow != null && activityWindow.ContainsTransfer(id))
            {
                ThreadManager.Invoke(() =>
                {
                    activityWindow.SetTransferState(id, transfer.FinishedTime - transfer.StartTime, WaykFileTransferState.Paused, (int)transfer.Length);

                });
            }
        }

        private void OnFileTransferFinished(ushort id)
        {
            Transfer transfer = fileTransferSessions.FirstOrDefault(s => s.Id == id);
            if (transfer == null)
                return;

            transfer.State = WaykFileTransferState.Finished;
            transfer.FinishedTime = DateTime.Now;

            if (activityWindow != null && activityWindow.ContainsTransfer(id))
            {
                ThreadManager.Invoke(() =>
                {
                    activityWindow.SetTransferState(id, transfer.FinishedTime - transfer.StartTime, WaykFileTransferState.Finished, (int)transfer.Length);
                });
            }
        }

        private void OnFileTransferAborted(ushort id)
        {
            Transfer transfer = fileTransferSessions.FirstOrDefault(s => s.Id == id);
            if (transfer == null)
                return;

            // An abort is recorded as Cancelled, which enables Retry and Clear in the row's
            // context menu.
            transfer.State = WaykFileTransferState.Cancelled;
            transfer.FinishedTime = DateTime.Now;

            if (activityWindow != null && activityWindow.ContainsTransfer(id))
            {
                ThreadManager.Invoke(() =>
                {
                    activityWindow.SetTransferState(id, transfer.FinishedTime - transfer.StartTime, WaykFileTransferState.Cancelled, (int)transfer.Length);
                });
            }
        }

        /// <summary>
        /// The first update for an unknown id creates a record with TransferType 1. Later updates
        /// only advance its progress.
        /// </summary>
        private void OnFileTransferUpdated(NowFileTransferSession session)
        {
            Transfer transfer = fileTransferSessions.FirstOrDefault(s => s.Id == session.ID);
            if (transfer == null)
            {
                transfer = new Transfer();
                transfer.TransferType = 1;
                transfer.Id = session.ID;
                transfer.Session = (IntPtr)session;
                transfer.Filename = session.FileName;
                transfer.State = WaykFileTransferState.InProgress;
                transfer.Progress = 0;
                transfer.StartTime = DateTime.Now;
                transfer.Length = session.FileSize;
                transfer.Image = new Image(ImageResources.ApplicationLarge.ToPixbuf());
                // The record is not added to the list here. AddFileTransfer adds it on the UI
                // thread if it is missing.
                AddFileTransfer(transfer);
            }
            else
            {
                transfer.UpdateProgress(session.TransferSize);
                // Progress reaches the UI only while the window is visible. Otherwise only the
                // Transfer record is updated.
                if (activityWindow != null && activityWindow.Visible && activityWindow.ContainsTransfer(session.ID))
                {
                    ThreadManager.Invoke(() =>
                    {
                        activityWindow.UpdateTransfer(session.ID, session.TransferSize);
                    });
                }
            }
        }

        /// <summary>
        /// Values other than the three handled are ignored. Chat is also pushed into an open window
        /// because the window gets its chat flag only when it is created.
        /// </summary>
        private void OnAccessControlStateChanged(WaykAccessControl waykAccessControl, bool enabled)
        {
            switch (waykAccessControl)
            {
                case WaykAccessControl.FileTransfer:
                    FileTransferEnabled = enabled;
                    break;

                case WaykAccessControl.RemoteExecution:
                    RemoteExecutionEnabled = enabled;
                    break;

                case WaykAccessControl.Chat:
                    ChatEnabled = enabled;

                    if (activityWindow != null)
                        activityWindow.ChatEnabled = enabled;

                    break;
            }
        }
        /// <summary>
        /// The reason is shown from the UI thread.
        /// </summary>
        private void OnAccessControlFailed(string reason)
        {
            ThreadManager.Invoke(() =>
            {
                UIManager.ShowMessage(reason);
            });
        }
        private void OnAccessControlEnabled()
        {
        }

        /// <summary>
        /// Only flags equal to 1 need confirmation. Any answer other than Yes closes the view and
        /// returns false, and every other flags value returns true.
        /// </summary>
        private bool OnInfoAssociated(string msg, int flags)
        {
            if (flags == 1)
            {
                if (UIManager.ShowYesNoCancelMessage(null, control.WaykSharee.T("wndConnection.lblAssociationReq"), UIResources.butYes, UIResources.butNo, UIResources.butCancel) != System.Windows.Forms.DialogResult.Yes)
                {
                    EmbeddedViewManager.Close(this);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The control is stopped before the handlers are removed, and it is uninitialized last.
        /// </summary>
        public override void Disconnect()
        {
            base.Disconnect();

            control.Stop();
            control.WaykSharee.OnInfoAssociated -= OnInfoAssociated;
            control.WaykSharee.OnAccessControlEnabled -= OnAccessControlEnabled;
            control.WaykSharee.OnAccessControlFailed -= OnAccessControlFailed;
            control.WaykSharee.OnAccessControlStateChanged -= OnAccessControlStateChanged;
            control.WaykSharee.OnFileTransferUpdated -= OnFileTransferUpdated;
            control.WaykSharee.OnFileTransferAborted -= OnFileTransferAborted;
            control.WaykSharee.OnFileTransferFinished -= OnFileTransferFinished;
            control.WaykSharee.OnFileTransferSuspended -= OnFileTransferSuspended;
            control.WaykSharee.OnFileTransferCancelled -= OnFileTransferCancelled;
            control.WaykSharee.OnFileTransferResumed -= OnFileTransferResumed;
            control.WaykSharee.OnShareeTerminated -= OnShareeTerminated;
            control.WaykSharee.OnNameChanged -= OnNameChanged;
            control.WaykSharee.OnSynced -= OnSynced;
            control.WaykSharee.OnTexted -= OnTexted;
            control.WaykSharee.OnOutputted -= OnOutputted;
            control.Uninitialize();
        }

        #region Authentication

        /// <summary>
        /// Starts as the machine name or the configured template and may be replaced by the name
        /// entered in the challenge dialog.
        /// </summary>
        private string localFriendlyName;
        /// <summary>
        /// Written by OnConnect and read by OnConnectCompleted. Null means the user cancelled the
        /// challenge dialog.
        /// </summary>
        private Result result;

        /// <summary>
        /// Zoom is reset to 1 and auto-scaling follows the connection's Scaled option before every
        /// connect.
        /// </summary>
        protected override void OnConnect()
        {
            control.ZoomScale = 1.0f;
            control.AutoScale = Connection.Wayk.Scaled;

            localFriendlyName = GetLocalFriendlyName();

            // For auth type 1 the user confirms or edits the friendly name and text. Cancelling
            // stores a null result so that OnConnectCompleted fails silently.
            if (settings.AuthType == 1)
            {
                var res = UIManager.ShowWaykAuthChallengeDialog(localFriendlyName);

                if (res.Item1 == System.Windows.Forms.DialogResult.OK)
                {
                    control.Settings.FriendlyName = res.Item2;
                    control.Settings.FriendlyText = res.Item3;
                    localFriendlyName = res.Item2;
                }
                else
                {
                    result = null;
                    return;
                }
            }

            // The handlers are attached before Connect so that callbacks raised while connecting
            // are not missed.
            control.WaykSharee.OnInfoAssociated += OnInfoAssociated;
            control.WaykSharee.OnAccessControlEnabled += OnAccessControlEnabled;
            control.WaykSharee.OnAccessControlFailed += OnAccessControlFailed;
            control.WaykSharee.OnAccessControlStateChanged += OnAccessControlStateChanged;
            control.WaykSharee.OnFileTransferUpdated += OnFileTransferUpdated;
            control.WaykSharee.OnFileTransferAborted += OnFileTransferAborted;
            control.WaykSharee.OnFileTransferFinished += OnFileTransferFinished;
            control.WaykSharee.OnFileTransferSuspended += OnFileTransferSuspended;
            control.WaykSharee.OnFileTransferCancelled += OnFileTransferCancelled;
            control.WaykSharee.OnFileTransferResumed += OnFileTransferResumed;
            control.WaykSharee.OnShareeTerminated += OnShareeTerminated;
            control.WaykSharee.OnNameChanged += OnNameChanged;
            control.WaykSharee.OnSynced += OnSynced;
            control.WaykSharee.OnTexted += OnTexted;
            control.WaykSharee.OnOutputted += OnOutputted;

            result = control.Connect();
        }

        /// <summary>
        /// Returns false on cancel or failure, showing a message only on failure. On success it
        /// starts the control and focuses it.
        /// </summary>
        protected override bool OnConnectCompleted()
        {
            if (result == null)
                return false;

            if (!result.Succeeded)
            {
                string message = result.Error.Message;
                // Both values come from the same code: the type is bits 1 to 8 and the code is the
                // low 16 bits, so a code of 12 gives a type of 6 and a code of 12.
                int errorType = (result.Error.Code >> 1) & 0xFF;
                int errorCode = (result.Error.Code) & 0xFFFF;

                if (errorType == 2 && errorCode == 8)
                {
                    if (UIManager.ShowYesNoQuestionMessage(MsgResources.UnableToConnectWaykBastionNeedsALicense) == System.Windows.Forms.DialogResult.Yes)
                    {
                        TrackingManager.OpenUrl("https://api.vendor.example/redirection/95aee77e-7759-4a08-9ab8-6bca14163d55");
                    }
                }
                else
                {
                    // Falls back to the localized generic failure text when the error has no
                    // message.
                    UIManager.ShowErrorMessage(!string.IsNullOrEmpty(message) ? message : control.WaykSharee.T("wndMain.msgConnectionFailed"));
                }

                return false;
            }

            control.Start();
            FocusContent();

            return true;
        }

        public WaykControl Control { get => control; }
        /// <summary>
        /// Created on demand by ShowActivityWindow and reset to null when the window is destroyed,
        /// so any member that uses it must allow for null.
        /// </summary>
        private WaykActivityWindow activityWindow;
        private WaykShareeSettings settings;
        private string remoteFriendlyName;

        /// <summary>
        /// The control is added when the view is first shown. Attach adds it again after a detach.
        /// </summary>
        protected override void OnShown()
        {
            base.OnShown();
            Add(control);
            ShowAll();
        }

        public override void FocusContent()
        {
            control.GrabFocus();
        }

        /// <summary>
        /// While detached, or while a detach is pending, a placeholder thumbnail is returned
        /// instead of rendering the control.
        /// </summary>
        public override ThumbnailInfo GetThumbnail(int width, int height)
        {
            if (IsDetached || IsDetachRequested)
                return new ThumbnailInfo(this, true);

            Gdk.Pixbuf pix = control.GetThumbnail(width, height);
            return new ThumbnailInfo(this, pix);
        }


        #endregion

        #region Methods

        /// <summary>
        /// The option value is a template expanded against this connection, and the machine name is
        /// used when the option is empty.
        /// </summary>
        private string GetLocalFriendlyName()
        {
            if (string.IsNullOrEmpty(Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.WaykNowDefaultFriendlyName))
                return Environment.MachineName;

            return VariableManager.ReplaceVariables(Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.WaykNowDefaultFriendlyName, Connection, 0, true);
        }

        /// <summary>
        /// Toggling auto-scale always resets the zoom to 1.
        /// </summary>
        public void MnuZoomAuto()
        {
            control.ZoomScale = 1.0f;
            control.AutoScale = !control.AutoScale;
        }

        public void MnuClose()
        {
            EmbeddedViewManager.Close(this);
        }

        /// <summary>
        /// Steps of 0.1 while below 2.1, so from 1.0 the scale stops at about 2.1.
        /// </summary>
        public void MnuZoomIn()
        {
            if (control.ZoomScale < 2.1f)
                control.ZoomScale += 0.1f;
        }

        /// <summary>
        /// Steps of 0.1 while above 0.2, so the scale stops at about 0.2.
        /// </summary>
        public void MnuZoomOut()
        {
            if (control.ZoomScale > 0.2f)
                control.ZoomScale -= 0.1f;
        }

        public void MnuZoomInitial()
        {
            control.ZoomScale = 1.0f;
        }

        public void MnuFileTransferSendFile()
        {
            // Stays empty if the open panel is cancelled, which ends the method before any window
            // is shown.
            string[] filenames = { };
            string initialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            UIManager.ShowOpenPanel(FilterConsts.ALL_FILES_FILTER, true, strings => { filenames = strings; }, initialFolderPath);

            if (filenames.Length == 0)
                return;

            ShowActivityWindow(true);
            foreach (string file in filenames)
            {
                Transfer transfer = new Transfer();
                // Each file starts its own native send. The returned handle is wrapped to read the
                // transfer id used by the callbacks.
                NowFileTransferSession session = new NowFileTransferSession(control.SendFile(file));
                transfer.Id = session.ID;
                transfer.Session = (IntPtr)session;
                transfer.Filename = file;
                transfer.State = WaykFileTransferState.InProgress;
                transfer.Progress = 0;
                transfer.StartTime = DateTime.Now;
                transfer.TransferType = 0;
                System.IO.FileInfo fi = new System.IO.FileInfo(file);
                // The size is read from the local file and is used as the maximum of the progress
                // bar.
                transfer.Length = (ulong)fi.Length;
                transfer.Image = new Image(ImageResources.ApplicationLarge.ToPixbuf());
                // Added now so that callbacks for this id find it. The Contains check in
                // AddFileTransfer keeps it from being added twice.
                fileTransferSessions.Add(transfer);
                AddFileTransfer(transfer);
            }
        }

        public void MnuShowFileTransferOrRemoteExecution()
        {
            ShowActivityWindow(true);
        }

        /// <summary>
        /// Picks the localized header and description for the execution type. A type not listed
        /// leaves both empty.
        /// </summary>
        public void MnuExecs(WaykRemoteExecutionType type)
        {
            string title = string.Empty;
            string message = string.Empty;

            switch (type)
            {
                case WaykRemoteExecutionType.Run:
                    title = control.WaykSharee.T("wndExec.lblRunHeader");
                    message = control.WaykSharee.T("wndExec.lblRunDescription");
                    break;
                case WaykRemoteExecutionType.Command:
                    title = control.WaykSharee.T("wndExec.lblCmdHeader");
                    message = control.WaykSharee.T("wndExec.lblCmdDescription");
                    break;
                case WaykRemoteExecutionType.StartProcess:
                    title = control.WaykSharee.T("wndExec.lblProcessHeader");
                    message = control.WaykSharee.T("wndExec.lblProcessDescription");
                    break;
                case WaykRemoteExecutionType.Batch:
                    title = control.WaykSharee.T("wndExec.lblBatchHeader");
                    message = control.WaykSharee.T("wndExec.lblBatchDescription");
                    break;
                case WaykRemoteExecutionType.Shell:
                    title = control.WaykSharee.T("wndExec.lblShellHeader");
                    message = control.WaykSharee.T("wndExec.lblShellDescription");
                    break;
                case WaykRemoteExecutionType.PowerShell:
                    title = control.WaykSharee.T("wndExec.lblPowerShellHeader");
                    message = control.WaykSharee.T("wndExec.lblPowerShellDescription");
                    break;
                case WaykRemoteExecutionType.AppleScript:
                    title = control.WaykSharee.T("wndExec.lblAppleScriptHeader");
                    message = control.WaykSharee.T("wndExec.lblAppleScriptDescription");
                    break;
            }

            WaykExecutionDialog dlg = new WaykExecutionDialog(title, message, UIResources.butExecute, UIResources.butCancel, type);
            // Subscribed only around the modal Run, so reopening the dialog never stacks handlers.
            dlg.OnExecuteCommand += OnExecuteCommand;
            dlg.Run();
            dlg.OnExecuteCommand -= OnExecuteCommand;
        }

        /// <summary>
        /// An empty command is neither sent nor recorded. Sent commands are kept so that
        /// OnOutputted can match their output by Session.
        /// </summary>
        private void OnExecuteCommand(RemoteCommand remoteCommand, string parameters, string directory)
        {

            string command = remoteCommand.Command;
            if (string.IsNullOrEmpty(command))
                return;

            switch (remoteCommand.Type)
            {
                case WaykRemoteExecutionType.Run:
                    control.WaykSharee.SendRun(command);
                    break;
                case WaykRemoteExecutionType.Command:
                    control.WaykSharee.SendCommand(command);
                    break;
                case WaykRemoteExecutionType.StartProcess:
                    control.WaykSharee.SendStartProcess(command, parameters, directory);
                    break;
                case WaykRemoteExecutionType.Batch:
                    control.WaykSharee.SendBatch(command);
                    break;
                case WaykRemoteExecutionType.Shell:
                    control.WaykSharee.SendShell(command, parameters);
                    break;
                case WaykRemoteExecutionType.PowerShell:
                    control.WaykSharee.SendPowerShell(command);
                    break;
                case WaykRemoteExecutionType.AppleScript:
                    control.WaykSharee.SendAppleScript(command);
                    break;
            }

            commands.Add(remoteCommand);
        }

        public void MnuShowChat()
        {
            ShowActivityWindow(false);
        }

        private readonly List<RemoteCommand> commands = new List<RemoteCommand>();

        /// <summary>
        /// Creates the window on first use and refills it with every known transfer. The flag then
        /// chooses whether the file-transfer pane or the chat pane is toggled.
        /// </summary>
        private void ShowActivityWindow(bool fileTransfer)
        {
            if (activityWindow == null)
            {
                activityWindow = new WaykActivityWindow(localFriendlyName, ChatEnabled);
                // Clearing the field lets the next call build a fresh window instead of using a
                // destroyed one.
                activityWindow.Destroyed += (sender, args) =>
                {
                    activityWindow = null;
                };
                activityWindow.OnSendText += control.WaykSharee.SendText;

                if (fileTransferSessions.Count > 0)
                {
                    foreach (var item in fileTransferSessions)
                    {
                        AddFileTransfer(item);
                    }
                }
            }

            if (fileTransfer)
            {
                activityWindow.ToggleFileTransfers();
            }
            else
            {
                activityWindow.ToggleChat();
            }
        }
        /// <summary>
        /// Builds the list row and wires its action button: a finished transfer opens its folder,
        /// and any other transfer is cancelled.
        /// </summary>
        private void AddFileTransfer(Transfer transfer)
        {
            WaykCustomListItem item = new WaykCustomListItem()
            {
                Id = transfer.Id,
                ImgFile = transfer.Image.Pixbuf,
                Filename = transfer.Filename,
                Length = transfer.Length,
                TransferProgress = transfer.Progress,
                ImgAction = transfer.TransferType == 0 ? ImageResources.RibbonCheckInSmall.ToPixbuf() : ImageResources.RibbonCheckOutSmall.ToPixbuf(),
                ImgStopTransfer = ImageResources.RibbonResetSearchSmall.ToPixbuf(),
                MaxValueProgress = (int)transfer.Length,
                State = transfer.State
            };

            // The stop image is chosen again from the state, giving finished rows a different
            // icon.
            item.ImgStopTransfer = item.State == WaykFileTransferState.Finished ? ImageResources.RibbonGroupSmall.ToPixbuf() : ImageResources.RibbonResetSearchSmall.ToPixbuf();
            item.ButAction.Clicked += (o, args) =>
            {
                if (item.State == WaykFileTransferState.Finished)
                {
                    ShowFileTransfer(item.Id);
                }
                else
                {
                    CancelFileTransfer(item.Id);
                }
            };



            // On the UI thread this opens the window if needed, adds the record if missing and
            // adds the row with its right-click handler.
            ThreadManager.Invoke(() =>
            {
                ShowActivityWindow(true);

                if (!fileTransferSessions.Contains(transfer))
                {
                    fileTransferSessions.Add(transfer);
                }

                activityWindow.AddFileTransfer(item, CustomListItem_OnButtonPressEvent);
            });
        }


        /// <summary>
        /// Builds the row's context menu with items enabled by state. Clear works on Cancelled or
        /// Finished, Pause on InProgress, Cancel on anything not ended, Resume on Paused and Retry
        /// on Cancelled. The id must exist in the list, or First throws.
        /// </summary>
        private void CustomListItem_OnButtonPressEvent(int id)
        {
            Transfer transfer = fileTransferSessions.First(s => s.Id == id);
            WaykCustomListItemMenu menu = new WaykCustomListItemMenu();
            menu.MnuClear.Label = control.WaykSharee.T("wndFileTransfer.removeFromHistory");
            menu.MnuClear.Activated += (sender, eventArgs) => MnuCustomListItemClear(id);
            menu.MnuClear.Sensitive = (transfer.State == WaykFileTransferState.Cancelled || transfer.State == WaykFileTransferState.Finished);
            menu.MnuShow.Label = control.WaykSharee.T("wndFileTransfer.openFolder");
            menu.MnuShow.Activated += (sender, eventArgs) => MnuCustomListItemShow(id);
            menu.MnuPause.Label = control.WaykSharee.T("wndFileTransfer.pauseTransfer");
            menu.MnuPause.Activated += (sender, eventArgs) => MnuCustomListItemPause(id);
            menu.MnuPause.Sensitive = transfer.State == WaykFileTransferState.InProgress;
            menu.MnuCancel.Label = control.WaykSharee.T("wndFileTransfer.cancelTransfer");
            menu.MnuCancel.Activated += (sender, eventArgs) => MnuCustomListItemCancel(id);
            menu.MnuCancel.Sensitive = (transfer.State != WaykFileTransferState.Cancelled && transfer.State != WaykFileTransferState.Finished);
            menu.MnuResume.Label = control.WaykSharee.T("wndFileTransfer.resumeTransfer");
            menu.MnuResume.Activated += (sender, eventArgs) => MnuCustomListItemResume(id);
            menu.MnuResume.Sensitive = transfer.State == WaykFileTransferState.Paused;
            menu.MnuRetry.Label = control.WaykSharee.T("wndFileTransfer.retryTransfer");
            menu.MnuRetry.Activated += (sender, eventArgs) => MnuCustomListItemRetry(id);
            menu.MnuRetry.Sensitive = transfer.State == WaykFileTransferState.Cancelled;
            menu.Popup();
        }

        /// <summary>
        /// Removes the record as well as the row, so a reopened window will not list it again.
        /// </summary>
        public void MnuCustomListItemClear(int id)
        {
            fileTransferSessions.Remove(fileTransferSessions.First(x => x.Id == id));

            if (activityWindow.ContainsTransfer(id))
            {
                activityWindow.ClearFileTransfer(id);
            }
        }

        public void MnuCustomListItemShow(int id)
        {
            ShowFileTransfer(id);
        }

        /// <summary>
        /// Opens the parent folder of the stored file name in nautilus. The path is quoted so that
        /// spaces survive as one argument.
        /// </summary>
        private void ShowFileTransfer(int id)
        {
            string path = fileTransferSessions.First(s => s.Id == id).Filename;
            System.Diagnostics.Process.Start("nautilus", "\"" + System.IO.Directory.GetParent(path).FullName + "\"");
        }

        /// <summary>
        /// Acts only on rows the window lists. Pause and resume go by id, while cancel goes by the
        /// session handle.
        /// </summary>
        public void MnuCustomListItemPause(int id)
        {
            if (activityWindow.ContainsTransfer(id))
            {
                control.WaykSharee.SuspendFileTransfer(id);
            }
        }

        public void MnuCustomListItemCancel(int id)
        {
            CancelFileTransfer(id);
        }

        private void CancelFileTransfer(int id)
        {
            if (activityWindow.ContainsTransfer(id))
            {
                Transfer transfer = fileTransferSessions.First(s => s.Id == id);
                control.WaykSharee.CancelFileTransfer(transfer.Session);
            }
        }

        public void MnuCustomListItemResume(int id)
        {
            if (activityWindow.ContainsTransfer(id))
            {
                control.WaykSharee.ResumeFileTransfer(id);
            }
        }

        /// <summary>
        /// A successful retry replaces the stored session handle, so later cancels target the new
        /// native session.
        /// </summary>
        public void MnuCustomListItemRetry(int id)
        {
            if (activityWindow.ContainsTransfer(id))
            {
                Transfer transfer = fileTransferSessions.First(s => s.Id == id);
                if (control.WaykSharee.RetryFileTransfer(out NowFileTransferSession session, id, transfer.Filename))
                {
                    transfer.Session = (IntPtr)session;
                }
            }
        }
        #endregion
    }
}
