namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data entry category values: AddOn, Identity, License, None, ....
    /// </summary>
    public enum DataEntryCategory
    {
        AddOn,
        Identity,
        License,
        None,
        Password,
        PersonalInformation,
        Wallet,
        Web
    }
}
