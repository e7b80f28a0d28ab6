// Stand-in for PasswordManagerAccess.Kdbx (not served by NuGet): reads a KeePass database file
// (KDBX 3.1, and KDBX 4 with the AES or Argon2 key derivation, Argon2 by BouncyCastle) with its
// master password and optional key file: AES-256 or ChaCha20 payload, Salsa20/ChaCha20 protected
// values. Each entry becomes an Account with the path of its groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace PasswordManagerAccess.Kdbx
{
    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Note { get; set; }

        public string Path { get; set; }
    }

    public class Vault
    {
        // As new Guid(byte[]) reads the UUIDs of the file (its first three groups little-endian).
        private static readonly Guid AesCipher = new Guid("e6f2c131-71bf-5043-be58-05216afc5aff");
        private static readonly Guid ChaChaCipher = new Guid("2b8a03d6-6f8b-b54c-a524-339a31dbb59a");
        private static readonly Guid AesKdf = new Guid("9af3d9c9-8a62-6044-bf74-0d08c18a4fea");
        private static readonly Guid Argon2dKdf = new Guid("df6d63ef-298c-4b44-91f7-a9a403e30a0c");
        private static readonly Guid Argon2idKdf = new Guid("198b299e-db56-7347-b23d-fc3ec6f0a1e6");

        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(string filename, string password, string keyfile = null)
        {
            return Open(File.ReadAllBytes(filename), password, string.IsNullOrEmpty(keyfile) ? null : File.ReadAllBytes(keyfile));
        }

        public static Vault Open(byte[] database, string password, byte[] keyfile = null)
        {
            var reader = new BinaryReader(new MemoryStream(database));
            if (reader.ReadUInt32() != 0x9AA2D903 || reader.ReadUInt32() != 0xB54BFB67)
            {
                throw new InvalidDataException("Not a KeePass database");
            }
            reader.ReadUInt16();
            int major = reader.ReadUInt16();

            var header = new Dictionary<byte, byte[]>();
            while (true)
            {
                var id = reader.ReadByte();
                var length = major >= 4 ? reader.ReadInt32() : reader.ReadUInt16();
                header[id] = reader.ReadBytes(length);
                if (id == 0)
                {
                    break;
                }
            }
            var headerLength = (int)reader.BaseStream.Position;
            var composite = CompositeKey(password, keyfile);

            byte[] xml, streamKey;
            int streamId;
            if (major >= 4)
            {
                var kdf = ReadVariants(header[11]);
                var transformed = new Guid((byte[])kdf["$UUID"]) == AesKdf
                    ? AesTransform(composite, (byte[])kdf["S"], (ulong)kdf["R"])
                    : Argon2Transform(composite, kdf);
                var seed = header[4];
                var masterKey = Sha256(seed, transformed);
                var hmacBase = Sha512(seed, transformed, new byte[] { 1 });

                var headerHash = reader.ReadBytes(32);
                var headerHmac = reader.ReadBytes(32);
                if (!Sha256(database.Take(headerLength).ToArray()).SequenceEqual(headerHash))
                {
                    throw new InvalidDataException("The database header is damaged");
                }
                if (!Hmac(hmacBase, ulong.MaxValue, database.Take(headerLength).ToArray()).SequenceEqual(headerHmac))
                {
                    throw new CryptographicException("Wrong password or key file");
                }

                var payload = new MemoryStream();
                for (ulong index = 0; ; index++)
                {
                    var hmac = reader.ReadBytes(32);
                    var size = reader.ReadInt32();
                    var data = reader.ReadBytes(size);
                    var signed = BitConverter.GetBytes(size).Concat(data).ToArray();
                    if (!Hmac(hmacBase, index, signed).SequenceEqual(hmac))
                    {
                        throw new InvalidDataException("A data block is damaged");
                    }
                    if (size == 0)
                    {
                        break;
                    }
                    payload.Write(data, 0, size);
                }
                var plain = Decrypt(new Guid(header[2]), masterKey, header[7], payload.ToArray());
                plain = Unzip(plain, BitConverter.ToUInt32(header[3], 0));

                var inner = new BinaryReader(new MemoryStream(plain));
                streamId = 0;
                streamKey = null;
                while (true)
                {
                    var type = inner.ReadByte();
                    var value = inner.ReadBytes(inner.ReadInt32());
                    if (type == 0)
                    {
                        break;
                    }
                    if (type == 1)
                    {
                        streamId = BitConverter.ToInt32(value, 0);
                    }
                    else if (type == 2)
                    {
                        streamKey = value;
                    }
                }
                xml = inner.ReadBytes((int)(plain.Length - inner.BaseStream.Position));
            }
            else
            {
                var transformed = AesTransform(composite, header[5], BitConverter.ToUInt64(header[6], 0));
                var masterKey = Sha256(header[4], transformed);
                var plain = Decrypt(new Guid(header[2]), masterKey, header[7], reader.ReadBytes(database.Length - headerLength));
                if (!plain.Take(32).SequenceEqual(header[9]))
                {
                    throw new CryptographicException("Wrong password or key file");
                }

                var blocks = new BinaryReader(new MemoryStream(plain, 32, plain.Length - 32));
                var payload = new MemoryStream();
                while (true)
                {
                    blocks.ReadUInt32();
                    var hash = blocks.ReadBytes(32);
                    var size = blocks.ReadInt32();
                    if (size == 0)
                    {
                        break;
                    }
                    var data = blocks.ReadBytes(size);
                    if (!Sha256(data).SequenceEqual(hash))
                    {
                        throw new InvalidDataException("A data block is damaged");
                    }
                    payload.Write(data, 0, size);
                }
                xml = Unzip(payload.ToArray(), BitConverter.ToUInt32(header[3], 0));
                streamId = BitConverter.ToInt32(header[10], 0);
                streamKey = header[8];
            }

            return new Vault(ReadAccounts(XDocument.Parse(Encoding.UTF8.GetString(xml)), streamId, streamKey));
        }

        private static Account[] ReadAccounts(XDocument document, int streamId, byte[] streamKey)
        {
            // Protected values are XORed with one key stream, in document order.
            var cipher = InnerStream(streamId, streamKey);
            foreach (var value in document.Descendants("Value").Where(v => (string)v.Attribute("Protected") == "True"))
            {
                var bytes = Convert.FromBase64String(value.Value);
                var clear = new byte[bytes.Length];
                cipher.ProcessBytes(bytes, 0, bytes.Length, clear, 0);
                value.Value = Encoding.UTF8.GetString(clear);
            }

            return document.Descendants("Entry")
                .Where(e => e.Parent?.Name != "History")
                .Select(e =>
                {
                    string Field(string key) => e.Elements("String").FirstOrDefault(s => (string)s.Element("Key") == key)?.Element("Value")?.Value ?? string.Empty;
                    return new Account
                    {
                        Id = new Guid(Convert.FromBase64String((string)e.Element("UUID"))).ToString(),
                        Name = Field("Title"),
                        Username = Field("UserName"),
                        Password = Field("Password"),
                        Url = Field("URL"),
                        Note = Field("Notes"),
                        Path = string.Join("/", e.Ancestors("Group").Reverse().Select(g => (string)g.Element("Name")))
                    };
                })
                .ToArray();
        }

        private static Org.BouncyCastle.Crypto.IStreamCipher InnerStream(int streamId, byte[] key)
        {
            if (streamId == 2)
            {
                var salsa = new Salsa20Engine();
                salsa.Init(false, new ParametersWithIV(new KeyParameter(Sha256(key)), new byte[] { 0xE8, 0x30, 0x09, 0x4B, 0x97, 0x20, 0x5D, 0x2A }));
                return salsa;
            }
            if (streamId == 3)
            {
                var hash = Sha512(key);
                var chacha = new ChaCha7539Engine();
                chacha.Init(false, new ParametersWithIV(new KeyParameter(hash.Take(32).ToArray()), hash.Skip(32).Take(12).ToArray()));
                return chacha;
            }
            throw new NotSupportedException("Inner stream " + streamId + " is not read");
        }

        private static byte[] CompositeKey(string password, byte[] keyfile)
        {
            var parts = new List<byte>();
            if (password != null)
            {
                parts.AddRange(Sha256(Encoding.UTF8.GetBytes(password)));
            }
            if (keyfile != null)
            {
                parts.AddRange(KeyFileKey(keyfile));
            }
            return Sha256(parts.ToArray());
        }

        private static byte[] KeyFileKey(byte[] keyfile)
        {
            try
            {
                var data = XDocument.Parse(Encoding.UTF8.GetString(keyfile)).Descendants("Data").FirstOrDefault();
                if (data != null)
                {
                    var text = string.Concat(data.Value.Where(c => !char.IsWhiteSpace(c)));
                    return (string)data.Parent?.Parent?.Element("Meta")?.Element("Version") == "2.0"
                        ? Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray()
                        : Convert.FromBase64String(text);
                }
            }
            catch (System.Xml.XmlException)
            {
            }
            if (keyfile.Length == 32)
            {
                return keyfile;
            }
            var hex = Encoding.ASCII.GetString(keyfile);
            if (keyfile.Length == 64 && hex.All(Uri.IsHexDigit))
            {
                return Enumerable.Range(0, 32).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            return Sha256(keyfile);
        }

        private static byte[] AesTransform(byte[] key, byte[] seed, ulong rounds)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var encryptor = aes.CreateEncryptor(seed, null))
                {
                    var block = (byte[])key.Clone();
                    for (ulong i = 0; i < rounds; i++)
                    {
                        encryptor.TransformBlock(block, 0, 32, block, 0);
                    }
                    return Sha256(block);
                }
            }
        }

        private static byte[] Decrypt(Guid cipher, byte[] key, byte[] iv, byte[] data)
        {
            if (cipher == AesCipher)
            {
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    try
                    {
                        return decryptor.TransformFinalBlock(data, 0, data.Length);
                    }
                    catch (CryptographicException)
                    {
                        throw new CryptographicException("Wrong password or key file");
                    }
                }
            }
            if (cipher == ChaChaCipher)
            {
                var chacha = new ChaCha7539Engine();
                chacha.Init(false, new ParametersWithIV(new KeyParameter(key), iv));
                var output = new byte[data.Length];
                chacha.ProcessBytes(data, 0, data.Length, output, 0);
                return output;
            }
            throw new NotSupportedException("Cipher " + cipher + " is not read");
        }

        private static byte[] Unzip(byte[] data, uint compression)
        {
            if (compression == 0)
            {
                return data;
            }
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Argon2d, or Argon2id by its UUID; any other key derivation is refused.
        /// </summary>
        private static byte[] Argon2Transform(byte[] key, Dictionary<string, object> kdf)
        {
            var uuid = new Guid((byte[])kdf["$UUID"]);
            if (uuid != Argon2dKdf && uuid != Argon2idKdf)
            {
                throw new NotSupportedException("Unknown key derivation " + uuid);
            }
            var parameters = new Argon2Parameters.Builder(uuid == Argon2dKdf ? Argon2Parameters.Argon2d : Argon2Parameters.Argon2id)
                .WithVersion((int)(ulong)kdf["V"])
                .WithSalt((byte[])kdf["S"])
                .WithIterations((int)(ulong)kdf["I"])
                .WithMemoryAsKB((int)((ulong)kdf["M"] / 1024))
                .WithParallelism((int)(ulong)kdf["P"])
                .Build();
            var generator = new Argon2BytesGenerator();
            generator.Init(parameters);
            var result = new byte[32];
            generator.GenerateBytes(key, result);
            return result;
        }

        private static Dictionary<string, object> ReadVariants(byte[] data)
        {
            var reader = new BinaryReader(new MemoryStream(data));
            reader.ReadUInt16();
            var values = new Dictionary<string, object>();
            while (true)
            {
                var type = reader.ReadByte();
                if (type == 0)
                {
                    return values;
                }
                var name = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                var value = reader.ReadBytes(reader.ReadInt32());
                switch (type)
                {
                    case 0x04:
                        values[name] = (ulong)BitConverter.ToUInt32(value, 0);
                        break;
                    case 0x05:
                        values[name] = BitConverter.ToUInt64(value, 0);
                        break;
                    default:
                        values[name] = value;
                        break;
                }
            }
        }

        private static byte[] Hmac(byte[] hmacBase, ulong index, byte[] data)
        {
            using (var hmac = new HMACSHA256(Sha512(BitConverter.GetBytes(index), hmacBase)))
            {
                return hmac.ComputeHash(index == ulong.MaxValue ? data : BitConverter.GetBytes(index).Concat(data).ToArray());
            }
        }

        private static byte[] Sha256(params byte[][] parts)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(parts.SelectMany(p => p).ToArray());
            }
        }

        private static byte[] Sha512(params byte[][] parts)
        {
            using (var sha = SHA512.Create())
            {
                return sha.ComputeHash(parts.SelectMany(p => p).ToArray());
            }
        }
    }
}
