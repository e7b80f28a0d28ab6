/*
 * Lists two OpenVPN credential kinds, numbered implicitly: Authentication is 0 and Key is 1.
 */
namespace RemoteDesktopManager.AddOn
{
    public enum OpenVPNCredentialTypes
    {
        Authentication,
        Key
    }
}
