using Daldevel.Cryptography;

using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    using Utils = Daldevel.Cryptography.Utils;
    /// <summary>
    /// A secret field of an entry as a vault keeps it (as JSON in the field): the value, encrypted
    /// or not, its kind, and the entry whose key encrypted it.
    /// </summary>
    public class SensitiveProperty
    {
        public string Data { get; set; }

        public string SourceConnectionId { get; set; }

        public string SourceRepositoryId { get; set; }

        public SensitivePropertyType Type { get; set; }

        public bool IsEncrypted()
        {
            return !string.IsNullOrEmpty(Data) && Utils.ValidateHeaderFromBase64(Data, DataType.Ciphertext);
        }
    }
}
