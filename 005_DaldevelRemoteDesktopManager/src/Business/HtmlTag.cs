namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Names of the HTML elements the generated pages use.
    /// </summary>
    public static class HtmlTag
    {
        public const string Div = "div";
        public const string Figcaption = "figcaption";
        public const string Figure = "figure";
        public const string Head = "head";
        public const string Section = "section";
        public const string Select = "select";
        public const string Span = "span";
        public const string Svg = "svg";
    }
}
