using System.IO;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class UnsafeEncryptionService : IUnsafeEncryptionService
    {
        /// <summary>
        /// The reported name is "EncryptionService", which differs from the class name.
        /// </summary>
        public string ServiceName => "EncryptionService";

        /// <summary>
        /// MD5 comes in byte-array and string overloads; both return the digest as a string
        /// produced by the manager.
        /// </summary>
        public string CalculateMD5(byte[] image)
        {
            return UnsafeEncryptionManager.CalculateMD5(image);
        }

        public string CalculateMD5(string value)
        {
            return UnsafeEncryptionManager.CalculateMD5(value);
        }

        public string CreateHash(string value)
        {
            return UnsafeEncryptionManager.CreateHash(value);
        }

        public byte[] Deobfuscate(byte[] data, string passPhrase)
        {
            return UnsafeEncryptionManager.Deobfuscate(data, passPhrase);
        }

        public string Deobfuscate(string cipherText, string passPhrase)
        {
            return UnsafeEncryptionManager.Deobfuscate(cipherText, passPhrase);
        }

        public string DecryptWithSalt(string cipherText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.DecryptWithSalt(cipherText, passPhrase, saltValue);
        }

        public byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.DecryptWithSalt(cipherText, passPhrase, saltValue);
        }

        public string Obfuscate(string plainText, string passPhrase)
        {
            return UnsafeEncryptionManager.Obfuscate(plainText, passPhrase);
        }

        public Stream Obfuscate(Stream plainText, string passPhrase)
        {
            return UnsafeEncryptionManager.Obfuscate(plainText, passPhrase);
        }

        public string EncryptWithSalt(string plainText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.EncryptWithSalt(plainText, passPhrase, saltValue);
        }

        public byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.EncryptWithSalt(plainText, passPhrase, saltValue);
        }

        public byte[] GenerateKey()
        {
            return UnsafeEncryptionManager.GenerateKey();
        }

        /// <summary>
        /// machineName defaults to null and, like createAnInstanceIfNotExists, is handed to the
        /// manager as given.
        /// </summary>
        public T LoadObjectFromEncryptedFile<T>(string fileName, bool createAnInstanceIfNotExists,
            string machineName = null)
        {
            return UnsafeEncryptionManager.LoadObjectFromEncryptedFile<T>(fileName, createAnInstanceIfNotExists,
                machineName);
        }
    }
}
