namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The 1Password mode: the settings page's Web is the resolver's OnePasswordWeb and the
    /// browse's UserInterface; Integrated is the web form filler's Auto.
    /// </summary>
    public enum OnePasswordModeType
    {
        Web,
        File,
        Integrated,
        OnePasswordWeb = Web,
        UserInterface = Web,
        Auto = Integrated
    }
}
