/*
 * Edits a data source's security options, including time-based usage limits by days of the week,
 * hours of the day and time zone. The constructor builds and connects the widgets, then
 * LoadSettings fills the check boxes, the two enum combo boxes, the time-zone list, the seven-row
 * day list and the hour and minute spinners. SetControlStates then shows the day list or the
 * custom-hours box only when its custom choice is selected, and it runs again on every combo
 * change. Save reads every control back into a clone of the settings and hands the clone to
 * DataSourceManager.
 */
namespace Client.Views.DataSourceSettings.GeneralDataSourceSettings
{
    using Client;
    using Client.Helpers;
    using Client.Interfaces;
    using Client.Views.Controls;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gdk;
    using Gtk;
    using System;

    public class SecurityDataSourceSettingsView : Frame, ISettingPage
    {
#pragma warning disable 649

        [Builder.Object] private readonly Box boxTimeOfDayCustom;
        [Builder.Object] private readonly Label lblStart;
        [Builder.Object] private readonly Label lblEnd;
        [Builder.Object] private readonly SpinButton sbStartHour;
        [Builder.Object] private readonly SpinButton sbStartMinute;
        [Builder.Object] private readonly SpinButton sbEndHour;
        [Builder.Object] private readonly SpinButton sbEndMinute;
        [Builder.Object] private readonly CheckButton chkIsLockedDownByDefault;
        [Builder.Object] private readonly CheckButton chkForceDataSourceTwoFactor;
        [Builder.Object] private readonly CheckButton chkResolveCredentialsInOverview;
        [Builder.Object] private readonly CheckButton chkUseLegacySecurity;
        [Builder.Object] private readonly CheckButton chkDisableWebsiteCredentialAutoFillAfterDelay;
        [Builder.Object] private readonly ComboBox cbTimeOfWeek;
        [Builder.Object] private readonly ComboBox cbTimeOfDay;
        [Builder.Object] private readonly ComboBox cbTimezone;
        [Builder.Object] private readonly TreeView tvDays;

#pragma warning restore 649

        private readonly BaseConnectionDataSource dataSource;

        /// <summary>
        /// The combo models are read at column 1 for their value. The time-zone rows, for example,
        /// are appended as (display text, TimeZoneInfo).
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;
        /// <summary>
        /// Each day-list row holds (ticked bool, localized name, Days flag), as appended in
        /// LoadSettings, so column 1 is the display text.
        /// </summary>
        private const int MODEL_ACTIVE_COLUMN_ID = 0;
        private const int MODEL_ITEM_COLUMN_ID = 2;

        public SecurityDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private SecurityDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataSource = dataSource;

            LoadSettings();
            SetControlStates();
        }

        /// <summary>
        /// Get the day of week usage setting based on the select combobox item
        /// </summary>
        private TimeBasedConnectionUsageDays CurrentTimeOfWeek
        {
            get
            {
                // With no active item the day rule falls back to Always rather than failing.
                if (cbTimeOfWeek.GetActiveIter(out TreeIter iter))
                {
                    return (TimeBasedConnectionUsageDays)cbTimeOfWeek.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                return TimeBasedConnectionUsageDays.Always;
            }
        }

        private TimeBasedConnectionUsageHours CurrentTimeOfDay
        {
            get
            {
                if (cbTimeOfDay.GetActiveIter(out TreeIter iter))
                {
                    return (TimeBasedConnectionUsageHours)cbTimeOfDay.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                return TimeBasedConnectionUsageHours.Always;
            }
        }

        /// <summary>
        /// This is null when no zone is selected, for example when the stored zone matched none of
        /// the custom zones. Save then stores null.
        /// </summary>
        private TimeZoneInfo CurrentTimezone
        {
            get
            {
                if (cbTimezone.GetActiveIter(out TreeIter iter))
                {
                    return (TimeZoneInfo)cbTimezone.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                return null;
            }
        }

        public bool Save()
        {
            var clone = this.dataSource.GetDataSourceSettings().Clone();

            clone.ForceDataSourceTwoFactor = chkForceDataSourceTwoFactor.Active;
            clone.IsLockedDownByDefault = chkIsLockedDownByDefault.Active;
            clone.ResolveCredentialsInOverview = chkResolveCredentialsInOverview.Active;
            clone.TimeBasedUsageDays = this.CurrentTimeOfWeek;

            clone.SelectedTimeZone = this.CurrentTimezone;

            clone.DisableWebsiteCredentialAutoFillAfterDelay = chkDisableWebsiteCredentialAutoFillAfterDelay.Active;

            // The mask stays 0 unless custom day selection is chosen, so any other choice saves
            // SelectedDayOfWeek as 0 and drops the ticked days. With Monday and Friday ticked, the
            // mask is Monday | Friday.
            Days days = 0;
            if (this.CurrentTimeOfWeek == TimeBasedConnectionUsageDays.CustomDaySelection)
            {
                this.tvDays.Model.Foreach((model, path, iter) =>
                {
                    if ((bool)model.GetValue(iter, MODEL_ACTIVE_COLUMN_ID))
                    {
                        var day = (Days)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                        days |= day;
                    }
                    // Returning false tells Foreach to keep going, so every row is visited.
                    return false;
                });
            }

            clone.UseLegacySecurity = chkUseLegacySecurity.Active;
            clone.SelectedDayOfWeek = (int)days;


            clone.TimeBasedUsageHours = this.CurrentTimeOfDay;

            if (this.CurrentTimeOfDay == TimeBasedConnectionUsageHours.CustomTimeSelection)
            {
                // TimeSpan.ToString gives "hh:mm:ss", so 9 hours and 5 minutes is stored as
                // "09:05:00".
                clone.TimeBasedUsageStartTime = new TimeSpan(sbStartHour.ValueAsInt, sbStartMinute.ValueAsInt, 0).ToString(); ;
                clone.TimeBasedUsageEndTime = new TimeSpan(sbEndHour.ValueAsInt, sbEndMinute.ValueAsInt, 0).ToString(); ;
            }
            else
            {
                // The other hour modes store empty strings. If custom hours are chosen later,
                // LoadSettings reads empty strings as 00:00 and 23:59.
                clone.TimeBasedUsageStartTime = string.Empty;
                clone.TimeBasedUsageEndTime = string.Empty;
            }

            DataSourceManager.SaveDataSourceSettings(this.dataSource, clone);

            return true;
        }

        private void LoadSettings()
        {
            var settings = this.dataSource.GetDataSourceSettings();

            // The box is hidden when the server supports two-factor itself, but its value is still
            // loaded and written back in Save.
            chkForceDataSourceTwoFactor.Visible = !this.dataSource.Security.IsTwoFactorServerSideSupported;
            chkForceDataSourceTwoFactor.Active = settings.ForceDataSourceTwoFactor;
            chkIsLockedDownByDefault.Active = settings.IsLockedDownByDefault;
            chkResolveCredentialsInOverview.Active = settings.ResolveCredentialsInOverview;
            chkDisableWebsiteCredentialAutoFillAfterDelay.Active = settings.DisableWebsiteCredentialAutoFillAfterDelay;

            // The predicate selects the item equal to the stored day rule.
            EnumHelper.PopulateLocalized<TimeBasedConnectionUsageDays>(cbTimeOfWeek,
                                                value => value == settings.TimeBasedUsageDays,
                                                TimeBasedConnectionUsageDays.Never,
                                                TimeBasedConnectionUsageDays.Inherited,
                                                TimeBasedConnectionUsageDays.Default);


            var timezoneListStore = cbTimezone.Model as ListStore;

            foreach (TimeZoneInfo timezone in CustomTimeZoneManager.GetCustomTimeZones())
            {
                var iter = timezoneListStore?.AppendValues(timezone.ToString(), timezone) ?? TreeIter.Zero;
                // A null stored time zone matches no item, so none is selected.
                if (timezone.Id.Equals(settings.SelectedTimeZone?.Id))
                {
                    cbTimezone.SetActiveIter(iter);
                }
            }

            this.chkUseLegacySecurity.Active = settings.UseLegacySecurity;

            // The stored int is read as Days flags, and each row's tick comes from HasFlag on that
            // mask.
            var days = (Days)settings.SelectedDayOfWeek;
            var model = this.tvDays.Model as ListStore;

            model?.AppendValues(days.HasFlag(Days.Monday), LocalizationManager.GetEnumText(Days.Monday), Days.Monday);
            model?.AppendValues(days.HasFlag(Days.Tuesday), LocalizationManager.GetEnumText(Days.Tuesday), Days.Tuesday);
            model?.AppendValues(days.HasFlag(Days.Wednesday), LocalizationManager.GetEnumText(Days.Wednesday), Days.Wednesday);
            model?.AppendValues(days.HasFlag(Days.Thursday), LocalizationManager.GetEnumText(Days.Thursday), Days.Thursday);
            model?.AppendValues(days.HasFlag(Days.Friday), LocalizationManager.GetEnumText(Days.Friday), Days.Friday);
            model?.AppendValues(days.HasFlag(Days.Saturday), LocalizationManager.GetEnumText(Days.Saturday), Days.Saturday);
            model?.AppendValues(days.HasFlag(Days.Sunday), LocalizationManager.GetEnumText(Days.Sunday), Days.Sunday);

            EnumHelper.PopulateLocalized<TimeBasedConnectionUsageHours>(cbTimeOfDay,
                                                value => value == settings.TimeBasedUsageHours,
                                                TimeBasedConnectionUsageHours.Never,
                                                TimeBasedConnectionUsageHours.Inherited,
                                                TimeBasedConnectionUsageHours.Default);

            // The spinners are set only when the stored mode is custom; otherwise they keep the
            // values from the UI definition.
            if (settings.TimeBasedUsageHours == TimeBasedConnectionUsageHours.CustomTimeSelection)
            {
                // Missing times default to "00:00:00" and "23:59:00". DateTime.TryParse reads a
                // time-only string as that time on the current date, and if parsing fails the
                // spinners keep their earlier values.
                var start = String.IsNullOrWhiteSpace(settings.TimeBasedUsageStartTime) ? new TimeSpan(0, 0, 0).ToString() : settings.TimeBasedUsageStartTime;
                var end = String.IsNullOrWhiteSpace(settings.TimeBasedUsageEndTime) ? new TimeSpan(23, 59, 0).ToString() : settings.TimeBasedUsageEndTime;

                if (DateTime.TryParse(start, out DateTime startTime))
                {
                    this.sbStartHour.Value = startTime.Hour;
                    this.sbStartMinute.Value = startTime.Minute;
                }

                if (DateTime.TryParse(end, out DateTime endTime))
                {
                    this.sbEndHour.Value = endTime.Hour;
                    this.sbEndMinute.Value = endTime.Minute;
                }
            }
        }

        private void SetControlStates()
        {
            // This runs after LoadSettings, so it reflects the combo selections that loading made.
            this.tvDays.Visible = this.CurrentTimeOfWeek == TimeBasedConnectionUsageDays.CustomDaySelection;
            this.boxTimeOfDayCustom.Visible = this.CurrentTimeOfDay == TimeBasedConnectionUsageHours.CustomTimeSelection;
        }

        /// <summary>
        /// This is wired through the builder and re-applies visibility whenever either usage combo
        /// changes.
        /// </summary>
        private void OnComboBoxValueChanged(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// Flips the tick in the row named by the toggled cell's path string. Each guard returns
        /// silently if the model is not a ListStore, the path is unknown or the cell does not hold
        /// a bool.
        /// </summary>
        private void OnToggleActive(object sender, ToggledArgs args)
        {
            if (!(tvDays.Model is ListStore listStore))
                return;

            if (!listStore.GetIterFromString(out var iter, args.Path))
                return;

            if (!(listStore.GetValue(iter, MODEL_ACTIVE_COLUMN_ID) is bool active))
                return;

            listStore.SetValue(iter, MODEL_ACTIVE_COLUMN_ID, !active);
        }

        private void OnUseLegacySecurity(object sender, EventArgs args)
        {
            // This signals the change under the "UseLegacySecurity" key as soon as the box
            // toggles, before Save runs.
            OptionChangeManager.SignalChanges(this, "UseLegacySecurity", chkUseLegacySecurity.Active);
        }
    }
}
