/*
 * Contract for hashing, pass-phrase-keyed reversible transforms on strings, bytes and streams, key
 * generation, and loading a typed object from an encrypted file. EncryptWithSalt and
 * DecryptWithSalt have matching string and byte-array overloads, each taking the salt separately
 * from the pass phrase.
 */
using System.IO;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUnsafeEncryptionService : IService
    {
        string CalculateMD5(byte[] image);
        string CalculateMD5(string value);
        string CreateHash(string value);
        byte[] Deobfuscate(byte[] data, string passPhrase);
        string Deobfuscate(string cipherText, string passPhrase);
        string DecryptWithSalt(string cipherText, string passPhrase, string saltValue);
        byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue);
        byte[] GenerateKey();
        string Obfuscate(string plainText, string passPhrase);
        Stream Obfuscate(Stream plainText, string passPhrase);
        string EncryptWithSalt(string plainText, string passPhrase, string saltValue);
        byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue);
        /// <summary>
        /// machineName defaults to null, and C# compiles that default into each caller.
        /// </summary>
        T LoadObjectFromEncryptedFile<T>(string fileName, bool createAnInstanceIfNotExists, string machineName = null);
    }
}
