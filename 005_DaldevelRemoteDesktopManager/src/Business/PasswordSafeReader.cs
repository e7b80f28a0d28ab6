using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads the entries of a Password Safe database (.psafe3: Twofish with a stretched SHA-256 key,
    /// HMAC-SHA-256 checked). The safe combination is asked for on first use of a database and kept
    /// for the program's run once it opens it; a wrong one or a damaged file leaves the reader
    /// empty, with LastError set.
    /// </summary>
    public class PasswordSafeReader : IDisposable
    {
        private const int FIELD_UUID = 0x01;
        private const int FIELD_GROUP = 0x02;
        private const int FIELD_TITLE = 0x03;
        private const int FIELD_USERNAME = 0x04;
        private const int FIELD_PASSWORD = 0x06;
        private const int FIELD_END = 0xFF;

        private static readonly Dictionary<string, string> Combinations = new Dictionary<string, string>();

        private readonly string database;
        private List<Dictionary<int, byte[]>> entries;

        public PasswordSafeReader(string database)
        {
            this.database = database;
        }

        public Exception LastError { get; private set; }

        private List<Dictionary<int, byte[]>> Entries => entries ?? (entries = Load());

        public void Dispose()
        {
            entries = null;
        }

        /// <summary>
        /// Uuid to "group\title", the group's levels separated by backslashes.
        /// </summary>
        public KeyValuePair<string, string>[] GetEntries()
        {
            return Entries.Where(x => x.ContainsKey(FIELD_UUID)).Select(x =>
            {
                var group = Text(x, FIELD_GROUP).Replace('.', '\\');
                var title = Text(x, FIELD_TITLE);
                return new KeyValuePair<string, string>(Uuid(x), string.IsNullOrEmpty(group) ? title : group + "\\" + title);
            }).ToArray();
        }

        public string GetGroup(string uuid) => Text(Find(uuid), FIELD_GROUP);

        public string GetPassword(string uuid) => Text(Find(uuid), FIELD_PASSWORD);

        public string GetTitle(string uuid) => Text(Find(uuid), FIELD_TITLE);

        public string GetUserName(string uuid) => Text(Find(uuid), FIELD_USERNAME);

        public bool IsUiidExists(string uuid) => Find(uuid) != null;

        private static byte[] Decrypt(byte[] key, byte[] iv, byte[] data, bool chained)
        {
            var engine = new TwofishEngine();
            var cipher = chained ? (Org.BouncyCastle.Crypto.IBlockCipher)new CbcBlockCipher(engine) : engine;
            cipher.Init(false, chained ? new ParametersWithIV(new KeyParameter(key), iv) : new KeyParameter(key));
            var output = new byte[data.Length];
            for (var i = 0; i < data.Length; i += 16)
            {
                cipher.ProcessBlock(data, i, output, i);
            }

            return output;
        }

        private static string Text(Dictionary<int, byte[]> entry, int field)
        {
            return entry != null && entry.TryGetValue(field, out var value) ? Encoding.UTF8.GetString(value) : string.Empty;
        }

        private static string Uuid(Dictionary<int, byte[]> entry)
        {
            return string.Concat(entry[FIELD_UUID].Select(b => b.ToString("x2")));
        }

        private Dictionary<int, byte[]> Find(string uuid)
        {
            return Entries.FirstOrDefault(x => x.ContainsKey(FIELD_UUID) && string.Equals(Uuid(x), uuid, StringComparison.OrdinalIgnoreCase));
        }

        private List<Dictionary<int, byte[]>> Load()
        {
            var result = new List<Dictionary<int, byte[]>>();
            try
            {
                var file = File.ReadAllBytes(database);
                if (file.Length < 152 || Encoding.ASCII.GetString(file, 0, 4) != "PWS3")
                {
                    throw new InvalidDataException("Not a Password Safe 3 database.");
                }

                if (!Combinations.TryGetValue(database, out var combination))
                {
                    combination = UIService.ShowLoginPassword(Path.GetFileName(database));
                }

                if (combination == null)
                {
                    return result;
                }

                var salt = file.Skip(4).Take(32).ToArray();
                var iterations = BitConverter.ToUInt32(file, 36);
                byte[] stretched;
                using (var sha = SHA256.Create())
                {
                    stretched = sha.ComputeHash(Encoding.UTF8.GetBytes(combination).Concat(salt).ToArray());
                    for (var i = 0; i < iterations; i++)
                    {
                        stretched = sha.ComputeHash(stretched);
                    }

                    if (!sha.ComputeHash(stretched).SequenceEqual(file.Skip(40).Take(32)))
                    {
                        Combinations.Remove(database);
                        throw new CryptographicException("The safe combination is wrong.");
                    }

                    Combinations[database] = combination;
                }

                var key = Decrypt(stretched, null, file.Skip(72).Take(32).ToArray(), false);
                var hmacKey = Decrypt(stretched, null, file.Skip(104).Take(32).ToArray(), false);
                var iv = file.Skip(136).Take(16).ToArray();
                var eof = Encoding.ASCII.GetBytes("PWS3-EOFPWS3-EOF");
                var end = 152;
                while (end + 16 <= file.Length && !file.Skip(end).Take(16).SequenceEqual(eof))
                {
                    end += 16;
                }

                var plain = Decrypt(key, iv, file.Skip(152).Take(end - 152).ToArray(), true);
                var authenticated = new MemoryStream();
                var inHeader = true;
                var current = new Dictionary<int, byte[]>();
                for (var position = 0; position + 16 <= plain.Length;)
                {
                    var length = BitConverter.ToInt32(plain, position);
                    var type = plain[position + 4];
                    if (length < 0 || position + 5 + length > plain.Length)
                    {
                        throw new InvalidDataException("The database is damaged.");
                    }

                    var value = new byte[length];
                    Array.Copy(plain, position + 5, value, 0, length);
                    authenticated.Write(value, 0, length);
                    position += Math.Max(16, (5 + length + 15) / 16 * 16);

                    if (type == FIELD_END)
                    {
                        if (!inHeader)
                        {
                            result.Add(current);
                        }

                        inHeader = false;
                        current = new Dictionary<int, byte[]>();
                    }
                    else if (!inHeader)
                    {
                        current[type] = value;
                    }
                }

                using (var hmac = new HMACSHA256(hmacKey))
                {
                    if (!hmac.ComputeHash(authenticated.ToArray()).SequenceEqual(file.Skip(end + 16).Take(32)))
                    {
                        throw new InvalidDataException("The database is damaged.");
                    }
                }
            }
            catch (Exception e)
            {
                LastError = e;
                result.Clear();
            }

            return result;
        }
    }
}
