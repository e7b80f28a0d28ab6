/*
 * Adds, lists, exports and opens the attachments of a connection through the current data source's
 * attachment store. AddAttachment takes file names from the caller or from an open-files dialog.
 * It checks expiry and the size limit, fills one AttachmentItem per file from a prompt dialog or
 * from DocumentTypeService, and saves each one. CanView and CanAddEditDelete decide access from
 * security roles, and GetAttachments also drops items whose security group the user lacks. The
 * export methods fetch bytes with GetDocument and write them to disk, and View writes a copy and
 * opens it as a document connection.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class AttachmentManager 
    {
        /// <summary>
        /// Runs the attachment dialog in its prompting mode for the given file. Only an OK result
        /// returns true and hands back the item's Filename, which the dialog may have set; any
        /// other result gives an empty name. currentConnection is not read here.
        /// </summary>
        private static bool ShowAttachment(AttachmentItem attachmentItem, string file, Connection currentConnection, out string attachmentFileName)
        {
            if (UIService.ShowAttachment(attachmentItem, true, file) != DialogResult.OK)
            {
                attachmentFileName = String.Empty;
                return false;
            }
            
            attachmentFileName = attachmentItem.Filename;
            return true;
        }


        /// <summary>
        /// False when there is no data source at all; otherwise the answer comes from the current
        /// data source's attachment store.
        /// </summary>
        public static bool IsSupported {
            get
            {
                if (ConnectionManager.DataSource == null)
                {
                    return false;
                }

                return DataSourceManager.GetCurrentDataSource().Attachment.IsSupported;
            }
        }

        /// <summary>
        /// Returns the connection's ID once the save loop is reached, even if every prompt was
        /// cancelled and nothing was saved. It returns null when there is no connection, the
        /// subscription has expired, no files were given or chosen, or a file is over the size
        /// limit. Passing null for the file names opens a file dialog.
        /// </summary>
        public static Guid? AddAttachment(Connection currentConnection, string[] attachmentFileNames = null)
        {
            if (currentConnection == null)
            {
                return null;
            }

            // Expiry is checked before any dialog, so an expired source never asks the user for
            // files.
            if (ConnectionManager.DataSource.IsExpired)
            {
                UIService.ShowExpiredSubscriptionMessage();
                return null;
            }

            if (attachmentFileNames == null)
            {
                attachmentFileNames = AttachmentManager.OpenFiles();
            }

            if (attachmentFileNames == null || attachmentFileNames.Length == 0)
            {
                return null;
            }

            // The size check is all-or-nothing: one file larger than MaxFileSizeByte rejects the
            // whole batch before anything is saved. It runs only when the data source supports
            // settings.
            if (ConnectionManager.DataSource.IsDataSourceSettingsSupported)
            {
                var settings = ConnectionManager.DataSourceSettings;

                bool fileTooBig = false;
                foreach (var fileName in attachmentFileNames)
                {
                    if (FileUtils.GetFileSize(fileName) > settings.MaxFileSizeByte)
                    {
                        fileTooBig = true;
                        break;
                    }
                }
                if (fileTooBig)
                {
                    UIService.ShowErrorMessage(String.Format(MsgResources.UnableToAddDocumentsPleaseMakeSureTheFileSizesAreUnderTheLimitX, FormatManager.FormatByteToString(settings.MaxFileSizeByte)));
                    return null;
                }
            }

            // Each file becomes its own AttachmentItem linked to the connection's ID.
            foreach (var attachmentFileName in attachmentFileNames)
            {
                var item = new AttachmentItem();
                item.ConnectionID = currentConnection.ID;

                var finalFileName = attachmentFileName;
                if (OptionManager.Options.AddAttachmentWithPrompt) //Ask config before adding attachment
                { 
                    // Cancelling the dialog skips only this file and the loop goes on. On OK, the
                    // name the dialog left in the item replaces the original path.
                    if (!AttachmentManager.ShowAttachment(item, attachmentFileName, currentConnection, out var fileName))
                    {
                        continue;
                    }
                    finalFileName = fileName;
                }
                else
                {
                    // For example "C:\docs\report.pdf" gets the title "report". It opens in a new
                    // tab unless a matching descriptor supports embedding.
                    item.Title = Path.GetFileNameWithoutExtension(finalFileName);
                    item.DisplayMode = ConnectionDisplayMode.NewTab;

                    var descriptor = DocumentTypeService.Find(finalFileName);
                    if (descriptor != null)
                    {
                        item.Document.DocumentType = descriptor.ConnectionType;
                        item.Document.ConnectionSubType = descriptor.SubType;

                        if (descriptor.SupportEmbedded)
                        {
                            item.DisplayMode = ConnectionDisplayMode.OpenEmbedded;
                        }
                    }
                }

                // EnsureNonVirtualGroup is called on the connection before each save. The log
                // entry is written only after SaveAttachment returns.
                using (new WaitProgressHandler(MsgResources.SavingAttachment, 500))
                {
                    GroupConnectionTypeManager.EnsureNonVirtualGroup(currentConnection);

                    ConnectionManager.DataSource.Attachment.SaveAttachment(item, finalFileName);
                    LogManager.LogAttachmentAdded(currentConnection, item.Title);
                }
            }

            return currentConnection.ID;
        }



        /// <summary>
        /// Without security roles, only limited-mode registration blocks changes. With roles, the
        /// user needs read access through CanView plus WriteAttachment, and limited mode still
        /// blocks.
        /// </summary>
        public static bool CanAddEditDelete(Connection connection)
        {
            if (!SecurityRoleManager.IsSupported)
            {
                return !RegistrationManager.IsLimitedMode;
            }

            if (!AttachmentManager.CanView(connection))
            {
                return false;
            }

            return SecurityRoleManager.HasAccess(connection, SecurityRoleRight.WriteAttachment) && !RegistrationManager.IsLimitedMode;
        }

        /// <summary>
        /// When security roles are not supported, everyone may view.
        /// </summary>
        public static bool CanView(Connection connection)
        {
            if (!SecurityRoleManager.IsSupported)
            {
                return true;
            }

            return SecurityRoleManager.HasAccess(connection, SecurityRoleRight.ReadAttachment);
        }

        /// <summary>
        /// Returns false for a null item, a missing or empty base folder, or a target folder that
        /// still does not exist after creation. Otherwise it returns true after SaveToFile, even if
        /// SaveToFile wrote nothing because the document bytes were empty.
        /// </summary>
        public static bool ExportFileToDestination(AttachmentItem item, string basePath, string attachmentPath)
        {
            if (item == null)
                return false;
            
            if (string.IsNullOrEmpty(basePath) || !System.IO.Directory.Exists(basePath))
                return false;

            // The trailing backslash makes FileInfo(folderPath).Directory below resolve to the
            // folder itself. For example, base "C:\Out" and "Docs" give "C:\Out\Docs\", whose
            // Directory is "C:\Out\Docs". Without it, Directory would be "C:\Out" and Docs would
            // not be created.
            if (!string.IsNullOrEmpty(attachmentPath) && !attachmentPath.EndsWith("\\"))
            {
                attachmentPath += "\\";
            }

            var folderPath = Path.Combine(basePath, attachmentPath ?? String.Empty);

            if (!System.IO.Directory.Exists(folderPath))
            {
                var dir = new FileInfo(folderPath).Directory;
                if (dir != null)
                {
                    dir.Create();
                }
                
                if (!System.IO.Directory.Exists(folderPath))
                {
                    return false;
                }
            }

            var attachmentPathFilename = FileUtils.Combine(folderPath, Path.GetFileName(item.Filename));
            var prefix = FileUtils.GetFileNameWithoutExtension(attachmentPathFilename);
            var extension = FileUtils.GetExtension(attachmentPathFilename);
            int compt = 0;
            // Existing files are kept: it tries "name (1).ext", "name (2).ext" and so on until a
            // name is free. After 99 taken names the loop stops on "name (99).ext", which
            // WriteAllBytes then overwrites.
            while (File.Exists(attachmentPathFilename))
            {
                compt++;

                if (compt > 99)
                {
                    break;
                }

                attachmentPathFilename = FileUtils.Combine(folderPath, $"{prefix} ({compt}){extension}");
            }

            AttachmentManager.SaveToFile(item, attachmentPathFilename, false);
            
            return true;
        }

        /// <summary>
        /// Returns null when the connection has no embedded attachment of that subtype.
        /// </summary>
        public static byte[] ExportToBytesEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            AttachmentItem item = GetEmbeddedAttachment(connectionID, privateSubType);

            return item == null ? null : ConnectionManager.DataSource.Attachment.GetDocument(item);
        }
        
        /// <summary>
        /// Writes an embedded attachment to disk and returns its path. It returns null when offline
        /// with no bytes supplied, or when no attachment exists. It returns an empty string when
        /// the attachment exists but GetDocument gives null. Bytes passed in are written as is,
        /// with no fetch.
        /// </summary>
        public static string ExportToFileEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType, bool readOnly, string fileName, byte[] bytes)
        {
            if (OfflineManager.IsOffline && ArrayUtils.IsNullOrEmpty(bytes))
            {
                return null;
            }

            {
                // Only the file-name part of the argument is kept; the folder is the default
                // save-as path if it exists, else the temp directory.
                fileName = Path.GetFileName(fileName);

                var folder = OptionManager.Options.DefaultSaveAsDocumentPath;
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    folder = FileService.TempDirectory;
                }

                fileName = FileUtils.Combine(folder, fileName);
            }


            if (ArrayUtils.IsNullOrEmpty(bytes))
            {
                AttachmentItem item = GetEmbeddedAttachment(connectionID, privateSubType);

                if (item == null)
                {
                    return null;
                }
            
                bytes = ConnectionManager.DataSource.Attachment.GetDocument(item);

                if (bytes == null)
                {
                    return String.Empty;
                }
            }


            var directory = FileUtils.GetDirectoryName(fileName);
            var prefix = FileUtils.GetFileNameWithoutExtension(fileName);
            var extension = FileUtils.GetExtension(fileName);
            int compt = 0;
            // Unlike ExportFileToDestination, an existing file is replaced: its read-only flag is
            // cleared and it is deleted. If that throws IOException it tries "name (1).ext" and
            // upward. After 99 failures each retry uses a new GUID name with the same extension.
            // The loop ends when a candidate does not exist or was deleted.
            while (File.Exists(fileName))
            {
                try
                {
                    FileUtils.SetFileReadOnly(fileName, false);
                    File.Delete(fileName);
                }
                catch(IOException ) // can occur due to the file lock via a program like AntiVirus
                {
                    compt++;

                    if (compt > 99)
                    {
                        fileName = FileUtils.Combine(directory, $"{Guid.NewGuid()}{extension}");
                        continue;
                    }

                    fileName = FileUtils.Combine(directory, $"{prefix} ({compt}){extension}");
                    continue;
                }

                break;
            }

            File.WriteAllBytes(fileName, bytes);

            // The read-only flag is set after writing, which is why the loop above first clears it
            // on an existing file.
            if (readOnly)
            {
                FileUtils.SetFileReadOnly(fileName, true);
            }

            return fileName;
        }

        /// <summary>
        /// The document bytes are decoded as UTF-8; null when no attachment exists.
        /// </summary>
        public static string ExportToTextEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            AttachmentItem item = GetEmbeddedAttachment(connectionID, privateSubType);

            return item == null ? null : Encoding.UTF8.GetString(ConnectionManager.DataSource.Attachment.GetDocument(item));
        }

        /// <summary>
        /// Returns an empty list when offline, unsupported, or without view rights. Administrators
        /// get every item, as does everyone when no secure groups are defined. Otherwise items are
        /// removed when SecurityManager.HasAccess rejects their SecurityGroup for the user's
        /// groups. A user without UserInfoID is checked against an empty group list.
        /// </summary>
        public static SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            if (OfflineManager.IsOffline || !AttachmentManager.IsSupported || !CanView(connection))
            {
                return new SortableBindingList<AttachmentItem>();
            }

            var items = ConnectionManager.DataSource.Attachment.GetAttachments(connection);

            if (SecurityManager.IsAdministrator)
            {
                return items;
            }

            var secureGroups = ConnectionManager.DataSource.Engine.GetSecureConnectionGroups();
            if (ArrayUtils.IsNullOrEmpty(secureGroups))
            {
                return items;
            }

            var userGroupsIds = new Guid[0];
            if (SecurityManager.UserInfoID.HasValue)
            {
                userGroupsIds = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value);
            }

            // Walking backwards keeps indices of unvisited items stable while items are removed.
            for (int i = items.Count - 1; i > -1; i--)
            {
                var item = items[i];

                if (!SecurityManager.HasAccess(item.SecurityGroup, userGroupsIds))
                {
                    items.Remove(item);
                }
            }

            return items;
        }

        public static AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            return ConnectionManager.DataSource.Attachment.GetEmbeddedAttachment(connectionID, privateSubType);
        }

        /// <summary>
        /// The subtype string is parsed first, so null or empty means Undefined.
        /// </summary>
        public static AttachmentItem GetEmbeddedAttachment(string connectionID, string privateSubType)
        {
            var privateAttachmentType = AttachmentManager.ToPrivateAttachmentTypeEnum(privateSubType);

            return ConnectionManager.DataSource.Attachment.GetEmbeddedAttachment(connectionID, privateAttachmentType);
        }

        /// <summary>
        /// True when any registered document descriptor recognises the file; null or empty gives
        /// false.
        /// </summary>
        public static bool IsAttachmentFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            foreach (var descriptor in DocumentTypeService.Descriptors)
            {
                if (descriptor.IsDocumentFile(file))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every file must be recognised; a null or empty array gives false.
        /// </summary>
        public static bool IsAttachmentFiles(string[] files)
        {
            if (ArrayUtils.IsNullOrEmpty(files))
            {
                return false;
            }

            foreach (var file in files)
            {
                if (!AttachmentManager.IsAttachmentFile(file))
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Silently does nothing for a null item, an empty file name, or an empty or null document,
        /// so no file is written then. Failures while opening are logged silently, but write errors
        /// are not caught here.
        /// </summary>
        public static void SaveToFile(AttachmentItem item, string fileName, bool open)
        {
            if (item == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            byte[] bytes;

            using (new WaitProgressHandler(MsgResources.DownloadingAttachment, 200))
            {
                bytes = ConnectionManager.DataSource.Attachment.GetDocument(item);
            }

            if (ArrayUtils.IsNullOrEmpty(bytes))
            {
                return;
            }

            File.WriteAllBytes(fileName, bytes);

            try
            {
                if (open)
                {
                    Process.Start(StringUtils.QuoteString(fileName));
                }
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
            }
        }

        /// <summary>
        /// Null or empty maps to Undefined. Enum.Parse is case-sensitive and throws
        /// ArgumentException for an unknown name.
        /// </summary>
        public static PrivateAttachmentType ToPrivateAttachmentTypeEnum(string privateAttachmentType)
        {
            if (string.IsNullOrEmpty(privateAttachmentType))
            {
                return PrivateAttachmentType.Undefined;
            }

            return (PrivateAttachmentType)Enum.Parse(typeof(PrivateAttachmentType), privateAttachmentType);
        }

        /// <summary>
        /// Mirrors ToPrivateAttachmentTypeEnum: Undefined becomes an empty string, so the two
        /// round-trip.
        /// </summary>
        public static string ToPrivateAttachmentTypeString(PrivateAttachmentType privateAttachmentType)
        {
            if (privateAttachmentType == PrivateAttachmentType.Undefined)
            {
                return string.Empty;
            }
            return privateAttachmentType.ToString();
        }

        /// <summary>
        /// Writes a copy of the attachment to the default save-as folder (or the temp directory)
        /// and opens it as a document connection.
        /// </summary>
        public static void View(AttachmentItem item)


        {
            if (item == null)
            {
                return;
            }

            string defaultPath = OptionManager.Options.DefaultSaveAsDocumentPath;
            if (string.IsNullOrEmpty(defaultPath) || !Directory.Exists(defaultPath))
            {
                defaultPath =
                    FileService.TempDirectory;
            }

            string fileName = Path.Combine(defaultPath, Path.GetFileName(item.Filename));
            // A read-only file left there, such as one written by ExportToFileEmbeddedAttachment
            // with readOnly, would make WriteAllBytes fail. So the attribute is cleared, and if
            // that throws, a GUID name with the item's extension is used instead.
            if (File.Exists(fileName) && FileUtils.FileIsReadOnly(fileName))
            {
                try
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                catch (Exception)
                {
                    fileName = Path.Combine(defaultPath, Guid.NewGuid() + Path.GetExtension(item.Filename));
                }
            }

            

            SaveToFile(item, fileName, false);
            

            // The Connection is built only to open the file. Its document comes from
            // item.Document.Clone() before Filename and DataMode are set to the written copy.
            // OpenEmbedded is set for both the embedded and undocked modes, Undocked only for
            // undocked, and NewTab sets neither.
            Connection connection = new Connection();
            connection.Name = item.Title;
            connection.ConnectionType = ConnectionType.Document;
            connection.Document = item.Document.Clone();
            connection.Document.Filename = fileName;
            connection.Document.DocumentDataMode = DocumentDataMode.FromFile;
            connection.OpenEmbedded = item.DisplayMode == ConnectionDisplayMode.OpenEmbedded ||
                                      item.DisplayMode ==
                                      ConnectionDisplayMode.OpenUndocked;

            connection.Undocked = item.DisplayMode ==
                                  ConnectionDisplayMode.OpenUndocked;

            
            ConnectionService.OpenConnection(connection);


            
        }

        /// <summary>
        /// Shows the open-file panel with the all-files filter. It returns whatever the callback
        /// stored by the time ShowOpenPanel returns, or null if it stored nothing.
        /// </summary>
        private static string[] OpenFiles()
        {
            string[] attachmentFileNames = null;

            UIService.ShowOpenPanel(FilterConsts.ALL_FILES_FILTER, true, fileNames =>
            {
                attachmentFileNames = fileNames;
            }, false, true);

            return attachmentFileNames;
        }
    }
}
