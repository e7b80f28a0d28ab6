namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A custom field of an entry: its title, value, kind, and whether the value is hidden.
    /// </summary>
    public class CustomFieldEntity
    {
        public bool CustomFieldHidden { get; set; }

        public string CustomFieldTitle { get; set; }

        public CustomFieldType CustomFieldType { get; set; }

        public string CustomFieldValue { get; set; }
    }
}
