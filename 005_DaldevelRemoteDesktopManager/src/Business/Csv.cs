/*
 * Reads and writes delimited text in memory. Loading goes from a file or a string to a
 * StreamReader and then to LoadFromStream. LoadFromStream reads one logical record at a time with
 * ReadLine, which joins physical lines until the quotes balance, and splits each record with
 * SplitLine. When hasHeader is set, the first record becomes Header and each later record becomes
 * a CsvRow. ToString and WriteToFile always write commas and double-quote quoting, whatever
 * separator or escape character was used to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class Csv
    {
        const char DEFAULT_ESCAPE_CHARACTER = '"';
        const char DEFAULT_SEPARATOR = ',';

        public bool HasHeader { get; private set; }

        public string[] Header { get; private set; }

        /// <summary>
        /// Returns a new array on each read, so rows can't be added or removed through it; use
        /// AddRow instead.
        /// </summary>
        public CsvRow[] Rows => rows.ToArray();

        readonly List<CsvRow> rows = new List<CsvRow>();

        public static Csv LoadFromFile(string fileName, bool hasHeader)
        {
            return LoadFromFile(fileName, hasHeader, DEFAULT_SEPARATOR, DEFAULT_ESCAPE_CHARACTER);
        }

        /// <summary>
        /// Returns null instead of throwing when the file does not exist. FileUtils detects the
        /// encoding from the file before reading starts.
        /// </summary>
        public static Csv LoadFromFile(string fileName, bool hasHeader, char separator, char escapeCharacter)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            Encoding encoding = FileUtils.GetFileEncoding(fileName);

            using (var reader = new StreamReader(fileName, encoding))
            {
                return LoadFromStream(reader, hasHeader, separator, escapeCharacter);
            }
        }

        /// <summary>
        /// The body always runs at least once, so an empty stream still gives one record. ReadLine
        /// returns an empty string there, and SplitLine turns it into a single empty field, stored
        /// as the header or as one row. The loop stops once the reader reaches the end of the
        /// stream.
        /// </summary>
        public static Csv LoadFromStream(StreamReader reader, bool hasHeader, char separator, char escapeCharacter)
        {
            var csv = new Csv();
            csv.HasHeader = hasHeader;

            bool firstRow = hasHeader;

            string line;
            do
            {
                line = ReadLine(reader, escapeCharacter);
                var csvLine = SplitLine(line, separator, escapeCharacter);

                if (firstRow)
                {
                    csv.Header = csvLine;
                    firstRow = false;
                }
                else
                {
                    csv.AddRow(csvLine);
                }
            } while (line != null && !reader.EndOfStream);

            return csv;
        }

        public static Csv LoadFromString(string data, bool hasHeader)
        {
            return LoadFromString(data, hasHeader, DEFAULT_SEPARATOR, DEFAULT_ESCAPE_CHARACTER);
        }

        /// <summary>
        /// The text is encoded as UTF-8, so characters outside ASCII are kept as they were.
        /// </summary>
        public static Csv LoadFromString(string data, bool hasHeader, char separator, char escapeCharacter)
        {
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
			using (var reader = new StreamReader(stream))
			{
                return LoadFromStream(reader, hasHeader, separator, escapeCharacter);
            }
        }

        /// <summary>
        /// Quotes the value when quoteAll is set or when it holds a double quote, comma, CR or LF,
        /// and doubles any inner quotes: say "hi" becomes "say ""hi""". A null item becomes an
        /// empty field.
        /// </summary>
        public static string WriteCsvItem(string item, bool quoteAll = false)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var csvValue = item;

            if (quoteAll || csvValue.IndexOfAny("\",\n\r".ToCharArray()) > -1)
            {
                csvValue = "\"" + csvValue.Replace("\"", "\"\"") + "\""; 
            }

            return csvValue;
        }

        public static string WriteCsvItems(IEnumerable<string> items)
        {
            if (items == null)
            {
                return string.Empty;
            }

            var itemsOut = new List<string>();

            foreach (var item in items)
            {
                itemsOut.Add(WriteCsvItem(item, false));
            }

            return StringUtils.Concat(itemsOut.ToArray(), ",");
        }

        public void AddRow(string[] values)
        {
            AddRow(new CsvRow(values));
        }

        public void AddRow(CsvRow csvRow)
        {
            if (csvRow == null)
                return;

            rows.Add(csvRow);
        }

        /// <summary>
        /// HasHeader follows the value, so a null or empty array turns header output off in
        /// ToString.
        /// </summary>
        public void SetHeader(string[] value)
        {
            HasHeader = value != null && value.Length > 0;
            Header = value;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            if (HasHeader)
            {
                sb.AppendLine(WriteCsvItems(Header));
            }

            rows.ForEach(r => sb.AppendLine(WriteCsvItems(r.Values)));

            return sb.ToString();
        }

        public void WriteToFile(string fileName)
        {
            FileService.WriteAllText(fileName, ToString());
        }

        /// <summary>
        /// Counts the quotes that open or close a field. With the default escape character, every
        /// double quote counts. With another escape character, a quote right after one escape is
        /// skipped, but a quote after two escapes counts, because that pair is an escaped escape.
        /// With a backslash, \" is skipped and \\" counts.
        /// </summary>
        static int CountQuote(IEnumerable<char> line, char escapeCharacter)
        {
            int quoteCount = 0;

            if (escapeCharacter == DEFAULT_ESCAPE_CHARACTER)
            {
                foreach (var character in line)
                {
                    if (character == '"')
                        quoteCount++;
                }
            }
            else
            {
                var lineCharacters = line.ToArray();

                for (int i = 0; i < lineCharacters.Length; i++)
                {
                    if (lineCharacters[i] == DEFAULT_ESCAPE_CHARACTER)
                    {
                        if (i > 0 && lineCharacters[i - 1] == escapeCharacter)
                        {
                            if (i > 1 && lineCharacters[i - 2] == escapeCharacter)
                            {
                                quoteCount++;
                            }
                        }
                        else
                        {
                            quoteCount++;
                        }
                    }
                }
            }

            return quoteCount;
        }

        /// <summary>
        /// Concatenates physical lines until the quote count is even or the stream ends, with
        /// nothing inserted between the pieces. For example, a,"b followed by c",d becomes a,"bc",d
        /// with two quotes, so the line break inside the field is lost.
        /// </summary>
        static string ReadLine(StreamReader reader, char escapeCharacter)
        {
            int count;
            string line = null;
            do
            {
                //Will automatically remove \n and \r
                line += reader.ReadLine();

                count = CountQuote(line, escapeCharacter);
            } while (count != 0 && (count % 2 != 0 && !reader.EndOfStream));

            return line;
        }

        /// <summary>
        /// Returns null for null or empty input. With a custom escape character, doubled escapes
        /// are collapsed first, and then escape-plus-quote becomes a plain quote.
        /// </summary>
        static string RemoveEscape(string stringNoQuotes, char escapeCharacter)
        {
            if (string.IsNullOrEmpty(stringNoQuotes))
                return null;

            if (escapeCharacter == DEFAULT_ESCAPE_CHARACTER)
            {
                return stringNoQuotes.Replace("\"\"", "\"");
            }
            return stringNoQuotes.Replace($"{escapeCharacter}{escapeCharacter}", escapeCharacter.ToString()).Replace($"{escapeCharacter}\"", "\"");
        }

        /// <summary>
        /// A line with no double quote takes a fast path: a plain split on the separator with each
        /// field trimmed. No quote or escape handling is applied there.
        /// </summary>
        static string[] SplitLine(string line, char separator, char escapeCharacter)
        {
            //Improve speed
            if (line.IndexOf("\"") == -1)
                return line.Split(separator).Select(s => s.Trim()).ToArray();

            //Handle quote
            var ret = new List<string>();
            // quoteCount only moves between 0 and 1, and a separator splits fields only at 0. For
            // "a""b",c the quotes toggle it to 1, 0, 1, 0, so the doubled quote keeps the field
            // open and the comma after it still splits.
            int quoteCount = 0;
            string newValue = string.Empty;
            var characters = line.ToCharArray();

            for (int i = 0; i < characters.Length; i++)
            {
                if (characters[i] == DEFAULT_ESCAPE_CHARACTER)
                {
                    if (escapeCharacter == DEFAULT_ESCAPE_CHARACTER)
                    {
                        quoteCount += (quoteCount == 0 ? 1 : -1);
                    }
                    else if (i > 0 && characters[i - 1] == escapeCharacter)
                    {
                        if (i > 1 && characters[i - 2] == escapeCharacter)
                        {
                            quoteCount += (quoteCount == 0 ? 1 : -1);
                        }
                    }
                    else
                    {
                        quoteCount += (quoteCount == 0 ? 1 : -1);
                    }
                }

                // A field ended by a separator is trimmed, passed through StringUtils.RemoveQuotes
                // and then RemoveEscape, so an empty field is stored as null.
                if (quoteCount == 0 && characters[i] == separator)
                {
                    var trimmedValue = StringUtils.RemoveQuotes(newValue.Trim());

                    trimmedValue = RemoveEscape(trimmedValue, escapeCharacter);
                    ret.Add(trimmedValue);

                    newValue = string.Empty;
                }
                else
                {
                    newValue += characters[i];
                }
            }

            // The last field has its quotes removed and RemoveEscape applied to it, like the fields
            // before it.
            var lastValue = StringUtils.RemoveQuotes(newValue.Trim());
            // Because of the ?? fallback, an empty last field keeps the text that RemoveQuotes
            // returned instead of becoming null like earlier empty fields.
            ret.Add(RemoveEscape(lastValue, escapeCharacter) ?? lastValue);

            return ret.ToArray();
        }
    }
}
