/*
 * Shows and saves the three application-close options: exit confirmation, the opened-session
 * check, and the checked-out-session check. The constructor loads the current OptionManager values
 * into the check boxes. Save writes them back and always returns true.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.GeneralPreferences
{
    public class ApplicationCloseGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkConfirmation;
        [Builder.Object] private readonly CheckButton chkOpenedSession;
        [Builder.Object] private readonly CheckButton chkCheckedOutSessions;

        public ApplicationCloseGeneralPreferencesView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private ApplicationCloseGeneralPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject("ApplicationCloseGeneralPreferencesView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Name is the page's key when PagedPreferencesView adds it to its stack, and Title is
            // its sidebar label.
            Name = "applicationCloseGeneral";
            Title = UIResources.gbApplicationClose;

            chkConfirmation.Active = OptionManager.Options.ConfirmExit;
            chkOpenedSession.Active = OptionManager.Options.CheckOpenedConnectionOnClose;
            chkCheckedOutSessions.Active = OptionManager.Options.CheckCheckedOutConnectionOnClose;
        }

        /// <summary>
        /// Nothing is validated, so Save cannot fail and never stops PagedPreferencesView.Save from
        /// reaching later pages.
        /// </summary>
        public bool Save()
        {
            OptionManager.Options.ConfirmExit = chkConfirmation.Active;
            OptionManager.Options.CheckOpenedConnectionOnClose = chkOpenedSession.Active;
            OptionManager.Options.CheckCheckedOutConnectionOnClose = chkCheckedOutSessions.Active;

            return true;
        }
    }
}
