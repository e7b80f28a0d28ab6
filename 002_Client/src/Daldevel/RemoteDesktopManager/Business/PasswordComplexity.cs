namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Minimum counts a password must reach, and what happens when it does not (Validation).
    /// The ID names a template; "" is the default and "&lt;&lt;None&gt;&gt;" none.
    /// </summary>
    public class PasswordComplexity
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public int MinimumLengthCount { get; set; }

        public int MinimumLowerCaseCount { get; set; }

        public int MinimumUpperCaseCount { get; set; }

        public int MinimumNumericCount { get; set; }

        public int MinimumSymbolCount { get; set; }

        public PasswordComplexityValidation Validation { get; set; }

        public PasswordComplexity Clone()
        {
            return (PasswordComplexity)MemberwiseClone();
        }
    }
}
