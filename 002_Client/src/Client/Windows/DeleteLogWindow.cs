/*
 * Deletes local log records in one of three modes picked by radio buttons: all logs, the log ids
 * passed in by the caller, or a custom filter by log type and date. Custom mode builds a
 * LocalLogFilter from the checked types. When the date box is ticked it also adds a start date,
 * and for the Between range an end date. A single Popover with one Calendar serves both date
 * buttons, and the button it was opened from decides which date is updated when it closes.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Properties;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources.Filters;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows
{
	public class DeleteLogWindow: BaseModalDialog
	{
		/// <summary>
		/// Both bounds start at today, so the default custom range is a single day.
		/// </summary>
		private DateTime startDate = DateTime.Today;
		private DateTime endDate = DateTime.Today;
		private readonly List<string> selectedLogs;

		public DeleteLogWindow(List<string> selectedLogs) : this(selectedLogs, BuilderHelper.CreateBuilder())
		{
		}

		private DeleteLogWindow(List<string> selectedLogs, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.selectedLogs = selectedLogs;

			this.butMinDate.Label = this.startDate.ToShortDateString();
			this.butMaxDate.Label = this.endDate.ToShortDateString();
			// The combo is filled from DateRangeSelectionType; the lambda matches only Between,
			// the same value the delete path falls back to when no row is active.
			this.cbDate.PopulateLocalized<DateRangeSelectionType>((value) => value == DateRangeSelectionType.Between);
		}

		private void OnDelete(object sender, EventArgs args)
		{
			// Nothing is deleted and the dialog stays open if the user declines.
			if (!UIManager.ShowConfirmationMessage(MsgResources.DoYouReallyWantToDeleteSelectedLogs))
			{
				return;
			}

			if (this.radDeleteAll.Active)
			{
				LocalLogManager.DeleteAllLogs();
			}
			else if (this.radDeleteSelection.Active)
			{
				LocalLogManager.DeleteSelectedLogs(this.selectedLogs);
			}
			else
			{
				var filter = new LocalLogFilter();
				// Stays Between when the date box is unchecked or no combo row is active.
				var rangeSelection = DateRangeSelectionType.Between;

				if (this.chkDebug.Active) filter.Type.Add((int)LocalLogType.Debug);
				if (this.chkError.Active) filter.Type.Add((int)LocalLogType.Error);
				if (this.chkErrorSilent.Active) filter.Type.Add((int)LocalLogType.ErrorSilent);
				if (this.chkInfo.Active) filter.Type.Add((int)LocalLogType.Information);
				if (this.chkDate.Active)
				{
					filter.StartDate = this.startDate;
					if (this.cbDate.GetActiveIter(out var iter))
					{
						// Column 1 of the date store holds the enum value for the row.
						rangeSelection = (DateRangeSelectionType)this.dateStore.GetValue(iter, 1);
					}

					// For any range other than Between only StartDate is set; EndDate keeps the
					// filter's default.
					if (rangeSelection == DateRangeSelectionType.Between)
					{
						filter.EndDate = this.endDate;
					}
				}

				LocalLogManager.DeleteLogs(filter, rangeSelection);
			}

			Respond(ResponseType.Ok);
			Hide();
		}

		private void OnRadioToggle(object sender, EventArgs args)
		{
			// The type and date frames are enabled only when the toggle came from the custom
			// radio.
			this.frameDate.Sensitive = this.frameType.Sensitive = sender == this.radCustom;
		}
		
		private void OnDateToggle(object sender, EventArgs args)
		{
			this.sgDate.Widgets.ForEach(widget =>
			{
				widget.Sensitive = this.chkDate.Active;
			});
		}

		private void OnDateChange(object sender, EventArgs args)
		{
			if (!this.cbDate.GetActiveIter(out var iter))
			{
				return;
			}

			// Hides the end-date widgets unless the chosen range is Between, matching the delete
			// logic that uses EndDate only in that case.
			this.sgDateMax.Widgets.ForEach(widget =>
			{
				widget.Visible = (DateRangeSelectionType)this.dateStore.GetValue(iter, 1) == DateRangeSelectionType.Between;
			});
		}
		
		private void OnMinDate(object sender, EventArgs args)
		{
			this.calDateSelection.Date = this.startDate;
			this.popDateSelection.RelativeTo = this.butMinDate;
			this.popDateSelection.Show();
		}

		private void OnMaxDate(object sender, EventArgs args)
		{
			this.calDateSelection.Date = this.endDate;
			this.popDateSelection.RelativeTo = this.butMaxDate;
			this.popDateSelection.Show();
		}

		private void OnCalendarClose(object sender, EventArgs args)
		{
			// RelativeTo, set by OnMinDate or OnMaxDate, tells which button opened the popover;
			// anything other than the max button updates the start date.
			if (this.popDateSelection.RelativeTo == this.butMaxDate)
			{
				this.endDate = this.calDateSelection.Date;
				this.butMaxDate.Label = this.endDate.ToShortDateString();
			}
			else
			{
				this.startDate = this.calDateSelection.Date;
				this.butMinDate.Label = this.startDate.ToShortDateString();
			}

			this.popDateSelection.Hide();
		}

#pragma warning disable 649
		[Builder.Object] private readonly RadioButton radDeleteAll;
		[Builder.Object] private readonly RadioButton radDeleteSelection;
		[Builder.Object] private readonly RadioButton radCustom;

		[Builder.Object] private readonly Frame frameType;
		[Builder.Object] private readonly CheckButton chkDebug;
		[Builder.Object] private readonly CheckButton chkError;
		[Builder.Object] private readonly CheckButton chkErrorSilent;
		[Builder.Object] private readonly CheckButton chkInfo;

		[Builder.Object] private readonly Frame frameDate;
		[Builder.Object] private readonly CheckButton chkDate;
		[Builder.Object] private readonly ComboBox cbDate;
		[Builder.Object] private readonly ListStore dateStore;
		[Builder.Object] private readonly Button butMinDate;
		[Builder.Object] private readonly Button butMaxDate;
		[Builder.Object] private readonly SizeGroup sgDate;
		[Builder.Object] private readonly SizeGroup sgDateMax;

		[Builder.Object] private readonly Popover popDateSelection;
		[Builder.Object] private readonly Calendar calDateSelection;
#pragma warning restore 649
	}
}
