using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of credentials daldevel hub vaultid settings entries, kept on the entry.
    /// </summary>
    public class CredentialsDaldevelHubVaultIDSettings
    {
    }
}
