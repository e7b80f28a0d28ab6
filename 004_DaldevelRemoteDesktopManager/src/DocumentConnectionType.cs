namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The type of a document entry.
    /// </summary>
    public enum DocumentConnectionType
    {
        Default = 0,
        Attachement = 1,
        BitwardenManager = 2,
        Certificate = 3,
        Credential = 4,
        CredentialEntry = 5,
        DocumentBitwardenV4 = 7,
        DocumentImagePasswordOne = 9,
        DocumentKeePassV4 = 10,
        DocumentPasswordOne = 11,
        Email = 12,
        Excel = 13,
        Folder = 14,
        GenericText = 15,
        Glyptodon = 16,
        Html = 17,
        HtmlEditor = 18,
        Image = 19,
        Macro = 20,
        MacroPasswordOne = 21,
        OneNote = 23,
        OnePasswordManager = 24,
        PDF = 25,
        Phonebook = 26,
        PowerPoint = 27,
        RDD = 28,
        RichTextEditor = 29,
        Spreadsheet = 30,
        Task = 31,
        Text = 32,
        TextPlain = 33,
        Ticket = 34,
        Video = 35,
        Visio = 36,
        Word = 38,

        // Other names for the same types.
        Pdf = PDF,
        // The names that SupportManager's list of documents gives the document, image, web page
        // and note types that the descriptors carry.
        Document = Default,
        DocumentImage = Image,
        WebPage = Html,
        Note = RichTextEditor
    }
}
