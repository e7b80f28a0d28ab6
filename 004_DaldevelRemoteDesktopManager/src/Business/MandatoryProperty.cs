namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry property that must be filled in (MandatoryPropertyEntity.Property); its name is
    /// shown through LocalizationManager.GetEnumText. No property is named by the program yet.
    /// </summary>
    public enum MandatoryProperty
    {
        Default = 0
    }
}
