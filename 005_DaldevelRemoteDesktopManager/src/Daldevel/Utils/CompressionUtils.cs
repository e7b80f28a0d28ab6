using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Daldevel.Utils
{
    /// <summary>
    /// Compresses bytes and UTF-8 text. The mode picks the format, and data must be read back in
    /// the mode it was written in: Compatibility is GZip, Ionic is zlib (deflate with header and
    /// checksum), Compress and Default are raw deflate.
    /// </summary>
    public static class CompressionUtils
    {
        public static byte[] CompressBytes(this byte[] bytes, CompressionUtilsMode mode)
        {
            using (var output = new MemoryStream())
            {
                using (var stream = CreateStream(output, mode, true))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        public static string CompressStringBase64(string value, CompressionUtilsMode mode)
        {
            return Convert.ToBase64String(CompressBytes(Encoding.UTF8.GetBytes(value), mode));
        }

        public static byte[] Decompress(this byte[] bytes, CompressionUtilsMode mode)
        {
            using (var input = new MemoryStream(bytes))
            using (var stream = CreateStream(input, mode, false))
            using (var output = new MemoryStream())
            {
                stream.CopyTo(output);
                return output.ToArray();
            }
        }

        public static string DecompressBase64AsString(string value, CompressionUtilsMode mode)
        {
            return Encoding.UTF8.GetString(Decompress(Convert.FromBase64String(value), mode));
        }

        private static Stream CreateStream(Stream stream, CompressionUtilsMode mode, bool compress)
        {
            switch (mode)
            {
                case CompressionUtilsMode.Compatibility:
                    return new GZipStream(stream, compress ? CompressionMode.Compress : CompressionMode.Decompress, true);
                case CompressionUtilsMode.Ionic:
                    return compress
                        ? new DeflaterOutputStream(stream) { IsStreamOwner = false }
                        : new InflaterInputStream(stream) { IsStreamOwner = false };
                default:
                    return new DeflateStream(stream, compress ? CompressionMode.Compress : CompressionMode.Decompress, true);
            }
        }
    }
}
