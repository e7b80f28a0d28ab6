using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// Options of the vault search box: whether the tree is filtered as the user types or only
    /// when Enter is pressed.
    /// </summary>
    public class SearchMenu : Menu
    {
        public SearchMenu()
        {
            var mnuFilterOnEnter = new CheckMenuItem(UIResources.mnuFilterOnlyOnEnterKey)
            {
                Active = OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption
            };
            mnuFilterOnEnter.Toggled += (sender, args) =>
            {
                OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption = mnuFilterOnEnter.Active;
                OptionManager.SaveOptions();
            };

            Append(mnuFilterOnEnter);
            ShowAll();
        }
    }
}
