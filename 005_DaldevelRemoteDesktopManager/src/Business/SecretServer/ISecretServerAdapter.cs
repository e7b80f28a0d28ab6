/*
 * Reads secrets by id: name, domain, user name, password, template, or all credentials at once. It
 * also lists entries, maps a name to an id, and checks whether an id exists. Being IDisposable, it
 * should be disposed after use.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    public interface ISecretServerAdapter : IDisposable
    {
        bool IsConnected { get; }
        string GetDomain(string secretId);
        SecretServerEntry[] GetEntries();
        string GetIDByName(string secretName);
        string GetName(string secretId);
        string GetPassword(string secretId);
        string GetTemplate(string secretId);
        string GetUserName(string secretId);
        SecretServerGetCredentialsResult GetCredentials(string secretId);
        bool IsSecretIdExists(string secretId);
    }
}
