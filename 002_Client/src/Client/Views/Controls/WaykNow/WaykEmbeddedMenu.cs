/*
 * Builds the in-session GTK context menu for a Wayk session from a builder definition, filling
 * labels through the sharee's translator and setting checked and enabled states from the session's
 * current zoom, input, access-control, capability and display settings. The private constructor
 * loads the widget, binds the menu-item fields, then wires each item's Activated event. Zoom, file
 * transfer, remote execution, chat and close actions are passed to the owning IWaykMenu.
 * Access-control, input and display actions go straight to the WaykSharee. Item states are read
 * once at construction and are not refreshed by this class afterwards.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Gtk;
using Menu = Gtk.Menu;

namespace Client.Views.Controls.WaykNow
{
    public class WaykEmbeddedMenu : Menu
    {
        #region Properties
        /// <summary>
        /// Owner of this menu; supplies the session control and receives most menu actions. Every
        /// use after construction assumes it is non-null.
        /// </summary>
        private IWaykMenu waykMenu;

        /// <summary>
        /// Resolves the sharee through the owner on each access, so it follows whatever control the
        /// owner currently holds; yields null if the owner or its control is missing, and the
        /// constructor dereferences it without a check.
        /// </summary>
        private WaykSharee sharee
        {
            get
            {
                return this.waykMenu?.Control?.WaykSharee;
            }
        }
        #endregion



        #region Constructors
        /// <summary>
        /// Creates a fresh builder and hands it to the private constructor, so the same builder
        /// both supplies the base widget and binds the fields.
        /// </summary>
        public WaykEmbeddedMenu(IWaykMenu waykMenu) : this(waykMenu, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The base Menu wraps the builder's "WaykEmbeddedMenu" object, so this instance is that
        /// widget rather than a new, empty menu.
        /// </summary>
        private WaykEmbeddedMenu(IWaykMenu waykMenu, Builder builder) : base(builder.GetRawOwnedObject("WaykEmbeddedMenu"))
        {
            this.waykMenu = waykMenu;

            // Fills the [Builder.Object] fields; it must run before any mnu* field is touched, or
            // they are still null.
            builder.Autoconnect(this);
            // Labels assigned below from sharee.T replace any text this sets on the same items.
            BuilderHelper.Translate(this);

            #region Zoom
            this.mnuZoom.Label = this.sharee.T("wndSession.mnuZoom");
            this.mnuZoomAuto.Label = this.sharee.T("wndSession.mnuZoomAuto");
            this.mnuZoomIn.Label = this.sharee.T("wndSession.mnuZoomIn");
            this.mnuZoomOut.Label = this.sharee.T("wndSession.mnuZoomOut");
            this.mnuZoomInitial.Label = this.sharee.T("wndSession.mnuZoomFull");

            // Requires waykMenu.Control to be set; the checkbox mirrors the control's current
            // auto-scale flag.
            this.mnuZoomAuto.Active = this.waykMenu.Control.AutoScale;
            // Manual zoom items are only usable when auto-scale is off; this is evaluated once
            // here, not on later toggles.
            this.mnuZoomIn.Sensitive = !this.mnuZoomAuto.Active;
            this.mnuZoomOut.Sensitive = !this.mnuZoomAuto.Active;
            this.mnuZoomInitial.Sensitive = !this.mnuZoomAuto.Active;

            this.mnuZoomAuto.Activated += this.MnuZoomAutoOnActivated;
            this.mnuZoomIn.Activated += this.MnuZoomInOnActivated;
            this.mnuZoomOut.Activated += this.MnuZoomOutOnActivated;
            this.mnuZoomInitial.Activated += this.MnuZoomInitialOnActivated;
            #endregion

            #region Display
            this.mnuDisplay.Label = sharee.T("wndSession.mnuDisplay");
            // Fills the display submenu; the sharee must already report its displays at this
            // point.
            this.GetDisplays();
            #endregion

            #region Input
            mnuInput.Label = sharee.T("wndSession.mnuInput");
            mnuInputViewOnlyMode.Label = sharee.T("wndSession.mnuInputViewOnly");
            mnuInputSendCtrlAltDel.Label = sharee.T("wndSession.mnuSendCtrlAltDel");

            // Mirrors the sharee's current view-only flag at the moment the menu is built.
            mnuInputViewOnlyMode.Active = sharee.ViewOnlyMode;
            mnuInputSendCtrlAltDel.Sensitive = sharee.ShowCtrlAltDel();

            mnuInputViewOnlyMode.Activated += MnuInputViewOnlyModeOnActivated;
            mnuInputSendCtrlAltDel.Activated += MnuInputSendCtrlAltDelOnActivated;
            #endregion

            #region Access Control
            mnuAccessControl.Label = sharee.T("wndSession.mnuAccessCtrl");
            mnuAccessControlViewing.Label = sharee.T("wndSession.mnuAccessCtrlViewing");
            mnuAccessControlInteract.Label = sharee.T("wndSession.mnuAccessCtrlInteract");
            mnuAccessControlFileTransfer.Label = sharee.T("wndSession.mnuAccessCtrlFileTransfer");
            mnuAccessControlRemoteExec.Label = sharee.T("wndSession.mnuCmdExecution");
            mnuAccessControlClipboard.Label = sharee.T("wndSession.mnuAccessCtrlClipboard");
            mnuAccessControlChat.Label = sharee.T("wndSession.mnuAccessCtrlChat");

            // Each check mark shows whether the sharee reports that permission as currently
            // enabled.
            mnuAccessControlViewing.Active = this.sharee.GetAccessControlIsEnabled(WaykAccessControl.Viewing);
            mnuAccessControlInteract.Active = this.sharee.GetAccessControlIsEnabled(WaykAccessControl.Interact);
            mnuAccessControlFileTransfer.Active = this.sharee.GetAccessControlIsEnabled(WaykAccessControl.FileTransfer);
            mnuAccessControlRemoteExec.Active = this.sharee.GetAccessControlIsEnabled(WaykAccessControl.RemoteExec);
            mnuAccessControlClipboard.Active = this.sharee.GetAccessControlIsEnabled(WaykAccessControl.Clipboard);
            mnuAccessControlChat.Active = this.sharee.GetAccessControlIsEnabled(WaykAccessControl.Chat);

            // Each item is greyed out unless the sharee reports that the permission can be
            // enabled.
            mnuAccessControlViewing.Sensitive = this.sharee.GetAccessControlCanEnable(WaykAccessControl.Viewing);
            mnuAccessControlInteract.Sensitive = this.sharee.GetAccessControlCanEnable(WaykAccessControl.Interact);
            mnuAccessControlFileTransfer.Sensitive = this.sharee.GetAccessControlCanEnable(WaykAccessControl.FileTransfer);
            mnuAccessControlRemoteExec.Sensitive = this.sharee.GetAccessControlCanEnable(WaykAccessControl.RemoteExec);
            mnuAccessControlClipboard.Sensitive = this.sharee.GetAccessControlCanEnable(WaykAccessControl.Clipboard);
            mnuAccessControlChat.Sensitive = this.sharee.GetAccessControlCanEnable(WaykAccessControl.Chat);

            mnuAccessControlViewing.Activated += this.MnuAccessControlViewingOnActivated;
            mnuAccessControlInteract.Activated += this.MnuAccessControlInteractOnActivated;
            mnuAccessControlFileTransfer.Activated += this.MnuAccessControlFileTransferOnActivated;
            mnuAccessControlRemoteExec.Activated += this.MnuAccessControlRemoteExecOnActivated;
            mnuAccessControlClipboard.Activated += this.MnuAccessControlClipboardOnActivated;
            mnuAccessControlChat.Activated += this.MnuAccessControlChatOnActivated;
            #endregion

            #region File Transfer
            mnuFileTransfer.Label = sharee.T("wndSession.mnuFileTransfer");
            mnuFileTransferSendFile.Label = sharee.T("wndSession.mnuFileTransferSend");
            mnuFileTransferShowTransfers.Label = sharee.T("wndSession.mnuFileTransferShow");

            // Disabling the parent item blocks its whole submenu, whatever the children's own
            // states.
            mnuFileTransfer.Sensitive = this.waykMenu.FileTransferEnabled;

            mnuFileTransferSendFile.Activated += this.MnuFileTransferSendFileOnActivated;
            mnuFileTransferShowTransfers.Activated += this.MnuFileTransferShowTransfersOnActivated;
            #endregion

            #region Remote Execution
            mnuRemoteExecution.Label = sharee.T("wndSession.mnuCmdExecution");
            mnuRemoteExecutionRun.Label = sharee.T("wndExecSessions.lblRun");
            mnuRemoteExecutionCmd.Label = sharee.T("wndExecSessions.lblCmd");
            mnuRemoteExecutionProcess.Label = sharee.T("wndExecSessions.lblProcess");
            mnuRemoteExecutionBatch.Label = sharee.T("wndExecSessions.lblBatch");
            mnuRemoteExecutionShell.Label = sharee.T("wndExecSessions.lblShell");
            mnuRemoteExecutionPowerShell.Label = sharee.T("wndExecSessions.lblPowerShell");
            mnuRemoteExecutionAppleScript.Label = sharee.T("wndExecSessions.lblAppleScript");
            mnuRemoteExecutionShow.Label = sharee.T("wndSession.mnuCmdExecutionShow");

            // Gates the whole remote-execution submenu; the per-type checks below apply only when
            // this is enabled.
            mnuRemoteExecution.Sensitive = this.waykMenu.RemoteExecutionEnabled;

            // Each execution type is enabled only when its WaykExecCap bit is set in the server
            // capability mask; for example, a mask holding only the Cmd bit leaves Cmd enabled and
            // the other six types disabled. Show has no capability check.
            mnuRemoteExecutionRun.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.Run) != 0;
            mnuRemoteExecutionCmd.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.Cmd) != 0;
            mnuRemoteExecutionProcess.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.Process) != 0;
            mnuRemoteExecutionBatch.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.Batch) != 0;
            mnuRemoteExecutionShell.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.Shell) != 0;
            mnuRemoteExecutionPowerShell.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.PowerShell) != 0;
            mnuRemoteExecutionAppleScript.Sensitive = (this.sharee.GetServerCapset() & (UInt32)WaykExecCap.AppleScript) != 0;

            mnuRemoteExecutionRun.Activated += this.MnuRemoteExecutionRunOnActivated;
            mnuRemoteExecutionCmd.Activated += this.MnuRemoteExecutionCmdOnActivated;
            mnuRemoteExecutionProcess.Activated += this.MnuRemoteExecutionProcessOnActivated;
            mnuRemoteExecutionBatch.Activated += this.MnuRemoteExecutionBatchOnActivated;
            mnuRemoteExecutionShell.Activated += this.MnuRemoteExecutionShellOnActivated;
            mnuRemoteExecutionPowerShell.Activated += this.MnuRemoteExecutionPowerShellOnActivated;
            mnuRemoteExecutionAppleScript.Activated += this.MnuRemoteExecutionAppleScriptOnActivated;
            mnuRemoteExecutionShow.Activated += this.MnuRemoteExecutionShowOnActivated;
            #endregion

            #region Chat
            mnuChat.Label = sharee.T("wndSession.mnuChat");
            mnuChatShowChat.Label = sharee.T("wndSession.mnuChatShow");
            
            mnuChatShowChat.Activated += MnuChatShowChatOnActivated;
            #endregion

            #region Close
            // Uses the application's own resource string instead of the sharee translator used for
            // every other label.
            mnuClose.Label = UIResources.mnuClose;

            mnuClose.Activated += MnuCloseOnActivated;
            #endregion
        }
        #endregion


        /// <summary>
        /// Fields stay null until Autoconnect in the constructor assigns them; by Gtk# convention
        /// each field name is the object id looked up in the builder definition.
        /// </summary>
        [Builder.Object] private readonly MenuItem mnuZoom = null;
        [Builder.Object] private readonly CheckMenuItem mnuZoomAuto = null;
        [Builder.Object] private readonly MenuItem mnuZoomIn = null;
        [Builder.Object] private readonly MenuItem mnuZoomOut = null;
        [Builder.Object] private readonly MenuItem mnuZoomInitial = null;

        [Builder.Object] private readonly MenuItem mnuDisplay = null;

        [Builder.Object] private readonly MenuItem mnuInput = null;
        [Builder.Object] private readonly CheckMenuItem mnuInputViewOnlyMode = null;
        [Builder.Object] private readonly MenuItem mnuInputSendCtrlAltDel = null;

        [Builder.Object] private readonly MenuItem mnuAccessControl = null;
        [Builder.Object] private readonly CheckMenuItem mnuAccessControlViewing = null;
        [Builder.Object] private readonly CheckMenuItem mnuAccessControlInteract = null;
        [Builder.Object] private readonly CheckMenuItem mnuAccessControlFileTransfer = null;
        [Builder.Object] private readonly CheckMenuItem mnuAccessControlRemoteExec = null;
        [Builder.Object] private readonly CheckMenuItem mnuAccessControlClipboard = null;
        [Builder.Object] private readonly CheckMenuItem mnuAccessControlChat = null;

        [Builder.Object] private readonly MenuItem mnuFileTransfer = null;
        [Builder.Object] private readonly MenuItem mnuFileTransferSendFile = null;
        [Builder.Object] private readonly MenuItem mnuFileTransferShowTransfers = null;

        [Builder.Object] private readonly MenuItem mnuRemoteExecution = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionRun = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionCmd = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionProcess = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionBatch = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionShell = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionPowerShell = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionAppleScript = null;
        [Builder.Object] private readonly MenuItem mnuRemoteExecutionShow = null;

        [Builder.Object] private readonly MenuItem mnuChat = null;
        [Builder.Object] private readonly MenuItem mnuChatShowChat = null;

        [Builder.Object] private readonly MenuItem mnuClose = null;



        #region Event Handlers
        /// <summary>
        /// Zoom, close, chat, file-transfer and execution handlers only forward to the owning
        /// IWaykMenu.
        /// </summary>
        private void MnuCloseOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuClose();
        }

        private void MnuZoomInitialOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuZoomInitial();
        }
        
        private void MnuZoomOutOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuZoomOut();
        }

        private void MnuZoomInOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuZoomIn();
        }

        /// <summary>
        /// The check mark toggles itself on activation; the manual zoom items keep the sensitivity
        /// set at construction.
        /// </summary>
        private void MnuZoomAutoOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuZoomAuto();
        }

        /// <summary>
        /// Shares its target with the file-transfer Show item, so both items open the same view.
        /// </summary>
        private void MnuRemoteExecutionShowOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuShowFileTransferOrRemoteExecution();
        }

        private void MnuRemoteExecutionAppleScriptOnActivated(object sender, EventArgs e)
        {
            // Each execution item passes its own WaykRemoteExecutionType to the single MnuExecs
            // entry point.
            waykMenu.MnuExecs(WaykRemoteExecutionType.AppleScript);
        }

        private void MnuRemoteExecutionPowerShellOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuExecs(WaykRemoteExecutionType.PowerShell);
        }

        private void MnuRemoteExecutionShellOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuExecs(WaykRemoteExecutionType.Shell);
        }

        private void MnuRemoteExecutionBatchOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuExecs(WaykRemoteExecutionType.Batch);
        }

        private void MnuRemoteExecutionProcessOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuExecs(WaykRemoteExecutionType.Process);
        }

        private void MnuRemoteExecutionCmdOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuExecs(WaykRemoteExecutionType.Cmd);
        }

        private void MnuRemoteExecutionRunOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuExecs(WaykRemoteExecutionType.Run);
        }

        private void MnuFileTransferShowTransfersOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuShowFileTransferOrRemoteExecution();
        }

        private void MnuChatShowChatOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuShowChat();
        }

        private void MnuFileTransferSendFileOnActivated(object sender, EventArgs e)
        {
            waykMenu.MnuFileTransferSendFile();
        }

        /// <summary>
        /// Access-control handlers send a request for that permission; the check mark flips locally
        /// on activation and is not updated from the request's outcome.
        /// </summary>
        private void MnuAccessControlChatOnActivated(object sender, EventArgs e)
        {
            this.sharee.SendRequest(WaykAccessControl.Chat);
        }

        private void MnuAccessControlClipboardOnActivated(object sender, EventArgs e)
        {
            this.sharee.SendRequest(WaykAccessControl.Clipboard);
        }

        private void MnuAccessControlRemoteExecOnActivated(object sender, EventArgs e)
        {
            this.sharee.SendRequest(WaykAccessControl.RemoteExec);
        }

        private void MnuAccessControlFileTransferOnActivated(object sender, EventArgs e)
        {
            this.sharee.SendRequest(WaykAccessControl.FileTransfer);
        }

        private void MnuAccessControlInteractOnActivated(object sender, EventArgs e)
        {
            this.sharee.SendRequest(WaykAccessControl.Interact);
        }

        private void MnuAccessControlViewingOnActivated(object sender, EventArgs e)
        {
            this.sharee.SendRequest(WaykAccessControl.Viewing);
        }

        private void MnuInputSendCtrlAltDelOnActivated(object sender, EventArgs e)
        {
            // Sends Ctrl+Alt+Del as one input action with no modifier flags, rather than as
            // separate key events.
            this.sharee.SendActionEvent(NowInputActionFlags.None, NowInputAction.CtrlAltDel);
        }

        private void MnuInputViewOnlyModeOnActivated(object sender, EventArgs e)
        {
            // The sharee flips its own view-only state; the menu item's check mark flips
            // independently when activated.
            this.sharee.ToggleViewOnlyMode();
        }
        #endregion



        #region Private Methods
        /// <summary>
        /// Appends one check item per entry of GetAvailableDisplays, using the key as the label and
        /// the UInt16 value as the display id. The entry whose id equals ActiveDisplay starts
        /// checked. Each item's handler captures its own entry, so selecting it switches to that
        /// display.
        /// </summary>
        private void GetDisplays()
        {
            foreach (var display in this.sharee.GetAvailableDisplays())
            {
                // Widgets created in code are hidden by default, so Visible is set explicitly;
                // items loaded from the builder do not need this.
                var item = new CheckMenuItem(display.Key)
                {
                    Visible = true,
                    Active = display.Value == this.sharee.ActiveDisplay
                };

                // The foreach variable is scoped per iteration, so each lambda keeps its own
                // display id rather than the last one.
                item.Activated += (sender, args) => { this.MnuWaykDisplay_Click(display.Value); };

                ((Menu)this.mnuDisplay.Submenu).Append(item);
            }
        }

        /// <summary>
        /// Switches the sharee to the display with the given id, then resets zoom to 1 and resizes
        /// the session view, so the view is sized for the newly chosen display.
        /// </summary>
        private void MnuWaykDisplay_Click(UInt16 tag)
        {
            this.sharee.SetSurface(tag);
            
            this.waykMenu.Control.ZoomScale = 1f;
            this.waykMenu.Control.ResetSessionViewSize();
        }
        #endregion
    }
}
