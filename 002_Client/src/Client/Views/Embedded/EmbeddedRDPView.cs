/*
 * Hosts an RDP session control in a tab and manages its connect, reconnect and teardown. Setup
 * creates the RDPControl and subscribes to its error codes. OnConnect stores the connect status on
 * the async connect path, OnConnectCompleted acts on that status, and OnShown adds the control to
 * the view. Three System.Timers timers drive reconnection: a 500 ms debounce after resizes that
 * triggers a smart reconnect, a 500 ms retry loop started by certain error codes, and a 60 s timer
 * that resets the control's attempt counter. Attach and Detach move the control in and out of this
 * container and toggle CanSmartReconnect so that a moving control is not reconnected. The
 * disconnecting flag and a status of -1 mute error handling during a close or before the first
 * connect.
 */
using System;
using Client.Enums;
using Client.Interfaces;
using Client.Views.Controls.Sessions;
using Daldevel;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using System.Runtime.InteropServices;
using System.Timers;

namespace Client.Views.Embedded
{
    public class EmbeddedRDPView : BaseEmbeddedView
    {
        private readonly Timer autoReconnectTimer;
        private readonly Timer reconnectAttemptCountResetTimer;
        private readonly Timer smartReconnectTimer;
        private RDPControl control;
        /// <summary>
        /// Set only by Disconnect and not cleared in this class. Once set, DealWithError ignores
        /// every later error code.
        /// </summary>
        private bool disconnecting;
        /// <summary>
        /// Stays -1 until OnConnect stores the result of control.Connect(). A value of 0 is treated
        /// as success by OnConnectCompleted and AutoReconnectTimerElapsed.
        /// </summary>
        private int status = -1;

        public EmbeddedRDPView(EmbeddedConnectionResult result)
            : base(result)
        {
            // Resize restarts this timer on every size change, so a smart reconnect runs once, 500
            // ms after the last resize.
            this.smartReconnectTimer = new Timer()
            {
                Interval = 500,
                Enabled = false
            };
            this.smartReconnectTimer.Elapsed += (this.OnResizeTimer);

            this.autoReconnectTimer = new Timer()
            {
                Interval = 500,
                Enabled = false
            };
            this.autoReconnectTimer.Elapsed += (this.AutoReconnectTimerElapsed);

            // Once started, this timer keeps the default auto-reset behaviour, so it clears the
            // control's attempt counter every 60 s.
            this.reconnectAttemptCountResetTimer = new Timer()
            {
                Interval = 60000,
                Enabled = false
            };
            this.reconnectAttemptCountResetTimer.Elapsed += (this.ReconnectAttemptCountResetTimerElapsed);
        }

        public override bool CanLiveDisplay => true;

        public override bool CanTypeClipboard => true;

        /// <summary>
        /// Gates the resize-triggered reconnect. It is false while connecting and while detached,
        /// and true once attached or connected.
        /// </summary>
        private bool CanSmartReconnect { get; set; }

        public override bool Connected
        {
            get
            {
                // Returns false before Setup has created the control.
                return this.control?.IsConnected ?? false;
            }
        }

        public ErrorCodeReceived ErrorCodeReceived { get; set; }

        public override bool IsRDP => true;

        private bool Reconnecting { get; set; }

        protected override bool UseAsyncConnect { get; } = true;

        public override void Attach()
        {
            // The control takes the view's display style and current allocation before it is
            // re-added. This allows CheckForSmartReconnect to compare against the size it will
            // actually have.
            this.control.SessionView.SwitchDisplayStyle(this.DisplayStyle);
            this.control.ResetSessionViewSize();

            this.control.SizeAllocate(new Rectangle(0, 0, this.Allocation.Width, this.Allocation.Height));
            this.Add(this.control);

            IsDetached = false;
            this.CanSmartReconnect = true;

            if (this.control.SmartReconnectActivated && this.control.CheckForSmartReconnect(this.Allocation))
            {
                // Runs the smart-reconnect handler at once instead of waiting for the debounce
                // timer.
                this.OnResizeTimer(this, new EventArgs() as ElapsedEventArgs);
            }
        }

        public override bool Connect()
        {
            // Returns true without starting anything; the session itself is started in OnConnect.
            return true;
        }

        public override Widget Detach()
        {
            // Smart reconnect is disabled first so that resizes during the move cannot reconnect.
            // Size -1,-1 and Scale let the control fit whatever container takes it next.
            this.CanSmartReconnect = false;
            this.control.SessionView.SetSize(-1, -1);
            this.control.SessionView.SwitchDisplayStyle(DisplayStyle.Scale);
            this.Remove(this.control);
            IsDetachRequested = false;
            IsDetached = true;
            return this.control;
        }

        public override void Disconnect()
        {
            // The flag is set before anything else so that errors raised while closing are
            // silenced in DealWithError. The retry timer is stopped so that it cannot reconnect a
            // closing session.
            this.disconnecting = true;
            this.autoReconnectTimer.Stop();
            base.Disconnect();
            this.CloseClient();
            this.control?.Disconnect();
        }

        public override void DispatchInput(INPUT[] inputs)
        {
            this.control.DispatchInput(inputs);
        }

        public override void FocusContent()
        {
            this.control.GrabFocus();
        }

        public override ThumbnailInfo GetThumbnail(int width, int height)
        {
            // A detached control is not in this view, so a placeholder thumbnail is returned
            // instead of a captured one.
            if (IsDetached || IsDetachRequested)
            {
                return new ThumbnailInfo(this, true);
            }

            var pixbuf = this.control.GetThumbnail(width, height);
            return new ThumbnailInfo(this, pixbuf);
        }

        public override void LogOffMacro()
        {
            this.control.LogOffMacro();
        }

        public override void Reconnect()
        {
            // Re-entry guard: a second call made while base.Reconnect is running, for example from
            // a timer thread, returns immediately.
            if (this.Reconnecting)
            {
                return;
            }

            try
            {
                // During a smart or automatic reconnect, CloseClient and its possible log-off are
                // skipped so that the remote session survives for the new connection.
                if (!this.control.SmartReconnecting && !this.control.AttemptingToReconnect)
                {
                    this.CloseClient();
                }
                this.Reconnecting = true;
                base.Reconnect();
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported, and the tab is closed. The finally block
                // always clears Reconnecting.
                LogManager.LogError(ex);
                UIManager.ShowErrorMessage(MsgResources.UnableToReconnect);
                this.Close();
            }
            finally
            {
                this.Reconnecting = false;
            }
        }

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            this.control = new RDPControl();
            this.control.ErrorCodeReceived += this.DealWithError;
            var result = this.control.Setup(connection, mode);

            // The control's display style is copied here so that Attach and Detach can restore it.
            this.DisplayStyle = this.control.DisplayStyle;

            return result;
        }

        protected override void OnConnect()
        {
            this.status = this.control.Connect();
            // Blocks resize-triggered reconnects while the connect is still in progress.
            this.CanSmartReconnect = false;
        }

        protected override bool OnConnectCompleted()
        {
            if (this.status != 0)
            {
                // The session's error callbacks are not taken while connecting: the connect's own
                // error is shown before the tab closes.
                if (this.control.ConnectionResult is { Succesful: false, ErrorCode: not 0 } result)
                {
                    UIManager.ShowErrorMessage(Marshal.PtrToStringAuto(NativeRDP.GetErrorInfoString(result.ErrorCode)));
                }

                return false;
            }

            // CanSmartReconnect is true once PerformAfterConnect has run and the connect has
            // succeeded.
            this.CanSmartReconnect = true;
            this.control.PerformAfterConnect();
            this.CanSmartReconnect = false;

            this.CanSmartReconnect = true;
            this.FocusContent();
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();

            this.Add(this.control);
            this.ShowAll();
        }

        protected override void Resize(Rectangle newSize)
        {
            base.Resize(newSize);

            if (this.control.SmartReconnectActivated && this.CanSmartReconnect)
            {
                // Turning Enabled off and on restarts the 500 ms interval. A burst of resizes
                // therefore produces one tick, 500 ms after the last resize.
                this.smartReconnectTimer.Enabled = false;
                this.smartReconnectTimer.Enabled = true;
            }
        }

        private void AutoReconnectTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped first so that it cannot tick again during a slow Reconnect. It
            // is restarted only if the status is still non-zero.
            this.autoReconnectTimer.Stop();

            // When the control reports no attempts left, the loop ends with the timer stopped.
            if (this.control.AutoReconnectionAttemps > 0)
            {
                this.Reconnect();

                // Status is the value last stored by OnConnect. A non-zero value retries after
                // another 500 ms; zero resets the attempt count and clears the reconnecting flag.
                if (this.status != 0)
                {
                    this.autoReconnectTimer.Start();
                }
                else
                {
                    this.control.ResetReconnectAttemps();
                    this.control.AttemptingToReconnect = false;
                }
            }
        }

        private void CloseClient()
        {
            try
            {
                // A session that is not connected has nothing to log off.
                if (!this.Connected)
                {
                    return;
                }

                // Logs off when the connection's setting is Yes, or when it is None and the global
                // option is on. For example, global on with the connection set to No does not log
                // off.
                if (((OptionManager.Options.RDPLogOffWhenDisconnecting
                        && this.Connection.RDP.RDPLogOffWhenDisconnecting == DefaultBoolean.None)
                     || this.Connection.RDP.RDPLogOffWhenDisconnecting == DefaultBoolean.Yes))
                {
                    LogOffManager.LogOffConnection(this.Connection, true, this);
                }
            }
            catch (AccessViolationException)
            {
            }
            catch (InvalidComObjectException)
            {
            }
            catch (COMException) { }
        }

        private void DealWithError(int code)
        {
            // -1 means no connect has run yet, so early control errors are ignored.
            if (this.status == -1)
            {
                return;
            }

            // Do not display message box while disconnecting elsewhere
            // Especially happens when the client is directly closed
            if (this.disconnecting)
            {
                return;
            }

            var autoReconnect = false;
            var errorInfo = Marshal.PtrToStringAuto(NativeRDP.GetErrorInfoString(code));
            switch (code)
            {
                // These two codes start the automatic reconnect when the control has it enabled.
                // They flag the control, start the 500 ms retry timer and the 60 s attempt-reset
                // timer, and skip the disconnect below.
                case 131078:
                case 464367618:
                    if (this.control.AutoReconnectEnabled)
                    {
                        autoReconnect = true;
                        this.control.AttemptingToReconnect = true;
                        this.autoReconnectTimer.Start();
                        this.reconnectAttemptCountResetTimer.Start();
                    }
                    else
                    {
                        UIService.ShowSilentErrorMessage(errorInfo);
                    }
                    break;
                // These codes show the generic disconnected message before the disconnect below.
                case 1:
                case 2:
                case 11:
                case 12:
                    UIService.ShowSilentErrorMessage(MsgResources.DisconnectedFromRemoteHost);
                    break;
                default:
                    // Any other code is only logged silently, but it still leads to the disconnect
                    // and the in-tab error.
                    LogManager.LogSilentError(errorInfo, true);
                    break;
            }

            if (autoReconnect)
            {
                return;
            }

            // Every path except automatic reconnect disconnects, shows the error inside the tab,
            // and closes the tab when the global option asks for it.
            this.control.Disconnect();
            this.ShowEmbeddedError(errorInfo);

            if (OptionManager.Options.AutoCloseTabOnDisconnect)
            {
                this.LateClose();
            }
        }

        private void OnResizeTimer(object sender, ElapsedEventArgs args)
        {
            // Disabled on entry so that each debounce produces a single reconnect.
            this.smartReconnectTimer.Enabled = false;

            if (!this.control.SmartReconnecting)
            {
                // The flag is held around Reconnect so that CloseClient's log-off is skipped and
                // overlapping ticks do nothing.
                this.control.SmartReconnecting = true;
                this.Reconnect();
                this.control.SmartReconnecting = false;
            }
        }

        private void ReconnectAttemptCountResetTimerElapsed(object sender, ElapsedEventArgs args)
        {
            this.control.ResetReconnectAttemps();
        }
    }
}
