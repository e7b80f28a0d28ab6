// Stand-in for KoenZomers.OneDrive.Api (not served by NuGet): the callers only hold an OneDriveApi
// in IOneDriveAuthenticationResult and call none of its members.
namespace KoenZomers.OneDrive.Api
{
    public class OneDriveApi
    {
    }
}
