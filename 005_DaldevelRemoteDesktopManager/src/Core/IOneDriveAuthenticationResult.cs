/*
 * Result of a OneDrive sign-in: the API object, a success flag and the dialog result.
 */
namespace Core
{
    using KoenZomers.OneDrive.Api;
    using System.Windows.Forms;

    public interface IOneDriveAuthenticationResult
    {
        OneDriveApi OneDriveApi { get; set; }

        bool Success { get; set; }

        DialogResult DialogResult { get; set; }
    }
}
