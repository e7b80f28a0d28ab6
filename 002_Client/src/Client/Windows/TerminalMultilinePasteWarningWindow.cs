/*
 * Warns before a multi-line paste and can show the clipboard text on request. The text is loaded
 * into a details view that starts hidden. The Details button flips isDetailsMode, and
 * SetControlStates shows or hides the scrolled view to match. The caller reads DisableThisWarning
 * afterwards.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class TerminalMultilinePasteWarningWindow : BaseModalDialog
	{
		private bool isDetailsMode;
		
		[Builder.Object] private readonly Button butDetails;
		[Builder.Object] private readonly TextView txtDetails;
		[Builder.Object] private readonly ScrolledWindow scrolledWindow;
		[Builder.Object] private readonly CheckButton chkDisableThisWarning;
		
		#region Constructors
		public TerminalMultilinePasteWarningWindow(string clipboard) : this(clipboard, BuilderHelper.CreateBuilder()) { }
		private TerminalMultilinePasteWarningWindow(string clipboard, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			
			txtDetails.Buffer.Text = clipboard;
			
			// isDetailsMode starts false, so this call hides the details view at first.
			SetControlStates();
		}
		#endregion
		
		public bool DisableThisWarning => chkDisableThisWarning.Active;

		private void OnDetails(object sender, EventArgs args)
		{
			isDetailsMode = !isDetailsMode;
			SetControlStates();
		}

		private void SetControlStates()
		{
			scrolledWindow.Visible = isDetailsMode;
		}
	}
}
