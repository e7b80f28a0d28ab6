namespace Daldevel.RemoteDesktopManager.Business
{
    public enum InventoryOptionMode
    {
        Simple,
        Advance,
        Custom
    }
}
