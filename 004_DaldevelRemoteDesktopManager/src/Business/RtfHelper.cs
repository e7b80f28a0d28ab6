/*
 * Turns a string that may hold RTF into plain text. ToText first has ParseRtf build a group
 * structure from the input. If parsing throws RtfStructureException, the input is treated as
 * already plain and returned unchanged. Otherwise ConvertToText walks the structure with a text
 * converter. Other parse failures are logged and end in an empty string, while a failure during
 * conversion is logged and yields null.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Itenso.Rtf;
using Itenso.Rtf.Converter.Text;
using Itenso.Rtf.Interpreter;
using Itenso.Rtf.Parser;
using Itenso.Rtf.Support;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class RtfHelper
    {
        public static string ToText(string rtf)
        {
            // Null or empty input returns an empty string without any parsing.
            if (string.IsNullOrEmpty(rtf))
            {
                return string.Empty;
            }

            bool isPlainText;
            IRtfGroup rtfGroup = ParseRtf(rtf, out isPlainText);

            // The flag is set only when the parser threw RtfStructureException, so such input is
            // returned exactly as given.
            if (isPlainText)
            {
                return rtf;
            }

            return ConvertToText(rtfGroup);

        }

        private static string ConvertToText(IRtfGroup rtfStructure)
        {
            if (rtfStructure == null)
            {
                return string.Empty;
            }

            try
            {
                // Convert with plain text converter
                RtfTextConverter converter = new RtfTextConverter(new RtfTextConvertSettings
                {
                    IsShowHiddenText = false
                });

                // The converter is the only listener supplied, and its PlainText holds the result
                // once Interpret returns.
                RtfInterpreterTool.Interpret(rtfStructure, new IRtfInterpreterListener[] { null, converter, null });
                return converter.PlainText;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        private static IRtfGroup ParseRtf(string rtf, out bool isPlainText)
        {
            isPlainText = false;

            IRtfGroup rtfGroup;

            try
            {
                // Parse the original document:

                RtfParserListenerStructureBuilder structureBuilder = new RtfParserListenerStructureBuilder();
                RtfParser rtfParser = new RtfParser(structureBuilder);

                // Text after the root group's closing brace is skipped rather than parsed.
                rtfParser.IgnoreContentAfterRootGroup = true;

                if (!string.IsNullOrEmpty(rtf))
                {
                    RtfSource rtfSource = new RtfSource(rtf);
                    rtfParser.Parse(rtfSource);
                }
                
                rtfGroup = structureBuilder.StructureRoot;
            }
            catch (RtfStructureException)
            {
                // A structure exception is read as "this is not RTF", which tells ToText to hand
                // back the original string instead of converting it.
                isPlainText = true;
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure leaves the flag false and returns null, so ToText passes null
                // to ConvertToText and ends with an empty string.
                LogManager.LogDebug(ex);
                return null;
            }

            return rtfGroup;

        }
    }

}
