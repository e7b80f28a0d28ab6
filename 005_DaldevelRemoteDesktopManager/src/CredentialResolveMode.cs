namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The credential resolve mode values: All, Cache, Default, Everything, ....
    /// </summary>
    public enum CredentialResolveMode
    {
        All,
        Cache,
        Default,
        Everything,
        Forced,
        FullResolve,
        LinkedEntry,
        None,
        Prepare,
        Prompt,
        ResolveVariable,
        RetrieveCredentialOnly,
        Smart,
        Standard,
        Strict,
        Unattended,
        UseGatewayCredentials,
        UserPrompt,
        Auto,
        Ask,
        Cancel,
        EnforcePrompt,
        DisablePrompt,
        AfterPasswordEncryption,
        Never,
        Silent,
        AutomaticWithPromptFallback
    }
}
