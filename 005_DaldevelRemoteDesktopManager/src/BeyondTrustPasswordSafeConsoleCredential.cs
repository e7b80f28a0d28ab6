/*
 * Pairs a credential string with a request status; CredentialFormatted gives the credential with
 * its first and last character removed.
 */
using System;
using Daldevel;
using Daldevel.RemoteDesktopManager;
using RestSharp;

public class BeyondTrustPasswordSafeConsoleCredential
{
    public string Credential { get; set; }
    public string CredentialFormatted
    {
        get
        {
            string cred = this.Credential;
            if (!String.IsNullOrEmpty(cred))
            {
                if (cred.Length > 2)
                {
                    // For example "[abc]" becomes "abc"; a value of two or fewer characters, null
                    // or empty comes back unchanged.
                    cred = cred.Substring(1, cred.Length - 2);
                }
            }
            return cred;
        }
    }
    public BeyondTrustPasswordSafeConsoleRequestStatus Status { get; set; }
}
