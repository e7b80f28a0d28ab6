namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A manager of one menu of the main menu bar (IUIService.MainMenuEditMenuManager); the GTK
    /// client builds its menus without one.
    /// </summary>
    public interface IBaseMenuManager
    {
    }
}
