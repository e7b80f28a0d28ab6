/*
 * Wraps SharpZipLib to create and read zip archives in memory or on disk. The string and file
 * writers reduce to CreateZipBytesFromBytes, which writes a single entry; CreateZipFileFromFolder
 * zips a whole folder with FastZip. The reading methods treat a ZipException as a password
 * problem, ask the user through PromptForPassword and try again, and a blank answer ends the
 * retry. GetFileInZipStream and UnzipFile stop reading an entry once it exceeds its declared size
 * rounded up to the 2048-byte buffer. UnzipFile resolves every output path through GetEntryPath.
 */
using System;
using System.IO;
using System.Text;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using ICSharpCode.SharpZipLib.Zip;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ZipHelper
    {
        /// <summary>
        /// Builds a one-entry archive named archiveName at the highest compression level and
        /// returns its bytes.
        /// </summary>
        public static byte[] CreateZipBytesFromBytes(string archiveName, byte[] data, string password = "")
        {
            using (var mStream = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream(mStream))
                {
                    zipStream.Password = password;
                    // Closing zipStream below then leaves mStream open, so its contents can still
                    // be read after Close; the outer using disposes it.
                    zipStream.IsStreamOwner = false;
                    zipStream.SetLevel(9); // 9 = highest compression

                    ZipEntry newEntry = new ZipEntry(archiveName)
                    {
                        Size = data.Length
                    };
                    zipStream.PutNextEntry(newEntry);
                    zipStream.Write(data, 0, data.Length);

                    zipStream.CloseEntry();
                    zipStream.Finish();
                    zipStream.Close();//Close stream before returning, or the file will be corrupted
                    return mStream.ToArray();                    
                }
            }
        }

        /// <summary>
        /// Reads the whole input file into memory, zips it as one entry named archiveName and
        /// overwrites outPath.
        /// </summary>
        public static void CreateZipFileFromFile(string inFilename, string outPath, string archiveName, string password)
        {
            byte[] zipBytes = ZipHelper.CreateZipBytesFromBytes(archiveName, File.ReadAllBytes(inFilename), password);
            File.WriteAllBytes(outPath, zipBytes);
        }

        /// <summary>
        /// Writes the archive into the folder's parent directory, with subfolders included. For
        /// folderPath C:\data\logs and fileZipName logs.zip the result is C:\data\logs.zip.
        /// Failures are logged and return false.
        /// </summary>
        public static bool CreateZipFileFromFolder(string folderPath, string fileZipName)
        {
            try
            {
                FastZip fz = new FastZip();
                fz.CreateZip(Path.Combine(Path.GetDirectoryName(folderPath) ?? string.Empty, fileZipName), folderPath, true, string.Empty);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The string is stored as UTF-8 in one entry named internalName.
        /// </summary>
        public static void CreateZipFileFromString(string outPathname, string internalName, string data, string password = "")
        {
            var zipBytes = ZipHelper.CreateZipBytesFromBytes(internalName, Encoding.UTF8.GetBytes(data), password);
            File.WriteAllBytes(outPathname, zipBytes);
        }
        /// <summary>
        /// Returns the entry's text, or null when the archive is missing, the entry is absent, no
        /// password is given or reading fails.
        /// </summary>
        public static string GetFileInZipFile(string zipFilename, string internalFilename)
        {
            if (!File.Exists(zipFilename))
                return null;

            // The whole archive is read into memory first.
            MemoryStream zipData = GetFileStream(zipFilename);
            if (zipData == null)
                return null;

            return GetFileInZipStream(zipData, internalFilename);
        }

        /// <summary>
        /// A null or empty stream, or a blank entry name, gives null before the archive is opened.
        /// </summary>
        public static string GetFileInZipStream(Stream dataStream, string archiveFilename)
        {
            if (dataStream == null || dataStream.Length <= 0 || string.IsNullOrWhiteSpace(archiveFilename))
            {
                return null;
            }

            var zipFile = new ZipFile(dataStream);

            var ze = zipFile.GetEntry(archiveFilename);
            // An entry name that is not in the archive ends with null.
            if (ze == null)
            {
                return null;
            }
            // The entry is located once; each pass of the loop below reads it again with the
            // latest password.
            var entryIndex = ze.ZipFileIndex;
            {
                while (true)
                {
                    try
                    {
                        var bufferSize = 2048;
                        uint nn;
                        var buffer = new byte[bufferSize];
                        // Limit on extracted bytes: the declared size rounded up to whole buffers.
                        // For a declared size of 5000 bytes, ceiling(5000 / 2048) = 3, so the
                        // limit is 6144 bytes. Reading past it throws an IOException, which the
                        // general catch logs before null is returned.
                        var maxFileSize = (long)Math.Ceiling(ze.Size / (float)bufferSize) * bufferSize;
                        using (var reader = new BinaryReader(zipFile.GetInputStream(entryIndex)))
                        using (var mem = new MemoryStream())
                        {
                            do
                            {
                                nn = (uint)reader.Read(buffer, 0, bufferSize);
                                mem.Write(buffer, 0, (int)nn);

                                if(mem.Length > maxFileSize)
                                {
                                    throw new IOException("Uncompressed file to big.");
                                }
                            } while (nn > 0);

                            // The entry bytes are decoded as UTF-8.
                            return Encoding.UTF8.GetString(mem.ToArray());
                        }
                    }
                    catch (ZipException ex)
                    {
                        LogManager.LogDebug(ex);
                        // The user is asked for a password and the read repeats with it; a blank
                        // answer leaves the loop and returns null.
                        var password = PromptForPassword();                            
                        zipFile.Password = password;
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            break;
                        }                           
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentError(ex);
                        break;
                    }
                }
            }
            return null;
        }
     
        #region UnzipFile helper for MacOS/Linux
        
        /// <summary>
        /// Extracts every entry of a .zip file into directory, creating subfolders, and by default
        /// deletes the archive afterwards. Returns false for empty arguments, a non-.zip extension
        /// or any read or write failure, and the archive is then kept. Cancelling the password
        /// prompt throws UserCancelConnectionException to the caller.
        /// </summary>
        public static bool UnzipFile(string zipFile, string directory, bool deleteZip = true)
        {
            if (String.IsNullOrEmpty(zipFile))
                return false;

            if (String.IsNullOrEmpty(directory))
                return false;

            // The target folder is created before the extension check, so it exists even when
            // false is returned for the extension.
            FileUtils.CreateDirectory(directory);

            if (!string.Equals(Path.GetExtension(zipFile), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Starts as null so the first attempt opens the archive without a password.
            string password = null;
            {
                while (true)
                {
                    try
                    {
                        ZipEntry theEntry;
                        using (var zipStream = File.OpenRead(zipFile))
                        using (var instream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(zipStream) { Password = password })
                        while ((theEntry = instream.GetNextEntry()) != null)
                        {
                            var dir = Path.GetDirectoryName(theEntry.Name);
                            // For an entry at the archive root GetDirectoryName gives an empty
                            // name, which GetEntryPath resolves to directory itself.
                            FileUtils.CreateDirectory(GetEntryPath(directory, StringUtils.NullToEmpty(dir)));

                            if (theEntry.IsDirectory == false)
                            {
                                int bufferSize = 2048; // size of chunks to read
                                int len;
                                byte[] buffer = new byte[bufferSize];

                                // Same rounding as in GetFileInZipStream; the check below applies
                                // it only when the entry's Size is not negative.
                                var maxFileSize = (long)Math.Ceiling(theEntry.Size / (float)bufferSize) * bufferSize;

                                // FileMode.Create overwrites an existing file of the same name.
                                using (var streamWriter = File.Open(GetEntryPath(directory, theEntry.Name), FileMode.Create, FileAccess.ReadWrite))
                                {
                                    do
                                    {
                                        len = instream.Read(buffer, 0, buffer.Length);
                                        streamWriter.Write(buffer, 0, len);
                                        buffer = new byte[bufferSize];

                                        if(theEntry.Size >= 0 && streamWriter.Length > maxFileSize)
                                        {
                                            throw new IOException("Uncompressed file to big.");
                                        }

                                    } while (len > 0);
                                }
                            }
                        }
                        // Reached after the last entry; leaves the retry loop.
                        break;
                    }
                    catch (ZipException ex)
                    {
                        LogManager.LogDebug(ex);
                        password = PromptForPassword();
                        // The next attempt reopens the archive with this password and restarts at
                        // the first entry.
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            throw new UserCancelConnectionException();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentError(ex);
                        return false;
                    }
                }
            }

            if (deleteZip)
                File.Delete(zipFile);

            return true;
        }     

        /// <summary>
        /// Resolves entryName under directory and throws IOException when the result lies outside
        /// it. The prefix carries a trailing separator, so C:\out does not accept C:\outer\a.txt.
        /// An entry of ..\a.txt under C:\out resolves to C:\a.txt and is rejected. An empty entry
        /// name resolves to directory itself, which the equality check allows.
        /// </summary>
        private static string GetEntryPath(string directory, string entryName)
        {
            var basePath = Path.GetFullPath(directory);
            var basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));

            if (!fullPath.StartsWith(basePrefix, StringComparison.Ordinal) && !string.Equals(fullPath, basePath, StringComparison.Ordinal))
            {
                throw new IOException("Zip entry is outside the target directory.");
            }

            return fullPath;
        }
            
        #endregion

        /// <summary>
        /// Copies the file into a new MemoryStream; returns null for an empty name or a missing
        /// file.
        /// </summary>
        private static MemoryStream GetFileStream(string filename)
        {
            if (String.IsNullOrEmpty(filename))
                return null;

            if (!File.Exists(filename))
                return null;

            byte[] buffer = FileUtils.ReadAllBytes(filename);
            MemoryStream stream = new MemoryStream();

            stream.Write(buffer, 0, buffer.Length);

            return stream;
        }

       
        /// <summary>
        /// Shows the login password dialog; callers treat a blank result as a cancel.
        /// </summary>
        private static string PromptForPassword()
        {
            string password = UIService.ShowLoginPassword();
            return password;
        }

        #region Xml UnzipFile helper for MacOs

        /// <summary>
        /// Returns the text of every file entry in archive order, or null on failure.
        /// </summary>
        public static string[] GetZipFilesContent(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return null;

            var files = new System.Collections.Generic.List<string>();
            try
            {
                string password = null;
                {
                    {
                        while (true)
                        {
                            try
                            {
                                ZipEntry entry;
                                // Each attempt starts over, so text from a failed pass is cleared.
                                files.Clear();
                                using(var zipStream = File.OpenRead(fileName))
                                using(var zipInputStream = new ZipInputStream(zipStream) { Password = password })
                                while ((entry = zipInputStream.GetNextEntry()) != null)
                                {
                                    // Directory entries and other non-file entries are skipped.
                                    if (!entry.IsFile)
                                        continue;

                                    byte[] buffer = new byte[2048];
                                    MemoryStream memStream = new MemoryStream();

                                    int read;
                                    while ((read = zipInputStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        memStream.Write(buffer, 0, read);
                                    }

                                    memStream.Seek(0, SeekOrigin.Begin);
                                    // StreamReader decodes with its default UTF-8, honouring a
                                    // byte order mark.
                                    using(var reader = new StreamReader(memStream))
                                    {
                                        files.Add(reader.ReadToEnd());
                                    }
                                }

                                break;
                            }
                            catch (ZipException ex)
                            {
                                LogManager.LogDebug(ex);
                                password = PromptForPassword();
                                if (string.IsNullOrWhiteSpace(password))
                                {
                                    // Thrown from inside the catch, this leaves the retry loop and
                                    // reaches the outer catch, which logs it, shows the invalid
                                    // format message and returns null.
                                    throw new UserCancelConnectionException();
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.LogSilentError(ex);
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                UIService.ShowErrorMessage(MsgResources.InvalidFileFormat);
                return null;
            }

            return files.ToArray();
        }

        #endregion
    }
}
