namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// Stand-in for the password scheme of the source product's 2015 files, which is not known
    /// here: no password is decrypted, so imported entries come without their passwords.
    /// </summary>
    public static class VisionApp2015Security
    {
        public static string Decrypt(string encryptedPassword)
        {
            return null;
        }
    }
}
