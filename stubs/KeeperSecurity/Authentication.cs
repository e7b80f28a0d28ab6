// Stand-in for the Keeper SDK's KeeperSecurity.Authentication (not served by NuGet): the login
// steps, channels and errors that KeeperManager answers. Auth (Async) does the login against the
// local store that VaultOnline reads (see KeeperStore).
using System;
using System.Threading.Tasks;

namespace KeeperSecurity.Authentication
{
    public class KeeperApiException : Exception
    {
        public KeeperApiException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }

    public class KeeperAuthFailed : Exception
    {
        public KeeperAuthFailed() : base("Invalid username or password")
        {
        }
    }

    public class KeeperCanceled : Exception
    {
        public KeeperCanceled() : base("Login canceled")
        {
        }
    }

    public enum TwoFactorDuration
    {
        EveryLogin,
        Every30Days,
        Forever
    }

    public enum TwoFactorChannel
    {
        Other,
        Authenticator,
        TextMessage,
        DuoSecurity,
        RSASecurID,
        KeeperDNA,
        SecurityKey
    }

    public enum TwoFactorPushAction
    {
        None,
        DuoPush,
        DuoTextMessage,
        DuoVoiceCall,
        TextMessage,
        KeeperDna
    }

    public enum DeviceApprovalChannel
    {
        Email,
        KeeperPush,
        TwoFactorAuth
    }

    public enum DataKeyShareChannel
    {
        KeeperPush,
        AdminApproval
    }

    public interface IAuthentication
    {
        string Username { get; }

        bool IsAuthenticated();
    }

    public interface IAuth : IAuthentication
    {
        Task Login(string username, params string[] passwords);
    }

    public interface IPasswordInfo
    {
        string Username { get; }

        Task InvokePasswordActionDelegate(string password);
    }

    public interface ITwoFactorChannelInfo
    {
        TwoFactorChannel Channel { get; }
    }

    public interface ITwoFactorDurationInfo
    {
        TwoFactorDuration Duration { get; set; }
    }

    public interface ITwoFactorAppCodeInfo : ITwoFactorChannelInfo
    {
        Task InvokeTwoFactorCodeAction(string code);
    }

    public interface ITwoFactorPushInfo : ITwoFactorChannelInfo
    {
        Task InvokeTwoFactorPushAction(TwoFactorPushAction action);
    }

    public interface IDeviceApprovalChannelInfo
    {
        DeviceApprovalChannel Channel { get; }
    }

    public interface IDeviceApprovalPushInfo : IDeviceApprovalChannelInfo
    {
        Task InvokeDeviceApprovalPushAction();
    }

    public interface IDeviceApprovalOtpInfo : IDeviceApprovalChannelInfo
    {
        Task InvokeDeviceApprovalOtpAction(string code);
    }

    public interface IDataKeyChannelInfo
    {
        DataKeyShareChannel Channel { get; }

        Task InvokeGetDataKeyAction();
    }

    public interface ISsoTokenActionInfo
    {
        string SsoLoginUrl { get; }

        Task InvokeSsoTokenAction(string token);
    }
}
