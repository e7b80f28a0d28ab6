/*
 * Wraps a GTK widget so that its enabled state, visibility and click action come from an
 * ActionState of delegates. Assigning ActionState hooks the widget's click or activate event once,
 * and that handler calls the current state's Command with the main form's tree source.
 * SetControlState re-evaluates the Enabled and Visible predicates against a connection source and
 * control states.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using static Daldevel.RemoteDesktopManager.Extensions;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Gsa = Gtk.Action;
using Gtk;
using Window = Gtk.Window;
using Client.Views.Controls.Dashboard;

namespace Client.Views.Controls
{
	public class ActionButton
	{
		private readonly bool allowCommand;
		private ActionState actionState = new ActionState();
		private bool commandWired;

		public ActionButton(Widget widget, bool allowCommand = true)
		{
			this.Widget = widget;
			this.allowCommand = allowCommand;
		}

		public ActionState ActionState
		{
			get { return actionState; }
			set
			{
				actionState = value;

				// Wiring happens at most once, so later assignments only swap the state, and the
				// existing handler still runs the new Command because it reads the field when it
				// fires.
				if (!allowCommand || commandWired)
					return;
				commandWired = true;

				// Widgets of other types get no handler, yet commandWired stays true, so they are
				// never wired.
				switch (Widget)
				{
					case DashboardActionItem actionItem:
						if (actionItem.Child is Button actionButton)
						{
							actionButton.Clicked += delegate {
								actionState.Command(UIManager.FrmMain.TreeSource);
							};
						}
						break;
					case Button button:
						button.Clicked += delegate
						{
							actionState.Command(UIManager.FrmMain.TreeSource);
						};
						break;
					case MenuItem menuItem:
						menuItem.Activated += delegate
						{
							actionState.Command(UIManager.FrmMain.TreeSource);
						};
						break;
				}		
			}
		}

		private Widget Widget { get; }

		public static implicit operator Widget(ActionButton button)
		{
			return button.Widget;
		}

		public void SetControlState(IConnectionSource source, ConnectionControlStates states)
		{
			Widget.Sensitive = this.ActionState.Enabled(source, states);
			Widget.Visible   = this.ActionState.Visible(source, states);
		}
	}

	public class ActionState
	{

		public Func<IConnectionSource, ConnectionControlStates, bool> Enabled { get; set; } = (source, states) => true;

		public Func<IConnectionSource, ConnectionControlStates, bool> Visible { get; set; } = (source, states) => true;

		public Action<IConnectionSource> Command { get; set; } = source => { };
	}
	
}
