namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source info unit display type values: Both, Kilo, NoFormat, NoUnit, ....
    /// </summary>
    public enum DataSourceInfoUnitDisplayType
    {
        Both,
        Kilo,
        NoFormat,
        NoUnit,
        Unlimited
    }
}
