/*
 * Collects lines, each prefixed with one tab per current indent level, and joins them into one
 * string.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.Rpc.Utils
{
	class LineWriter
	{
		private readonly List<string> lines = new List<string>();
		private int indentation;

		public void PushIndent()
		{
			indentation++;
		}

		public void PopIndent()
		{
			indentation--;

			// Extra pops stop at zero.
			if (indentation < 0)
				indentation = 0;
		}

		public void WriteLine(string line)
		{
			// The indent is applied when the line is written, so later pushes and pops don't
			// change earlier lines.
			lines.Add(new string('\t', indentation) + line);
		}

		public void WriteLines(params string[] lines)
		{
			foreach (string l in lines)
				WriteLine(l);
		}

		public string Build()
		{
			// No trailing newline is added.
			return string.Join(Environment.NewLine, lines);
		}
	}
}
