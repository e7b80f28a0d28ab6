/*
 * Reads an XML session-list export, deserializes it into an RTSZDocument and turns each recognized
 * item into an application Connection. Import and ImportFromFileContent both pass the raw XML to
 * RoyalTSToConnection. That method asks for a file password when the document carries a password
 * hash, decrypts stored passwords in place and sends each item by runtime type to a ConvertTo*
 * method. The converters share AffectCredentialToConnection, SetGateway, GetGroup and GetDate,
 * which resolve credentials, gateway links, folder paths and dates against the same deserialized
 * document. After conversion, two passes point gateway references at the new gateway connection
 * IDs and give every credential a fresh GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    // Import File from Royal TS : http://www.royalapps.com/ts/win/help/en/index.html

    public static class RoyalTSV3Importer
    {
        /// <summary>
        /// Does a linear search for the first item whose ID is exactly equal, by ordinal string
        /// comparison. Returns null for a null document or when nothing matches; GetGroup and the
        /// credential lookups use that null as their stop signal.
        /// </summary>
        public static RoyalBase GetItemByID(string id, RTSZDocument document)
        {
            if (document == null)
            {
                return null;
            }

            return document.Items.FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// PASSWORD_SALT is put in front of the file password to form the key-derivation input in
        /// DecryptPassword.
        /// </summary>
        private const string PASSWORD_SALT = "jtWcgJq<MKE]@M#uH3yKZi]CznpP}?}VKr3r]h{<wkp%+FMwUz";
        private const string ZIP_SALT = "F]tWV{Jne?nM4aYJZsKv7De}>J2EYRP3pPvm#sJ}7[]%+d[rRv";

        /// <summary>
        /// Shows an error and returns an empty array when the file does not exist. For any other
        /// extension it returns an empty array without a message. The extension test is
        /// case-sensitive, so "x.RTSX" is not imported.
        /// </summary>
        public static Connection[] Import(string fileName)
        {
            if (!File.Exists(fileName))
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToFindTheRoyalTSSessionList, null, null);
                return new Connection[0];
            }

            if (new[] { ".rts", ".rtsx", ".rtsz" }.Contains(Path.GetExtension(fileName)))
            {
                // FileShare.None makes the open fail with an IOException if another process holds
                // the file. That exception is not caught here and reaches the caller.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                using (StreamReader reader = new StreamReader(fs))
                {
                    // The whole file is read as text and must be XML that deserializes as
                    // RTSZDocument, whatever its extension. Otherwise the XmlSerializer call in
                    // RoyalTSToConnection throws.
                    string xmlData = reader.ReadToEnd();

                    return RoyalTSToConnection(xmlData);
                }
            }

            return new Connection[0];
        }

        /// <summary>
        /// Entry point for callers that already hold the file text. A null or empty string shows an
        /// error through UIService, rather than UIManager as Import does, and returns an empty
        /// array.
        /// </summary>
        public static Connection[] ImportFromFileContent(string fileContent)
        {
            if (string.IsNullOrEmpty(fileContent))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheRoyalTSSessionList, false);
                return new Connection[0];
            }

            string xmlData = string.Empty;

            // Encoding to UTF-8 and reading back gives the same text, except that StreamReader
            // detects and drops a leading byte-order mark, which would otherwise precede the XML
            // declaration.
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(fileContent)))
            using (StreamReader reader = new StreamReader(ms))
            {
                xmlData = reader.ReadToEnd();
            }

            return RoyalTSToConnection(xmlData);
        }

        /// <summary>
        /// bool.Parse accepts "True" or "false" in any letter case, with surrounding whitespace.
        /// Null, "1", "yes" or any other text gives false, so a missing flag reads as off.
        /// </summary>
        public static bool ToBool(this string text)
        {
            try
            {
                return bool.Parse(text);
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Any parse failure gives 0: null, empty, "12.5" or an overflowing "3000000000". Callers
        /// therefore treat 0 as "not set", for example a missing DesktopWidth selects fit-to-window
        /// sizing.
        /// </summary>
        public static int ToInt(this string text)
        {
            try
            {
                return int.Parse(text);
            }
            catch (Exception)
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Picks one of three credential sources. Inherited credentials get a fixed ID. Mode "3"
        /// links a RoyalCredential found by ID, and mode "4" links the first RoyalCredential with
        /// the same name. Any other mode copies the user name and password inline. In modes 3 and 4
        /// an unmatched reference leaves the connection with neither a link nor inline values.
        /// </summary>
        private static void AffectCredentialToConnection(Connection connection, RoyalBase royalBase, RTSZDocument document)
        {
            // This compares against the exact text "True", unlike the ToBool calls elsewhere, so
            // "true" in lower case does not count as inherited.
            if (royalBase.CredentialFromParent == "True")
            {
                // Inherited credentials get this fixed ID instead of a link to an imported
                // credential. The credential renumbering pass in RoyalTSToConnection never
                // produces or rewrites it.
                connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                return;
            }

            if (royalBase.CredentialMode == "3")
            {
                foreach (RoyalBase item in document.Items)
                {
                    if (royalBase.CredentialId == item.ID)
                    {
                        if (item is RoyalCredential)
                        {
                            connection.CredentialConnectionID = item.ID;
                            break;
                        }
                    }
                }
            }
            else if (royalBase.CredentialMode == "4")
            {
                foreach (RoyalBase item in document.Items)
                {
                    if (royalBase.CredentialName == item.Name)
                    {
                        if (item is RoyalCredential)
                        {
                            connection.CredentialConnectionID = item.ID;
                            break;
                        }
                    }
                }
            }
            else
            {
                connection.HostUserName = GetUserName(royalBase, document);
                connection.HostPassword = GetPassword(royalBase, document);
            }
        }

        /// <summary>
        /// Works like AffectCredentialToConnection, but the gateway modes are numbered differently:
        /// "2" looks up by ID and "3" by name. The inline branch copies the gateway password
        /// directly, so RoyalTSToConnection decrypts it before calling the converter.
        /// </summary>
        private static void AffectGatewayCredentialToConnection(Connection connection, RoyalSecureGateway royalGateway, RTSZDocument document)
        {
            if (royalGateway.CredentialFromParent == "True")
            {
                connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
            }
            else if (royalGateway.SecureGatewayCredentialMode == "2")
            {
                foreach (RoyalBase item in document.Items)
                {
                    if (royalGateway.SecureGatewayCredentialID == item.ID)
                    {
                        if (item is RoyalCredential)
                        {
                            connection.CredentialConnectionID = item.ID;
                            break;
                        }
                    }
                }
            }
            else if (royalGateway.SecureGatewayCredentialMode == "3")
            {
                foreach (RoyalBase item in document.Items)
                {
                    if (royalGateway.SecureGatewayCredentialName == item.Name)
                    {
                        if (item is RoyalCredential)
                        {
                            connection.CredentialConnectionID = item.ID;
                            break;
                        }
                    }
                }
            }
            else
            {
                connection.HostUserName = royalGateway.SecureGatewayUsername;
                connection.HostPassword = royalGateway.SecureGatewayPassword;
            }
        }

        /// <summary>
        /// Builds a Credential connection. The source ID is kept only when it parses as a GUID;
        /// otherwise the instance keeps the ID it was created with. Either way, the renumbering
        /// pass later replaces it.
        /// </summary>
        private static Connection ConvertToCredentialConnection(RoyalCredential credentialConnection, string filePassword)
        {
            Connection credential = ConnectionService.CreateConnectionInstance(ConnectionType.Credential, false);

            if (Guid.TryParse(credentialConnection.ID, out Guid guid))
            {
                credential.ID = guid;
            }
            credential.Name = credentialConnection.Name;
            credential.Credentials.UserName = credentialConnection.UserName;
            // Decrypts the credential's own Password field with the file password. An
            // undecryptable value becomes an empty string.
            credential.Credentials.Password = DecryptPassword(filePassword, credentialConnection.Password);
            // GetDate returns null when the text is missing or unparsable, leaving the creation
            // date unset.
            credential.CreationDateTime = GetDate(credentialConnection.Created);
            credential.CreatedBy = credentialConnection.CreatedBy;

            return credential;
        }

        /// <summary>
        /// Turns a folder into a Group connection. The folder's credential and gateway settings are
        /// carried over, so it holds them at group level.
        /// </summary>
        private static Connection ConvertToGroupConnection(RoyalFolder groupConnection, RTSZDocument document)
        {
            Connection group = ConnectionService.CreateConnectionInstance(ConnectionType.Group, false);
            group.Name = groupConnection.Name;

            AffectCredentialToConnection(group, groupConnection, document);

            group.Description = groupConnection.Description;
            group.CreationDateTime = GetDate(groupConnection.Created);
            group.CreatedBy = groupConnection.CreatedBy;
            SetGateway(groupConnection, document, group);

            return group;
        }


        /// <summary>
        /// Converts a remote desktop item. Numeric and flag fields go through ToInt and ToBool, so
        /// missing values fall back to 0 or false.
        /// </summary>
        private static Connection ConvertToRDPConnection(RoyalRDSConnection rdsConnection, RTSZDocument document)
        {
            Connection rdp = ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);
            rdp.Name = rdsConnection.Name;
            rdp.Url = rdsConnection.URI;

            // The port is appended unless it is missing, empty or exactly "3389". For example, URI "srv" with port
            // "3390" gives "srv:3390".
            if (!string.IsNullOrEmpty(rdsConnection.RDPPort) && rdsConnection.RDPPort != "3389")
            {
                rdp.Url = rdp.Url + ":" + rdsConnection.RDPPort;
            }

            rdp.MetaInformation.MAC = rdsConnection.PhysicalAddress;
            rdp.Description = rdsConnection.Description;
            AffectCredentialToConnection(rdp, rdsConnection, document);

            // The domain is always cleared, whatever the source item holds.
            rdp.RDP.Domain = string.Empty;
            rdp.CreationDateTime = GetDate(rdsConnection.Created);
            rdp.CreatedBy = rdsConnection.CreatedBy;

            rdp.ScreenColor = ToScreenColor(rdsConnection.ColorDepth);

            // A width of 0, including a missing or unparsable one, means fit to the parent window.
            // Otherwise width and height are parsed separately, so a missing height gives a custom
            // size of, for example, 1280×0.
            if (rdsConnection.DesktopWidth.ToInt() == 0)
            {
                rdp.ScreenSize = ScreenSize.FitToParentWindow;
                rdp.RDP.ScreenSizingMode = RDPScreenSizingMode.FitToConnectionWindow;
            }
            else
            {
                rdp.ScreenSize = ScreenSize.Custom;
                rdp.RDP.CustomWidth = rdsConnection.DesktopWidth.ToInt();
                rdp.RDP.CustomHeight = rdsConnection.DesktopHeight.ToInt();
            }

            // SmartSizing set to true overrides the sizing mode from either branch. Otherwise the
            // fit-to-window mode set above, or the instance's default for custom sizes, stays.
            rdp.RDP.ScreenSizingMode = rdsConnection.SmartSizing.ToBool() ? RDPScreenSizingMode.SmartSizingNonProportional : rdp.RDP.ScreenSizingMode;
            // DisplayMode 0 means embedded, and a missing DisplayMode also parses to 0, so such
            // items open embedded.
            rdp.OpenEmbedded = rdsConnection.DisplayMode.ToInt() == 0;
            // The source stores "persistence allowed", so the flag is inverted into "disable
            // cache".
            rdp.DisableBitmapCache = !rdsConnection.BitmapPersistence.ToBool();
            rdp.UsesHardDrives = rdsConnection.RedirectDrives.ToBool();

            string drives = rdsConnection.Drives;

            // Every character becomes its own drive entry, for example "CD" gives ["C", "D"]. When
            // Drives is null or empty, RedirectedDrives keeps its default.
            if (!string.IsNullOrEmpty(drives))
            {
                List<string> redirectedDrives = new List<string>();

                foreach (char t in drives)
                {
                    redirectedDrives.Add(t + string.Empty);
                }

                rdp.RDP.RedirectedDrives = redirectedDrives.ToArray();
            }

            rdp.MetaInformation.MAC = rdsConnection.PhysicalAddress;
            rdp.RDP.RedirectDirectX = rdsConnection.RedirectDirectX.ToBool();
            rdp.UsesSerialPorts = rdsConnection.RedirectPorts.ToBool();
            rdp.UsesPrinters = rdsConnection.RedirectPrinters.ToBool();
            rdp.UsesDevices = rdsConnection.RedirectDevices.ToBool();
            rdp.UsesSmartDevices = rdsConnection.RedirectSmartCards.ToBool();
            rdp.UsesClipboard = rdsConnection.RedirectClipboard.ToBool();
            rdp.Console = rdsConnection.ConnectToAdministerOrConsole.ToBool();

            // Windows key enabled means the keyboard hook stays on the local host; otherwise key
            // combinations go to the remote session.
            if (rdsConnection.EnableWindowsKey.ToBool())
            {
                rdp.KeyboardHook = KeyboardHook.LocalHost;
            }
            else
            {
                rdp.KeyboardHook = KeyboardHook.Remote;
            }

            // The source flags are "allow" settings while the targets are "disable" settings,
            // hence the negation.
            rdp.DisableWallpaper = !rdsConnection.AllowWallpaper.ToBool();
            rdp.DisableThemes = !rdsConnection.AllowThemes.ToBool();
            rdp.DesktopComposition = rdsConnection.AllowDesktopComposition.ToBool();
            rdp.FontSmoothing = rdsConnection.AllowFontSmoothing.ToBool();

            // The mode is parsed to int first, so a missing value becomes 0 and maps to no sound.
            rdp.SoundHook = ToSoundHook(rdsConnection.AudioRedirectionMode.ToInt());
            rdp.AlternateShell = rdsConnection.StartProgram;
            rdp.ShellWorkingDirectory = rdsConnection.WorkDir;
            SetGateway(rdsConnection, document, rdp);

            return rdp;
        }

        private static Connection ConvertToSecureGatewayConnection(RoyalSecureGateway gatewayConnection, RTSZDocument document)
        {
            Connection secureGateway = ConnectionService.CreateConnectionInstance(ConnectionType.PortForward, false);
            secureGateway.Name = gatewayConnection.Name;

            AffectGatewayCredentialToConnection(secureGateway, gatewayConnection, document);

            secureGateway.Description = gatewayConnection.Description;
            secureGateway.Terminal.Host = gatewayConnection.SecureGatewayHost;
            // A missing or non-numeric gateway port becomes 0.
            secureGateway.Terminal.HostPort = gatewayConnection.SecureGatewayPort.ToInt();
            secureGateway.Terminal.PortForwards = new PortForward[1];
            secureGateway.Terminal.PortForwards[0] = new PortForward("127.0.0.1", 3390, string.Empty, 0, PortForwardMode.Local, string.Empty);
            secureGateway.CreationDateTime = GetDate(gatewayConnection.Created);
            secureGateway.CreatedBy = gatewayConnection.CreatedBy;

            // Copies the item's own ID into SecureGatewayID. RoyalTSToConnection reads it right
            // after this call as the key in gatewayIdList, which maps old gateway IDs to new
            // connection IDs.
            gatewayConnection.SecureGatewayID = gatewayConnection.ID;

            return secureGateway;
        }

        /// <summary>
        /// The instance is created with the RDPConfigured type, and its ConnectionType is then
        /// replaced by Telnet or SSHShell according to IsTelnetConnection.
        /// </summary>
        private static Connection ConvertToTerminalConnection(RoyalSSHConnection sshConnection, RTSZDocument document)
        {
            Connection terminal = ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);

            if (sshConnection.IsTelnetConnection.ToBool())
            {
                terminal.ConnectionType = ConnectionType.Telnet;
            }
            else
            {
                terminal.ConnectionType = ConnectionType.SSHShell;
            }

            terminal.Name = sshConnection.Name;
            terminal.Terminal.Host = sshConnection.URI;
            terminal.Terminal.HostPort = sshConnection.Port.ToInt();
            terminal.Description = sshConnection.Description;

            AffectCredentialToConnection(terminal, sshConnection, document);

            terminal.CreationDateTime = GetDate(sshConnection.Created);
            terminal.CreatedBy = sshConnection.CreatedBy;
            SetGateway(sshConnection, document, terminal);

            return terminal;
        }

        /// <summary>
        /// Only host, port, mouse swap, view-only, credentials and gateway are copied; description
        /// and creation data are not set for VNC items.
        /// </summary>
        private static Connection ConvertToVNCConnection(RoyalVNCConnection vncConnection, RTSZDocument document)
        {
            Connection vnc = ConnectionService.CreateConnectionInstance(ConnectionType.VNC, false);

            vnc.Name = vncConnection.Name;
            vnc.VNC.Host = vncConnection.URI;
            vnc.VNC.Port = vncConnection.Port.ToInt();
            vnc.VNC.SwapMouseButtons = vncConnection.SwapMouseButtons.ToBool();
            vnc.VNC.ViewOnly = vncConnection.ViewOnly.ToBool();

            AffectCredentialToConnection(vnc, vncConnection, document);
            SetGateway(vncConnection, document, vnc);

            return vnc;
        }


        /// <summary>
        /// Web items always open embedded. Autofill is off unless AutoFillMapping has any text.
        /// </summary>
        private static Connection ConvertToWebConnection(RoyalWebConnection webConnection, RTSZDocument document)
        {
            Connection web = ConnectionService.CreateConnectionInstance(ConnectionType.WebBrowser, false);
            web.OpenEmbedded = true;

            web.Name = webConnection.Name;
            web.WebBrowserUrl = webConnection.URI;
            web.Description = webConnection.Description;

            web.Web.AutoFillLogin = false;

            // Only the presence of a mapping is checked, not its content. When one is present, the
            // fixed placeholder control IDs are used for the user name and password fields.
            if (!string.IsNullOrEmpty(webConnection.AutoFillMapping))
            {
                web.Web.AutoFillLogin = true;
                web.Web.UserNameControlId = "[UserName]";
                web.Web.PasswordControlId = "[Password]";
            }

            AffectCredentialToConnection(web, webConnection, document);

            web.CreationDateTime = GetDate(webConnection.Created);
            web.CreatedBy = webConnection.CreatedBy;
            SetGateway(webConnection, document, web);

            return web;
        }

        /// <summary>
        /// Returns an empty string for null input. The base64 data is laid out as a 40-byte salt at
        /// offset 0, a 16-byte check block at offset 48 and the encrypted password from offset 64.
        /// Any exception is logged silently and also gives an empty string, for example bad base64,
        /// data shorter than 64 bytes or an impossible length. A wrong file password usually fails
        /// the marker check and returns an empty string without a log entry.
        /// </summary>
        private static string DecryptPassword(string filePassword, string encryptedPassword)
        {
            if (encryptedPassword == null)
            {
                return string.Empty;
            }

            try
            {
                byte[] encryptedData = Convert.FromBase64String(encryptedPassword);

                byte[] salt = new byte[40];
                Array.Copy(encryptedData, 0, salt, 0, 40);

                // PBKDF2 with 1000 iterations over PASSWORD_SALT followed by the file password.
                // When no password dialog was shown, the file password is empty and only the salt
                // text is used.
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(PASSWORD_SALT + filePassword, salt, 1000);

                byte[] checkBytes = new byte[16];
                // Bytes 40 to 47 are not read; the check block starts at offset 48.
                Array.Copy(encryptedData, 48, checkBytes, 0, 16);

                byte[] key = rfc.GetBytes(32);
                byte[] iv = new byte[16];

                // The check block's IV is eight 0xFF bytes followed by eight zero bytes. The
                // password block later uses an all-zero IV.
                for (int i = 0; i < 8; i++)
                {
                    iv[i] = 0xFF;
                }

                byte[] decCheck = Cipher.Decrypt(checkBytes, Cipher.Type.Aes256Cbc, key, iv);

                // A correct key gives the ASCII marker "XTS1" in the first four decrypted bytes.
                // Any other value returns an empty string.
                if (decCheck[0] != (byte)'X' || decCheck[1] != (byte)'T' || decCheck[2] != (byte)'S' || decCheck[3] != (byte)'1')
                {
                    return string.Empty;
                }

                byte[] passwordLengthByteArray = new byte[8];
                Array.Copy(decCheck, 4, passwordLengthByteArray, 0, 8);

                // The stored length is little-endian. On a big-endian host the bytes are reversed
                // so that ToInt64 reads the same number.
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(passwordLengthByteArray);
                }

                long passwordLength = BitConverter.ToInt64(passwordLengthByteArray, 0);

                // Everything after the 64-byte header is ciphertext; for an 80-byte input that is
                // 16 bytes.
                byte[] encPassword = new byte[encryptedData.Length - 64];
                Array.Copy(encryptedData, 64, encPassword, 0, encryptedData.Length - 64);

                byte[] resultArray = Cipher.Decrypt(encPassword, Cipher.Type.Aes256Cbc, key, new byte[16]);

                // Cuts the decrypted block to the stored length. For example, length 5 keeps only
                // the first 5 bytes of a 16-byte result. A negative length, or one longer than the
                // result, throws and ends in the catch.
                byte[] resPassword = new byte[passwordLength];
                Array.Copy(resultArray, 0, resPassword, 0, passwordLength);

                return Encoding.UTF8.GetString(resPassword);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
            }

            return string.Empty;
        }

        /// <summary>
        /// TryParse uses the current culture, so the same date text can parse differently, or not
        /// at all, on machines with different regional settings.
        /// </summary>
        private static DateTime? GetDate(string dateStr)
        {
            if (DateTime.TryParse(dateStr, out DateTime result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Builds a backslash-separated path by following ParentID upward and putting each
        /// ancestor's name in front. For an item in folder "B" whose parent is "A", the result is
        /// "A\B". The walk stops at an empty ParentID or at an ID that matches no item.
        /// </summary>
        private static string GetGroup(RoyalBase royalBase, RTSZDocument document, bool isGroupConnection)
        {
            string result = string.Empty;

            if (royalBase == null || document == null)
            {
                return result;
            }

            string parentID = royalBase.ParentID;
            while (!string.IsNullOrEmpty(parentID))
            {
                RoyalBase folder = GetItemByID(parentID, document);
                if (folder == null)
                {
                    parentID = null;
                    continue;
                }

                string folderName = folder.Name;
                if (!string.IsNullOrEmpty(folderName) && !string.IsNullOrEmpty(result))
                {
                    result = folderName + "\\" + result;
                }
                else
                {
                    result = folderName;
                }

                parentID = folder.ParentID;
            }

            // A folder's own name is added, so a folder "B" under "A" gets "A\B" as its group, and
            // a top-level folder gets just its own name.
            if (isGroupConnection)
            {
                result = string.IsNullOrEmpty(result) ? royalBase.Name : result + "\\" + royalBase.Name;
            }

            return result;
        }

        /// <summary>
        /// Prefers the inline CredentialPassword, which RoyalTSToConnection has already decrypted
        /// for this item. Otherwise it finds a credential by CredentialId or, when that is empty,
        /// by the first RoyalCredential with the same CredentialName, and returns that credential's
        /// Password. Every failed lookup returns an empty string, never null.
        /// </summary>
        private static string GetPassword(ICredential credential, RTSZDocument document)
        {
            string password = credential.CredentialPassword;

            if (!string.IsNullOrEmpty(password))
            {
                return password;
            }

            string credentialID = credential.CredentialId;

            if (string.IsNullOrEmpty(credentialID))
            {
                string credentialName = credential.CredentialName;
                if (string.IsNullOrEmpty(credentialName))
                {
                    return string.Empty;
                }

                foreach (RoyalBase item in document.Items)
                {
                    if (credentialName != item.Name)
                    {
                        continue;
                    }

                    if (item is RoyalCredential)
                    {
                        credentialID = item.ID;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(credentialID))
            {
                return string.Empty;
            }

            // An ID that names an item other than a RoyalCredential leaves the password empty, so
            // the method returns an empty string.
            RoyalBase baseItem = GetItemByID(credentialID, document);

            if (baseItem == null)
            {
                return string.Empty;
            }

            if (baseItem is RoyalCredential)
            {
                password = (baseItem as RoyalCredential).Password;
            }


            if (!string.IsNullOrEmpty(password))
            {
                return password;
            }

            return string.Empty;
        }

        /// <summary>
        /// Same lookup order as GetPassword, but it reads CredentialUsername and then the linked
        /// credential's UserName.
        /// </summary>
        private static string GetUserName(ICredential credential, RTSZDocument document)
        {
            string userName = credential.CredentialUsername;

            if (!string.IsNullOrEmpty(userName))
            {
                return userName;
            }

            string credentialID = credential.CredentialId;

            if (string.IsNullOrEmpty(credentialID))
            {
                string credentialName = credential.CredentialName;
                if (string.IsNullOrEmpty(credentialName))
                {
                    return string.Empty;
                }

                foreach (RoyalBase item in document.Items)
                {
                    if (credentialName != item.Name)
                    {
                        continue;
                    }

                    if (item is RoyalCredential)
                    {
                        credentialID = item.ID;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(credentialID))
            {
                return string.Empty;
            }

            RoyalBase baseItem = GetItemByID(credentialID, document);

            if (baseItem == null)
            {
                return string.Empty;
            }

            if (baseItem is RoyalCredential)
            {
                userName = (baseItem as RoyalCredential).UserName;
            }

            if (!string.IsNullOrEmpty(userName))
            {
                return userName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Deserializes the XML, converts every item in document order, then runs two passes that
        /// need the full result: one points gateway links at new connection IDs, the other
        /// renumbers credentials.
        /// </summary>
        private static Connection[] RoyalTSToConnection(string xmlData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(RTSZDocument));
            Dictionary<string, string> gatewayIdList = new Dictionary<string, string>();

            using (TextReader reader = new StringReader(xmlData))
            {
                // Deserialize the xml data
                RTSZDocument result = (RTSZDocument)serializer.Deserialize(reader);

                // Only the first RoyalDocument item is checked. The password dialog appears only
                // when that item has a non-empty PasswordHash.
                RoyalDocument document = result.Items.FirstOrDefault(item => item is RoyalDocument) as RoyalDocument;
                string filePassword = string.Empty;
                if (document != null && !string.IsNullOrEmpty(document.PasswordHash))
                {
                    filePassword = UIService.ShowRoyalTSPasswordDialog();
                }

                List<Connection> resultConnections = new List<Connection>();

                // Imports new connections
                foreach (RoyalBase item in result.Items)
                {
                    Connection newConnection = null;

                    bool isGroupConnection = false;

                    if (item != null)
                    {
                        // Every non-null item is used through ICredential, and its
                        // CredentialPassword is replaced by the decrypted text before conversion.
                        // GetPassword and AffectCredentialToConnection therefore read plaintext.
                        ICredential itemCredential = item;
                        itemCredential.CredentialPassword = DecryptPassword(filePassword, itemCredential.CredentialPassword);
                    }

                    // Items of any type not listed below, such as the RoyalDocument itself,
                    // produce no connection and are skipped.
                    if (item is RoyalRDSConnection)
                    {
                        newConnection = ConvertToRDPConnection((RoyalRDSConnection)item, result);
                    }
                    else if (item is RoyalVNCConnection)
                    {
                        newConnection = ConvertToVNCConnection((RoyalVNCConnection)item, result);
                    }
                    else if (item is RoyalSSHConnection)
                    {
                        newConnection = ConvertToTerminalConnection((RoyalSSHConnection)item, result);
                    }
                    else if (item is RoyalSecureGateway)
                    {
                        RoyalSecureGateway royalSecureGateway = (RoyalSecureGateway)item;
                        // The gateway password is decrypted before conversion, because
                        // AffectGatewayCredentialToConnection copies it unchanged into
                        // HostPassword.
                        royalSecureGateway.SecureGatewayPassword = DecryptPassword(filePassword, royalSecureGateway.SecureGatewayPassword);
                        newConnection = ConvertToSecureGatewayConnection((RoyalSecureGateway)item, result);
                        // Maps the gateway's source ID, just copied into SecureGatewayID by the
                        // converter, to the new connection's ID. Two gateways with the same ID
                        // make Dictionary.Add throw, which ends the import.
                        gatewayIdList.Add((item as RoyalSecureGateway).SecureGatewayID, newConnection.ID.ToString());
                        // Gateway connections are hidden; they are meant to be reached through the
                        // VPN settings of the connections that use them.
                        newConnection.Visibility = DefaultBoolean.False;
                    }
                    else if (item is RoyalWebConnection)
                    {
                        newConnection = ConvertToWebConnection((RoyalWebConnection)item, result);
                    }
                    else if (item is RoyalFolder)
                    {
                        newConnection = ConvertToGroupConnection((RoyalFolder)item, result);
                        isGroupConnection = true;
                    }
                    else if (item is RoyalCredential)
                    {
                        newConnection = ConvertToCredentialConnection((RoyalCredential)item, filePassword);
                    }

                    if (newConnection != null)
                    {
                        // Every created connection, credentials included, gets its folder path as
                        // Group.
                        newConnection.Group = GetGroup(item, result, isGroupConnection);
                        resultConnections.Add(newConnection);
                    }
                }

                // Fix Gateway ID
                foreach (var x in resultConnections)
                {
                    string gatewayId;
                    // This runs as a separate pass because SetGateway stores the source gateway
                    // ID, and a connection may come before its gateway in item order. For example,
                    // an RDP item referencing gateway G, listed before G, gets G's new connection
                    // ID only here.
                    if (!string.IsNullOrEmpty(x.VPN.ExistingSessionID) && gatewayIdList.TryGetValue(x.VPN.ExistingSessionID, out gatewayId))
                    {
                        x.VPN.ExistingSessionID = gatewayId;
                    }
                }

                // Update credentials ID
                foreach (var credential in resultConnections.Where(x => x.ConnectionType == ConnectionType.Credential))
                {
                    // Every imported credential gets a fresh GUID, whatever ID
                    // ConvertToCredentialConnection kept. Each non-credential connection whose
                    // CredentialConnectionID equals the old ID as text is pointed at the new one.
                    // The fixed ID used for inherited credentials never matches.
                    var newCredentialID = Guid.NewGuid();
                    var oldCredentialID = credential.ID;
                    credential.ID = newCredentialID;

                    foreach (var connection in resultConnections.Where(x => x.ConnectionType != ConnectionType.Credential))
                    {
                        if (connection.CredentialConnectionID == oldCredentialID.ToString())
                        {
                            connection.CredentialConnectionID = newCredentialID.ToString();
                        }
                    }
                }

                // Return the new connections
                return resultConnections.ToArray();
            }
        }

        /// <summary>
        /// Inherited gateways only set Parent mode. A non-empty gateway GUID switches on an
        /// external SSH-tunnel VPN over the gateway. Guid.Parse throws on text that is not a GUID,
        /// which ends the whole import.
        /// </summary>
        private static void SetGateway(RoyalBase royalConnection, RTSZDocument document, Connection result)
        {
            if (royalConnection.SecureGatewayFromParent.ToBool())
            {
                result.VPN.Mode = VPNMode.Parent;
                return;
            }

            if (royalConnection.SecureGatewayID != null && Guid.Parse(royalConnection.SecureGatewayID) != Guid.Empty)
            {
                foreach (RoyalBase item in document.Items)
                {
                    if (item is RoyalSecureGateway && item.ID == royalConnection.SecureGatewayID)
                    {
                        // ExistingSessionID is set only when a gateway item with that ID exists.
                        // The VPN settings below are enabled even when none is found.
                        result.VPN.ExistingSessionID = royalConnection.SecureGatewayID;
                    }
                }

                result.VPN.Application = VPNApplication.SSHTunnel;
                result.VPN.Enabled = true;
                result.VPN.Mode = VPNMode.External;
                result.VPN.OverrideVisibility = false;
                result.VPN.UseOverSecureGateway = true;
                result.VPN.Visibility = DefaultBoolean.True;
            }
        }

        /// <summary>
        /// Maps a bit depth given as text to a color setting. "24" gives FullColor, "32" gives
        /// True, and null or any unlisted value falls back to Medium, the same as "16".
        /// </summary>
        private static ScreenColor ToScreenColor(string depth)
        {
            switch (depth)
            {
                case "8":
                    return ScreenColor.Color256;
                case "15":
                    return ScreenColor.High;
                case "16":
                    return ScreenColor.Medium;
                case "24":
                    return ScreenColor.FullColor;
                case "32":
                    return ScreenColor.True;
            }

            return ScreenColor.Medium;
        }

        /// <summary>
        /// 1 gives remote sound and 2 gives local sound with realtime music. 0, and any other
        /// number, gives no sound.
        /// </summary>
        private static SoundHook ToSoundHook(int setting)
        {
            switch (setting)
            {
                case 0:
                    return SoundHook.None;
                case 2:
                    return SoundHook.LocalSoundAndRealtimeMusic;
                case 1:
                    return SoundHook.RemoteSound;
            }

            return SoundHook.None;
        }
    }
}
