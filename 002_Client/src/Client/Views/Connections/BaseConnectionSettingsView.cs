/*
 * Base class for connection settings pages that wrap a native widget handle. Subclasses supply
 * Save, and SetViewOnly walks the widget tree to lock the page for read-only display. The walk
 * recurses into layout containers and makes text widgets non-editable. Password visibility buttons
 * are left as they are, and every other child is desensitized.
 */
namespace Client.Views.Connections
{
	using System;
	using Client.Helpers;
	using Client.Interfaces;
	using Client.Views.Controls;
	using Daldevel.RemoteDesktopManager.Properties;
	using Gtk;
	using Daldevel.RemoteDesktopManager;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.Utils;
	using Gdk;
	using Action = System.Action;

	public abstract class BaseConnectionSettingsView : Container, ISettingPage
	{
		protected BaseConnectionSettingsView(IntPtr handle) : base(handle)
		{

		}

		protected ConnectionEditMode ConnectionEditMode { get; set; }

		protected bool IsViewMode => ConnectionEditMode == ConnectionEditMode.View;

		public virtual void SetViewOnly()
		{
			this.SetWidgetViewOnly(this);
		}

		private void SetWidgetViewOnly(Widget containerWidget)
		{
			// The first call passes the page itself; after that, recursion only happens through
			// the container cases below, so a leaf widget simply ends the walk.
			if (!(containerWidget is Container containerControl))
			{
				return;
			}

			foreach (var control in containerControl.Children)
			{
				switch (control)
				{
					// This case is matched before the default branch, so the button keeps its
					// current sensitivity.
					case PasswordVisibilityButton _:
						// Nothing to do
						break;
					case ScrolledWindow _:
					case Grid _:
					case Box _:
					case Frame _:
					case Viewport _:
					case Notebook _:
					case Stack _:
					case Alignment _:
						this.SetWidgetViewOnly(control);
						break;
					// Text widgets are made non-editable rather than insensitive, so their content
					// can still be focused and selected.
					case TextView textControl:

						textControl.Editable = false;
						break;
					case Entry entry:

						entry.IsEditable = false;
						break;
					// Any unlisted widget, including containers not named above, is disabled as a
					// whole, and GTK propagates that to its children.
					default:
						control.Sensitive = false;
						break;
				}
			}
		}

		public abstract bool Save();
	}
}
