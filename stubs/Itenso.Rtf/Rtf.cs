// Stand-in for the Itenso RTF library (Itenso.Rtf.*, not served by NuGet): the parser that builds
// an RTF group tree, and the interpreter with its plain text converter, as RtfHelper calls them.
// Destination groups (font and color tables, pictures, field instructions, "\*" groups) give no
// text; \par, \line, \tab, \'hh, \uN and the hidden text switch \v are honoured.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Itenso.Rtf
{
    public class RtfException : Exception
    {
        public RtfException(string message) : base(message)
        {
        }
    }

    public class RtfStructureException : RtfException
    {
        public RtfStructureException(string message) : base(message)
        {
        }
    }

    public interface IRtfSource
    {
        string Text { get; }
    }

    public interface IRtfElement
    {
    }

    public interface IRtfTag : IRtfElement
    {
        string Name { get; }

        bool HasValue { get; }

        int ValueAsNumber { get; }
    }

    public interface IRtfText : IRtfElement
    {
        string Text { get; }
    }

    public interface IRtfGroup : IRtfElement
    {
        IList<IRtfElement> Contents { get; }
    }

    public interface IRtfParserListener
    {
        void GroupBegin();

        void TagFound(IRtfTag tag);

        void TextFound(IRtfText text);

        void GroupEnd();
    }

    public interface IRtfInterpreterListener
    {
        void BeginDocument();

        void InsertText(string text, bool hidden);

        void EndDocument();
    }
}

namespace Itenso.Rtf.Support
{
    public class RtfSource : IRtfSource
    {
        public RtfSource(string rtf)
        {
            Text = rtf;
        }

        public string Text { get; }
    }
}

namespace Itenso.Rtf.Parser
{
    internal class RtfTag : IRtfTag
    {
        public RtfTag(string name, int? value)
        {
            Name = name;
            HasValue = value.HasValue;
            ValueAsNumber = value ?? -1;
        }

        public string Name { get; }

        public bool HasValue { get; }

        public int ValueAsNumber { get; }
    }

    internal class RtfText : IRtfText
    {
        public RtfText(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    internal class RtfGroup : IRtfGroup
    {
        public IList<IRtfElement> Contents { get; } = new List<IRtfElement>();
    }

    public class RtfParserListenerStructureBuilder : IRtfParserListener
    {
        private readonly Stack<RtfGroup> open = new Stack<RtfGroup>();

        public IRtfGroup StructureRoot { get; private set; }

        public void GroupBegin()
        {
            var group = new RtfGroup();
            if (open.Count > 0)
            {
                open.Peek().Contents.Add(group);
            }
            else
            {
                StructureRoot = group;
            }
            open.Push(group);
        }

        public void TagFound(IRtfTag tag)
        {
            open.Peek().Contents.Add(tag);
        }

        public void TextFound(IRtfText text)
        {
            open.Peek().Contents.Add(text);
        }

        public void GroupEnd()
        {
            open.Pop();
        }
    }

    public class RtfParser
    {
        private readonly IRtfParserListener[] listeners;

        public RtfParser(params IRtfParserListener[] listeners)
        {
            this.listeners = listeners;
        }

        public bool IgnoreContentAfterRootGroup { get; set; }

        public void Parse(IRtfSource rtfSource)
        {
            var rtf = rtfSource.Text.TrimStart();
            if (!rtf.StartsWith("{"))
            {
                throw new RtfStructureException("RTF must start with a group");
            }

            var text = new StringBuilder();
            int depth = 0, i = 0;
            for (; i < rtf.Length; i++)
            {
                var c = rtf[i];
                if (depth == 0 && i > 0)
                {
                    if (IgnoreContentAfterRootGroup || char.IsWhiteSpace(c) || c == '\0')
                    {
                        break;
                    }
                    throw new RtfStructureException("Content after the root group");
                }
                if (c == '{' || c == '}' || c == '\\')
                {
                    Flush(text);
                }
                if (c == '{')
                {
                    depth++;
                    Each(l => l.GroupBegin());
                }
                else if (c == '}')
                {
                    depth--;
                    Each(l => l.GroupEnd());
                }
                else if (c == '\\')
                {
                    i = ReadControl(rtf, i + 1, text) - 1;
                }
                else if (c != '\r' && c != '\n')
                {
                    text.Append(c);
                }
            }
            if (depth != 0)
            {
                throw new RtfStructureException("Unbalanced groups");
            }
        }

        /// <summary>
        /// Reads a control word or symbol after its backslash; returns the index after it.
        /// </summary>
        private int ReadControl(string rtf, int i, StringBuilder text)
        {
            if (i >= rtf.Length)
            {
                throw new RtfStructureException("Unexpected end after backslash");
            }
            var c = rtf[i];
            if (!char.IsLetter(c))
            {
                if (c == '\'' && i + 2 < rtf.Length)
                {
                    Tag("'", Convert.ToInt32(rtf.Substring(i + 1, 2), 16));
                    return i + 3;
                }
                if (c == '\\' || c == '{' || c == '}')
                {
                    text.Append(c);
                }
                else if (c == '\r' || c == '\n')
                {
                    Tag("par", null);
                }
                else
                {
                    Tag(c.ToString(), null);
                }
                return i + 1;
            }

            int start = i;
            while (i < rtf.Length && char.IsLetter(rtf[i]))
            {
                i++;
            }
            var name = rtf.Substring(start, i - start);
            int numberStart = i;
            if (i < rtf.Length && rtf[i] == '-')
            {
                i++;
            }
            while (i < rtf.Length && char.IsDigit(rtf[i]))
            {
                i++;
            }
            int? value = i > numberStart && rtf[i - 1] != '-' ? int.Parse(rtf.Substring(numberStart, i - numberStart)) : null;
            Tag(name, value);
            return i < rtf.Length && rtf[i] == ' ' ? i + 1 : i;
        }

        private void Tag(string name, int? value)
        {
            var tag = new RtfTag(name, value);
            Each(l => l.TagFound(tag));
        }

        private void Flush(StringBuilder text)
        {
            if (text.Length > 0)
            {
                var found = new RtfText(text.ToString());
                Each(l => l.TextFound(found));
                text.Clear();
            }
        }

        private void Each(Action<IRtfParserListener> action)
        {
            foreach (var listener in listeners)
            {
                action(listener);
            }
        }
    }
}

namespace Itenso.Rtf.Interpreter
{
    public static class RtfInterpreterTool
    {
        private static readonly HashSet<string> Destinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "headerl", "headerr",
            "footerl", "footerr", "fldinst", "listtable", "listoverridetable", "rsidtbl", "generator",
            "themedata", "colorschememapping", "datastore", "latentstyles", "xmlnstbl", "object", "filetbl"
        };

        public static void Interpret(IRtfGroup rtfDocument, params IRtfInterpreterListener[] listeners)
        {
            var active = listeners.Where(l => l != null).ToArray();
            foreach (var listener in active)
            {
                listener.BeginDocument();
            }
            var encoding = Encoding.GetEncoding(1252);
            Walk(rtfDocument, false, 1, ref encoding, active);
            foreach (var listener in active)
            {
                listener.EndDocument();
            }
        }

        private static void Walk(IRtfGroup group, bool hidden, int unicodeSkip, ref Encoding encoding, IRtfInterpreterListener[] listeners)
        {
            var first = group.Contents.FirstOrDefault() as IRtfTag;
            if (first != null && (first.Name == "*" || Destinations.Contains(first.Name)))
            {
                return;
            }

            int skip = 0;
            foreach (var element in group.Contents)
            {
                string text = null;
                if (element is IRtfGroup child)
                {
                    Walk(child, hidden, unicodeSkip, ref encoding, listeners);
                }
                else if (element is IRtfText rtfText)
                {
                    text = rtfText.Text;
                    if (skip > 0)
                    {
                        var skipped = Math.Min(skip, text.Length);
                        text = text.Substring(skipped);
                        skip -= skipped;
                    }
                }
                else if (element is IRtfTag tag)
                {
                    if (skip > 0 && tag.Name == "'")
                    {
                        skip--;
                        continue;
                    }
                    switch (tag.Name)
                    {
                        case "ansicpg":
                            encoding = Encoding.GetEncoding(tag.ValueAsNumber);
                            break;
                        case "v":
                            hidden = !tag.HasValue || tag.ValueAsNumber != 0;
                            break;
                        case "uc":
                            unicodeSkip = tag.ValueAsNumber;
                            break;
                        case "u":
                            text = ((char)(tag.ValueAsNumber < 0 ? tag.ValueAsNumber + 65536 : tag.ValueAsNumber)).ToString();
                            skip = unicodeSkip;
                            break;
                        case "'":
                            text = encoding.GetString(new[] { (byte)tag.ValueAsNumber });
                            break;
                        case "par":
                        case "line":
                            text = Environment.NewLine;
                            break;
                        case "tab":
                            text = "\t";
                            break;
                        case "~":
                            text = "\u00a0";
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(text))
                {
                    foreach (var listener in listeners)
                    {
                        listener.InsertText(text, hidden);
                    }
                }
            }
        }
    }
}

namespace Itenso.Rtf.Converter.Text
{
    public class RtfTextConvertSettings
    {
        public bool IsShowHiddenText { get; set; }
    }

    public class RtfTextConverter : IRtfInterpreterListener
    {
        private readonly RtfTextConvertSettings settings;
        private readonly StringBuilder text = new StringBuilder();

        public RtfTextConverter(RtfTextConvertSettings settings)
        {
            this.settings = settings;
        }

        public string PlainText => text.ToString();

        public void BeginDocument()
        {
            text.Clear();
        }

        public void InsertText(string value, bool hidden)
        {
            if (!hidden || settings.IsShowHiddenText)
            {
                text.Append(value);
            }
        }

        public void EndDocument()
        {
        }
    }
}
