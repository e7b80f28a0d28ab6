/*
 * Result of a Duo prompt: cancel flag, chosen device and factor, and the remember choice.
 */
namespace Core
{
    using PasswordManagerAccess.Common;

    public interface IDuo2FAResult
    {
        bool Canceled { get; set; }
        DuoDevice DuoDevice { get; set; }
        DuoFactor DuoFactor { get; set; }
        bool Remember { get; set; }
    }
}
