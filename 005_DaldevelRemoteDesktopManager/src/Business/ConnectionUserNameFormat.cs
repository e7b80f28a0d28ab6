namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The connection user name format values: Default, FieldValue.
    /// </summary>
    public enum ConnectionUserNameFormat
    {
        Default,
        FieldValue
    }
}
