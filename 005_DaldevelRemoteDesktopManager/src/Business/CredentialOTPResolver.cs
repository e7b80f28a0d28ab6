/*
 * Generates a one-time code from the credential's OTP key, time step, hash algorithm and code
 * size, and hands it on as the resolved password; no user name or domain is set. A failure in
 * generation shows a generic error, logs the exception without raising the error handler, and
 * returns false.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialOTPResolver : CredentialResolver
    {

        public CredentialOTPResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            var credential = credConnection.Credentials;

            try
            {
                var result = OtpHelper.Generate(credential.OTPKey, credential.OTPTimeStep, credential.OTPHashAlgorithm, credential.OTPCodeSize);

                Password = result.Code;
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                LogManager.LogSilentErrorWithoutErrorHandling(e);
                return false;
            }
        }
    }
}
