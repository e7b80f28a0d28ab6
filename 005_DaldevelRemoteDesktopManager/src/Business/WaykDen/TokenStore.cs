/*
 * Keeps one refresh token per context Guid in the option extension, and saves the options after
 * every store or removal so each change persists at once.
 */
using Daldevel.WaykDen.Credentials;
using System;

namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class TokenStore : ITokenStore
    {
        public TokenStore(Guid context)
        {
            Context = context;
        }
        private Guid Context { get; }

        public string Get()
        {
            return Kernel.OptionService.OptionExtension.GetWaykDenRefreshToken(Context);
        }

        public void Remove()
        {
            Kernel.OptionService.OptionExtension.DeleteWaykDenRefreshTokens(Context);
            Kernel.OptionService.SaveOptionExtension();
        }

        public void Store(string token)
        {
            // Null or empty input deletes the stored tokens for this context instead of saving a
            // blank one.
            if (string.IsNullOrEmpty(token))
            {
                Remove();
                return;
            }

            Kernel.OptionService.OptionExtension.AddWaykDenRefreshToken(Context, token);
            Kernel.OptionService.SaveOptionExtension();
        }
    }
}
