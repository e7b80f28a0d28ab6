namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The document type category values: NotePad, Text, TextFormat.
    /// </summary>
    public enum DocumentTypeCategory
    {
        NotePad,
        Text,
        TextFormat
    }
}
