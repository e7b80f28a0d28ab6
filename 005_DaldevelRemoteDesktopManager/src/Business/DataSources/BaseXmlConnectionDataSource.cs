/*
 * Reads and writes a list of Connection objects as serialized XML text, optionally compressed and
 * encrypted with a master key. WriteXml serializes, adds CompressToken in front of compressed
 * output, encrypts through Protect, then calls the SecondPassEncrypt hook. ReadXml undoes these
 * steps in reverse order: SecondPassDecrypt, then Unprotect, then decompression, then
 * deserialization. The key comes from OldMasterKey, MasterKey or the saved MasterKeyPassword, and
 * the user is prompted for it when none is set. Cancelling or failing repeatedly raises
 * UserCancelConnectionException.
 */
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Security;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public abstract class BaseXmlConnectionDataSource : BaseConnectionDataSource
    {
        /// <summary>
        /// Marker in front of compressed content; IsCompressed detects compression only by this
        /// prefix, so text that happens to start with it is treated as compressed.
        /// </summary>
        public const string CompressToken = "<?comp";

        /// <summary>
        /// Asks the user for a key and decrypts with it; MasterKey is stored only after Decrypt
        /// returns, so a throwing decrypt leaves MasterKey empty and the next Unprotect attempt
        /// prompts again.
        /// </summary>
        private string PromptAndDecrypt(string content)
        {
            IXmlMasterKeyResult result = UIService.ShowXmlMasteyKeyLogin();

            if (result.Canceled)
            {
                throw new UserCancelConnectionException();
            }

            string text = Decrypt(content, result.MasterKey);

            MasterKey = result.MasterKey.ToSecureString();

            return text;
        }

        protected BaseXmlConnectionDataSource()
        {
            // Data sources start out prompting; DisableDataSourcePassword restores this default.
            PromptForMasterKeyPassword = true;
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CompressContent { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.File;

        public override bool IsDataSourceSettingsSupported => false;

        [XmlIgnore]
        public SecureString MasterKey { get; set; }

        [XmlIgnore]
        public virtual string MasterKeyPassword
        {
            get
            {
                // An empty stored value reads back as empty, so Protect and Unprotect treat it as
                // "no saved password".
                if (string.IsNullOrEmpty(SafeMasterKeyPassword))
                {
                    return string.Empty;
                }

                // SafeMasterKeyPassword is the serialized form; this property converts it with the
                // fixed Key(), so both directions must use the same key.
                return UnsafeEncryptionManager.Deobfuscate(SafeMasterKeyPassword, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeMasterKeyPassword = string.Empty;
                    return;
                }

                SafeMasterKeyPassword = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        [XmlIgnore]
        public SecureString OldMasterKey { get; set; }

        [System.ComponentModel.DefaultValue(true)]
        public bool PromptForMasterKeyPassword { get; set; }

        public string SafeMasterKeyPassword { get; set; }

        public override bool SupportDatabaseDiagnostic => true;

        /// <summary>
        /// Setting Loaded also sets IsReady, so the source becomes ready once ReadXml finishes
        /// deserializing.
        /// </summary>
        protected bool Loaded
        {
            get => loaded;
            private set
            {
                loaded = value;
                IsReady = value;
            }
        } 
        private bool loaded;
        
        /// <summary>
        /// Copies this instance's prompt, password and compression settings onto the passed data
        /// source when it is also XML-based.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (dataSource is BaseXmlConnectionDataSource target)
            {
                target.PromptForMasterKeyPassword = PromptForMasterKeyPassword;
                target.MasterKeyPassword = MasterKeyPassword;
                target.CompressContent = CompressContent;
            }
        }

        /// <summary>
        /// Clears the saved password and switches back to prompting, so the next read has to ask
        /// for the key.
        /// </summary>
        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            PromptForMasterKeyPassword = true;
            SafeMasterKeyPassword = string.Empty;
        }

        /// <summary>
        /// Null or empty input is returned unchanged, and WriteXml then adds no CompressToken.
        /// </summary>
        protected virtual string Compress(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return CompressionUtils.CompressStringBase64(value, CompressionUtilsMode.Compatibility);
        }

        protected virtual string Decompress(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return CompressionUtils.DecompressBase64AsString(value, CompressionUtilsMode.Compatibility);
        }

        protected virtual bool IsCompressed(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            return content.StartsWith(CompressToken);
        }

        /// <summary>
        /// Returns an empty array for empty content without setting Loaded.
        /// </summary>
        protected Connection[] ReadXml(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return new Connection[0];
            }
            
            content = SecondPassDecrypt(content);

            // Compressed content is never encrypted, because WriteXml adds the token before
            // Protect only when no key applies, so decryption is skipped for it.
            if (!IsCompressed(content))
            {
                content = Unprotect(content);
            }

            // Checked again because Unprotect may have returned decrypted text that starts with
            // the token.
            if (IsCompressed(content))
            {
                content = Decompress(content.Remove(0, CompressToken.Length));
            }

            Connection[] result = (Connection[])SerializationManager.LoadObjectFromString(content, typeof(Connection[]));

            Loaded = true;

            return result;
        }

        /// <summary>
        /// Hooks for derived sources to add an outer transform; WriteXml applies the encrypt hook
        /// last and ReadXml applies the decrypt hook first.
        /// </summary>
        protected virtual string SecondPassDecrypt(string value)
        {
            return value;
        }

        protected virtual string SecondPassEncrypt(string value)
        {
            return value;
        }

        protected string WriteXml(Connection[] connections)
        {
            string plainText = SerializationManager.SaveObjectToString(connections);

            if (CompressContent)
            {
                string compressed = Compress(plainText);
                // When compression returns the input unchanged, the token is left off, so the text
                // stays readable as plain XML.
                if (plainText != compressed)
                {
                    plainText = CompressToken + compressed;
                }
            }

            // Without MasterKey or MasterKeyPassword, Protect returns the text unencrypted.
            string base64Encrypted = Protect(plainText);
            
            return SecondPassEncrypt(base64Encrypted);
        }

        /// <summary>
        /// Text that does not decode from base64 is returned unchanged. Otherwise it tries the
        /// versioned cipher (10000 iterations), and if that is absent or gives an empty result it
        /// falls back to the salted UnsafeEncryptionManager format.
        /// </summary>
        private static string Decrypt(string ciphertext, string key)
        {
            byte[] rawData = Daldevel.Cryptography.Utils.DecodeFromBase64(ciphertext);

            if (rawData == null)
            {
                return ciphertext;
            }

            string result = null;

            if (Daldevel.Cryptography.Utils.ValidateHeader(rawData, DataType.CiphertextV2))
            {
                result = Managed.DecryptWithPasswordAsUtf8String(ciphertext, key, 10000);
            }

            if (string.IsNullOrEmpty(result))
            {
                result = UnsafeEncryptionManager.DecryptWithSalt(ciphertext, key, Guid.Empty.ToString());
            }

            return result;
        }

        private static string Encrypt(string plaintext, string key)
        {
            return Managed.EncryptWithPasswordAsBase64String(plaintext, key, 10000, CipherTextVersion.Version2);
        }

        /// <summary>
        /// Fixed key for converting MasterKeyPassword to and from SafeMasterKeyPassword; changing
        /// it makes stored values unreadable.
        /// </summary>
        private static string Key()
        {
            return "{33F2A817-0D96-4ba0-A112-5F3568A061B0}";
        }

        /// <summary>
        /// A MasterKey entered in this session takes precedence over the saved MasterKeyPassword.
        /// </summary>
        private string Protect(string plainText)
        {
            if (!MasterKey.IsNullOrEmpty())
            {
                return Encrypt(plainText, MasterKey.FromSecureString());
            }

            if (!string.IsNullOrEmpty(MasterKeyPassword))
            {
                return Encrypt(plainText, MasterKeyPassword);
            }

            return plainText;
        }

        private string Unprotect(string content)
        {
            // Content that parses as XML, or that has a space after its first character, is taken
            // as already plain text; base64 ciphertext contains no spaces.
            if (string.IsNullOrEmpty(content) || SerializationManager.IsXml(content) || content.IndexOf(" ", StringComparison.Ordinal) > 0)
            {
                return content;
            }

            if (IsCompressed(content))
            {
                return content;
            }

            // Allows up to four attempts; only the prompting path gets a fresh key on each pass,
            // because a failed PromptAndDecrypt leaves MasterKey empty.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    string plaintext;

                    // OldMasterKey, when set, takes priority over the current key, so content can
                    // be read with the previous key.
                    if (!OldMasterKey.IsNullOrEmpty())
                    {
                        plaintext = Decrypt(content, OldMasterKey.FromSecureString());
                    }
                    else
                    {
                        // A saved password is promoted to MasterKey so that later Protect calls
                        // reuse it.
                        if (MasterKey.IsNullOrEmpty() && !string.IsNullOrEmpty(MasterKeyPassword))
                        {
                            MasterKey = MasterKeyPassword.ToSecureString();
                        }

                        if (MasterKey.IsNullOrEmpty())
                        {
                            plaintext = PromptAndDecrypt(content);
                        }
                        else
                        {
                            plaintext = Decrypt(content, MasterKey.FromSecureString());
                        }
                    }

                    return plaintext;
                }
                catch (Exception ex)
                {
                    // A cancel from the prompt stops the retries immediately.
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    {
                        throw;
                    }

                    LogManager.LogDebug(ex, false);

                    //Invalide Master password
                    if (!string.IsNullOrEmpty(MasterKeyPassword))
                    {
                        UIManager.ShowErrorMessage(MsgResources.TheSavedDataSourceMasterKeyIsIinvalidPleaseVerify);
                        throw new UserCancelConnectionException();
                    }

                    Managers.UIManager.ShowErrorMessage(MsgResources.TheEnteredMasterkeyIsInvalid);
                }
            }

            // Reached after four failed attempts, and reported the same way as a user cancel.
            throw new UserCancelConnectionException();
        }
    }
}
