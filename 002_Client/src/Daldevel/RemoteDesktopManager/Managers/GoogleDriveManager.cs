using System;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Drive.v3;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Validates a Google account for Google Drive: the user signs in in the browser, the code
    /// comes back to a local address and is exchanged for the refresh token that the data source,
    /// the entries and the account settings keep.
    /// </summary>
    public static class GoogleDriveManager
    {
        /// <summary>
        /// The code of the sign-in under way; empty until the browser sends it back.
        /// </summary>
        public static string GoogleDriveLoginCode { get; private set; } = string.Empty;

        /// <summary>
        /// Waits for the sign-in (in the background; the waiting window polls GoogleDriveLoginCode)
        /// and gives the refresh token, with false when it failed.
        /// </summary>
        public static (string code, bool authentication) DoGoogleDriveAuthentication()
        {
            GoogleDriveLoginCode = string.Empty;
            try
            {
                var flow = new GoogleAuthorizationCodeFlow(new Stubs.GoogleDrive.GoogleSignIn.Initializer
                {
                    ClientSecrets = new ClientSecrets { ClientId = GoogleDriveConnectionDataSource.ClientId, ClientSecret = GoogleDriveConnectionDataSource.ClientSecret },
                    Scopes = new[] { DriveService.Scope.Drive }
                });
                var receiver = new Stubs.GoogleDrive.GoogleSignIn();
                var redirectUri = receiver.RedirectUri;
                var response = receiver.ReceiveCodeAsync(flow.CreateAuthorizationCodeRequest(redirectUri), CancellationToken.None).Result;
                if (string.IsNullOrEmpty(response.Code))
                {
                    return (string.Empty, false);
                }

                var token = flow.ExchangeCodeForTokenAsync(Environment.UserName, response.Code, redirectUri, CancellationToken.None).Result;
                GoogleDriveLoginCode = response.Code;
                return (token.RefreshToken, !string.IsNullOrEmpty(token.RefreshToken));
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                return (string.Empty, false);
            }
        }

        /// <summary>
        /// The refresh token of the account the user signs in with; empty when canceled or
        /// failed.
        /// </summary>
        public static string ValidateGoogleDriveAccount()
        {
            var result = UIService.ShowGoogleDriveAuthentication();
            return result != null && result.Success ? result.RefreshToken : string.Empty;
        }
    }
}
