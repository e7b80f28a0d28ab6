/*
 * Embeds an ARDControl session in the base view and connects it through the base class's
 * background worker. Setup must run first, because it creates the control that every other member
 * uses. OnConnect stores the status returned by the control on the worker thread.
 * OnConnectCompleted then shows an error and reports failure unless that status is Connected.
 * Detach hands the control out scaled to fit, and Attach puts it back with the display style saved
 * at setup.
 */
using Gtk;
using Gdk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Properties;

using Client.Views.Controls.Sessions;
using Client.Views.Embedded;
using Client.Enums;

namespace Client.Views.Embedded
{
    public class EmbeddedARDView : BaseEmbeddedView
    {
        public override bool CanLiveDisplay => true;
        public override bool CanTypeClipboard => true;
        /// <summary>
        /// Reports false before Setup has created the control.
        /// </summary>
        public override bool Connected => control?.IsConnected ?? false;

        protected override bool UseAsyncConnect => true;

        private ARDControl control;
        /// <summary>
        /// Starts at int.MaxValue so that, unless OnConnect stores Connected, OnConnectCompleted
        /// treats the attempt as failed.
        /// </summary>
        private int status = int.MaxValue;

        public EmbeddedARDView(EmbeddedConnectionResult result)
                : base(result)
        { }

        public override void Attach()
        {
            // Restores the style saved in Setup, because Detach switched the session to Scale.
            control.SessionView.SwitchDisplayStyle(DisplayStyle);
            control.ResetSessionViewSize();
            control.SizeAllocate(new Rectangle(0, 0, Allocation.Width, Allocation.Height));

            Add(control);

            IsDetached = false;
        }

        /// <summary>
        /// Returns true without connecting; the real connect runs through the async path of the
        /// base class.
        /// </summary>
        public override bool Connect()
        {
            return true;
        }

        public override Widget Detach()
        {
            // A size of -1, -1 clears the fixed size request so the session can follow whatever
            // container it is moved to.
            control.SessionView.SetSize(-1, -1);
            control.SessionView.SwitchDisplayStyle(DisplayStyle.Scale);

            Remove(control);

            IsDetachRequested = false;
            IsDetached = true;

            return control;
        }

        public override void Disconnect()
        {
            base.Disconnect();
            control.Disconnect();
        }

        public override void DispatchInput(INPUT[] inputs)
        {
            control.DispatchInput(inputs);
        }

        public override void FocusContent()
        {
            control.GrabFocus();
        }

        public override ThumbnailInfo GetThumbnail(int width, int height)
        {
            if (IsDetached || IsDetachRequested)
            {
                // While detached, or about to be, a placeholder thumbnail is returned instead of
                // reading pixels from the control.
                return new ThumbnailInfo(this, true);
            }
            else
            {
                var pixbuf = control.GetThumbnail(width, height);
                return new ThumbnailInfo(this, pixbuf);
            }
        }

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            control = new ARDControl();
            var success = control.Setup(connection);

            // Kept so Attach can bring back the configured style after a detach.
            DisplayStyle = control.DisplayStyle;

            return success;
        }

        protected override void CancelConnect()
        {
            control.Cancel();
        }

        protected override void OnConnect()
        {
            // Called on the worker thread; the stored status is read later by OnConnectCompleted
            // on completion.
            status = control.Connect();
        }

        protected override bool OnConnectCompleted()
        {
            if (status != (int)ArdSessionStatus.Connected)
            {
                // Returning false makes the base class close the view.
                UIManager.ShowErrorMessage(string.Format(MsgResources.UnableToConnectToHostX, Connection.Host));
                return false;
            }

            control.PerformAfterConnect();
            FocusContent();
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();

            // The control is added when the view is first shown, and ShowAll makes it visible.
            Add(control);
            ShowAll();
        }
    }
}
