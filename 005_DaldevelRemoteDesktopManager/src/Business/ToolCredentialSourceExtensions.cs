namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads the credential source chosen for a tool or an SSH gateway as the credential resolution
    /// knows it.
    /// </summary>
    public static class ToolCredentialSourceExtensions
    {
        public static CredentialSourceMode ToCredentialSource(this ToolCredentialSource source)
        {
            switch (source)
            {
                case ToolCredentialSource.None:
                    return CredentialSourceMode.Manual;
                case ToolCredentialSource.ConnectionLogin:
                    return CredentialSourceMode.Connection;
                case ToolCredentialSource.HostCredential:
                    return CredentialSourceMode.UseHostCredential;
                case ToolCredentialSource.CredentialFromConnection:
                    return CredentialSourceMode.VariableList;
                case ToolCredentialSource.CredentialFromPersonalConnection:
                    return CredentialSourceMode.MyPersonalCredentialVariables;
                case ToolCredentialSource.YourDefaultPersonalCredential:
                    return CredentialSourceMode.MyPersonalPreferred;
                case ToolCredentialSource.Vault:
                    return CredentialSourceMode.PrivateVault;
                case ToolCredentialSource.DynamicCredential:
                    return CredentialSourceMode.Dynamic;
                case ToolCredentialSource.PrivateKey:
                    return CredentialSourceMode.FromPrivateData;
                case ToolCredentialSource.Inherit:
                    return CredentialSourceMode.Inherited;
                case ToolCredentialSource.SameAsMainTab:
                    return CredentialSourceMode.InheritFromConnection;
                default:
                    return CredentialSourceMode.None;
            }
        }
    }
}
