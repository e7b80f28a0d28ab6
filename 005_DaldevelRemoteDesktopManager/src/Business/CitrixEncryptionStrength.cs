namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The citrix encryption strength values: _128BITLOGON, _40BIT, _56BIT, Basic, ....
    /// </summary>
    public enum CitrixEncryptionStrength
    {
        _128BITLOGON,
        _40BIT,
        _56BIT,
        Basic,
        Logon,
        protocol_SecureRcp128Bit,
        protocol_SecureRcp40Bit,
        protocol_SecureRcp56Bit
    }
}
