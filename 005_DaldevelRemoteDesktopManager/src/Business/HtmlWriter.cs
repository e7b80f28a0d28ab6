/*
 * Writes indented text, meant for HTML, to a stream. PushTag builds an opening tag from a name,
 * optional attributes and an optional class, writes it and raises the indent one level. Disposing
 * the returned object lowers the level and writes the closing tag, so nesting follows using
 * blocks. Write and WriteLine prefix the current indent, while the parameterless WriteLine only
 * ends the line.
 */
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlWriter : IDisposable
    {
        private readonly char indentChar;

        private readonly int indentCharCount;

        private int currentIndent;

        private StreamWriter writer;

        public HtmlWriter(Stream stream, char indentChar = ' ', int indentCharCount = 4)
        {
            writer = new StreamWriter(stream);
            // Each write reaches the stream at once, so no explicit flush is needed before reading
            // the output.
            writer.AutoFlush = true;
            this.indentChar = indentChar;
            this.indentCharCount = indentCharCount;
        }

        public void Dispose()
        {
            // Closing the StreamWriter also closes the stream passed to the constructor.
            writer.Close();
            writer = null;
        }

        public IDisposable PushIndent(string start, string end)
        {
            WriteLine(start);
            currentIndent++;
            // The caller must dispose the returned context, normally with using. Otherwise the
            // indent stays raised and the end line is never written.
            return new IndentContext(this, end);
        }

        public IDisposable PushTag(string tag, string attributes = null, string @class = null)
        {
            if (attributes == null)
            {
                attributes = string.Empty;
            }

            if (@class != null)
            {
                // Example: PushTag("div", "id=\"a\"", "row") writes <div id="a" class="row"> and,
                // on dispose, </div>.
                attributes = string.Join(" ", attributes, "class=\"" + @class + '"');
            }

            if (!string.IsNullOrEmpty(attributes))
            {
                attributes = " " + attributes;
            }
            return PushIndent($"<{tag}{attributes}>", $"</{tag}>");
        }

        public void Write(string text)
        {
            // Indentation is written on every Write call, so several Write calls on one line each
            // get their own indent prefix.
            WriteIndentation();
            writer.Write(text);
        }

        public void WriteLine()
        {
            // A blank line gets no indentation.
            writer.WriteLine();
        }


        public void WriteLine(string line)
        {
            WriteIndentation();
            writer.WriteLine(line);
        }

        public void WriteLines(params string[] lines)
        {
            WriteLines((IEnumerable<string>)lines);
        }

        public void WriteLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                WriteLine(line);
            }
        }

        private void PopIndent()
        {
            // The level never drops below zero, so an extra pop cannot make the indent negative.
            currentIndent = Math.Max(--currentIndent, 0);
        }

        private void WriteIndentation()
        {
            // Example: at level 2 with the default four spaces, eight spaces are written.
            writer.Write(new string(indentChar, currentIndent * indentCharCount));
        }


        /// <summary>
        /// Returned by PushIndent. Its Dispose closes exactly one indent level.
        /// </summary>
        private class IndentContext : IDisposable
        {
            private readonly string endLine;

            private HtmlWriter writer;

            public IndentContext(HtmlWriter writer, string endLine)
            {
                this.writer = writer;
                this.endLine = endLine;
            }

            public void Dispose()
            {
                // The indent is lowered before the end line is written, so the closing tag lines
                // up with its opening tag.
                writer?.PopIndent();
                writer?.WriteLine(endLine);
                // Clearing the reference makes a second Dispose do nothing.
                writer = null;
            }
        }
    }
}
