/*
 * Builds a side-by-side HTML comparison of two texts with DiffPlex. GenerateDiffHtml diffs the
 * texts and renders each side with RenderDiffPane. RenderDiffPane writes one table row per line
 * and calls RenderDiffLine to fill in the text. CSS class names come from DiffPlex change-type
 * names, such as "DeletedLine" or "InsertedCharacter", so the template's styles must use those
 * names.
 */
using DiffPlex;
using DiffPlex.DiffBuilder;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using HttpUtility = System.Web.HttpUtility;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class DiffPlexHelper
    {
        public static string GenerateDiffHtml(string title1, string string1, string title2, string string2, string templateHtml)
        {
            var differ = new Differ();
            var builder = new SideBySideDiffBuilder(differ);
            // A null input is diffed as an empty string.
            var diff = builder.BuildDiffModel(string1 ?? string.Empty, string2 ?? string.Empty);

            var diffPane1 = RenderDiffPane(diff.OldText.Lines);
            var diffPane2 = RenderDiffPane(diff.NewText.Lines);

            // The template receives title1 as {0}, the old pane as {1}, title2 as {2} and the new
            // pane as {3}. Because string.Format is used, any literal braces in the template (for
            // example in CSS) must be doubled.
            var html = string.Format(templateHtml, title1, diffPane1, title2, diffPane2);

            return html;
        }

        private static void RenderDiffLine(StringBuilder sb, DiffPlex.DiffBuilder.Model.DiffPiece diffPiece)
        {
            if (sb == null) return;

            // A line with null or empty text adds nothing inside the span, but its row is still
            // written.
            if (!string.IsNullOrEmpty(diffPiece.Text))
            {
                if (diffPiece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Deleted ||
                    diffPiece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Inserted ||
                    diffPiece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Unchanged)
                {
                    // Encoding runs before the replacements so the added &nbsp; entities are not
                    // escaped again. For example, "a\tb" becomes "a" plus four &nbsp; plus "b",
                    // which keeps the indentation visible in HTML.
                    sb.AppendLine(HttpUtility.HtmlEncode(diffPiece.Text).Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;").Replace(" ", "&nbsp;"));
                }
                else if (diffPiece.Type == DiffPlex.DiffBuilder.Model.ChangeType.Modified)
                {
                    // Modified lines are written sub-piece by sub-piece, each in its own span with
                    // a "{Type}Character" class, so changed parts can be highlighted. Imaginary
                    // sub-pieces are skipped.
                    foreach (var sub in diffPiece.SubPieces)
                    {
                        if (sub.Type != DiffPlex.DiffBuilder.Model.ChangeType.Imaginary)
                        {
                            sb.AppendFormat(@"<span class=""{0}Character"">", sub.Type);
                            sb.AppendLine();
                            sb.Append(HttpUtility.HtmlEncode(sub.Text).Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;").Replace(" ", "&nbsp;"));
                            sb.AppendLine();
                            sb.Append("</span>");
                            sb.AppendLine();
                        }
                    }
                }
            }
        }

        private static string RenderDiffPane(List<DiffPlex.DiffBuilder.Model.DiffPiece> lines)
        {
            var sb = new StringBuilder();
            sb.AppendLine(@"<div class=""diffPane"">");
            sb.AppendLine(@"    <table cellpadding=""0"" cellspacing=""0"" class=""diffTable"">");
            lines.ForEach(l =>
            {
                sb.AppendLine(@"        <tr>");
                // A line with no position gets &nbsp; so the line-number cell still renders.
                sb.AppendFormat(@"            <td class=""lineNumber"">{0}</td>", l.Position.HasValue ? l.Position.ToString() : "&nbsp;");
                sb.AppendLine();
                sb.AppendFormat(@"            <td class=""line {0}Line"">", l.Type);
                sb.AppendLine();
                sb.AppendLine(@"                <span class=""lineText"">");
                RenderDiffLine(sb, l);
                sb.AppendLine(@"                </span>");
                sb.AppendLine(@"            </td>");
                sb.AppendLine(@"        </tr>");
            });
            sb.AppendLine(@"    </table>");
            sb.AppendLine(@"</div>");
            return sb.ToString();
        }
    }
}
