/*
 * Wraps a System.Text.Encoding chosen by name and keeps a fixed list of selectable encoding names
 * whose positions act as indexes. The constructor resolves the name and falls back to IBM437 when
 * the lookup throws. CodePage, Encoding and ToString expose the resolved encoding, and
 * GetEncodingIndex maps a name to its slot in EncodingNames.
 */
namespace Daldevel.RemoteDesktopManager.Business.Helpers
{
    using System;
    using System.Text;
    
    /// <summary>
    /// Not suppose to exist, but for historic reasons, we continue
    /// to manipulate encoding by their positions in the array
    /// </summary>
    public class EncodingElementHelper
    {
        public const string DefaultEncoding = "IBM437";

        /// <summary>
        /// Order matters because GetEncodingIndex returns positions in this array, so inserting or
        /// reordering entries shifts every later index; IBM437 sits at 17 and UTF-8 at 18.
        /// </summary>
        public static readonly string[] EncodingNames = new[]
        {
            "iso-8859-1",
            "iso-8859-2",
            "iso-8859-4",
            "iso-8859-5",
            "iso-8859-7",
            "iso-8859-9",
            "iso-8859-13",
            "iso-8859-15",
            "windows-1250",
            "windows-1251",
            "windows-1252",
            "windows-1253",
            "windows-1254",
            "windows-1255",
            "windows-1256",
            "windows-1257",
            "windows-1258",
            DefaultEncoding,
	        "UTF-8",
        };

        private readonly Encoding encoding;

        public EncodingElementHelper(string encodingName)
        {
            try
            {
                this.encoding = Encoding.GetEncoding(encodingName);
            }
            catch (Exception)
            {
	            this.encoding = Encoding.GetEncoding(DefaultEncoding);
            }
        }

        public int CodePage => this.encoding.CodePage;

        public Encoding Encoding => this.encoding;

        public static int GetEncodingIndex(string encodingName)
        {
            for (var i = 0; i < EncodingNames.Length; i++)
            {
                // Exact, case-sensitive match: "utf-8" returns -1 while "UTF-8" returns 18.
                if (EncodingNames[i] == encodingName)
                    return i;
            }
            return -1;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.encoding.HeaderName, this.encoding.EncodingName);
        }
    }
}
