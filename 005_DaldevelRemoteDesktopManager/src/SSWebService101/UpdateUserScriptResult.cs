namespace Daldevel.RemoteDesktopManager.SSWebService101
{
    /// <summary>
    /// The answer of the Secret Server web service when a user script is updated.
    /// </summary>
    public class UpdateUserScriptResult
    {
    }
}
