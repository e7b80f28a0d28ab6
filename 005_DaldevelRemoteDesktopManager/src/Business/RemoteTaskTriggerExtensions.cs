/*
 * Builds a localized, human-readable sentence that describes a scheduled task trigger. GetDetails
 * turns the start boundary into date and time text, picks a UIResources format string by trigger
 * type, and then appends clauses for the repetition interval, the repetition duration and the
 * expiry. The private helpers turn flag enums (days of month, days of week, months, weeks of
 * month) into text by testing each flag in a fixed order and joining the matching labels.
 * GetPeriodOfTime turns a duration string such as "PT5M" into value and unit pairs. All methods
 * are static, share no state and read only their arguments and the resource strings.
 */
using System;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// RemoteTaskTrigger extensions methods.
    /// </summary>
    public static class RemoteTaskTriggerExtensions
    {
        /// <summary>
        /// Default end boundary.
        /// </summary>
        private const string DEFAULT_END_BOUNDARY = "9998-12-31T12:00:00";

        #region METHODS

        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <returns><see cref="String"/>.</returns>
        public static string GetDetails(this RemoteTaskTrigger trigger)
        {
            // If trigger.Type matches none of the cases below, description stays empty and the
            // result holds only the appended repetition and expiry clauses.
            string description = string.Empty;
            string startDate = string.Empty;
            string startTime = string.Empty;

            // When StartBoundary is null or empty, startDate and startTime stay empty and the
            // format strings get empty arguments. Otherwise DateTime.Parse reads it with the
            // current culture and throws if the text cannot be parsed.
            if (!string.IsNullOrEmpty(trigger.StartBoundary))
            {
                startDate = DateTime.Parse(trigger.StartBoundary).Date.ToShortDateString();
                // TimeOfDay is a TimeSpan, and TimeSpan custom formats need escaped colons, so a
                // time of 14:30:05 gives "14:30:05". The date part uses the culture's short date
                // pattern.
                startTime = DateTime.Parse(trigger.StartBoundary).TimeOfDay.ToString(@"hh\:mm\:ss");
            }

            // Each case fills a different resource template. Schedule types pass start time,
            // pattern text and start date, while the event, idle, startup and logon cases use only
            // the subscription or a fixed label.
            switch (trigger.Type)
            {
                case RemoteTaskTriggerType.OnEvent:
                    description = string.Format(UIResources.lblOnEventX, trigger.Subscription);
                    break;
                case RemoteTaskTriggerType.OnTimeOnly:
                    description = string.Format(UIResources.lblAtTimeXOnDayY, startTime, startDate);
                    break;
                case RemoteTaskTriggerType.Daily:
                    // DaysInterval goes into the template as is, so an interval of 2 reads as
                    // every 2 days.
                    description = string.Format(UIResources.lblAtTimeXEveryYDays, startTime, trigger.DaysInterval);
                    break;
                case RemoteTaskTriggerType.Weekly:
                    description = string.Format(UIResources.lblAtTimeXEveryYDaysOfWeekStartingZ,
                        startTime, GetDaysOfWeek(trigger.DaysOfWeek), startDate);
                    break;
                case RemoteTaskTriggerType.Monthly:
                    // Monthly passes four arguments in order: time, the days-of-month list plus
                    // the optional last-day label, the months list and the start date.
                    description = string.Format(UIResources.lblAtTimeXOnDayYOfMonthZStartingT,
                        startTime, GetDaysOfMonth(trigger.DaysOfMonth, trigger.RunOnLastDayOfMonth), GetMonthsOfYear(trigger.MonthsOfYear), startDate);
                    break;
                case RemoteTaskTriggerType.MonthlyDOW:
                    // MonthlyDOW has no time argument. It combines week ordinals, weekdays and
                    // months, followed by the start date.
                    description = string.Format(UIResources.lblRunsOnTheXweeksYDaysEachZMonthsStartingT,
                        GetWeeksOfMonth(trigger.WeeksOfMonth, trigger.RunOnLastWeekOfMonth),
                        GetDaysOfWeek(trigger.DaysOfWeek), GetMonthsOfYear(trigger.MonthsOfYear), startDate);
                    break;
                case RemoteTaskTriggerType.OnIdle:
                    description = UIResources.lblWhenComputerIsIdle;
                    break;
                case RemoteTaskTriggerType.AtStartup:
                    description = UIResources.lblAtSystemStartup;
                    break;
                case RemoteTaskTriggerType.AtLogon:
                    description = UIResources.lblAtLogOnOfAnyUser;
                    break;
            }

            // The interval and duration clauses are checked on their own, so either can appear
            // without the other, and the interval always comes first.
            if (!string.IsNullOrEmpty(trigger.RepetitionInterval))
            {
                description += string.Format(UIResources.lblAfterTriggeredRepeatEveryX, GetPeriodOfTime(trigger.RepetitionInterval));
            }
            if (!string.IsNullOrEmpty(trigger.RepetitionDuration))
            {
                description += string.Format(UIResources.lblForADurationOfX, GetPeriodOfTime(trigger.RepetitionDuration));
            }

            // An EndBoundary exactly equal to DEFAULT_END_BOUNDARY counts as no expiry. The check
            // is a plain string match, so the same moment written in another form would still show
            // an expiry clause.
            if (!string.IsNullOrEmpty(trigger.EndBoundary) && trigger.EndBoundary != DEFAULT_END_BOUNDARY)
            {
                description += string.Format(UIResources.lblTriggerExpiresAtXDateYTime,
                    DateTime.Parse(trigger.EndBoundary).Date.ToShortDateString(), DateTime.Parse(trigger.EndBoundary).TimeOfDay.ToString("g"));
            }
            return description;
        }

        /// <summary>
        /// Appends each selected day number followed by a space, in ascending order from 1 to 31.
        /// For example, Day1 | Day15 with lastDay true gives "1 15 " followed by the last-day
        /// label. With no flags and lastDay false the result is empty.
        /// </summary>
        private static string GetDaysOfMonth(TaskDaysOfMonth days, bool lastDay)
        {
            var result = string.Empty;
            if ((days & TaskDaysOfMonth.Day1) == TaskDaysOfMonth.Day1)
            {
                result += string.Format("{0} ", 1);
            }
            if ((days & TaskDaysOfMonth.Day2) == TaskDaysOfMonth.Day2)
            {
                result += string.Format("{0} ", 2);
            }
            if ((days & TaskDaysOfMonth.Day3) == TaskDaysOfMonth.Day3)
            {
                result += string.Format("{0} ", 3);
            }
            if ((days & TaskDaysOfMonth.Day4) == TaskDaysOfMonth.Day4)
            {
                result += string.Format("{0} ", 4);
            }
            if ((days & TaskDaysOfMonth.Day5) == TaskDaysOfMonth.Day5)
            {
                result += string.Format("{0} ", 5);
            }
            if ((days & TaskDaysOfMonth.Day6) == TaskDaysOfMonth.Day6)
            {
                result += string.Format("{0} ", 6);
            }
            if ((days & TaskDaysOfMonth.Day7) == TaskDaysOfMonth.Day7)
            {
                result += string.Format("{0} ", 7);
            }
            if ((days & TaskDaysOfMonth.Day8) == TaskDaysOfMonth.Day8)
            {
                result += string.Format("{0} ", 8);
            }
            if ((days & TaskDaysOfMonth.Day9) == TaskDaysOfMonth.Day9)
            {
                result += string.Format("{0} ", 9);
            }
            if ((days & TaskDaysOfMonth.Day10) == TaskDaysOfMonth.Day10)
            {
                result += string.Format("{0} ", 10);
            }
            if ((days & TaskDaysOfMonth.Day11) == TaskDaysOfMonth.Day11)
            {
                result += string.Format("{0} ", 11);
            }
            if ((days & TaskDaysOfMonth.Day12) == TaskDaysOfMonth.Day12)
            {
                result += string.Format("{0} ", 12);
            }
            if ((days & TaskDaysOfMonth.Day13) == TaskDaysOfMonth.Day13)
            {
                result += string.Format("{0} ", 13);
            }
            if ((days & TaskDaysOfMonth.Day14) == TaskDaysOfMonth.Day14)
            {
                result += string.Format("{0} ", 14);
            }
            if ((days & TaskDaysOfMonth.Day15) == TaskDaysOfMonth.Day15)
            {
                result += string.Format("{0} ", 15);
            }
            if ((days & TaskDaysOfMonth.Day16) == TaskDaysOfMonth.Day16)
            {
                result += string.Format("{0} ", 16);
            }
            if ((days & TaskDaysOfMonth.Day17) == TaskDaysOfMonth.Day17)
            {
                result += string.Format("{0} ", 17);
            }
            if ((days & TaskDaysOfMonth.Day18) == TaskDaysOfMonth.Day18)
            {
                result += string.Format("{0} ", 18);
            }
            if ((days & TaskDaysOfMonth.Day19) == TaskDaysOfMonth.Day19)
            {
                result += string.Format("{0} ", 19);
            }
            if ((days & TaskDaysOfMonth.Day20) == TaskDaysOfMonth.Day20)
            {
                result += string.Format("{0} ", 20);
            }
            if ((days & TaskDaysOfMonth.Day21) == TaskDaysOfMonth.Day21)
            {
                result += string.Format("{0} ", 21);
            }
            if ((days & TaskDaysOfMonth.Day22) == TaskDaysOfMonth.Day22)
            {
                result += string.Format("{0} ", 22);
            }
            if ((days & TaskDaysOfMonth.Day23) == TaskDaysOfMonth.Day23)
            {
                result += string.Format("{0} ", 23);
            }
            if ((days & TaskDaysOfMonth.Day24) == TaskDaysOfMonth.Day24)
            {
                result += string.Format("{0} ", 24);
            }
            if ((days & TaskDaysOfMonth.Day25) == TaskDaysOfMonth.Day25)
            {
                result += string.Format("{0} ", 25);
            }
            if ((days & TaskDaysOfMonth.Day26) == TaskDaysOfMonth.Day26)
            {
                result += string.Format("{0} ", 26);
            }
            if ((days & TaskDaysOfMonth.Day27) == TaskDaysOfMonth.Day27)
            {
                result += string.Format("{0} ", 27);
            }
            if ((days & TaskDaysOfMonth.Day28) == TaskDaysOfMonth.Day28)
            {
                result += string.Format("{0} ", 28);
            }
            if ((days & TaskDaysOfMonth.Day29) == TaskDaysOfMonth.Day29)
            {
                result += string.Format("{0} ", 29);
            }
            if ((days & TaskDaysOfMonth.Day30) == TaskDaysOfMonth.Day30)
            {
                result += string.Format("{0} ", 30);
            }
            if ((days & TaskDaysOfMonth.Day31) == TaskDaysOfMonth.Day31)
            {
                result += string.Format("{0} ", 31);
            }

            // The last-day label is added after all the day numbers, so it always ends the text.
            if (lastDay)
            {
                result += UIResources.lblLast;
            }

            return result;
        }

        /// <summary>
        /// Adds the weekday labels from Sunday to Saturday with no separator. Any spacing between
        /// names has to come from the resource strings. An empty flag set gives an empty string.
        /// </summary>
        private static string GetDaysOfWeek(TaskDaysOfWeek days)
        {
            var result = string.Empty;
            if ((days & TaskDaysOfWeek.Sunday) == TaskDaysOfWeek.Sunday)
            {
                result += UIResources.lblSunday;
            }
            if ((days & TaskDaysOfWeek.Monday) == TaskDaysOfWeek.Monday)
            {
                result += UIResources.lblMonday;
            }
            if ((days & TaskDaysOfWeek.Tuesday) == TaskDaysOfWeek.Tuesday)
            {
                result += UIResources.lblTuesday;
            }
            if ((days & TaskDaysOfWeek.Wednesday) == TaskDaysOfWeek.Wednesday)
            {
                result += UIResources.lblWednesday;
            }
            if ((days & TaskDaysOfWeek.Thursday) == TaskDaysOfWeek.Thursday)
            {
                result += UIResources.lblThursday;
            }
            if ((days & TaskDaysOfWeek.Friday) == TaskDaysOfWeek.Friday)
            {
                result += UIResources.lblFriday;
            }
            if ((days & TaskDaysOfWeek.Saturday) == TaskDaysOfWeek.Saturday)
            {
                result += UIResources.lblSaturday;
            }
            return result;
        }

        /// <summary>
        /// Months are tested from January to December and their labels are joined with no
        /// separator, in the same way as the weekdays.
        /// </summary>
        private static string GetMonthsOfYear(TaskMonthsOfYear months)
        {
            var result = string.Empty;
            if ((months & TaskMonthsOfYear.January) == TaskMonthsOfYear.January)
            {
                result += UIResources.lblJanuary;
            }
            if ((months & TaskMonthsOfYear.February) == TaskMonthsOfYear.February)
            {
                result += UIResources.lblFebruary;
            }
            if ((months & TaskMonthsOfYear.March) == TaskMonthsOfYear.March)
            {
                result += UIResources.lblMarch;
            }
            if ((months & TaskMonthsOfYear.April) == TaskMonthsOfYear.April)
            {
                result += UIResources.lblApril;
            }
            if ((months & TaskMonthsOfYear.May) == TaskMonthsOfYear.May)
            {
                result += UIResources.lblMay;
            }
            if ((months & TaskMonthsOfYear.June) == TaskMonthsOfYear.June)
            {
                result += UIResources.lblJune;
            }
            if ((months & TaskMonthsOfYear.July) == TaskMonthsOfYear.July)
            {
                result += UIResources.lblJuly;
            }
            if ((months & TaskMonthsOfYear.August) == TaskMonthsOfYear.August)
            {
                result += UIResources.lblAugust;
            }
            if ((months & TaskMonthsOfYear.September) == TaskMonthsOfYear.September)
            {
                result += UIResources.lblSeptember;
            }
            if ((months & TaskMonthsOfYear.October) == TaskMonthsOfYear.October)
            {
                result += UIResources.lblOctober;
            }
            if ((months & TaskMonthsOfYear.November) == TaskMonthsOfYear.November)
            {
                result += UIResources.lblNovember;
            }
            if ((months & TaskMonthsOfYear.December) == TaskMonthsOfYear.December)
            {
                result += UIResources.lblDecember;
            }
            return result;
        }

        /// <summary>
        /// Reads the string with a one-character lookahead and groups digits into numbers. When a
        /// digit is followed by a unit letter, the number is written out with that unit. For
        /// example, "P1DT2H30M" gives "1 days 2 hours 30 minutes ", with unit words from the
        /// resources. An empty string gives an empty result.
        /// </summary>
        private static string GetPeriodOfTime(string pt)
        {
            var isMinutes = false;
            var resultUnit = string.Empty;
            var resultValue = string.Empty;

            // The loop stops at Length - 2 so pt[i + 1] always exists. The last character,
            // normally a unit letter, is only ever read as the lookahead.
            for (int i = 0; i <= pt.Length - 2; i++)
            {
                string currentUnit = string.Empty;

                // 'P' only marks the start of the duration and adds nothing.
                if (pt[i] != 'P')
                {
                    if (pt[i] == 'T')
                    {
                        // After 'T', an 'M' unit means minutes. Before it, 'M' means months. This
                        // is how "P1M" and "PT1M" are told apart.
                        isMinutes = true;
                    }
                    else if (char.IsDigit(pt[i]) == false)
                    {
                        // A unit letter in the current position clears the digits collected so
                        // far, so the next number starts fresh.
                        resultValue = string.Empty;
                    }
                    else if (char.IsDigit(pt[i + 1]))
                    {
                        // A digit followed by another digit means the number goes on, as with the
                        // "3" of "30".
                        resultValue += pt[i].ToString();
                    }
                    else
                    {
                        // This is the last digit of the number, so the lookahead character picks
                        // the unit. A letter outside D, M, H and S leaves currentUnit empty, and
                        // the value is written without a unit word.
                        resultValue += pt[i];

                        switch (pt[i + 1])
                        {
                            case 'D':
                                currentUnit = UIResources.lblUnitOfTimeDays;
                                break;
                            case 'M':
                                currentUnit = isMinutes ? UIResources.lblUnitOfTimeMinutes : UIResources.lblUnitOfTimeMonths;
                                break;
                            case 'H':
                                currentUnit = UIResources.lblUnitOfTimeHours;
                                break;
                            case 'S':
                                currentUnit = UIResources.lblUnitOfTimeSeconds;
                                break;
                        }
                        // Each pair ends with a space, so the joined result always ends with a
                        // trailing space.
                        resultUnit += string.Format("{0} {1} ", resultValue, currentUnit);
                    }
                }
            }
            return resultUnit;
        }

        /// <summary>
        /// Adds the ordinal labels from First to Fourth, then the last-week label if lastweek is
        /// true, with no separator. No flags and lastweek false give an empty string.
        /// </summary>
        private static string GetWeeksOfMonth(TaskWeeksOfMonth weeks, bool lastweek)
        {
            var result = string.Empty;
            if ((weeks & TaskWeeksOfMonth.First) == TaskWeeksOfMonth.First)
            {
                result += UIResources.lblWeekOfMonthFirst;
            }
            if ((weeks & TaskWeeksOfMonth.Second) == TaskWeeksOfMonth.Second)
            {
                result += UIResources.lblWeekOfMonthSecond;
            }
            if ((weeks & TaskWeeksOfMonth.Third) == TaskWeeksOfMonth.Third)
            {
                result += UIResources.lblWeekOfMonthThird;
            }
            if ((weeks & TaskWeeksOfMonth.Fourth) == TaskWeeksOfMonth.Fourth)
            {
                result += UIResources.lblWeekOfMonthFourth;
            }

            if (lastweek)
            {
                result += UIResources.lblWeekOfMonthLast;
            }

            return result;
        }

        #endregion
    }
}
