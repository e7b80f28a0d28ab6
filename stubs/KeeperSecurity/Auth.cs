// Stand-in for the Keeper SDK's KeeperSecurity.Authentication.Async (not served by NuGet): Auth
// logs in against the local "keeper" store (see KeeperStore). A wrong password is asked for again
// through IAuthUI.WaitForUserPassword; a user with "Passcode" is asked for its authenticator code
// through WaitForTwoFactorCode unless this device was remembered (kept in the configuration).
using System;
using System.Threading;
using System.Threading.Tasks;
using KeeperSecurity.Configuration;
using Newtonsoft.Json.Linq;

namespace KeeperSecurity.Authentication.Async
{
    public interface IAuthUI
    {
        Task<bool> WaitForDeviceApproval(IDeviceApprovalChannelInfo[] channels, CancellationToken token);

        Task<bool> WaitForTwoFactorCode(ITwoFactorChannelInfo[] channels, CancellationToken token);

        Task<bool> WaitForUserPassword(IPasswordInfo passwordInfo, CancellationToken token);
    }

    public interface IAuthSsoUI
    {
        Task<bool> WaitForDataKey(IDataKeyChannelInfo[] channels, CancellationToken token);

        Task<bool> WaitForSsoToken(ISsoTokenActionInfo actionInfo, CancellationToken token);

        void SsoLogoutUrl(string url);
    }

    public class Auth : IAuth
    {
        private readonly IAuthUI ui;
        private readonly IConfigurationStorage storage;
        private bool authenticated;

        public Auth(IAuthUI ui, IConfigurationStorage storage)
        {
            this.ui = ui;
            this.storage = storage;
        }

        public string Username { get; private set; }

        internal JObject User { get; private set; }

        public bool IsAuthenticated()
        {
            return authenticated;
        }

        public async Task Login(string username, params string[] passwords)
        {
            Username = username;
            User = KeeperStore.FindUser(username);
            var password = passwords.Length > 0 ? passwords[0] : null;
            if (User == null || (string)User["Password"] != password)
            {
                var info = new PasswordInfo(this);
                if (!await ui.WaitForUserPassword(info, CancellationToken.None) || !info.Accepted)
                {
                    throw new KeeperCanceled();
                }
            }

            var passcode = (string)User["Passcode"];
            if (!string.IsNullOrEmpty(passcode) && storage.Get(username) != passcode)
            {
                var channel = new AppCodeChannel(this, passcode);
                if (!await ui.WaitForTwoFactorCode(new ITwoFactorChannelInfo[] { channel }, CancellationToken.None) || !channel.Accepted)
                {
                    throw new KeeperCanceled();
                }
                if (channel.Duration != TwoFactorDuration.EveryLogin)
                {
                    storage.Put(username, passcode);
                }
            }
            authenticated = true;
        }

        private class PasswordInfo : IPasswordInfo
        {
            private readonly Auth auth;

            public PasswordInfo(Auth auth)
            {
                this.auth = auth;
            }

            public bool Accepted { get; private set; }

            public string Username => auth.Username;

            public Task InvokePasswordActionDelegate(string password)
            {
                if (auth.User == null || (string)auth.User["Password"] != password)
                {
                    throw new KeeperAuthFailed();
                }
                Accepted = true;
                return Task.CompletedTask;
            }
        }

        private class AppCodeChannel : ITwoFactorAppCodeInfo, ITwoFactorDurationInfo
        {
            private readonly string passcode;

            public AppCodeChannel(Auth auth, string passcode)
            {
                this.passcode = passcode;
            }

            public bool Accepted { get; private set; }

            public TwoFactorChannel Channel => TwoFactorChannel.Authenticator;

            public TwoFactorDuration Duration { get; set; }

            public Task InvokeTwoFactorCodeAction(string code)
            {
                if (code != passcode)
                {
                    throw new KeeperApiException("invalid_totp", "Invalid two-factor code");
                }
                Accepted = true;
                return Task.CompletedTask;
            }
        }
    }
}
