using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace Daldevel.Utils
{
    public static class StreamUtils
    {
        public static void Copy(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        /// <summary>
        /// The data of the stream, compressed, in a new stream positioned at its start.
        /// </summary>
        public static Stream GetCompressedGZipStream(Stream stream)
        {
            var result = new MemoryStream();
            using (var gzip = new GZipStream(result, CompressionMode.Compress, true))
            {
                stream.CopyTo(gzip);
            }

            result.Position = 0;
            return result;
        }

        public static Stream GetUncompressedGZipStream(Stream stream)
        {
            return new GZipStream(stream, CompressionMode.Decompress);
        }

        /// <summary>
        /// The text at the URL; with useProxy the system proxy is used.
        /// </summary>
        public static string ReadFileContentFromWeb(string url, bool useProxy = false)
        {
            using (var stream = ReadFileStreamFromWeb(url, useProxy))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static Stream ReadFileStreamFromWeb(string url, bool useProxy = false)
        {
            var request = WebRequest.Create(url);
            request.Proxy = useProxy ? WebRequest.DefaultWebProxy : null;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                var result = new MemoryStream();
                stream.CopyTo(result);
                result.Position = 0;
                return result;
            }
        }

        public static byte[] ToArray(Stream stream)
        {
            var memoryStream = stream as MemoryStream;
            if (memoryStream != null)
            {
                return memoryStream.ToArray();
            }

            using (var result = new MemoryStream())
            {
                stream.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
