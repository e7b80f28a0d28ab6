/*
 * Describes the OTP credential type. It derives from the web form filler descriptor but returns
 * CredentialOTPResolver instead of the base resolver, and marks itself general with
 * IsExcludedFromFree false.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class OTPCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public OTPCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_OTP, CredentialResolverConnectionType.OTP, SvgNames.OTP)
        {
            this.IsExcludedFromFree = false;
            this.IsGeneral = true;
        }
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialOTPResolver(credentialsConnection);
        }
    }
}
