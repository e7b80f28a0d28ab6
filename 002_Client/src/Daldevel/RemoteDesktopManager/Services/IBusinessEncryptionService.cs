namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessEncryptionService
    {
        string CalculateMD5(byte[] image);
        string DecryptBasic(string cipherText, string code);
        string EncryptBasic(string text, string code);
    }
}
