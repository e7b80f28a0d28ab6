using System;
using System.IO;

namespace Daldevel.Cryptography.Argon2
{
    /// <summary>
    /// The Argon2 settings that come with an account's encryption context, read from their byte
    /// form: type (0 Argon2d, 1 Argon2i, 2 Argon2id), then iterations, memory in KiB, parallelism
    /// and key length (each a 32-bit little-endian number), then the salt.
    /// </summary>
    public class Argon2Parameters
    {
        public int Type { get; set; } = 2;

        public int Iterations { get; set; }

        public int MemoryKiB { get; set; }

        public int Parallelism { get; set; }

        public int KeyLength { get; set; } = 32;

        public byte[] Salt { get; set; }

        public static Argon2Parameters FromByteArray(byte[] data)
        {
            if (data == null || data.Length < 17)
            {
                throw new ArgumentException("Invalid Argon2 parameters", nameof(data));
            }
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                return new Argon2Parameters
                {
                    Type = reader.ReadByte(),
                    Iterations = reader.ReadInt32(),
                    MemoryKiB = reader.ReadInt32(),
                    Parallelism = reader.ReadInt32(),
                    KeyLength = reader.ReadInt32(),
                    Salt = reader.ReadBytes(data.Length - 17)
                };
            }
        }
    }
}
