namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OnePasswordModeType
    {
        Web,
        File,
        Integrated,
        OnePasswordWeb,
        UserInterface,
        Auto
    }
}
