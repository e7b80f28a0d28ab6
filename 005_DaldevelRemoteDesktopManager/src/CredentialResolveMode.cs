namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How far a credential is resolved. Default is the full resolve of opening a session, which
    /// may ask the user; the resolvers test it under the names that follow it.
    /// </summary>
    public enum CredentialResolveMode
    {
        Default,
        None,
        ResolveVariable,
        RetrieveCredentialOnly,
        Unattended,
        UseGatewayCredentials,
        Cancel,
        DisablePrompt,
        AfterPasswordEncryption,
        Never,
        Silent,
        All = Default,
        Cache = Default,
        Everything = Default,
        Forced = Default,
        FullResolve = Default,
        LinkedEntry = Default,
        Prepare = Default,
        Prompt = Default,
        Smart = Default,
        Standard = Default,
        Strict = Default,
        UserPrompt = Default,
        Auto = Default,
        Ask = Default,
        EnforcePrompt = Default,
        AutomaticWithPromptFallback = Default
    }
}
