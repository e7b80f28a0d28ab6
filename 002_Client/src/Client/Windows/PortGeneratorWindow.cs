/*
 * Shows a modal dialog that asks PortManager.RandomPorts for a batch of random ports, lists them
 * in a flow box, and lets the user return one or copy it to the clipboard. The caller passes ports
 * to avoid. OnGenerate forwards those ports, the optional min/max bounds and the three include
 * check boxes, then rebuilds the list from the result. Selection drives the Select and Clipboard
 * buttons. Select or a double-click answers Accept, after which the caller reads SelectedPort.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;

namespace Client.Windows
{
    public class PortGeneratorWindow : BaseModalDialog
    {
#pragma warning disable CS0649
#pragma warning disable CS0169

        [Builder.Object] private readonly Button btnClipboard;
        [Builder.Object] private readonly Button btnSelect;
        [Builder.Object] private readonly Image imgKnownPorts;
        [Builder.Object] private readonly Image imgRegisteredPorts;
        [Builder.Object] private readonly CheckButton chkBoundaries;
        [Builder.Object] private readonly CheckButton chkIncludeWellKnownPorts;
        [Builder.Object] private readonly CheckButton chkIncludeRegisteredPorts;
        [Builder.Object] private readonly CheckButton chkIncludePortsUsedByOthersSessions;
        [Builder.Object] private readonly FlowBox fbPorts;
        [Builder.Object] private readonly Image imgPortGenerator;
        [Builder.Object] private readonly SpinButton sbMin;
        [Builder.Object] private readonly SpinButton sbMax;
        [Builder.Object] private readonly SizeGroup sizeGroupBoundaries;
        /// <summary>
        /// Ports handed to RandomPorts on every generation; null when the caller gives none.
        /// </summary>
        private readonly int[] excludedPorts;

        public PortGeneratorWindow(int[] excludedPorts = null) : this(BuilderHelper.CreateBuilder())
        {
            // Set after the chained constructor has loaded and connected the widgets, and nothing
            // there reads it.
            this.excludedPorts = excludedPorts;
        }

        private PortGeneratorWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        /// <summary>
        /// Parses the label of the first selected child and returns -1 when nothing is selected or
        /// the child is not a Label. Reading it also enables or disables Select and Clipboard by
        /// whether the text parsed.
        /// </summary>
        public int SelectedPort
        {
            get
            {
                if (fbPorts.SelectedChildren.Length > 0)
                {
                    Widget child = fbPorts.SelectedChildren[0].Child;
                    if (child is Label label)
                    {
                        btnSelect.Sensitive = int.TryParse(label.Text, out int port);
                        btnClipboard.Sensitive = btnSelect.Sensitive;
                        return port;
                    }
                }

                return -1;
            }
        }
        
        /// <summary>
        /// Each widget registered in sizeGroupBoundaries follows the check box, so the bound
        /// controls are editable only while bounds are on.
        /// </summary>
        private void OnBoundariesToggle(object sender, EventArgs args)
        {
            foreach (Widget child in sizeGroupBoundaries.Widgets)
            {
                child.Sensitive = chkBoundaries.Active;
            }
        }

        /// <summary>
        /// A double-click (TwoButtonPress) acts like the Select button and closes the dialog with
        /// Accept; single clicks only change the selection.
        /// </summary>
        private void OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            if (args.Event.Type == EventType.TwoButtonPress)
            {
                OnSelect(this, EventArgs.Empty);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
        }

        private void OnCopyToClipboard(object sender, EventArgs args)
        {
            ClipboardManager.SetText(SelectedPort.ToString());
        }

        private void OnGenerate(object sender, EventArgs args)
        {
            // Clears the previous results so each generation replaces the list instead of
            // appending to it.
            foreach (Widget child in fbPorts.Children) 
            {
                fbPorts.Remove(child);
            }
            
            // Without bounds the whole 0 to 65535 port range is used; with bounds the spin button
            // values are passed as they stand.
            int min = 0;
            int max = 65535;
            if (chkBoundaries.Active)
            {
                min = sbMin.ValueAsInt;
                max = sbMax.ValueAsInt;
            }

            int[] ports = PortManager.RandomPorts(min, max, chkIncludeWellKnownPorts.Active, chkIncludeRegisteredPorts.Active, chkIncludePortsUsedByOthersSessions.Active, excludedPorts, 32);
            // An empty result shows a message and leaves the list cleared.
            if (ports.IsEmpty())
            {
                UIManager.ShowMessage(MsgResources.NoPortFound);
                return;
            }

            foreach (int port in ports)
            {
                var flowBoxChild = new FlowBoxChild();
                flowBoxChild.Add(new Label(port.ToString()));
                // Widgets created in code start hidden, so ShowAll is needed for the label to
                // appear.
                flowBoxChild.ShowAll();
                fbPorts.Add(flowBoxChild);
            }

            // Preselecting the first port lets the user accept or copy at once without another
            // click.
            if (fbPorts.Children.Length > 0)
            {
                fbPorts.SelectChild(fbPorts.Children[0] as FlowBoxChild);
            }
        }

        /// <summary>
        /// Opens a public reference page on registered ports in the default browser.
        /// </summary>
        private void OnHelpRegisteredPorts(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser("http://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers#Registered_ports");
        }

        private void OnHelpKnownPorts(object sender, EventArgs args)
        {
            WebBrowserService.OpenBrowser("http://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers#Well-known_ports");
        }

        private void OnSelect(object sender, EventArgs args)
        {
            Respond(ResponseType.Accept);
        }

        /// <summary>
        /// Keeps both action buttons enabled only while a port is selected.
        /// </summary>
        private void OnSelectedChildrenChanged(object sender, EventArgs args)
        {
            btnSelect.Sensitive = btnClipboard.Sensitive = fbPorts.SelectedChildren.Length > 0;
        }
    }
}
