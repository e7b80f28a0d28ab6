namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a Secret Server credential entry finds its secret.
    /// </summary>
    public enum SecretServerCredentialMethod
    {
        Name,
        SecretID,
        PromptCredentials
    }
}
