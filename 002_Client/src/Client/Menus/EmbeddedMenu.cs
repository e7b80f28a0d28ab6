/*
 * Builds the context menu for an embedded remote session from a builder definition, then adapts it
 * to the session it is given. The clipboard item is shown only when the view can type the
 * clipboard. Special commands supplied by the view are added to a submenu, and activating one runs
 * it through the view by item name. The close and clipboard actions act on the view's connection.
 */
using System;
using System.Threading.Tasks;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Menus
{
    public class EmbeddedMenu : Menu
    {
        [Builder.Object]
        private readonly MenuItem mnuClipboard;
        [Builder.Object]
        private readonly MenuItem mnuSpecialCommand;
        [Builder.Object]
        private readonly Menu specialCommandSubmenu;

        private readonly IEmbeddedView embeddedView;

        public EmbeddedMenu(IEmbeddedView embedded) : this(embedded, BuilderHelper.CreateBuilder())
        {
        }

        private EmbeddedMenu(IEmbeddedView embedded, Builder builder) : base(builder.GetRawOwnedObject("EmbeddedMenu"))
        {
            // Autoconnect must run before the fields below are read, since it fills every
            // [Builder.Object] field from the builder definition.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.embeddedView = embedded;
            this.mnuClipboard.Visible = embedded.CanTypeClipboard;

            var specialCommands = embedded.GetSpecialCommands();

            // With no special commands the submenu item keeps whatever visibility the builder
            // definition gave it, and no handlers are attached.
            if (specialCommands.Length == 0)
            {
                return;
            }

            this.mnuSpecialCommand.Visible = true;

            foreach (var item in specialCommands)
            {
                // The handler is attached before the item is added, so every added item reports
                // back to OnSpecialCommand.
                item.Activated += this.OnSpecialCommand;
                this.specialCommandSubmenu.Add(item);
            }

            // ShowAll makes the added child items visible; without it the submenu would show up
            // empty.
            this.specialCommandSubmenu.ShowAll();
            this.mnuSpecialCommand.Submenu = this.specialCommandSubmenu;
        }

        private void OnClose(object sender, EventArgs args)
        {
            ActionManager.CloseConnection(this.embeddedView.Connection);
        }

        private void OnSpecialCommand(object sender, EventArgs args)
        {
            // Senders that are not a MenuItem are ignored, because the command is chosen by the
            // item's Name.
            if (!(sender is MenuItem item))
            {
                return;
            }

            this.embeddedView.ExecuteSpecialCommand(item.Name);
        }

        private void OnTypeClipboard(object sender, EventArgs args)
        {
            ConnectionManager.FocusConnection(this.embeddedView.Connection);
            // The 500 ms delay gives the focused connection time to take input before the
            // clipboard is sent. ContinueWith runs on a thread-pool thread by default, so the send
            // is handed to ThreadManager.Invoke.
            Task.Delay(500).ContinueWith(task => ThreadManager.Invoke(() => SendKeyManager.SendClipboard(), false, false));
        }
    }
}
