/*
 * Extracts one member of a xar archive by running the external xar tool twice. The first run, with
 * -t, learns the path the member will have on disk; the second, with -x, extracts it inside a new
 * GUID-named folder under the system temp path. Once the archive exists, that folder is created
 * and returned through the out parameter, even when the method then returns null.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class XarHelper
    {
        public static string ExtractFileFromXarFile(string xarFilename, string internalFilename, out string tempDirectory)
        {
            if (!File.Exists(xarFilename))
            {
                tempDirectory = null;
                return null;
            }

            string tempPath = Path.GetTempPath();
            string folderName = Guid.NewGuid().ToString();
            tempDirectory = Path.Combine(tempPath, folderName);

            Directory.CreateDirectory(tempDirectory);

            // xar -tf prints matching entry paths, and only the first line is read. A null or
            // empty result means nothing matched, so no extraction runs.
            string outputFile = GetXarOutputFile(xarFilename, internalFilename);
            if (string.IsNullOrEmpty(outputFile))
            {
                return null;
            }

            Process xarProcess = Process.Start(new ProcessStartInfo()
            {
                FileName = "xar",
                Arguments = $"-xf {QuoteArgument(xarFilename)} {QuoteArgument(internalFilename)}",
                UseShellExecute = false,
                WorkingDirectory = tempDirectory
            });

            // Success is judged afterwards only by whether the listed path now exists under the
            // temp folder, not by the exit code.
            xarProcess.WaitForExit();

            string extractedFile = Path.Combine(tempDirectory, outputFile);

            if (!File.Exists(extractedFile))
            {
                return null;
            }

            return extractedFile;
        }

        private static string GetXarOutputFile(string xarFilename, string internalFilename)
        {
            Process xarProcess = Process.Start(new ProcessStartInfo()
            {
                FileName = "xar",
                Arguments = $"-tf {QuoteArgument(xarFilename)} {QuoteArgument(internalFilename)}",
                UseShellExecute = false,
                RedirectStandardOutput = true
            });

            xarProcess.WaitForExit();

            return xarProcess.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Wraps the value in double quotes and backslash-escapes embedded quotes; null becomes an
        /// empty quoted argument. Example: a"b becomes "a\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
