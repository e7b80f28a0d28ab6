// Stand-in for the browser in Google's sign-in (no browser and no Google here): it opens the
// sign-in page of the local GoogleDriveService, which sends its code back to the receiver's local
// address as the browser would; its Initializer points Google's sign-in flow at that service.
using System.Net.Http;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;

namespace Stubs.GoogleDrive
{
    public class GoogleSignIn : LocalServerCodeReceiver
    {
        public class Initializer : GoogleAuthorizationCodeFlow.Initializer
        {
            public Initializer() : base(GoogleDriveService.Uri + "auth", GoogleDriveService.Uri + "token", GoogleDriveService.Uri + "revoke")
            {
            }
        }

        protected override bool OpenBrowser(string url)
        {
            Task.Run(() => new HttpClient().GetAsync(url));
            return true;
        }
    }
}
