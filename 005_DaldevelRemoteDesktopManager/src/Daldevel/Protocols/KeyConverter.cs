using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Utilities;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO.Pem;
using PemReader = Org.BouncyCastle.OpenSsl.PemReader;
using PemWriter = Org.BouncyCastle.OpenSsl.PemWriter;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Generates SSH key pairs, reads private keys (traditional and PKCS#8 PEM, unencrypted
    /// OpenSSH, PuTTY version 2) and writes them in those formats. Each call leaves its text in
    /// GetKeyText and its errors in GetLogText.
    /// </summary>
    public class KeyConverter
    {
        private const string PUTTY_HEADER = "PuTTY-User-Key-File-2: ";

        private readonly SecureRandom random = new SecureRandom();
        private readonly StringBuilder log = new StringBuilder();
        private string comment = string.Empty;
        private string keyText = string.Empty;
        private AsymmetricKeyParameter privateKey;
        private AsymmetricKeyParameter publicKey;

        public void Close()
        {
            privateKey = null;
            publicKey = null;
            keyText = string.Empty;
        }

        public CompletionCode Generate(SshKeyType type, int bits)
        {
            return Run(() =>
            {
                IAsymmetricCipherKeyPairGenerator generator;
                switch (type)
                {
                    case SshKeyType.DSA:
                        var parameters = new DsaParametersGenerator();
                        parameters.Init(1024, 80, random);
                        generator = new DsaKeyPairGenerator();
                        generator.Init(new DsaKeyGenerationParameters(random, parameters.GenerateParameters()));
                        break;

                    case SshKeyType.ECDSA:
                        var curve = bits >= 521 ? SecObjectIdentifiers.SecP521r1 : bits >= 384 ? SecObjectIdentifiers.SecP384r1 : SecObjectIdentifiers.SecP256r1;
                        generator = new ECKeyPairGenerator();
                        generator.Init(new ECKeyGenerationParameters(curve, random));
                        break;

                    case SshKeyType.ED25519:
                        generator = new Ed25519KeyPairGenerator();
                        generator.Init(new Ed25519KeyGenerationParameters(random));
                        break;

                    default:
                        generator = new RsaKeyPairGenerator();
                        generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), random, bits <= 0 ? 2048 : bits, 100));
                        break;
                }

                var pair = generator.GenerateKeyPair();
                privateKey = pair.Private;
                publicKey = pair.Public;
            });
        }

        public string GetFingerprintText(SshFingerprintType type)
        {
            if (publicKey == null)
            {
                return string.Empty;
            }

            var blob = OpenSshPublicKeyUtilities.EncodePublicKey(publicKey);
            if (type == SshFingerprintType.MD5)
            {
                using (var md5 = MD5.Create())
                {
                    return "MD5:" + string.Join(":", md5.ComputeHash(blob).Select(b => b.ToString("x2")));
                }
            }

            using (var sha = SHA256.Create())
            {
                return "SHA256:" + Convert.ToBase64String(sha.ComputeHash(blob)).TrimEnd('=');
            }
        }

        public string GetKeyText()
        {
            return keyText;
        }

        public string GetLogText()
        {
            return log.ToString();
        }

        /// <summary>
        /// Traditional PEM; with a passphrase, encrypted with DES-EDE3-CBC (Des) or AES-128-CBC.
        /// </summary>
        public CompletionCode MakePkcs1Text(SecretString passphrase, SshPkcs1Encryption encryption)
        {
            return Run(() =>
            {
                if (privateKey is Ed25519PrivateKeyParameters)
                {
                    throw new NotSupportedException("An Ed25519 key has no traditional PEM form.");
                }

                var secret = passphrase?.Reveal();
                keyText = WritePem(string.IsNullOrEmpty(secret)
                    ? (PemObjectGenerator)new MiscPemGenerator(privateKey)
                    : new MiscPemGenerator(privateKey, encryption == SshPkcs1Encryption.Des ? "DES-EDE3-CBC" : "AES-128-CBC", secret.ToCharArray(), random));
            });
        }

        /// <summary>
        /// PKCS#8; with a passphrase, PBES2 (PBKDF2 with HMAC-SHA-1, the given rounds).
        /// </summary>
        public CompletionCode MakePkcs8Text(SecretString passphrase, SshPkcs8Encryption encryption, int rounds)
        {
            return Run(() =>
            {
                // Without the public key of an Ed25519 key, which OpenSSL does not read there.
                var keyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(privateKey);
                var info = new PrivateKeyInfo(keyInfo.PrivateKeyAlgorithm, keyInfo.ParsePrivateKey()).GetDerEncoded();
                var secret = passphrase?.Reveal();
                if (string.IsNullOrEmpty(secret))
                {
                    keyText = WritePem(new PemObject("PRIVATE KEY", info));
                    return;
                }

                DerObjectIdentifier cipherId;
                SymmetricAlgorithm cipher;
                switch (encryption)
                {
                    case SshPkcs8Encryption.Pbes2DesSha:
                        cipherId = OiwObjectIdentifiers.DesCbc;
                        cipher = DES.Create();
                        break;

                    case SshPkcs8Encryption.Pbes2TripleDesSha:
                        cipherId = PkcsObjectIdentifiers.DesEde3Cbc;
                        cipher = TripleDES.Create();
                        break;

                    case SshPkcs8Encryption.Pbes2Aes128Sha:
                        cipherId = NistObjectIdentifiers.IdAes128Cbc;
                        cipher = Aes.Create();
                        cipher.KeySize = 128;
                        break;

                    default:
                        cipherId = NistObjectIdentifiers.IdAes256Cbc;
                        cipher = Aes.Create();
                        cipher.KeySize = 256;
                        break;
                }

                var salt = new byte[16];
                random.NextBytes(salt);
                var iterations = rounds > 0 ? rounds : 2048;
                using (cipher)
                using (var derive = new Rfc2898DeriveBytes(secret, salt, iterations))
                {
                    cipher.Key = derive.GetBytes(cipher.KeySize / 8);
                    cipher.GenerateIV();
                    byte[] encrypted;
                    using (var encryptor = cipher.CreateEncryptor())
                    {
                        encrypted = encryptor.TransformFinalBlock(info, 0, info.Length);
                    }

                    var scheme = new PbeS2Parameters(
                        new KeyDerivationFunc(PkcsObjectIdentifiers.IdPbkdf2, new Pbkdf2Params(salt, iterations)),
                        new EncryptionScheme(cipherId, new DerOctetString(cipher.IV)));
                    var result = new EncryptedPrivateKeyInfo(new AlgorithmIdentifier(PkcsObjectIdentifiers.IdPbeS2, scheme), encrypted);
                    keyText = WritePem(new PemObject("ENCRYPTED PRIVATE KEY", result.GetDerEncoded()));
                }
            });
        }

        /// <summary>
        /// OpenSSH text: the openssh-key-v1 form (with a passphrase, aes256-ctr under bcrypt_pbkdf
        /// with the given rounds); a DSA key, which that form's reader does not take, in the
        /// traditional PEM form (AES-128-CBC with a passphrase).
        /// </summary>
        public CompletionCode MakeOpenSshText(SecretString passphrase, int rounds)
        {
            if (privateKey is DsaPrivateKeyParameters)
            {
                return MakePkcs1Text(passphrase, SshPkcs1Encryption.None);
            }

            return Run(() =>
            {
                var secret = passphrase?.Reveal();
                var publicBlob = OpenSshPublicKeyUtilities.EncodePublicKey(publicKey);
                var check = new byte[4];
                random.NextBytes(check);
                var section = check.Concat(check).Concat(OpenSshPrivateFields(publicBlob)).Concat(SshString(Encoding.UTF8.GetBytes(comment))).ToList();
                for (byte i = 1; section.Count % (string.IsNullOrEmpty(secret) ? 8 : 16) != 0; i++)
                {
                    section.Add(i);
                }

                var cipher = "none";
                var kdf = "none";
                var options = new byte[0];
                var stored = section.ToArray();
                if (!string.IsNullOrEmpty(secret))
                {
                    var salt = new byte[16];
                    random.NextBytes(salt);
                    rounds = rounds > 0 ? rounds : 16;
                    options = SshString(salt).Concat(UInt32(rounds)).ToArray();
                    stored = OpenSshCipher(secret, salt, rounds, stored, true);
                    cipher = "aes256-ctr";
                    kdf = "bcrypt";
                }

                keyText = WritePem(new PemObject("OPENSSH PRIVATE KEY", OpenSshBlob(cipher, kdf, options, publicBlob, stored)));
            });
        }

        /// <summary>
        /// The one-line public key: type, base 64 blob and comment.
        /// </summary>
        public CompletionCode MakePublicText()
        {
            return Run(() =>
            {
                var blob = OpenSshPublicKeyUtilities.EncodePublicKey(publicKey);
                keyText = (ReadString(blob, 0, out _) + " " + Convert.ToBase64String(blob) + " " + comment).TrimEnd();
            });
        }

        /// <summary>
        /// PuTTY key file version 2; with a passphrase, aes256-cbc.
        /// </summary>
        public CompletionCode MakePuttyText(SecretString passphrase)
        {
            return Run(() =>
            {
                var secret = passphrase?.Reveal() ?? string.Empty;
                var publicBlob = OpenSshPublicKeyUtilities.EncodePublicKey(publicKey);
                var algorithm = ReadString(publicBlob, 0, out _);
                var encryption = secret.Length == 0 ? "none" : "aes256-cbc";
                var privateBlob = PuttyPrivateBlob();
                if (secret.Length > 0)
                {
                    using (var sha = SHA1.Create())
                    {
                        var padding = sha.ComputeHash(privateBlob);
                        var padded = new byte[(privateBlob.Length + 15) / 16 * 16];
                        Array.Copy(privateBlob, padded, privateBlob.Length);
                        Array.Copy(padding, 0, padded, privateBlob.Length, padded.Length - privateBlob.Length);
                        privateBlob = padded;
                    }
                }

                var mac = PuttyMacFor(secret, algorithm, encryption, comment, publicBlob, privateBlob);
                var stored = secret.Length == 0 ? privateBlob : PuttyCipher(secret, privateBlob, true);
                var text = new StringBuilder();
                text.Append(PUTTY_HEADER).Append(algorithm).Append('\n');
                text.Append("Encryption: ").Append(encryption).Append('\n');
                text.Append("Comment: ").Append(comment).Append('\n');
                AppendLines(text, "Public-Lines: ", publicBlob);
                AppendLines(text, "Private-Lines: ", stored);
                text.Append("Private-MAC: ").Append(string.Concat(mac.Select(b => b.ToString("x2")))).Append('\n');
                keyText = text.ToString();
            });
        }

        /// <summary>
        /// Reads a private key; ErrorPassphraseNeeded, ErrorWrongPassphrase or
        /// ErrorFileFormatInvalid tell why it could not be read.
        /// </summary>
        public CompletionCode Set(string text, SecretString passphrase)
        {
            var secret = passphrase?.Reveal();
            try
            {
                if (text.StartsWith(PUTTY_HEADER))
                {
                    return ReadPutty(text, secret);
                }

                if (text.Contains("BEGIN OPENSSH PRIVATE KEY"))
                {
                    var data = new PemReader(new StringReader(text)).ReadPemObject().Content;
                    var cipher = ReadString(data, 15, out var next);
                    if (cipher != "none")
                    {
                        if (string.IsNullOrEmpty(secret))
                        {
                            return CompletionCode.ErrorPassphraseNeeded;
                        }

                        ReadBytes(data, next, out next);
                        var options = ReadBytes(data, next, out next);
                        var salt = ReadBytes(options, 0, out var roundsAt);
                        var publicBlob = ReadBytes(data, next + 4, out next);
                        var section = OpenSshCipher(secret, salt, (int)ReadUInt32(options, roundsAt), ReadBytes(data, next, out _), false);
                        if (ReadUInt32(section, 0) != ReadUInt32(section, 4))
                        {
                            return CompletionCode.ErrorWrongPassphrase;
                        }

                        // The reader takes the padding of an unencrypted key (to 8 bytes), not of a cipher's block.
                        var padding = section[section.Length - 1] < 16 ? section[section.Length - 1] : 0;
                        data = OpenSshBlob("none", "none", new byte[0], publicBlob, section.Take((section.Length - padding + 7) / 8 * 8).ToArray());
                    }

                    SetPrivate(OpenSshPrivateKeyUtilities.ParsePrivateKeyBlob(data));
                    return CompletionCode.Success;
                }

                if (text.Contains("ENCRYPTED") && string.IsNullOrEmpty(secret))
                {
                    return CompletionCode.ErrorPassphraseNeeded;
                }

                var read = new PemReader(new StringReader(text), new PasswordFinder(secret)).ReadObject();
                if (read is AsymmetricCipherKeyPair pair)
                {
                    privateKey = pair.Private;
                    publicKey = pair.Public;
                }
                else if (read is AsymmetricKeyParameter key && key.IsPrivate)
                {
                    SetPrivate(key);
                }
                else
                {
                    return CompletionCode.ErrorFileFormatInvalid;
                }

                return CompletionCode.Success;
            }
            catch (Exception e) when (e is InvalidCipherTextException || e is PemException || e is Org.BouncyCastle.OpenSsl.PasswordException || e is Org.BouncyCastle.Security.PasswordException)
            {
                log.AppendLine(e.Message);
                return string.IsNullOrEmpty(secret) ? CompletionCode.ErrorPassphraseNeeded : CompletionCode.ErrorWrongPassphrase;
            }
            catch (Exception e)
            {
                log.AppendLine(e.Message);
                return CompletionCode.ErrorFileFormatInvalid;
            }
        }

        public void SetCommentText(string text)
        {
            comment = text ?? string.Empty;
        }

        private static void AppendLines(StringBuilder text, string header, byte[] data)
        {
            var base64 = Convert.ToBase64String(data);
            var lines = (base64.Length + 63) / 64;
            text.Append(header).Append(lines).Append('\n');
            for (var i = 0; i < lines; i++)
            {
                text.Append(base64.Substring(i * 64, Math.Min(64, base64.Length - i * 64))).Append('\n');
            }
        }

        private static byte[] Mpint(BigInteger value)
        {
            return SshString(value.ToByteArray());
        }

        private static byte[] OpenSshBlob(string cipher, string kdf, byte[] options, byte[] publicBlob, byte[] privateSection)
        {
            return Encoding.ASCII.GetBytes("openssh-key-v1\0").Concat(SshString(Encoding.ASCII.GetBytes(cipher))).Concat(SshString(Encoding.ASCII.GetBytes(kdf)))
                .Concat(SshString(options)).Concat(UInt32(1)).Concat(SshString(publicBlob)).Concat(SshString(privateSection)).ToArray();
        }

        /// <summary>
        /// aes256-ctr with the key and IV from bcrypt_pbkdf, which SSH.NET holds for its own reading
        /// of these keys.
        /// </summary>
        private static byte[] OpenSshCipher(string secret, byte[] salt, int rounds, byte[] data, bool encrypt)
        {
            var bcrypt = typeof(Renci.SshNet.PrivateKeyFile).Assembly.GetType("Renci.SshNet.Security.Cryptography.BCrypt");
            var derived = new byte[48];
            bcrypt.GetMethod("Pbkdf").Invoke(Activator.CreateInstance(bcrypt), new object[] { Encoding.UTF8.GetBytes(secret), salt, rounds, derived });
            var cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(derived, 0, 32), derived, 32, 16));
            return cipher.DoFinal(data);
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        private static byte[] UInt32(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] PuttyCipher(string secret, byte[] data, bool encrypt)
        {
            using (var sha = SHA1.Create())
            using (var aes = Aes.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(secret);
                var key = sha.ComputeHash(new byte[] { 0, 0, 0, 0 }.Concat(bytes).ToArray())
                    .Concat(sha.ComputeHash(new byte[] { 0, 0, 0, 1 }.Concat(bytes).ToArray())).Take(32).ToArray();
                aes.Key = key;
                aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        private static byte[] ReadBytes(byte[] data, int offset, out int next)
        {
            var length = (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
            next = offset + 4 + length;
            return data.Skip(offset + 4).Take(length).ToArray();
        }

        private static string ReadString(byte[] data, int offset, out int next)
        {
            return Encoding.ASCII.GetString(ReadBytes(data, offset, out next));
        }

        private static byte[] SshString(byte[] value)
        {
            var length = BitConverter.GetBytes(value.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }

            return length.Concat(value).ToArray();
        }

        private static string WritePem(object pem)
        {
            using (var writer = new StringWriter())
            {
                var pemWriter = new PemWriter(writer);
                pemWriter.WriteObject(pem);
                pemWriter.Writer.Flush();
                return writer.ToString();
            }
        }

        /// <summary>
        /// The key's fields in an OpenSSH private section: the public ones (RSA in its own order),
        /// then the private ones.
        /// </summary>
        private byte[] OpenSshPrivateFields(byte[] publicBlob)
        {
            switch (privateKey)
            {
                case RsaPrivateCrtKeyParameters rsa:
                    return SshString(Encoding.ASCII.GetBytes("ssh-rsa")).Concat(Mpint(rsa.Modulus)).Concat(Mpint(rsa.PublicExponent)).Concat(Mpint(rsa.Exponent))
                        .Concat(Mpint(rsa.QInv)).Concat(Mpint(rsa.P)).Concat(Mpint(rsa.Q)).ToArray();

                case ECPrivateKeyParameters ec:
                    return publicBlob.Concat(Mpint(ec.D)).ToArray();

                case Ed25519PrivateKeyParameters ed:
                    return publicBlob.Concat(SshString(ed.GetEncoded().Concat(ed.GeneratePublicKey().GetEncoded()).ToArray())).ToArray();

                default:
                    throw new NotSupportedException("No key to write.");
            }
        }

        private byte[] PuttyPrivateBlob()
        {
            switch (privateKey)
            {
                case RsaPrivateCrtKeyParameters rsa:
                    return Mpint(rsa.Exponent).Concat(Mpint(rsa.P)).Concat(Mpint(rsa.Q)).Concat(Mpint(rsa.QInv)).ToArray();

                case DsaPrivateKeyParameters dsa:
                    return Mpint(dsa.X);

                case ECPrivateKeyParameters ec:
                    return Mpint(ec.D);

                case Ed25519PrivateKeyParameters ed:
                    return SshString(ed.GetEncoded());

                default:
                    throw new NotSupportedException("No key to write.");
            }
        }

        private CompletionCode ReadPutty(string text, string secret)
        {
            var lines = text.Replace("\r", string.Empty).Split('\n');
            string Value(string name) => lines.First(x => x.StartsWith(name + ": ")).Substring(name.Length + 2);
            byte[] Block(string name)
            {
                var index = Array.FindIndex(lines, x => x.StartsWith(name + ": "));
                var count = int.Parse(Value(name));
                return Convert.FromBase64String(string.Concat(lines.Skip(index + 1).Take(count)));
            }

            var algorithm = lines[0].Substring(PUTTY_HEADER.Length);
            var encryption = Value("Encryption");
            var publicBlob = Block("Public-Lines");
            var privateBlob = Block("Private-Lines");
            if (encryption != "none")
            {
                if (string.IsNullOrEmpty(secret))
                {
                    return CompletionCode.ErrorPassphraseNeeded;
                }

                privateBlob = PuttyCipher(secret, privateBlob, false);
            }

            var expected = string.Concat(PuttyMacFor(secret, algorithm, encryption, Value("Comment"), publicBlob, privateBlob).Select(b => b.ToString("x2")));
            if (expected != Value("Private-MAC"))
            {
                return encryption == "none" ? CompletionCode.ErrorFileFormatInvalid : CompletionCode.ErrorWrongPassphrase;
            }

            var pub = OpenSshPublicKeyUtilities.ParsePublicKey(publicBlob);
            var value = ReadBytes(privateBlob, 0, out var next);
            switch (pub)
            {
                case RsaKeyParameters rsa:
                    var d = new BigInteger(1, value);
                    var p = new BigInteger(1, ReadBytes(privateBlob, next, out next));
                    var q = new BigInteger(1, ReadBytes(privateBlob, next, out next));
                    var qInv = new BigInteger(1, ReadBytes(privateBlob, next, out next));
                    privateKey = new RsaPrivateCrtKeyParameters(rsa.Modulus, rsa.Exponent, d, p, q, d.Mod(p.Subtract(BigInteger.One)), d.Mod(q.Subtract(BigInteger.One)), qInv);
                    break;

                case DsaPublicKeyParameters dsa:
                    privateKey = new DsaPrivateKeyParameters(new BigInteger(1, value), dsa.Parameters);
                    break;

                case ECPublicKeyParameters ec:
                    privateKey = new ECPrivateKeyParameters(new BigInteger(1, value), ec.Parameters);
                    break;

                default:
                    privateKey = new Ed25519PrivateKeyParameters(value, 0);
                    break;
            }

            publicKey = pub;
            comment = Value("Comment");
            return CompletionCode.Success;
        }

        private byte[] PuttyMacFor(string secret, string algorithm, string encryption, string keyComment, byte[] publicBlob, byte[] privateBlob)
        {
            using (var sha = SHA1.Create())
            using (var hmac = new HMACSHA1(sha.ComputeHash(Encoding.UTF8.GetBytes("putty-private-key-file-mac-key" + (encryption == "none" ? string.Empty : secret)))))
            {
                var data = SshString(Encoding.UTF8.GetBytes(algorithm))
                    .Concat(SshString(Encoding.UTF8.GetBytes(encryption)))
                    .Concat(SshString(Encoding.UTF8.GetBytes(keyComment)))
                    .Concat(SshString(publicBlob))
                    .Concat(SshString(privateBlob)).ToArray();
                return hmac.ComputeHash(data);
            }
        }

        private CompletionCode Run(Action action)
        {
            try
            {
                action();
                return CompletionCode.Success;
            }
            catch (Exception e)
            {
                log.AppendLine(e.Message);
                return CompletionCode.Error;
            }
        }

        private void SetPrivate(AsymmetricKeyParameter key)
        {
            privateKey = key;
            switch (key)
            {
                case RsaPrivateCrtKeyParameters rsa:
                    publicKey = new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
                    break;

                case DsaPrivateKeyParameters dsa:
                    publicKey = new DsaPublicKeyParameters(dsa.Parameters.G.ModPow(dsa.X, dsa.Parameters.P), dsa.Parameters);
                    break;

                case ECPrivateKeyParameters ec:
                    publicKey = new ECPublicKeyParameters(ec.AlgorithmName, ec.Parameters.G.Multiply(ec.D).Normalize(), ec.Parameters);
                    break;

                case Ed25519PrivateKeyParameters ed:
                    publicKey = ed.GeneratePublicKey();
                    break;

                default:
                    throw new NotSupportedException("Unknown key type.");
            }
        }

        private class PasswordFinder : IPasswordFinder
        {
            private readonly string secret;

            public PasswordFinder(string secret)
            {
                this.secret = secret;
            }

            public char[] GetPassword()
            {
                return secret?.ToCharArray();
            }
        }
    }
}
