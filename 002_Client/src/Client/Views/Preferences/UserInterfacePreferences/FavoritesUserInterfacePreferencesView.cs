/*
 * Shows and saves whether a favorite icon appears in the connection list. The constructor loads
 * the current value from OptionManager into one check box, and Save writes it back, always
 * returning true.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.UserInterfacePreferences
{
    public class FavoritesUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkShowFavoriteIcon;

        public FavoritesUserInterfacePreferencesView() : this(BuilderHelper.CreateBuilder())
        {
        }


        private FavoritesUserInterfacePreferencesView(Builder builder) : base(
            builder.GetRawOwnedObject("FavoritesUserInterfacePreferencesView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Name and Title are read by PagedPreferencesView when the page is added, so they must
            // be set here in the constructor.
            Name = "favorites";
            Title = UIResources.butFavorites;

            chkShowFavoriteIcon.Active = OptionManager.Options.ShowFavoriteInConnectionList;
        }

        /// <summary>
        /// Save has no validation, so it always returns true.
        /// </summary>
        public bool Save()
        {
            OptionManager.Options.ShowFavoriteInConnectionList = chkShowFavoriteIcon.Active;
            return true;
        }
    }
}
