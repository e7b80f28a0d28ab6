/*
 * Lets the user choose how duplicated entries are renamed: with a fixed suffix or with a start-at
 * number format. The constructor fills the method combo and both text fields from
 * OptionManager.Options. SetControlStates then shows only the input that fits the selected method,
 * and a change of method runs it again. Save stores nothing while IsValid fails; otherwise it
 * writes the method and both texts.
 */
#pragma warning disable 0169, 0649
using System;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class SessionTypeSessionTypePreferencesView : Client.Views.Preferences.BasePreferencesView, Client.Interfaces.ISettingPage
    {
        private const int COMBOBOX_COLUMN_VALUE = 1;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.ComboBox cbDuplicateEntrySuffixMethod;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.Label lblSuffix;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.Label lblStartAtNumberFormat;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.Entry txtDuplicateEntrySuffix;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.Entry txtStartAtFormat;

        public SessionTypeSessionTypePreferencesView() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Preferences/SessionTypePreferences/SessionTypeSessionTypePreferencesView.cs"))
        {
        }

        private SessionTypeSessionTypePreferencesView(Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Name = "sessionType";
            this.Title = UIResources.butTypes;

            // LoadSettings must come first, because SetControlStates reads the combo's selection
            // to decide which input to show.
            this.LoadSettings();
            this.SetControlStates();
        }
        
        /// <summary>
        /// Reads the enum from the value column of the active row. With no active row it falls back
        /// to Suffix, so an empty combo behaves like the suffix method everywhere it is read.
        /// </summary>
        private DuplicateEntrySuffixMethod CurrentDuplicationEntrySuffixMethod
        {
            get
            {
                if (this.cbDuplicateEntrySuffixMethod.GetActiveIter(out Gtk.TreeIter iter))
                    return (DuplicateEntrySuffixMethod)this.cbDuplicateEntrySuffixMethod.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);

                return DuplicateEntrySuffixMethod.Suffix;
            }
        }

        public bool Save()
        {
            if (!this.IsValid())
                return false;

            // Both texts are saved whatever the method, so the hidden field keeps the value it was
            // loaded with.
            OptionManager.Options.DuplicateEntrySuffixMethod = this.CurrentDuplicationEntrySuffixMethod;
            OptionManager.Options.DuplicateEntrySuffix = this.txtDuplicateEntrySuffix.Text;
            OptionManager.Options.DuplicateEntryStartAtFormat = this.txtStartAtFormat.Text;

            return true;
        }

        private bool IsValid()
        {
            // Only the number format is checked, and only when the method is not Suffix; the
            // suffix text is accepted as typed, even when empty.
            if (this.CurrentDuplicationEntrySuffixMethod == DuplicateEntrySuffixMethod.Suffix) return true;

            if (!this.ValidateSuffix(this.txtStartAtFormat.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.DuplicateStartAtNumberFormatIsNotValid);

                return false;
            }

            return true;
        }

        private void LoadSettings()
        {
            this.cbDuplicateEntrySuffixMethod.PopulateLocalized<DuplicateEntrySuffixMethod>(value => value == OptionManager.Options.DuplicateEntrySuffixMethod);
            this.txtDuplicateEntrySuffix.Text = OptionManager.Options.DuplicateEntrySuffix;
            this.txtStartAtFormat.Text = OptionManager.Options.DuplicateEntryStartAtFormat;
        }

        private void SetControlStates()
        {
            bool isDuplicateUsingSuffix = this.CurrentDuplicationEntrySuffixMethod == DuplicateEntrySuffixMethod.Suffix;

            this.txtDuplicateEntrySuffix.Visible = isDuplicateUsingSuffix;
            this.lblSuffix.Visible = isDuplicateUsingSuffix;
            this.txtStartAtFormat.Visible = !isDuplicateUsingSuffix;
            this.lblStartAtNumberFormat.Visible = !isDuplicateUsingSuffix;
        }

        private bool ValidateSuffix(string suffix)
        {
            if (string.IsNullOrEmpty(suffix))
                return false;

            // The text is valid when it contains at least one run of digits; RightToLeft makes the
            // match the last such run. For example, "Copy (1)" matches "1" and passes, while
            // "Copy" matches nothing and fails.
            return !string.IsNullOrEmpty(Regex.Match(suffix, @"\d+", RegexOptions.RightToLeft).Value);
        }

        /// <summary>
        /// Handler for a change of method, bound through Autoconnect. It only changes which input
        /// is visible; the option itself is written in Save.
        /// </summary>
        private void OnMethodChanged(object sender, EventArgs args)
        {
            this.SetControlStates();
        }
    }
}
