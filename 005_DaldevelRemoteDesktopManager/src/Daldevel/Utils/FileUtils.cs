using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// File and folder helpers that accept null and empty paths without throwing.
    /// </summary>
    public static class FileUtils
    {
        private static readonly string[] sizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Removes from both ends white space and the characters no path may hold (quotes, &lt;,
        /// &gt;, | and NUL): a quoted path such as "C:\Tools" gives C:\Tools.
        /// </summary>
        public static string TrimIllegalPathChars(this string path)
        {
            return path?.Trim().Trim('"', '<', '>', '|', '\0').Trim();
        }

        /// <summary>
        /// Path.Combine that skips null or empty parts; a part that starts with a separator is
        /// appended rather than taken as a new root.
        /// </summary>
        public static string Combine(params string[] paths)
        {
            var result = string.Empty;
            foreach (var path in paths ?? new string[0])
            {
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                result = result.Length == 0 ? path : Path.Combine(result, path.TrimStart('\\', '/'));
            }

            return result;
        }

        /// <summary>
        /// Copies a file, or a folder with everything in it, to the destination; false when the
        /// source is missing or the copy fails.
        /// </summary>
        public static bool CopyFiles(string source, string destination)
        {
            try
            {
                if (File.Exists(source))
                {
                    File.Copy(source, destination, true);
                    return true;
                }

                if (!Directory.Exists(source))
                {
                    return false;
                }

                Directory.CreateDirectory(destination);
                foreach (var file in Directory.GetFiles(source))
                {
                    File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
                }

                foreach (var directory in Directory.GetDirectories(source))
                {
                    if (!CopyFiles(directory, Path.Combine(destination, Path.GetFileName(directory))))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// False when the folder cannot be created.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a folder. With keepRoot only its content goes; ignoreErrors skips what cannot be
        /// deleted; deleteReadOnly clears the read-only flag first. Files with the excluded names
        /// or extensions, and the excluded folders, are kept.
        /// </summary>
        public static bool DeleteDirectory(string path, bool recursive = true, bool keepRoot = false, bool ignoreErrors = false, bool deleteReadOnly = false, string[] excludedFiles = null, string[] excludedExtensions = null, string[] excludedDirectories = null)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return true;
            }

            var keptFiles = new HashSet<string>((excludedFiles ?? new string[0]).Select(Path.GetFileName), StringComparer.OrdinalIgnoreCase);
            var keptExtensions = new HashSet<string>((excludedExtensions ?? new string[0]).Select(e => e.StartsWith(".") ? e : "." + e), StringComparer.OrdinalIgnoreCase);
            var keptDirectories = new HashSet<string>((excludedDirectories ?? new string[0]).Select(d => Path.GetFullPath(d).TrimEnd(Path.DirectorySeparatorChar)), StringComparer.Ordinal);
            var success = true;
            var keptSomething = false;

            foreach (var file in Directory.GetFiles(path))
            {
                if (keptFiles.Contains(Path.GetFileName(file)) || keptExtensions.Contains(Path.GetExtension(file)))
                {
                    keptSomething = true;
                    continue;
                }

                success &= Try(() =>
                {
                    if (deleteReadOnly)
                    {
                        SetFileReadOnly(file, false);
                    }

                    File.Delete(file);
                }, ignoreErrors);
            }

            if (recursive)
            {
                foreach (var directory in Directory.GetDirectories(path))
                {
                    if (keptDirectories.Contains(Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar)))
                    {
                        keptSomething = true;
                        continue;
                    }

                    success &= DeleteDirectory(directory, true, false, ignoreErrors, deleteReadOnly, excludedFiles, excludedExtensions, excludedDirectories);
                }
            }

            if (!keepRoot && !keptSomething && !Directory.EnumerateFileSystemEntries(path).Any())
            {
                success &= Try(() => Directory.Delete(path), ignoreErrors);
            }

            return success;
        }

        public static void EnsureDirectoryExists(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static bool FileIsReadOnly(string fileName)
        {
            return File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        /// <summary>
        /// True for a file that exists and is not empty.
        /// </summary>
        public static bool FileIsValid(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && File.Exists(fileName) && new FileInfo(fileName).Length > 0;
        }

        public static string GetDirectoryName(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetDirectoryName(path) ?? string.Empty;
        }

        /// <summary>
        /// A size in bytes as text with its unit, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string GetDisplayFileSize(long size)
        {
            double value = size;
            var unit = 0;
            while (Math.Abs(value) >= 1024 && unit < sizeUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return unit == 0 ? $"{size} {sizeUnits[0]}" : $"{value:0.#} {sizeUnits[unit]}";
        }

        public static string GetExtension(string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName);
        }

        /// <summary>
        /// The encoding its byte order mark names; UTF-8 when it has none.
        /// </summary>
        public static Encoding GetFileEncoding(string fileName)
        {
            using (var reader = new StreamReader(fileName, Encoding.UTF8, true))
            {
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }

        public static string GetFileName(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetFileName(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// 0 when the file does not exist.
        /// </summary>
        public static long GetFileSize(this string fileName)
        {
            return File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
        }

        /// <summary>
        /// The file version of an assembly or program; empty when it has none.
        /// </summary>
        public static string GetFileVersion(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }

            return FileVersionInfo.GetVersionInfo(fileName).FileVersion ?? string.Empty;
        }

        public static string GetFullPath(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetFullPath(path);
        }

        /// <summary>
        /// A path that can be used on this system: not empty and without invalid characters.
        /// </summary>
        public static bool IsFilePathValid(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            var fileName = Path.GetFileName(path);
            return !string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static byte[] ReadAllBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        public static string ReadAllText(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        public static string ReadAllText(string fileName, Encoding encoding)
        {
            return File.ReadAllText(fileName, encoding);
        }

        public static void SetFileReadOnly(string fileName, bool readOnly)
        {
            if (!File.Exists(fileName))
            {
                return;
            }

            var attributes = File.GetAttributes(fileName);
            File.SetAttributes(fileName, readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Splits a command line into the program and its arguments. A quoted program may hold
        /// spaces; an unquoted one ends at the first space. The arguments are left out when there
        /// are none.
        /// </summary>
        public static string[] SplitExecutableAndParams(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return new string[0];
            }

            commandLine = commandLine.Trim();
            int end;
            string executable;
            if (commandLine.StartsWith("\""))
            {
                end = commandLine.IndexOf('"', 1);
                if (end < 0)
                {
                    return new[] { commandLine.Trim('"') };
                }

                executable = commandLine.Substring(1, end - 1);
                end++;
            }
            else
            {
                end = commandLine.IndexOf(' ');
                if (end < 0)
                {
                    return new[] { commandLine };
                }

                executable = commandLine.Substring(0, end);
            }

            var parameters = commandLine.Substring(end).Trim();
            return parameters.Length == 0 ? new[] { executable } : new[] { executable, parameters };
        }

        /// <summary>
        /// A name usable as a file name: characters that are not allowed become '_' and
        /// surrounding spaces and dots go.
        /// </summary>
        public static string TrimFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var invalid = Path.GetInvalidFileNameChars();
            var builder = new StringBuilder(fileName.Length);
            foreach (var c in fileName)
            {
                builder.Append(Array.IndexOf(invalid, c) >= 0 || c == '\\' ? '_' : c);
            }

            return builder.ToString().Trim().Trim('.');
        }

        /// <summary>
        /// Removes the characters that are not allowed in file names.
        /// </summary>
        public static string TrimIllegalFileChars(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var invalid = Path.GetInvalidFileNameChars();
            return new string(fileName.Where(c => Array.IndexOf(invalid, c) < 0 && c != '\\').ToArray());
        }

        private static bool Try(Action action, bool ignoreErrors)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception) when (ignoreErrors)
            {
                return false;
            }
        }
    }
}
