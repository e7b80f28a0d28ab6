namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The five custom fields of an entry's information.
    /// </summary>
    public enum CustomFields
    {
        CustomField1,
        CustomField2,
        CustomField3,
        CustomField4,
        CustomField5
    }
}
