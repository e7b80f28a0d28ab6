/*
 * Registers add-ons and answers questions about them. Add-on metadata is read once from an
 * embedded XML manifest, filtered to entries tagged for the running application, and cached. That
 * cache answers name, info and missing-add-on queries for connections. Load installs the service
 * provider that add-ons call back into, then registers built-in add-ons. Every Register overload
 * first goes through ValidateAddOn, which rejects an ID already registered for the same type and
 * records a descriptor, before handing the add-on to the manager for its kind. Encrypt and Decrypt
 * build a per-add-on key from Key() and the add-on ID.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class AddOnManager
    {
        /// <summary>
        /// Filled on the first read of AddOnInfos. GetAddOnInfos never returns null, so after that
        /// first read the manifest is not parsed again, even when it yielded an empty array.
        /// </summary>
        private static AddOnInfo[] addOnInfos;
        public static AddOnInfo[] AddOnInfos
        {
            get
            {
                if (addOnInfos == null)
                {
                    addOnInfos = GetAddOnInfos();
                }

                return addOnInfos;
            }
        }

        /// <summary>
        /// Resolves a display name from a connection sub type or an add-on ID string.
        /// </summary>
        public static string AddOnName(string addOnID)
        {
            if (string.IsNullOrEmpty(addOnID)) return addOnID;

            // A registered connection type descriptor whose SubType equals the string wins over
            // the manifest.
            var name = ConnectionTypeManager.Descriptors.Where(d => d.SubType == addOnID).Select(d => d.Name).FirstOrDefault();

            if (!string.IsNullOrEmpty(name)) return name;


            // A string that is not a GUID makes the Guid constructor throw, and the input itself
            // is returned. A valid GUID missing from the manifest yields null from the Guid
            // overload, not the input.
            try
            {
                return AddOnName(new Guid(addOnID));
            }
            catch
            {
                return addOnID;
            }
        }

        /// <summary>
        /// Null when no manifest entry has this ID.
        /// </summary>
        public static string AddOnName(Guid addOnID)
        {
            return AddOnInfos.Where(a => a.AddOnID == addOnID).Select(a => a.Name).FirstOrDefault();
        }

        /// <summary>
        /// The key is Key() followed by addOnID, so Decrypt only reverses Encrypt when it gets the
        /// same add-on ID string, including its casing and format.
        /// </summary>
        public static string Decrypt(string encryptedValue, string addOnID)
        {
            return UnsafeEncryptionManager.Deobfuscate(encryptedValue, Key() + addOnID);
        }

        public static string Encrypt(string value, string addOnID)
        {
            return UnsafeEncryptionManager.Obfuscate(value, Key() + addOnID);
        }

        public static AddOnInfo GetAddOnInfo(Guid addOnID)
        {
            return AddOnInfos.FirstOrDefault(addOnInfo => addOnInfo.AddOnID == addOnID);
        }

        /// <summary>
        /// Matches on LanguageID rather than AddOnID and returns the first entry found, or null.
        /// </summary>
        public static AddOnInfo GetAddOnInfo(string languageID)
        {
            return AddOnInfos.FirstOrDefault(addOnInfo => addOnInfo.LanguageID == languageID);
        }

        /// <summary>
        /// Null connection gives null, not an empty array; GetMissingAddOns skips that case.
        /// </summary>
        public static string[] GetMissingAddOnID(Connection connection)
        {
            if (connection == null) return null;

            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(connection);

            if (descriptor == null)
            {
                // When no connection type matches, the sub type is reported as missing only if it
                // parses as a GUID; otherwise nothing is reported.
                if (connection.ConnectionSubType.IsGuid())
                {
                    return new string[] { connection.ConnectionSubType };
                }
                else return ArrayUtils.Empty;
            }
            else return descriptor.GetMissingAddOnID(connection);
        }

        /// <summary>
        /// Gathers the missing add-on IDs of all connections into one list without duplicates,
        /// keeping first-seen order and casing.
        /// </summary>
        public static string[] GetMissingAddOns(IEnumerable<Connection> connectionList)
        {
            if (connectionList == null) return ArrayUtils.Empty;

            List<string> addOnIDList = new List<string>();

            foreach (Connection connection in connectionList)
            {
                string[] missingIDList = GetMissingAddOnID(connection);

                if (missingIDList == null) continue;

                foreach (string id in missingIDList)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        string missingID = id;

                        // Duplicates are found by comparing upper-cased strings, so "ab12..." and
                        // "AB12..." count once and only the first spelling is kept.
                        if (!addOnIDList.Exists(s => s.ToUpper() == missingID.ToUpper()))
                        {
                            Guid addOnID;
                            try
                            {
                                // An ID that cannot be parsed as a GUID is logged at debug level
                                // and skipped.
                                addOnID = new Guid(id);
                            }
                            catch (FormatException ex)
                            {
                                LogManager.LogDebug(ex);
                                continue;
                            }
                            // Only IDs that the manifest knows are returned; unknown GUIDs are
                            // dropped.
                            if (GetAddOnInfo(addOnID) != null) addOnIDList.Add(id);
                        }
                    }
                }
            }

            return addOnIDList.ToArray();
        }

        /// <summary>
        /// True only for an add-on connection type for which no connection type descriptor is
        /// registered.
        /// </summary>
        public static bool IsMissingAddOn(Connection connection)
        {
            if (connection == null) return false;

            return (connection.ConnectionType == ConnectionType.COM_AddOn && ConnectionTypeManager.Find(connection) == null);
        }

        /// <summary>
        /// The comparison is exact against Guid.ToString(), which is lowercase with hyphens, so
        /// stored IDs in another case or format do not match.
        /// </summary>
        public static bool IsOptionalAddOnInstalled(Guid addOnID, string[] dataSourceInstalledAddOns = null)
        {
            // When a data source list is given it replaces the options list rather than adding to
            // it.
            if (dataSourceInstalledAddOns != null)
                return dataSourceInstalledAddOns.ToList().Exists(s => s == addOnID.ToString());

            return OptionManager.Options.InstalledAddOns.ToList().Exists(s => s == addOnID.ToString());
        }

        public static bool IsOptionalAddOnInstalled(VPNTypeDescriptor descriptor)
        {
            if (descriptor == null) return false;

            var descAddOn = descriptor as AddOnVPNTypeDescriptor;
            // A descriptor that is not backed by an add-on counts as installed.
            if (descAddOn == null) return true;

            return IsOptionalAddOnInstalled(descAddOn.AddOn.AddOnID);
        }

        /// <summary>
        /// Empty tags mean every application is supported. Otherwise each comma-separated tag is
        /// trimmed and compared ignoring case: "RDM, Mac" matches an application tag of "mac".
        /// </summary>
        public static bool IsSupportedApplication(string tags)
        {
            if (string.IsNullOrEmpty(tags))
                return true;
            string[] tagList = tags.Split(',');

            if (ArrayUtils.IsNullOrEmpty(tagList))
                return true;

            return tagList.Any(value => value.Trim().ToUpper() == ApplicationManager.Descriptor.ApplicationTag.ToUpper());
        }

        /// <summary>
        /// Services are initialised before the built-in add-ons register, so they are in place when
        /// those add-ons are created. The built-ins pass no file name.
        /// </summary>
        public static void Load()
        {
            AddOnServices.Init(new AddonServiceProvider());

            RegisterIntegrated(new global::RemoteDesktopManager.AddOn.TheGreenBowVPNAddOn());
            RegisterIntegrated(new global::RemoteDesktopManager.AddOn.NoMachineAddOn());
        }

        /// <summary>
        /// Exposes AddOnManager encryption, the clipboard and message display to add-ons through
        /// IAddOnServices.
        /// </summary>
        public class AddonServiceProvider : IAddOnServices
        {
            public string Decrypt(string encryptedValue, string addOnID)
            {
                return AddOnManager.Decrypt(encryptedValue, addOnID);
            }

            public string Encrypt(string value, string addOnID)
            {
                return AddOnManager.Encrypt(value, addOnID);
            }

            public void SetClipboardText(string text)
            {
                ClipboardManager.SetText(text);
            }

            public void ShowMessage(string message)
            {
                UIService.ShowMessage(message);
            }
        }

        /// <summary>
        /// Record of one accepted add-on, built by ValidateAddOn.
        /// </summary>
        public class AddOnDescriptor
        {
            public AddOnDescriptor(string fileName, string name, string version, IImage image, Guid addOnID, AddOnType addOnType)
            {
                this.FileName = fileName;
                this.Name = name;
                this.Version = version;
                this.Image = image;
                this.AddOnID = addOnID;
                this.AddOnType = addOnType;
            }

            public Guid AddOnID { get; private set; }

            public AddOnType AddOnType { get; private set; }

            public string FileName { get; private set; }

            public IImage Image { get; private set; }

            public string Name { get; private set; }

            public string Version { get; private set; }

            /// <summary>
            /// Shows the name with the bare file name, for example "Tool (x.dll)". Built-in add-ons
            /// have a null file name, which gives "Tool ()".
            /// </summary>
            public override string ToString()
            {
                return Name + " (" + Path.GetFileName(FileName) + ")";
            }
        }

        /// <summary>
        /// Every add-on that passed ValidateAddOn, of any type. Used only to detect a second
        /// registration of the same ID and type.
        /// </summary>
        private static readonly List<AddOnDescriptor> addOnDescriptors = new List<AddOnDescriptor>();

        public static void Register(string addOnFileName, ISessionAddOn sessionAddOn, bool isAddOn)
        {
            // The descriptor is recorded here even when the add-on is then rejected below for
            // supporting neither embedded nor external mode.
            if (!ValidateAddOn(sessionAddOn, addOnFileName, AddOnType.Session)) return;

            if (!sessionAddOn.SupportEmbedded && !sessionAddOn.SupportExternal)
            {
                // Nothing supported 
                return;
            }
            else 
                ConnectionTypeManager.RegisterAddOn(sessionAddOn, isAddOn);
        }

        public static void Register(string addOnFileName, IVPNAddOn vpnAddOn, bool isAddOn)
        {
            if (!ValidateAddOn(vpnAddOn, addOnFileName, AddOnType.VPN)) return;

            VPNManager.RegisterAddOn(vpnAddOn, isAddOn);
        }

        /// <summary>
        /// isAddOn is not passed on to SessionToolManager.
        /// </summary>
        public static void Register(string addOnFileName, ISessionToolAddOn sessionToolAddOn, bool isAddOn)
        {
            if (!ValidateAddOn(sessionToolAddOn, addOnFileName, AddOnType.SessionTool)) return;

            SessionToolManager.RegisterAddOn(sessionToolAddOn);
        }

        public static void Register(string addOnFileName, IApplicationToolAddOn applicationToolAddOn, bool isAddOn)
        {
            if (!ValidateAddOn(applicationToolAddOn, addOnFileName, AddOnType.ApplicationTool)) return;

            ApplicationToolManager.RegisterAddOn(applicationToolAddOn, isAddOn);
        }

        public static void Register(string addOnFileName, IDataEntryAddOn dataEntryAddOn, bool isAddOn)
        {
            if (!ValidateAddOn(dataEntryAddOn, addOnFileName, AddOnType.DataEntry)) return;

            DataEntryConnectionTypeManager.RegisterAddOn(dataEntryAddOn, isAddOn);
        }

        /// <summary>
        /// Import add-ons are only recorded as descriptors; no other manager is told about them.
        /// </summary>
        public static void Register(string addOnFileName, ISessionImportAddOn sessionImportAddOn, bool isAddOn)
        {
            ValidateAddOn(sessionImportAddOn, addOnFileName, AddOnType.Import);
        }

        /// <summary>
        /// Integrated overloads register with no file name and isAddOn false.
        /// </summary>
        public static void RegisterIntegrated(ISessionImportAddOn importAddOn)
        {
            Register(null, importAddOn, false);
        }

        public static void RegisterIntegrated(IVPNAddOn2 vpnAddOn)
        {
            Register(null, vpnAddOn, false);
        }

        public static void RegisterIntegrated(ISessionAddOn sessionAddOn)
        {
            Register(null, sessionAddOn, false);
        }

        public static void RegisterIntegrated(IDataEntryAddOn dataEntryAddOn)
        {
            Register(null, dataEntryAddOn, false);
        }

        /// <summary>
        /// Maps an add-on type to its resource label; unknown values give an empty string.
        /// </summary>
        public static string ToString(AddOnType addOnType)
        {
            switch (addOnType)
            {
                case AddOnType.Session:
                    return BusinessResources.AddOnType_Session;
                case AddOnType.VPN:
                    return BusinessResources.AddOnType_VPN;
                case AddOnType.Import:
                    return BusinessResources.AddOnType_Import;
                case AddOnType.SessionTool:
                    return BusinessResources.AddOnType_SessionTool;
                case AddOnType.ApplicationTool:
                    return BusinessResources.AddOnType_ApplicationTool;
                case AddOnType.DataSource:
                    return BusinessResources.AddOnType_DataSource;
                case AddOnType.DataEntry:
                    return BusinessResources.AddOnType_DataEntry;
                default:
                    return string.Empty;
            }
        }

        private static AddOnInfo[] GetAddOnInfos()
        {
            // The manifest is an embedded resource deserialized as an AddOnInfo array.
            var addonInfos = (AddOnInfo[])SerializationManager.LoadObjectFromString(ManifestManager.GetText("Daldevel.RemoteDesktopManager.Services.Resources.Addoninfo50.xml"), typeof(AddOnInfo[]));
            // A failed deserialization gives an empty array rather than null.
            if (addonInfos == null) return new AddOnInfo[0];

            return addonInfos.Where(addOnInfo => IsSupportedApplication(addOnInfo.ApplicationTag)).ToArray();
        }

        /// <summary>
        /// A duplicate needs both the same ID and the same type, so one ID may be registered once
        /// per add-on type.
        /// </summary>
        private static bool IsAlreadyRegistered(Guid addOnID, AddOnType addOnType)
        {
            return addOnDescriptors.Any(addOnInfo => addOnInfo.AddOnID == addOnID && addOnInfo.AddOnType == addOnType);
        }

        private static string Key()
        {
            return "ADDON_OBFUSCATION_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Null is rejected silently. A duplicate shows an error naming the add-on and returns
        /// false. Otherwise the add-on is recorded and true is returned.
        /// </summary>
        private static bool ValidateAddOn(IAddOn addOn, string addOnFileName, AddOnType addOnType)
        {
            if (addOn == null) return false;

            if (IsAlreadyRegistered(addOn.AddOnID, addOnType))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.DuplicateAddOnID, addOn.Name, addOn.AddOnID));
                return false;
            }

            IImage image = addOn.SmallImage;

            // Add-ons without their own small image get the generic session add-on image.
            if (image == null)
                image = ImageResources.SessionAddOnSmall;


            // Added only after the duplicate check, so the first registration of an ID and type is
            // kept and later ones are refused.
            addOnDescriptors.Add(new AddOnDescriptor(addOnFileName, addOn.Name, FileUtils.GetFileVersion(addOnFileName), image, addOn.AddOnID, addOnType));
            return true;
        }
    }
}
