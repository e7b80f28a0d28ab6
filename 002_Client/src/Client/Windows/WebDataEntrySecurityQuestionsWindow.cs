/*
 * Edits five security question and answer pairs held in a connection's DataEntry. The questions
 * are plain builder entries. The answers are PasswordEntry wrappers, each around a raw answer
 * widget and its matching view button, with a PasswordVisibilityButton created for each button.
 * The constructor copies all ten values into the widgets and makes them read-only in view mode. OK
 * writes all ten values back into the same DataEntry object.
 */
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Builder = Gtk.Builder;

namespace Client.Windows
{
    public class WebDataEntrySecurityQuestionsWindow: BaseModalDialog
    { 
        #region Fields

        [Builder.Object] private readonly Entry txtQuestion1;
        [Builder.Object] private readonly Entry txtQuestion2;
        [Builder.Object] private readonly Entry txtQuestion3;
        [Builder.Object] private readonly Entry txtQuestion4;
        [Builder.Object] private readonly Entry txtQuestion5;

        /// <summary>
        /// The answer fields are built by hand from raw builder objects, not filled by Autoconnect,
        /// so they must be assigned in the constructor before they are used.
        /// </summary>
        private readonly PasswordEntry txtAnswer1;
        private readonly PasswordEntry txtAnswer2;
        private readonly PasswordEntry txtAnswer3;
        private readonly PasswordEntry txtAnswer4;
        private readonly PasswordEntry txtAnswer5;

        private readonly Connection connection;

        #endregion

        public WebDataEntrySecurityQuestionsWindow(Connection connection, bool isViewMode = false) : this(connection, isViewMode, BuilderHelper.CreateBuilder())
        {
        }

        private WebDataEntrySecurityQuestionsWindow(Connection connection, bool isViewMode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // These objects are not kept in a field, and each one receives the raw button of the
            // same number as the answer entry created below.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butView1"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butView2"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butView3"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butView4"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butView5"));

            // Each answer is paired with the button of the same number. For example, txtAnswer3
            // takes butView3.
            txtAnswer1 = new PasswordEntry(builder.GetRawOwnedObject("txtAnswer1"), builder.GetObject("butView1") as Button);
            txtAnswer2 = new PasswordEntry(builder.GetRawOwnedObject("txtAnswer2"), builder.GetObject("butView2") as Button);
            txtAnswer3 = new PasswordEntry(builder.GetRawOwnedObject("txtAnswer3"), builder.GetObject("butView3") as Button);
            txtAnswer4 = new PasswordEntry(builder.GetRawOwnedObject("txtAnswer4"), builder.GetObject("butView4") as Button);
            txtAnswer5 = new PasswordEntry(builder.GetRawOwnedObject("txtAnswer5"), builder.GetObject("butView5") as Button);

            // The connection is stored so that OnOk can write the values back into the same
            // DataEntry instance.
            this.connection = connection;
            txtQuestion1.Text = connection.DataEntry.SecurityQuestion1;
            txtQuestion2.Text = connection.DataEntry.SecurityQuestion2;
            txtQuestion3.Text = connection.DataEntry.SecurityQuestion3;
            txtQuestion4.Text = connection.DataEntry.SecurityQuestion4;
            txtQuestion5.Text = connection.DataEntry.SecurityQuestion5;

            txtAnswer1.Password = connection.DataEntry.SecurityAnswer1;
            txtAnswer2.Password = connection.DataEntry.SecurityAnswer2;
            txtAnswer3.Password = connection.DataEntry.SecurityAnswer3;
            txtAnswer4.Password = connection.DataEntry.SecurityAnswer4;
            txtAnswer5.Password = connection.DataEntry.SecurityAnswer5;

            // View mode turns off editing for all ten fields but leaves the visibility buttons
            // untouched.
            txtQuestion1.IsEditable = !isViewMode;
            txtQuestion2.IsEditable = !isViewMode;
            txtQuestion3.IsEditable = !isViewMode;
            txtQuestion4.IsEditable = !isViewMode;
            txtQuestion5.IsEditable = !isViewMode;

            txtAnswer1.IsEditable = !isViewMode;
            txtAnswer2.IsEditable = !isViewMode;
            txtAnswer3.IsEditable = !isViewMode;
            txtAnswer4.IsEditable = !isViewMode;
            txtAnswer5.IsEditable = !isViewMode;
        }

        /// <summary>
        /// Copies every question and every answer back, even those that did not change. It does not
        /// respond to or close the dialog.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            connection.DataEntry.SecurityQuestion1 = txtQuestion1.Text;
            connection.DataEntry.SecurityQuestion2 = txtQuestion2.Text;
            connection.DataEntry.SecurityQuestion3 = txtQuestion3.Text;
            connection.DataEntry.SecurityQuestion4 = txtQuestion4.Text;
            connection.DataEntry.SecurityQuestion5 = txtQuestion5.Text;

            connection.DataEntry.SecurityAnswer1 = txtAnswer1.Password;
            connection.DataEntry.SecurityAnswer2 = txtAnswer2.Password;
            connection.DataEntry.SecurityAnswer3 = txtAnswer3.Password;
            connection.DataEntry.SecurityAnswer4 = txtAnswer4.Password;
            connection.DataEntry.SecurityAnswer5 = txtAnswer5.Password;
        }
    }
}
