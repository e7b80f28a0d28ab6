namespace Core
{
    using System.Security;

    /// <summary>
    /// Result of the Dashlane login prompt. Retry asks for the login to be tried again.
    /// </summary>
    public interface IDashlaneLoginResult
    {
        /// <summary>
        /// To know if a cancel action was triggered by the user
        /// </summary>
        bool Canceled { get; set; }

        string Result { get; set; }

        bool Remember { get; set; }

        bool Retry { get; set; }
    }
}
