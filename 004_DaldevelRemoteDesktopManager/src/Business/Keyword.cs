namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A keyword (tag) of the entries, and whether it is set on the entry being edited.
    /// </summary>
    public class Keyword
    {
        public Keyword(string value, bool enabled)
        {
            Value = value;
            Enabled = enabled;
        }

        public bool Enabled { get; set; }

        public string Value { get; set; }
    }
}
