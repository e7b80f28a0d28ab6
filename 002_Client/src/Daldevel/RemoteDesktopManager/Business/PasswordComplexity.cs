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

        /// <summary>
        /// True when no minimum is set.
        /// </summary>
        public bool IsEmpty()
        {
            return this.MinimumLengthCount == 0 && this.MinimumLowerCaseCount == 0 && this.MinimumUpperCaseCount == 0
                && this.MinimumNumericCount == 0 && this.MinimumSymbolCount == 0;
        }

        public PasswordComplexity Clone()
        {
            return (PasswordComplexity)MemberwiseClone();
        }
    }
}
