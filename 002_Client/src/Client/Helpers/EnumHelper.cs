/*
 * Walks enum values, or a caller's array of values, with optional exclusions, and pairs each value
 * with its localized text. The combo box helpers append these values as rows to the combo's
 * ListStore and select the row matching isDefault, falling back to the first row. Rows are added
 * to whatever the store already holds.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Localizations;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Helpers
{
    public static class EnumHelper
    {
        private static readonly LocalizationSource source = LocalizationSource.Default;

        public static void EachValue<T>(Action<T> callback, params T[] excluded)
        {
            // Distinct drops the repeats GetValues returns when several names share one numeric
            // value. excluded is null only when a caller passes null explicitly.
            foreach( T value in Enum.GetValues(typeof(T)).Cast<T>().Distinct() )
                if( excluded == null || !excluded.Contains(value) )
                {
                    callback(value);
                }
        }

        public static void EachLocalizedValue<T>(Action<T, string> callback, params T[] excluded)
        {
            foreach( T value in Enum.GetValues(typeof(T)).Cast<T>().Distinct() )
                if( excluded == null || !excluded.Contains(value) )
                {
                    var key = LocalizationManager.GetEnumText(value);

                    // With no translation the member name is used, so every value gets some text.
                    if( string.IsNullOrEmpty(key) )
                        key = value.ToString();

                    callback(value, key);
                }
        }

        public static void EachValuesFromList<T>(T[] values, Action<T> callback)
        {
            foreach( var value in values )
            {
                callback(value);
            }
        }

        /// <summary>
        /// Unlike the enum variants, the values and their order come from the caller's array, and
        /// the exclusion list is optional.
        /// </summary>
        public static void EachLocalizedValuesFromList<T>(T[] values, Action<T, string> callback, T[] excludedValues = null)
        {
            foreach( var value in values )
                if( excludedValues == null || !excludedValues.Contains(value) )
                {
                    var key = LocalizationManager.GetEnumText(value);

                    if( string.IsNullOrEmpty(key) )
                        key = value.ToString();

                    callback(value, key);
                }
        }

        /// <summary>
        /// Each row holds the text in its first column and the value in its second, so the layout's
        /// ListStore must have that shape. Every row matching isDefault is selected in turn, so the
        /// last match wins: with A, B, C and a predicate true for A and C, C ends up active. With
        /// no match the first row is chosen. A model that is not a ListStore gets no rows.
        /// </summary>
        public static void PopulateLocalized<T>(this ComboBox comboBox, Predicate<T> isDefault, params T[] excludedValues)
        {
            var valueSelected = false;
            var store = comboBox.Model as ListStore;

            EachLocalizedValue<T>((value, text) =>
            {
                var iter = store?.AppendValues(text, value) ?? TreeIter.Zero;
                if( isDefault(value) )
                {
                    valueSelected = true;
                    comboBox.SetActiveIter(iter);
                }
            }, excludedValues);

            if( !valueSelected && store != null && store.GetIterFirst(out var firstIter) )
                comboBox.SetActiveIter(firstIter);
        }

        public static void PopulateLocalizedFromList<T>(this ComboBox comboBox, T[] list, Predicate<T> isDefault, T[] excludedValues = null)
        {
            var valueSelected = false;
            var store = comboBox.Model as ListStore;

            EachLocalizedValuesFromList(list, (value, text) =>
            {
                var iter = store?.AppendValues(text, value) ?? TreeIter.Zero;
                if( isDefault(value) )
                {
                    valueSelected = true;
                    comboBox.SetActiveIter(iter);
                }
            }, excludedValues);

            if( !valueSelected && store != null && store.GetIterFirst(out var firstIter) )
                comboBox.SetActiveIter(firstIter);
        }

        public static void PopulateFromList<T>(this ComboBox comboBox, T[] list, Predicate<T> isDefault)
        {
            var valueSelected = false;
            var store = comboBox.Model as ListStore;

            EachValuesFromList(list, value =>
            {
                // Rows here are single-column: the value itself is stored, with no separate
                // display text.
                var iter = store?.AppendValues(value) ?? TreeIter.Zero;
                if( isDefault(value) )
                {
                    valueSelected = true;
                    comboBox.SetActiveIter(iter);
                }
            });

            if( !valueSelected && store != null && store.GetIterFirst(out var firstIter) )
                comboBox.SetActiveIter(firstIter);
        }
    }
}
