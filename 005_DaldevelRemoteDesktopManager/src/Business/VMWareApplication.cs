namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VMWareApplication
    {
        VMwareWorkstation,
        VMwareSphere,
        VMwareWorkstationPro
    }
}
