/*
 * Embeds a GTK widget through the base view, passing the widget's owned handle and a placeholder
 * result that wraps a new, empty Connection.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using static Daldevel.RemoteDesktopManager.ConnectionType;
using static Daldevel.RemoteDesktopManager.OpenConnectionMode;

namespace Client.Views.Embedded
{
    public class EmbeddedFormView : BaseEmbeddedView
    {
        public EmbeddedFormView(Widget form, Connection connection) : base(
                    new EmbeddedConnectionResult(
                            Business,
                            new Connection(),
                            Default),
            form.OwnedHandle)
        {
            // The caller's connection is assigned only after the base view has been built.
            Connection = connection;
        }
    }
}
