/*
 * Contract for a connection view embedded in a GTK interface: it is set up with a connection and
 * an open mode, then connects, disconnects, reconnects or terminates, and reports its size, close
 * and clipboard abilities. Detach returns a GTK Widget and Attach takes no arguments. Input
 * arrives as an INPUT array, and thumbnails are built at a requested width and height.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Interfaces
{
    public interface IEmbeddedView : IBaseEmbeddedView
    {
        bool CanClose { get; }
        bool CanLiveDisplay { get; }
        bool CanTypeClipboard { get; }
        Connection Connection { get; }
        EmbeddedConnectionResult ConnectionResult { get; }
        int Height { get; }
        bool IsDetachRequested { get; }
        int Width { get; }

        void Attach();

        void Close();

        bool Connect();

        Widget Detach();

        void Disconnect();

        void DispatchInput(INPUT[] inputs);

        void ExecuteSpecialCommand(string name);

        void FocusContent();

        Menu GetEmbeddedMenu();

        MenuItem[] GetSpecialCommands();

        ThumbnailInfo GetThumbnail(int width, int height);

        void Reconnect();

        void RequestDetach();

        bool Setup(Connection connection, OpenConnectionMode mode);

        void Terminate();
    }
}
