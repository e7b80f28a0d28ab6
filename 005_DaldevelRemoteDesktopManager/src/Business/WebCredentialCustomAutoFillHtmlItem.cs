namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A form field the browser extension fills in, with its value already resolved.
    /// </summary>
    public class WebCredentialCustomAutoFillHtmlItem
    {
        public string FormID { get; set; }

        public string HtmlControlID { get; set; }

        public string InputType { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
