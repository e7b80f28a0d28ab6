/*
 * Base class for remote sessions embedded as a GTK event box. It keeps the connection result and
 * the connection it carries, and gives subclasses empty or default hooks for connecting,
 * detaching, input and thumbnails. When UseAsyncConnect is true, the first size allocation starts
 * ConnectAsync. A BackgroundWorker runs OnConnect off the UI thread while a timer of AsyncTimeout
 * milliseconds calls CancelConnect if the worker is still busy. Once the worker finishes,
 * OnConnectCompleted decides the outcome, and the view is closed through EmbeddedViewManager when
 * it fails. A separate 500 ms timer lets LateClose close the connection result shortly after being
 * asked.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Timers;

using Gtk;
using Gdk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

using Client.Interfaces;
using Client.Menus;
using Client.Enums;
namespace Client.Views.Embedded
{
    public class BaseEmbeddedView : EventBox, IEmbeddedView, IBaseEmbeddedView
    {
        /// <summary>
        /// Capability defaults for a plain view; subclasses override those they support.
        /// </summary>
        public virtual bool CanClose => true;
        public virtual bool CanLiveDisplay => false;
        public virtual bool CanTypeClipboard => false;
        public virtual bool Connected => false;
        public Connection Connection { get; set; }
        public EmbeddedConnectionResult ConnectionResult { get; set; }
        /// <summary>
        /// Height and Width report the size GTK last allocated, not a requested size.
        /// </summary>
        public int Height => AllocatedHeight;
        public bool IsDetached { get; protected set; }
        /// <summary>
        /// Set by RequestDetach; subclasses clear it in their own Detach once the content is
        /// removed.
        /// </summary>
        public bool IsDetachRequested { get; protected set; }
        public virtual bool IsRDP => false;
        public int Width => AllocatedWidth;

        protected DisplayStyle DisplayStyle { get; set; }
        /// <summary>
        /// When true, connecting begins on the first size allocation rather than through Connect.
        /// </summary>
        protected virtual bool UseAsyncConnect => false;
        /// <summary>
        /// Milliseconds before the connect timer cancels a busy worker: 15000 gives 15 seconds.
        /// </summary>
        protected virtual int AsyncTimeout => 15000;


        /// <summary>
        /// Null until ConnectAsync first runs; OnSizeAllocated uses that null to start the connect
        /// only once.
        /// </summary>
        private BackgroundWorker backgroundWorkerConnect;
        private System.Timers.Timer connectTimer;
        private System.Timers.Timer lateCloseTimer;

        /// <summary>
        /// Wraps an existing native widget, for example one loaded from a GTK builder, instead of
        /// creating a new event box.
        /// </summary>
        protected BaseEmbeddedView(EmbeddedConnectionResult result, IntPtr raw)
            : base(raw)
        {
            Initialize(result);
        }

        protected BaseEmbeddedView(EmbeddedConnectionResult result)
        {
            Initialize(result);
        }

        public virtual void Attach()
        { }

        public virtual void Close()
        { }

        public virtual bool Connect()
        {
            return true;
        }

        public virtual Widget Detach()
        {
            return null;
        }

        public virtual void Disconnect()
        {
            // Cancels only a busy worker created with cancellation support; ConnectAsync creates
            // its worker with that support off, so for such a worker only the timer stop applies.
            if (backgroundWorkerConnect != null && backgroundWorkerConnect.WorkerSupportsCancellation && backgroundWorkerConnect.IsBusy)
            {
                backgroundWorkerConnect.CancelAsync();
                CancelConnect();
            }

            // Stopping the timer keeps a timeout from calling CancelConnect on a connect that is
            // being torn down.
            connectTimer?.Stop();
        }

        public virtual void DispatchInput(INPUT[] inputs)
        { }

        public virtual void ExecuteSpecialCommand(string name)
        { }

        public virtual void FocusContent()
        { }

        public virtual Menu GetEmbeddedMenu()
        {
            return new EmbeddedMenu(this);
        }

        public virtual MenuItem[] GetSpecialCommands()
        {
            return new MenuItem[0];
        }

        public virtual ThumbnailInfo GetThumbnail(int width, int height)
        {
            return null;
        }

        public virtual void LogOffMacro()
        { }

        /// <summary>
        /// Sleeps 500 ms on the calling thread between disconnect and reconnect. The async path
        /// calls ConnectAsync directly, which replaces the worker and timer, because
        /// OnSizeAllocated will not start a connect once the worker field is set.
        /// </summary>
        public virtual void Reconnect()
        {
            Disconnect();
            Thread.Sleep(500);

            if (UseAsyncConnect)
            {
                ConnectAsync();
            }
            else
            {
                Connect();
            }
        }

        public void RequestDetach()
        {
            IsDetachRequested = true;
        }

        public virtual bool Setup(Connection connection, OpenConnectionMode mode)
        {
            return true;
        }

        public virtual void Terminate()
        { }

        protected virtual void CancelConnect()
        { }

        protected virtual void OnConnect()
        { }

        protected virtual bool OnConnectCompleted()
        {
            return true;
        }

        protected virtual void Resize(Rectangle newSize)
        { }

        /// <summary>
        /// Only arms the timer; the close itself runs 500 ms later in the private LateClose
        /// handler, on a timer thread.
        /// </summary>
        protected void LateClose()
        {
            lateCloseTimer.Enabled = true;
        }

        protected void ShowEmbeddedError(string message)
        {
            // The widget changes are run through ThreadManager.Invoke, so callers on worker
            // threads can use this method.
            ThreadManager.Invoke(() =>
            {
                var child = Child;

                // The current content is removed so the box holding the message becomes the event
                // box's only child.
                Remove(child);

                // Sized to the view's current allocation and set to expand, so the message fills
                // the area the session used.
                var panel = new Box(Orientation.Horizontal, 5)
                {
                    RedrawOnAllocate = true,
                    HeightRequest = Allocation.Height,
                    WidthRequest = Allocation.Width,
                    Halign = Align.Fill,
                    Valign = Align.Fill,
                    Hexpand = true,
                    Vexpand = true,
                    HexpandSet = true,
                    VexpandSet = true,
                    Visible = true
                };

                var errorLabel = new Label(message)
                {
                    Halign = Align.Fill,
                    Valign = Align.Fill,
                    WidthChars = 100,
                    LineWrap = true,
                    Wrap = true,
                    LineWrapMode = Pango.WrapMode.Word,
                    RedrawOnAllocate = true,
                    Hexpand = true,
                    Vexpand = true,
                    HexpandSet = true,
                    VexpandSet = true,
                    Visible = true
                };

                panel.Add(errorLabel);
                panel.ShowAll();

                Add(panel);
                ShowAll();
                // Allocating the panel right away applies the current size without waiting for the
                // next size allocation.
                panel.SizeAllocate(Allocation);
            });
        }

        /// <summary>
        /// Asynchronously connects the client. This is to be used when using backgroundWorkerConnect object
        /// </summary>
        private void ConnectAsync()
        {
            // Each call makes a new worker and a new timer, replacing those of any earlier
            // attempt.
            backgroundWorkerConnect = new BackgroundWorker
            {
                WorkerSupportsCancellation = false
            };

            backgroundWorkerConnect.DoWork += Background_Connect;
            backgroundWorkerConnect.RunWorkerCompleted += Background_ConnectCompleted;
            backgroundWorkerConnect.RunWorkerAsync();

            connectTimer = new System.Timers.Timer(AsyncTimeout);
            // The timer stops itself first, so it fires at most once per attempt; it only cancels
            // when the worker is still running OnConnect.
            connectTimer.Elapsed += (sender, e) =>
            {
                connectTimer.Stop();

                if (backgroundWorkerConnect.IsBusy)
                {
                    if (backgroundWorkerConnect.WorkerSupportsCancellation)
                    {
                        backgroundWorkerConnect.CancelAsync();
                    }

                    CancelConnect();
                }
            };

            connectTimer.Start();
        }

        /// <summary>
        /// A null result leaves Connection unset. Pointer motion events are enabled here, and the
        /// close timer is created disabled so it waits for LateClose.
        /// </summary>
        private void Initialize(EmbeddedConnectionResult result)
        {
            ConnectionResult = result;

            if (result is { })
            {
                Connection = result.Connection;
            }

            AddEvents((int)EventMask.PointerMotionMask);

            Realized += OnRealized;
            SizeAllocated += OnSizeAllocated;

            lateCloseTimer = new System.Timers.Timer(500) { Enabled = false };
            lateCloseTimer.Elapsed += LateClose;
        }

        private void Background_Connect(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so OnConnect overrides must not touch widgets directly.
            OnConnect();

            // When a cancel was requested during OnConnect, the result is marked cancelled and the
            // session disconnected, so the completion handler reports failure.
            if (backgroundWorkerConnect.WorkerSupportsCancellation && backgroundWorkerConnect.CancellationPending)
            {
                connectTimer?.Stop();
                e.Cancel = true;
                Disconnect();
            }
        }

        /// <summary>
        /// The view closes itself when the connect was cancelled, threw (its error is shown) or
        /// OnConnectCompleted reports failure.
        /// </summary>
        private void Background_ConnectCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stopped first so a timeout cannot cancel a connect that has already finished.
            connectTimer?.Stop();

            // Stays false when the worker threw or was cancelled, so both cases close the view;
            // only OnConnectCompleted can make it true.
            var success = false;

            if (e.Error != null)
            {
                LogManager.LogError(e.Error);
                UIManager.ShowErrorMessage(e.Error.Message);
            }
            else if (!e.Cancelled)
            {
                success = OnConnectCompleted();
            }

            if (!success)
            {
                EmbeddedViewManager.Close(this);
            }
        }

        private void LateClose(object sender, EventArgs e)
        {
            // Disabling the timer makes each LateClose call close the result once.
            lateCloseTimer.Enabled = false;
            ConnectionResult?.Close();
        }

        private void OnRealized(object sender, EventArgs args)
        {
            // Taking focus on realize lets keyboard input reach the embedded session.
            HasFocus = true;
            base.OnRealized();
        }

        private void OnSizeAllocated(object sender, SizeAllocatedArgs args)
        {
            base.OnSizeAllocated(args.Allocation);

            // The first allocation of an async view starts the connect instead of resizing. Later
            // allocations, and every allocation of a synchronous view, pass the new size to
            // Resize.
            if (UseAsyncConnect && backgroundWorkerConnect == null)
            {
                ConnectAsync();
            }
            else
            {
                Resize(args.Allocation);
            }
        }
    }
}
