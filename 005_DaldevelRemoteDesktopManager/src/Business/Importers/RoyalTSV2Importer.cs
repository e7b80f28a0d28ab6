/*
 * Turns a serialized session list, read from a file or a string, into an array of Connection
 * objects. The data set is a flat list of rows, each holding an ObjectID, a Key and a Value. Rows
 * sharing an ObjectID form one object, and its RoyalObjectType value picks the converter that
 * builds the connection. Credentials and passwords are resolved through lookups across that same
 * row list, and passwords are decrypted with a key derived from the document password. Each result
 * then gets a group path built from its ParentID chain. Finally, credential connections are given
 * fresh IDs and the references to them are rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV2;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    /// <summary>
    /// Stateless. Every helper receives the data set and the document password as parameters, so
    /// nothing carries over between imports.
    /// </summary>
    public static class RoyalTSV2Importer
    {
        /// <summary>
        /// A missing file shows an error and returns an empty array rather than null, so callers
        /// can always iterate the result.
        /// </summary>
        public static Connection[] Import(string fileName)
        {
            if (!File.Exists(fileName))
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToFindTheRoyalTSSessionList, false);
                return new Connection[0];
            }

            var rtsDataSet = SerializationManager.LoadObjectFromFile<NewDataSet>(fileName, true);
            return Import(rtsDataSet);
        }

        /// <summary>
        /// Null or empty content gets the same error message and an empty array as a missing file.
        /// </summary>
        public static Connection[] ImportFromFileContent(string fileContent)
        {
            if (string.IsNullOrEmpty(fileContent))
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToFindTheRoyalTSSessionList, false);
                return new Connection[0];
            }

            var rtsDataSet = SerializationManager.LoadObjectFromString<NewDataSet>(fileContent, true);
            return Import(rtsDataSet);
        }

        /// <summary>
        /// Credential rules are checked in priority order. An exact "True" in CredentialFromParent
        /// wins first; this test is case-sensitive, unlike IsTrue. Mode "3" then looks up a
        /// credential object by ID, and mode "4" looks one up by name. Any other mode copies the
        /// inline user name and decrypted password. If a lookup finds nothing,
        /// CredentialConnectionID is left as it was.
        /// </summary>
        private static void AffectCredentialToConnection(Connection connection, string objectId, string password, NewDataSet rtsDataSet)
        {
            if (GetPropertyValue(objectId, "CredentialFromParent", rtsDataSet) == "True")
            {
                // A fixed identifier is assigned here instead of resolving any credential object
                // in the data set.
                connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
            }
            else if (GetPropertyValue(objectId, "CredentialMode", rtsDataSet) == "3")
            {
                // The match must be an object whose RoyalObjectType is RoyalCredential, so an ID
                // that points to another kind of object is ignored. Each test rescans the rows
                // through GetPropertyValue.
                foreach (NewDataSetKeyValuePairs item in rtsDataSet.Items)
                {
                    if (GetPropertyValue(objectId, "CredentialId", rtsDataSet) == item.ObjectID && GetPropertyValue(item.ObjectID, "RoyalObjectType", rtsDataSet) == "RoyalCredential")
                    {
                        connection.CredentialConnectionID = item.ObjectID;
                        break;
                    }
                }
            }
            else if (GetPropertyValue(objectId, "CredentialMode", rtsDataSet) == "4")
            {
                // Matches on display name, and the first credential found with that name wins when
                // names repeat.
                foreach (NewDataSetKeyValuePairs item in rtsDataSet.Items)
                {
                    if (GetPropertyValue(objectId, "CredentialName", rtsDataSet) == GetPropertyValue(item.ObjectID, "Name", rtsDataSet) && GetPropertyValue(item.ObjectID, "RoyalObjectType", rtsDataSet) == "RoyalCredential")
                    {
                        connection.CredentialConnectionID = item.ObjectID;
                        break;
                    }
                }
            }
            else
            {
                // GetUserName and GetPassword fall back to the linked credential object when the
                // connection holds no inline values. The password still has to be decrypted with
                // the document password.
                connection.HostUserName = GetUserName(objectId, rtsDataSet);
                connection.HostPassword = DecryptPassword(GetPassword(objectId, rtsDataSet), password);
            }
        }

        /// <summary>
        /// The credential keeps the GUID from its ID property only when that value parses. Import
        /// later replaces it with a new GUID in every case.
        /// </summary>
        private static Connection ConvertToCredentialConnection(string objectId, string password, NewDataSet rtsDataSet)
        {
            Connection res = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Credential, false);
            if (Guid.TryParse(GetPropertyValue(objectId, "ID", rtsDataSet), out Guid result))
            {
                res.ID = result;
            }
            res.Name = GetPropertyValue(objectId, "Name", rtsDataSet);
            res.Description = GetPropertyValue(objectId, "Description", rtsDataSet);
            res.Credentials.UserName = GetPropertyValue(objectId, "UserName", rtsDataSet);
            // Stored passwords are encrypted, so an empty result means the password was absent,
            // too short, or failed to decrypt.
            res.Credentials.Password = DecryptPassword(GetPropertyValue(objectId, "Password", rtsDataSet), password);
            res.CreationDateTime = GetDate(GetPropertyValue(objectId, "Created", rtsDataSet));
            res.CreatedBy = GetPropertyValue(objectId, "CreatedBy", rtsDataSet);

            return res;
        }

        /// <summary>
        /// Folders become group connections. Import appends the folder's own name to the group path
        /// it computes for them.
        /// </summary>
        private static Connection ConvertToGroupConnection(
            string objectId,
            string password,
            NewDataSet rtsDataSet)
        {
            Connection res = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Group, false);

            res.Name = GetPropertyValue(objectId, "Name", rtsDataSet);
            res.Description = GetPropertyValue(objectId, "Description", rtsDataSet);

            AffectCredentialToConnection(res, objectId, password, rtsDataSet);

            res.CreationDateTime = GetDate(GetPropertyValue(objectId, "Created", rtsDataSet));
            res.CreatedBy = GetPropertyValue(objectId, "CreatedBy", rtsDataSet);

            return res;
        }

        /// <summary>
        /// Maps remote desktop properties onto an RDPConfigured connection. A missing property
        /// comes back as an empty string, and the helpers turn that into a default value.
        /// </summary>
        private static Connection ConvertToRDPConnection(
            string objectId,
            string password,
            NewDataSet rtsDataSet)
        {
            Connection res = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);

            res.Name = GetPropertyValue(objectId, "Name", rtsDataSet);
            res.Url = GetPropertyValue(objectId, "URI", rtsDataSet);
            // The port is appended only when it is set and differs from "3389".
            var rdpPort = GetPropertyValue(objectId, "RDPPort", rtsDataSet);
            if (!string.IsNullOrEmpty(rdpPort) && rdpPort != "3389")
            {
                res.Url += ":" + rdpPort;
            }
            res.MetaInformation.MAC = GetPropertyValue(objectId, "PhysicalAddress", rtsDataSet);
            res.Description = GetPropertyValue(objectId, "Description", rtsDataSet);

            AffectCredentialToConnection(res, objectId, password, rtsDataSet);

            // The domain is always cleared; any domain comes only from the credential values set
            // above.
            res.RDP.Domain = string.Empty;

            res.CreationDateTime = GetDate(GetPropertyValue(objectId, "Created", rtsDataSet));
            res.CreatedBy = GetPropertyValue(objectId, "CreatedBy", rtsDataSet);
            res.ScreenColor = ToScreenColor(GetPropertyValue(objectId, "ColorDepth", rtsDataSet));

            // A width of 0 or an unparsable width means the session follows the client window. For
            // example, width "1920" and height "1080" select Size13 with a custom size of 1920 by
            // 1080.
            if (ToInt(GetPropertyValue(objectId, "DesktopWidth", rtsDataSet)) == 0)
            {
                res.ScreenSize = ScreenSize.MatchDestination;
                res.RDP.ScreenSizingMode = RDPScreenSizingMode.Dynamic;
            }
            else
            {
                res.ScreenSize = ScreenSize.Size13;
                res.RDP.CustomWidth = ToInt(GetPropertyValue(objectId, "DesktopWidth", rtsDataSet));
                res.RDP.CustomHeight = ToInt(GetPropertyValue(objectId, "DesktopHeight", rtsDataSet));
            }

            // SmartSizing "true" overrides the sizing mode chosen above; otherwise that earlier
            // choice stays.
            res.RDP.ScreenSizingMode = IsTrue(GetPropertyValue(objectId, "SmartSizing", rtsDataSet)) ? RDPScreenSizingMode.Smart : res.RDP.ScreenSizingMode;
            // A missing DisplayMode parses to 0, so such connections open embedded.
            res.OpenEmbedded = ToInt(GetPropertyValue(objectId, "DisplayMode", rtsDataSet)) == 0;
            // Only an explicit "false" disables the bitmap cache; an empty value leaves caching
            // on.
            res.DisableBitmapCache = IsFalse(GetPropertyValue(objectId, "BitmapPersistence", rtsDataSet));
            res.UsesHardDrives = IsTrue(GetPropertyValue(objectId, "RedirectDrives", rtsDataSet));
            // The drive list is a string of letters, and each character becomes one entry, so
            // "CDE" gives ["C","D","E"]. An empty list leaves RedirectedDrives untouched.
            string driverList = GetPropertyValue(objectId, "Drives", rtsDataSet);
            if (!string.IsNullOrEmpty(driverList))
            {
                List<string> drives = new List<string>();
                foreach (char c in driverList)
                {
                    drives.Add($"{c}");
                }
                res.RDP.RedirectedDrives = drives.ToArray();
            }

            res.MetaInformation.MAC = GetPropertyValue(objectId, "PhysicalAddress", rtsDataSet);

            res.RDP.RedirectDirectX = IsTrue(GetPropertyValue(objectId, "RedirectDirectX", rtsDataSet));
            res.UsesSerialPorts = IsTrue(GetPropertyValue(objectId, "RedirectPorts", rtsDataSet));
            res.UsesPrinters = IsTrue(GetPropertyValue(objectId, "RedirectPrinters", rtsDataSet));
            res.UsesDevices = IsTrue(GetPropertyValue(objectId, "RedirectDevices", rtsDataSet));
            res.UsesSmartDevices = IsTrue(GetPropertyValue(objectId, "RedirectSmartCards", rtsDataSet));
            res.UsesClipboard = IsTrue(GetPropertyValue(objectId, "RedirectClipboard", rtsDataSet));
            res.Console = IsTrue(GetPropertyValue(objectId, "ConnectToAdministerOrConsole", rtsDataSet));
            if (IsTrue(GetPropertyValue(objectId, "EnableWindowsKey", rtsDataSet)))
            {
                res.KeyboardHook = KeyboardHook.LocalComputer;
            }
            else
            {
                res.KeyboardHook = KeyboardHook.RemoteComputer;
            }
            res.DisableWallpaper = IsFalse(GetPropertyValue(objectId, "AllowWallpaper", rtsDataSet));
            res.DisableThemes = IsFalse(GetPropertyValue(objectId, "AllowThemes", rtsDataSet));
            res.DesktopComposition = IsTrue(GetPropertyValue(objectId, "AllowDesktopComposition", rtsDataSet));
            // Font smoothing stays on unless the value is exactly "false", ignoring case. A
            // missing value therefore enables it.
            res.FontSmoothing = !IsFalse(GetPropertyValue(objectId, "AllowFontSmoothing", rtsDataSet));
            res.SoundHook = ToSoundHook(GetPropertyValue(objectId, "AudioRedirectionMode", rtsDataSet));

            res.AlternateShell = GetPropertyValue(objectId, "StartProgram", rtsDataSet);
            res.ShellWorkingDirectory = GetPropertyValue(objectId, "WorkDir", rtsDataSet);

            return res;
        }

        /// <summary>
        /// SSH and Telnet share one object type. Import picks this method when IsTelnetConnection
        /// is not "true".
        /// </summary>
        private static Connection ConvertToSSHConnection(
            string objectId,
            string password,
            NewDataSet rtsDataSet)
        {
            Connection res = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.SSHShell, false);

            res.Name = GetPropertyValue(objectId, "Name", rtsDataSet);
            res.Terminal.Host = GetPropertyValue(objectId, "URI", rtsDataSet);
            res.Description = GetPropertyValue(objectId, "Description", rtsDataSet);

            AffectCredentialToConnection(res, objectId, password, rtsDataSet);
            res.CreationDateTime = GetDate(GetPropertyValue(objectId, "Created", rtsDataSet));
            res.CreatedBy = GetPropertyValue(objectId, "CreatedBy", rtsDataSet);

            return res;
        }

        /// <summary>
        /// Mirrors the SSH conversion but creates a Telnet connection; Import chooses it from the
        /// IsTelnetConnection flag.
        /// </summary>
        private static Connection ConvertToTelnetConnection(
            string objectId,
            string password,
            NewDataSet rtsDataSet)
        {
            Connection res = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Telnet, false);

            res.Name = GetPropertyValue(objectId, "Name", rtsDataSet);
            res.Terminal.Host = GetPropertyValue(objectId, "URI", rtsDataSet);
            res.Description = GetPropertyValue(objectId, "Description", rtsDataSet);

            AffectCredentialToConnection(res, objectId, password, rtsDataSet);
            res.CreationDateTime = GetDate(GetPropertyValue(objectId, "Created", rtsDataSet));
            res.CreatedBy = GetPropertyValue(objectId, "CreatedBy", rtsDataSet);

            return res;
        }

        /// <summary>
        /// Web connections always open embedded, and the URI goes into WebBrowserUrl rather than
        /// Url.
        /// </summary>
        private static Connection ConvertToWebConnection(
            string objectId,
            string password,
            NewDataSet rtsDataSet)
        {
            Connection res = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.WebBrowser, false);
            res.OpenEmbedded = true;
            res.Name = GetPropertyValue(objectId, "Name", rtsDataSet);
            res.WebBrowserUrl = GetPropertyValue(objectId, "URI", rtsDataSet);
            res.Description = GetPropertyValue(objectId, "Description", rtsDataSet);

            // Auto-fill is reset before credentials are applied. It is switched on only when an
            // AutoFillMapping value exists, and then it uses the bracketed placeholder control
            // IDs.
            res.Web.AutoFillLogin = false;
            AffectCredentialToConnection(res, objectId, password, rtsDataSet);
            if (!string.IsNullOrEmpty(GetPropertyValue(objectId, "AutoFillMapping", rtsDataSet)))
            {
                res.Web.AutoFillLogin = true;
                res.Web.UserNameControlId = "[UserName]";
                res.Web.PasswordControlId = "[Password]";
            }

            res.CreationDateTime = GetDate(GetPropertyValue(objectId, "Created", rtsDataSet));
            res.CreatedBy = GetPropertyValue(objectId, "CreatedBy", rtsDataSet);

            return res;
        }

        /// <summary>
        /// The Base64 input holds an 8-byte salt followed by ciphertext. The salt and the document
        /// password feed Rfc2898DeriveBytes, which yields the IV and key. Empty input, bad Base64,
        /// data shorter than 8 bytes, or a decryption error (for example a wrong password causing a
        /// padding failure) all return an empty string.
        /// </summary>
        private static string DecryptPassword(string encryptedPassword, string password)
        {
            if (string.IsNullOrEmpty(encryptedPassword)) { return string.Empty; }

            try
            {
                byte[] encryptedData = Convert.FromBase64String(encryptedPassword);

                // Fewer than 8 bytes cannot even hold the salt, and GetEightBytes needs at least
                // 8.
                if (encryptedData.Length < 8) { return string.Empty; }

                //Regenerate the key using the same salt from the encryption.
                byte[] salt = GetEightBytes(encryptedData);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, GetRijndael(new Rfc2898DeriveBytes(password, salt)).CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        //Skip the 8 bytes salt.
                        cs.Write(encryptedData, 8, encryptedData.Length - 8);
                        // Closing the CryptoStream flushes the final block and strips the padding.
                        // The MemoryStream must therefore be read after this call, or the last
                        // block would be missing; MemoryStream.ToArray still works once the stream
                        // is closed.
                        cs.Close();
                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                //we may not care
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null for an empty or unparsable date. Parsing uses the current culture's
        /// formats.
        /// </summary>
        private static DateTime? GetDate(string dateStr)
        {
            return DateTime.TryParse(dateStr, out DateTime result) ? result : new DateTime?();
        }

        /// <summary>
        /// Copies the leading salt bytes; the caller must ensure the array has at least 8 elements.
        /// </summary>
        private static byte[] GetEightBytes(byte[] array)
        {
            byte[] result = new byte[8];
            for (int i = 0; i < result.Length; i++) { result[i] = array[i]; }
            return result;
        }

        /// <summary>
        /// Walks up the ParentID links, putting each ancestor's name in front with a backslash. For
        /// example, an object in folder B, whose parent is folder A, gets "A\B". The walk ends at
        /// an ancestor with no ParentID or with no rows at all. For folders, the folder's own name
        /// is appended so that a group's path includes itself.
        /// </summary>
        private static string GetGroup(string objectId, NewDataSet rtsDataSet, bool isGroupConnection)
        {
            string group = string.Empty;
            string parentId = GetPropertyValue(objectId, "ParentID", rtsDataSet);
            while (!string.IsNullOrEmpty(parentId))
            {
                string name = GetPropertyValue(parentId, "Name", rtsDataSet);
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(group))
                {
                    group = name + "\\" + group;
                }
                else
                {
                    group = name;
                }

                parentId = GetPropertyValue(parentId, "ParentID", rtsDataSet);
            }

            if (isGroupConnection)
            {
                group = group + "\\" + GetPropertyValue(objectId, "Name", rtsDataSet);
            }

            return group;
        }

        /// <summary>
        /// Looks first for an inline CredentialPassword, then for a credential object by ID, then
        /// by name. The value returned is still encrypted, and empty means no password was found
        /// anywhere.
        /// </summary>
        private static string GetPassword(string objectId, NewDataSet rtsDataSet)
        {
            string password = GetPropertyValue(objectId, "CredentialPassword", rtsDataSet);
            if (!string.IsNullOrEmpty(password))
            {
                return password;
            }

            string credentialId = GetPropertyValue(objectId, "CredentialId", rtsDataSet);
            if (string.IsNullOrEmpty(credentialId))
            {
                string credentialName = GetPropertyValue(objectId, "CredentialName", rtsDataSet);
                if (string.IsNullOrEmpty(credentialName))
                {
                    return string.Empty;
                }

                foreach (NewDataSetKeyValuePairs item in rtsDataSet.Items)
                {
                    if (credentialName == GetPropertyValue(item.ObjectID, "Name", rtsDataSet) && GetPropertyValue(item.ObjectID, "RoyalObjectType", rtsDataSet) == "RoyalCredential")
                    {
                        credentialId = item.ObjectID;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(credentialId))
            {
                return string.Empty;
            }

            password = GetPropertyValue(credentialId, "Password", rtsDataSet);
            if (!string.IsNullOrEmpty(password))
            {
                return password;
            }

            return string.Empty;
        }

        /// <summary>
        /// The document object is taken to be the first row whose value is RoyalDocument. Its
        /// PasswordHash is only tested for emptiness and is never compared with the password the
        /// user enters.
        /// </summary>
        private static string GetPasswordHash(NewDataSet rtsDataSet)
        {
            NewDataSetKeyValuePairs kv = rtsDataSet.Items.FirstOrDefault(i => i.Value == "RoyalDocument");
            if (kv == null) { return string.Empty; }

            string objectId = kv.ObjectID;
            if (string.IsNullOrEmpty(objectId))
            {
                return string.Empty;
            }

            return GetPropertyValue(objectId, "PasswordHash", rtsDataSet);
        }

        /// <summary>
        /// A linear scan: the ObjectID must match exactly, while the key is matched without regard
        /// to case. The first matching row wins, and an empty string is returned when no row
        /// matches. Every property read therefore costs a pass over all rows.
        /// </summary>
        private static string GetPropertyValue(string id, string propertyName, NewDataSet rtsDataSet)
        {
            foreach (NewDataSetKeyValuePairs item in rtsDataSet.Items)
            {
                if (id == item.ObjectID && item.Key.ToUpper() == propertyName.ToUpper())
                {
                    return item.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The IV is drawn from the derived byte stream before the key. Rijndael.Create defaults to
        /// a 128-bit block and a 256-bit key, giving 16 IV bytes and then the next 32 as the key.
        /// Swapping the two GetBytes calls would produce different values and break decryption.
        /// </summary>
        private static Rijndael GetRijndael(DeriveBytes deriveBytes)
        {
            Rijndael rijndael = Rijndael.Create();
            rijndael.IV = deriveBytes.GetBytes(rijndael.BlockSize / 8);
            rijndael.Key = deriveBytes.GetBytes(rijndael.KeySize / 8);
            return rijndael;
        }

        /// <summary>
        /// Resolves the user name in the same order as GetPassword: inline value, then credential
        /// by ID, then credential by name.
        /// </summary>
        private static string GetUserName(string objectId, NewDataSet rtsDataSet)
        {
            string userName = GetPropertyValue(objectId, "CredentialUsername", rtsDataSet);
            if (!string.IsNullOrEmpty(userName))
            {
                return userName;
            }

            string credentialId = GetPropertyValue(objectId, "CredentialId", rtsDataSet);
            if (string.IsNullOrEmpty(credentialId))
            {
                string credentialName = GetPropertyValue(objectId, "CredentialName", rtsDataSet);
                if (string.IsNullOrEmpty(credentialName))
                {
                    return string.Empty;
                }

                foreach (NewDataSetKeyValuePairs item in rtsDataSet.Items)
                {
                    if (credentialName == GetPropertyValue(item.ObjectID, "Name", rtsDataSet) && GetPropertyValue(item.ObjectID, "RoyalObjectType", rtsDataSet) == "RoyalCredential")
                    {
                        credentialId = item.ObjectID;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(credentialId))
            {
                return string.Empty;
            }

            userName = GetPropertyValue(credentialId, "UserName", rtsDataSet);
            if (!string.IsNullOrEmpty(userName))
            {
                return userName;
            }

            return string.Empty;
        }

        /// <summary>
        /// The password is asked for only when the document carries a password hash; otherwise a
        /// fixed document password is used. Object IDs are collected without duplicates and in
        /// order of first appearance, so the output keeps the source order.
        /// </summary>
        private static Connection[] Import(NewDataSet newDataSet)
        {
            string password = IsEncrypted(newDataSet) ? Kernel.UIService.ShowRoyalTSPasswordDialog() : "<default-document-password>";
            List<string> objectIdList = new List<string>();
            foreach (NewDataSetKeyValuePairs item in newDataSet.Items)
            {
                if (!objectIdList.Contains(item.ObjectID))
                {
                    objectIdList.Add(item.ObjectID);
                }
            }
            List<Connection> connections = new List<Connection>();
            foreach (string objectId in objectIdList)
            {
                // Template objects are skipped and never produce connections.
                if (IsTrue(GetPropertyValue(objectId, "IsConnectionTemplate", newDataSet)))
                {
                    continue;
                }

                Connection conn = null;

                // Object types not listed here leave conn null and are silently dropped.
                switch (GetPropertyValue(objectId, "RoyalObjectType", newDataSet))
                {
                    case "RoyalRDSConnection":
                        conn = ConvertToRDPConnection(objectId, password, newDataSet);
                        if (conn == null) { continue; }
                        break;
                    case "RoyalSSHConnection":
                        {
                            conn = IsTrue(GetPropertyValue(objectId, "IsTelnetConnection", newDataSet))
                                ? ConvertToTelnetConnection(objectId, password, newDataSet)
                                : ConvertToSSHConnection(objectId, password, newDataSet);

                            if (conn == null) { continue; } break;
                        }
                    case "RoyalWebConnection":
                        conn = ConvertToWebConnection(objectId, password, newDataSet);
                        if (conn == null) { continue; }
                        break;
                    case "RoyalFolder":
                        conn = ConvertToGroupConnection(objectId, password, newDataSet);
                        break;
                    case "RoyalCredential":
                        conn = ConvertToCredentialConnection(objectId, password, newDataSet);
                        break;
                }

                if (conn != null)
                {
                    // The group path is computed only after conversion, because the folder flag
                    // depends on the resulting connection type.
                    conn.Group = GetGroup(objectId, newDataSet, conn.ConnectionType == ConnectionType.Group);
                    connections.Add(conn);
                }
            }

            // Every credential gets a new GUID. Non-credential connections that refer to the old
            // ID are pointed at the new one. A reference is rewritten only when it equals the old
            // GUID in Guid.ToString() form, which is lowercase and hyphenated.
            foreach (var group in connections.Where(x => x.ConnectionType == ConnectionType.Credential))
            {
                Guid newGuid = Guid.NewGuid();
                Guid newId = group.ID;
                group.ID = newGuid;

                foreach (var connectionToEdit in connections.Where(x => x.ConnectionType != ConnectionType.Credential))
                {
                    if (connectionToEdit.CredentialConnectionID == newId.ToString())
                    {
                        connectionToEdit.CredentialConnectionID = newGuid.ToString();
                    }
                }

            }

            return connections.ToArray();
        }

        /// <summary>
        /// A document counts as encrypted exactly when its document object has a non-empty
        /// PasswordHash.
        /// </summary>
        private static bool IsEncrypted(NewDataSet rtsDataSet)
        {
            return !string.IsNullOrEmpty(GetPasswordHash(rtsDataSet));
        }

        /// <summary>
        /// Case-insensitive comparison with "false". Empty and other values count as not false.
        /// </summary>
        private static bool IsFalse(string value)
        {
            return Utils.StringUtils.AreCaseInsensitiveEquals(value, "false");
        }

        /// <summary>
        /// Case-insensitive comparison with "true", so a missing property (an empty string) counts
        /// as false.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return Utils.StringUtils.AreCaseInsensitiveEquals(value, "true");
        }

        /// <summary>
        /// Empty, null, non-numeric or out-of-range input makes int.Parse throw, which is caught
        /// here, so the result is 0.
        /// </summary>
        private static int ToInt(string value)
        {
            try
            {
                return int.Parse(value);
            }
            catch
            {
                //nothing
            }

            return 0;
        }

        /// <summary>
        /// Maps bit depths to color modes. Any unlisted depth, including an empty value, falls back
        /// to 16-bit color.
        /// </summary>
        private static ScreenColor ToScreenColor(string depth)
        {
            switch (depth)
            {
                case "8": return ScreenColor.Color256;
                case "15": return ScreenColor.HighColor15Bit;
                case "16": return ScreenColor.HighColor16Bit;
                case "24": return ScreenColor.HighColor24Bit;
                case "32": return ScreenColor.HighColor32Bit;
                default: return ScreenColor.HighColor16Bit;
            }
        }

        /// <summary>
        /// "0" and empty keep audio on the remote side, "1" disables it and "2" plays it locally;
        /// unknown values also stay remote.
        /// </summary>
        private static SoundHook ToSoundHook(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                setting = "0";  //leave on server
            }

            switch (setting)
            {
                case "0": return SoundHook.LeaveOnRemoteComputer;
                case "2": return SoundHook.PlayOnLocalComputer;
                case "1": return SoundHook.DoNotPlay;
                default: return SoundHook.LeaveOnRemoteComputer;
            }
        }
    }
}
