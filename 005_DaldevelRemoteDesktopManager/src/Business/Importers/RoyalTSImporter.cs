/*
 * Turns a serialized RTSDocument session list into an array of RDP Connection objects, reading it
 * from a file path or from an XML string. Both public entry points deserialize and then pass the
 * result to the private Import(RTSDocument), which checks the document's protection level and
 * walks every category and its connections. ConvertToConnection maps each entry's string fields
 * onto a new connection through the IsTrue, ToInt, ToScreenColor and ToSoundHook helpers. A saved
 * password is decoded by Decrypt, which uses GetRawData, GetSalt and GetRijndaelWith. Users are
 * told about failures through UIService dialogs rather than exceptions.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Importers.RoyalTS;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Collections.Generic;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    public static class RoyalTSImporter
    {
        #region Methods

        /// <summary>
        /// Decrypts the specified encrypted value.
        /// </summary>
        /// <param name="encryptedValue">The encrypted value.</param>
        /// <param name="password">The password.</param>
        public static string Decrypt(string encryptedValue, string password)
        {
            try
            {
                if (string.IsNullOrEmpty(encryptedValue))
                {
                    return string.Empty;
                }

                string original;


                var rawData = GetRawData(encryptedValue);
                using (MemoryStream memory = new MemoryStream())
                {
                    // The key and IV come from Rfc2898DeriveBytes over the password and the 8-byte
                    // salt, so the same password and salt always rebuild the same decryptor.
                    using (CryptoStream stream = new CryptoStream(memory, GetRijndaelWith(new Rfc2898DeriveBytes(password, GetSalt(rawData))).CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        // Offset 8 skips the salt bytes that GetSalt already read.
                        stream.Write(rawData, 8, rawData.Length - 8);
                        // Closing flushes the final padded block into the memory stream, so the
                        // decrypted bytes must be read only after this call.
                        stream.Close();
                        original = Encoding.UTF8.GetString(memory.ToArray());
                    }
                }

                return original;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Imports the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static Connection[] Import(string fileName)
        {
            if (!File.Exists(fileName))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheRoyalTSSessionList, false);
                return new Connection[0];
            }

            var found = SerializationManager.LoadObjectFromFile<RTSDocument>(fileName, true);
            return Import(found);
        }

        /// <summary>
        /// Imports from file content.
        /// </summary>
        /// <param name="fileContent">Content of the file.</param>
        public static Connection[] ImportFromFileContent(string fileContent)
        {
            if (string.IsNullOrEmpty(fileContent))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheRoyalTSSessionList, false);
                return new Connection[0];
            }

            var found = SerializationManager.LoadObjectFromString<RTSDocument>(fileContent, true);
            return Import(found);
        }

        /// <summary>
        /// Converts to connection.
        /// </summary>
        /// <param name="connectionTS">The connection ts.</param>
        private static Connection ConvertToConnection(RTSDocumentCategoriesRTSCategoryConnectionsRTSConnection connectionTS)
        {
            // Builds one RDP connection from a single entry. Boolean fields are strings, and
            // IsTrue counts only "true" in any letter case as set.
            var conn = ConnectionService.CreateConnectionInstance(ConnectionType.RDP, false);

            conn.Name = connectionTS.ConnectionName;

            conn.Url = connectionTS.Host;

            // The standard RDP port 3389 is left out of the URL. For example, Host "srv" with port
            // "3390" gives "srv:3390", while port "3389" or an empty port leaves "srv".
            if (!string.IsNullOrEmpty(connectionTS.RdpPort) && connectionTS.RdpPort != "3389")
            {
                conn.Url += ":" + connectionTS.RdpPort;
            }

            conn.MetaInformation.MAC = connectionTS.PhysicalAddress;
            conn.Description = connectionTS.Description;        

            conn.RDP.UserName = connectionTS.User;
            conn.RDP.Domain = connectionTS.Domain;

            if (!string.IsNullOrEmpty(connectionTS.SavedPassword))
            {
                // The saved password is decrypted with a fixed key string. If decryption fails,
                // the password becomes an empty string.
                conn.RDP.Password = Decrypt(connectionTS.SavedPassword, "ROYALTS_PASSWORD_KEY_PLACEHOLDER");
            }

            conn.ScreenColor = ToScreenColor(connectionTS.ColorDepth);

            if (IsTrue(connectionTS.AutoExpand))
            {
                conn.ScreenSize = ScreenSize.LastWindowsSize;
                conn.RDP.ScreenSizingMode = RDPScreenSizingMode.FullScreen;
            }
            else
            {
                conn.ScreenSize = ScreenSize.Custom;
                conn.RDP.CustomWidth = ToInt(connectionTS.DesktopWidth);
                conn.RDP.CustomHeight = ToInt(connectionTS.DesktopHeight);
            }           

            // A true SmartSize replaces any mode set above, including the full-screen mode chosen
            // for AutoExpand. Otherwise the earlier mode is kept.
            conn.RDP.ScreenSizingMode = IsTrue(connectionTS.SmartSize) ? RDPScreenSizingMode.SmartSize : conn.RDP.ScreenSizingMode;
            conn.OpenEmbedded = !IsTrue(connectionTS.ExternalWindow);
            conn.DisableBitmapCache = !IsTrue(connectionTS.BitmapCaching);

            conn.UsesHardDrives = IsTrue(connectionTS.RedirectDisks);
            conn.UsesSerialPorts = IsTrue(connectionTS.RedirectPorts);
            conn.UsesPrinters = IsTrue(connectionTS.RedirectPrinters);
            conn.UsesSmartDevices = IsTrue(connectionTS.RedirectSmartCard);

            conn.Console = IsTrue(connectionTS.ConnectToConsole);

            // Windows keys go to the remote session at all times when enabled. Otherwise they go
            // to it only in full-screen mode.
            if(IsTrue(connectionTS.EnableWindowsKeys))
            {
                conn.KeyboardHook = KeyboardHook.Always;
            }
            else
            {
                conn.KeyboardHook = KeyboardHook.FullScreenMode;
            }
            
            conn.DisableWallpaper = !IsTrue(connectionTS.AllowWallpaper);
            conn.DisableThemes = !IsTrue(connectionTS.AllowThemes);

            conn.DesktopComposition = IsTrue(connectionTS.DesktopComposition);

            conn.FontSmoothing = IsTrue(connectionTS.FontSmoothing);

            conn.SoundHook = ToSoundHook(connectionTS.AudioSetting);

            conn.AlternateShell = connectionTS.StartProgram;
            conn.ShellWorkingDirectory = connectionTS.WorkDir;

            return conn;
        }

        /// <summary>
        /// Gets the raw data.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Invalid input value</exception>
        private static byte[] GetRawData(string value)
        {
            // Convert.FromBase64String throws a FormatException on text that is not valid Base64.
            // Decrypt catches it.
            var rawData = Convert.FromBase64String(value);
            // At least 8 bytes are needed so that GetSalt can read its salt without going out of
            // range.
            if (rawData.Length < 8)
            {
                throw new System.ArgumentException("Invalid input value");
            }
            return rawData;
        }

        /// <summary>
        /// Gets the rijndael with.
        /// </summary>
        /// <param name="keyGenerator">The key generator.</param>
        private static Rijndael GetRijndaelWith(DeriveBytes keyGenerator)
        {
            // Rijndael.Create defaults to a 128-bit block and a 256-bit key. The generator
            // therefore gives 16 bytes for the IV and then the next 32 bytes for the key.
            Rijndael symmetricAlgorithm = Rijndael.Create();
            // The IV must be taken before the key, because each GetBytes call continues the same
            // derived byte sequence. Swapping these two lines would produce different values.
            symmetricAlgorithm.IV = keyGenerator.GetBytes(symmetricAlgorithm.BlockSize / 8);
            symmetricAlgorithm.Key = keyGenerator.GetBytes(symmetricAlgorithm.KeySize / 8);
            return symmetricAlgorithm;
        }

        /// <summary>
        /// Gets the salt.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        private static byte[] GetSalt(byte[] rawData)
        {
            // Copies the first 8 bytes of the decoded data. GetRawData has already made sure those
            // bytes exist.
            var newSalt = new byte[8];
            for (int i = 0; i < newSalt.Length; i++)
            {
                newSalt[i] = rawData[i];
            }
            return newSalt;
        }

        /// <summary>
        /// Imports the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        private static Connection[] Import(RTSDocument document)
        {
            // A document that fails to deserialize, or has no categories, gives an error dialog
            // and an empty array.
            if (document == null || document.Categories == null)
            {
                UIService.ShowErrorMessage(MsgResources.UnableToLoadTheRoyalTSSessionFromXML, false);
                return new Connection[0];
            }

            // At level "1" the user may continue after a warning about encrypted passwords, and
            // answering No returns null. At level "2" the import always stops with null after a
            // warning.
            if (document.Level == "1")
            {
                if (UIService.ShowYesNoQuestionMessage(MsgResources.RoyalTSUnableToImportEncryptedPasswordContinue) == System.Windows.Forms.DialogResult.No)
                {
                    return null;
                }
            }
            else if (document.Level == "2")
            {
                UIService.ShowWarningMessage(MsgResources.TheRoyalTSFileIsEncryptedUseTheApplicationTo, false);
                return null;
            }
            
            var connections = new List<Connection>();
            foreach (var rgroup in document.Categories)
            {
                foreach (var rconn in rgroup.Connections)
                {
                    var conn = ConvertToConnection(rconn);
                    if (conn != null)
                    {
                        // Each connection takes its category's name as its group, so the grouping
                        // is kept one level deep.
                        conn.Group = rgroup.CategoryName;
                        connections.Add(conn);
                    }
                }
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Determines whether the specified value is true.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value is true; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsTrue(string value)
        {
            // Matches only the text "true", ignoring case. Values such as "1" or "yes" count as
            // false.
            return value.AreCaseInsensitiveEquals("true");
        }

        /// <summary>
        /// Converts to an int.
        /// </summary>
        /// <param name="value">The value.</param>
        private static int ToInt(string value)
        {
            try
            {
                // For example, "1024" gives 1024. An empty, null, non-numeric or out-of-range
                // value throws, and the method then returns 0.
                return int.Parse(value);
            }
            catch
            {
               
            }
            return 0;
        }

        /// <summary>
        /// Converts to the screen color.
        /// </summary>
        /// <param name="depth">The depth.</param>
        private static ScreenColor ToScreenColor(string depth)
        {
            // Maps the colour-depth names to ScreenColor values. A null or unknown name falls
            // through to the 65K-colour setting, the same as BPP16_HighColor.
            switch (depth)
            {
                case "BPP8_256Colors":
                    return ScreenColor.Screen256Colors;
                case "BPP15_HighColor":
                    return ScreenColor.Screen32KColors;
                case "BPP16_HighColor":
                    return ScreenColor.Screen65KColors;
                case "BPP24_TrueColor":
                    return ScreenColor.Screen16MColors;
                case "BPP32_TrueColor":
                    return ScreenColor.Screen24BitsColors;
                default:
                    return ScreenColor.Screen65KColors;
            }            
        }

        /// <summary>
        /// Converts to the sound hook.
        /// </summary>
        /// <param name="setting">The setting.</param>
        private static SoundHook ToSoundHook(string setting)
        {
            // Maps the audio setting names. A null or unknown value gives UseHook, the same result
            // as PlayOnClient.
            switch (setting)
            {
                case "PlayNoSound":
                    return SoundHook.DoNotUseHook;
                case "PlayOnClient":
                    return SoundHook.UseHook;
                case "PlayOnRemote":
                    return SoundHook.LocalSoundOnly;
            }
            return SoundHook.UseHook;
        }

        #endregion
    }
}
