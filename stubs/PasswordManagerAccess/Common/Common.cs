// Stand-in for PasswordManagerAccess.Common (not served by NuGet): the errors, the Duo second
// factor types and the secure storage that the vault clients share, as their callers use them.
using System;

namespace PasswordManagerAccess.Common
{
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }
    }

    public class BadCredentialsException : BaseException
    {
        public BadCredentialsException(string message) : base(message)
        {
        }
    }

    public class BadMultiFactorException : BaseException
    {
        public BadMultiFactorException(string message) : base(message)
        {
        }
    }

    public class CanceledMultiFactorException : BaseException
    {
        public CanceledMultiFactorException(string message) : base(message)
        {
        }
    }

    public interface ISecureStorage
    {
        string LoadString(string name);

        void StoreString(string name, string value);
    }

    /// <summary>
    /// Remembers nothing.
    /// </summary>
    public class NullStorage : ISecureStorage
    {
        public string LoadString(string name)
        {
            return null;
        }

        public void StoreString(string name, string value)
        {
        }
    }

    public enum DuoFactor
    {
        Push,
        Call,
        Passcode,
        SendPasscodesBySms
    }

    public enum DuoStatus
    {
        Success,
        Error,
        Info
    }

    public class DuoDevice
    {
        public DuoDevice(string id, string name, DuoFactor[] factors)
        {
            Id = id;
            Name = name;
            Factors = factors;
        }

        public string Id { get; }

        public string Name { get; }

        public DuoFactor[] Factors { get; }
    }

    public class DuoChoice
    {
        public DuoChoice(DuoDevice device, DuoFactor factor, bool rememberMe)
        {
            Device = device;
            Factor = factor;
            RememberMe = rememberMe;
        }

        public DuoDevice Device { get; }

        public DuoFactor Factor { get; }

        public bool RememberMe { get; }
    }

    public interface IDuoUi
    {
        DuoChoice ChooseDuoFactor(DuoDevice[] devices);

        string ProvideDuoPasscode(DuoDevice device);

        void UpdateDuoStatus(DuoStatus status, string text);
    }
}
