namespace Client.Interfaces
{
    /// <summary>
    /// Generic interface to inform classes that an option has been changed
    /// </summary>
    public interface IOptionChangeAware
    {
        /// <summary>
        /// The option value is untyped; receivers cast it according to optionName.
        /// </summary>
        void OptionChanged(string optionName, object option);
    }
}
