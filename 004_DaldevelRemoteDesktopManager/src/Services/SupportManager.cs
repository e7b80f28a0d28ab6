/*
 * Decides which connection, credential, data entry, group and document types can be added or
 * edited, and which add-ons and sub-types are supported. Three static lookup tables are each built
 * the first time their property is read and then kept for the process. One maps type values to
 * Add/Edit flags, one maps add-on ids to true, and one maps sub-type names to true. IsSupported
 * and IsAddSupport both check the type table first. A type value whose text is "AddOn" is then
 * answered from the add-on table by the descriptor's lowercased sub-type, and its flags are
 * ignored. IsSubTypeSupported reads only the sub-type table.
 */
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SupportManager
    {
        /// <summary>
        /// Bit flags, so a type can allow adding, editing, both or neither; AddEdit is 3, the OR of
        /// Add (1) and Edit (2).
        /// </summary>
        [Flags]
        private enum SupportedAction
        {
            None = 0,
            Add = 1,
            Edit = 2,
            AddEdit = Add | Edit
        }

        /// <summary>
        /// Add-on ids, as text, mapped to whether they are supported; filled lazily by
        /// BuildSupportedAddOnDictionary.
        /// </summary>
        private static Dictionary<string, bool> supportedAddOn;

        /// <summary>
        /// Builds the table on the first read, and later reads return the same instance. A table
        /// built early keeps whatever state the kernel services had at that moment.
        /// </summary>
        private static Dictionary<string, bool> SupportedAddOn
        {
            get
            {
                if (SupportManager.supportedAddOn == null)
                {
                    SupportManager.BuildSupportedAddOnDictionary();
                }

                return SupportManager.supportedAddOn;
            }
        }

        /// <summary>
        /// Keyed by object, so values from several separate type families share one table; each
        /// key's flags say whether Add, Edit or both are allowed.
        /// </summary>
        private static Dictionary<object, SupportedAction> supportedDescriptor;

        /// <summary>
        /// Same lazy pattern: the table is built once, so the development-computer check inside the
        /// builder is read only on that first access.
        /// </summary>
        private static Dictionary<object, SupportedAction> SupportedDescriptor
        {
            get
            {
                if (SupportManager.supportedDescriptor == null)
                {
                    SupportManager.BuildSupportedDescriptorDictonary();
                }

                return SupportManager.supportedDescriptor;
            }
        }

        /// <summary>
        /// Sub-type names are compared case-sensitively, since the dictionary uses the default
        /// string comparer.
        /// </summary>
        private static Dictionary<string, bool> supportedSubTypes;

        private static Dictionary<string, bool> SupportedSubTypes
        {
            get
            {
                if (SupportManager.supportedSubTypes == null)
                {
                    SupportManager.BuildSupportedSubTypes();
                }

                return SupportManager.supportedSubTypes;
            }
        }

        public static bool IsAddSupport(IConnectionTypeDescriptor descriptor)
        {
            // A null descriptor is never addable.
            if (null == descriptor)
            {
                return false;
            }

            // TypeValue is used as the key as it is, so it is found only if it equals a registered
            // value.
            object typeValue = descriptor.TypeValue;
            // Type values missing from the table are not addable, whatever their sub-type.
            if (SupportManager.SupportedDescriptor.ContainsKey(typeValue))
            {
                // This check compares the value's text rather than the value, and it runs only for
                // type values already present in the table.
                if (typeValue.ToString() == "AddOn")
                {
                    // The sub-type is lowercased before lookup, so an add-on id is found only if
                    // it was stored in lowercase; a null SubType throws at ToLower.
                    string subType = descriptor.SubType.ToLower();
                    // An unknown id yields false rather than throwing, because ContainsKey is
                    // checked before the indexer.
                    return SupportManager.SupportedAddOn.ContainsKey(subType) && SupportManager.SupportedAddOn[subType];
                }
                else
                {
                    // Edit-only types fail this test while still passing IsSupported.
                    return (SupportManager.SupportedDescriptor[typeValue] & SupportedAction.Add) == SupportedAction.Add;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive match: "NativeSSH" is supported and "nativessh" is not, and a null
        /// name throws from ContainsKey.
        /// </summary>
        public static bool IsSubTypeSupported(string subType)
        {
            return SupportManager.SupportedSubTypes.ContainsKey(subType) && SupportManager.SupportedSubTypes[subType];
        }

        /// <summary>
        /// Unlike IsAddSupport, a type passes with either flag, so an Edit-only entry counts as
        /// supported but not as addable.
        /// </summary>
        public static bool IsSupported(IConnectionTypeDescriptor descriptor)
        {
            if (null == descriptor)
            {
                return false;
            }

            object typeValue = descriptor.TypeValue;
            // This is the same table check as in IsAddSupport, and add-on types take the same
            // branch, so for them IsSupported and IsAddSupport always agree.
            if (SupportManager.SupportedDescriptor.ContainsKey(typeValue))
            {
                if (typeValue.ToString() == "AddOn")
                {
                    string subType = descriptor.SubType.ToLower();
                    return SupportManager.SupportedAddOn.ContainsKey(subType) && SupportManager.SupportedAddOn[subType];
                }
                else
                {
                    // Only an entry registered as None fails here; Vault on a computer that is not
                    // a development computer is one example.
                    return (SupportManager.SupportedDescriptor[typeValue] != SupportedAction.None);
                }
            }

            return false;
        }

        /// <summary>
        /// Registers one add-on as supported: the session add-on of the first descriptor whose
        /// SessionAddOn is a NoMachineAddOn, keyed by its AddOnID as text. The kernel's connection
        /// type service must already hold such a descriptor; with none, FirstOrDefault yields null
        /// and reading SessionAddOn throws.
        /// </summary>
        private static void BuildSupportedAddOnDictionary()
        {
            SupportManager.supportedAddOn = new Dictionary<string, bool>();
            
            // connection types
            SupportManager.supportedAddOn.Add(
                ((AddOnConnectionTypeDescriptor)RemoteDesktopManager.Kernel.Kernel.ConnectionTypeService.Descriptors.Where(addOn => addOn is AddOnConnectionTypeDescriptor && ((AddOnConnectionTypeDescriptor)addOn).SessionAddOn is NoMachineAddOn).FirstOrDefault()).SessionAddOn.AddOnID.ToString(),
                true);
        }

        private static void BuildSupportedDescriptorDictonary()
        {
            // Dictionary.Add throws on a key that is already present, so each type value may be
            // registered only once. Same-named members of different types, such as
            // CredentialResolverConnectionType.SecretServer and GroupConnectionType.SecretServer,
            // are separate keys.
            SupportManager.supportedDescriptor = new Dictionary<object, SupportedAction>();

            #region DataEntry

            // Connections
            SupportManager.supportedDescriptor.Add(ConnectionType.Variable, SupportedAction.AddEdit);
            // Every plain connection type listed here allows both adding and editing. A type left
            // out of this method is unsupported for both checks.
            SupportManager.supportedDescriptor.Add(ConnectionType.Generic, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.Script, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.WebBrowser, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.DevToolsSystem, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.PasswordOne, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.SSHShell, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.SSHTunnel, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.Telnet, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.LogMeIn, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(ConnectionType.PuttyTel, SupportedAction.AddEdit);

            ////Credential
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.Default, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.TrueKey, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.PasswordList, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.PrivateKey, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.AzureKeyVault, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.SecretServer, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.PMPro, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.PasswordSafe, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.Bitwarden, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.CyberArkAim, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.CyberArk, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.ConnectionString, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.Passwordstate, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.OTP, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.DPS, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.LastPass, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.Dashlane, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.OnePassword, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.PleasantPasswordServer, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.KasperskyPasswordManager, SupportedAction.AddEdit);
            // Vault is registered on every machine, but only a development computer gives it
            // AddEdit. Elsewhere it gets None, so both IsSupported and IsAddSupport return false
            // for it even though the key exists.
            if (RemoteDesktopManager.Kernel.Kernel.SystemService.IsDevelopmentComputer)
            {
                SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.Vault,
                    SupportedAction.AddEdit);
            }
            else
            {
                SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.Vault,
                    SupportedAction.None);
            }
            // The remaining credential resolver types are AddEdit again.
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.PassPortal, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.DaldevelHub, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.KeeperEnterprise, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.TeamPass, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(CredentialResolverConnectionType.ZohoVault, SupportedAction.AddEdit);


            // Data entries
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Alarm, SupportedAction.AddEdit);
            // Data entry types are all AddEdit, so each one is both supported and addable.
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.BankInfo, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Credential, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.PaymentCreditCardAccount, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Web, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.EmailAccount, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Other, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Passport, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.SafeDeposit, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.SecureNote, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Software, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.DriverLicense, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.SocialSecurityNumber, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Membership, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.Wifi, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.CryptocurrencyStorage, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DataEntryConnectionType.DoorEntryCode, SupportedAction.AddEdit);

            #endregion

            #region Group

            // Every group type listed here allows both adding and editing.
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Group, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Picklist, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.VirtualGroup, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.MetaGroup, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Universal, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.SecretServer, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.AzureLogAnalytics, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.AzureDevOps, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.TfsHierarchyGroup, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.PowerShell, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.HashiCorpVaultFolder, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.BitwardenVaultFolder, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Folder, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Workstation, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Server, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Site, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Device, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Printer, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Customer, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Company, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Database, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Identity, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Domain, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(GroupConnectionType.Software, SupportedAction.AddEdit);

            #endregion Group

            #region Document

            // Document types are all AddEdit. Keys here are DocumentConnectionType values, so
            // Credential does not clash with DataEntryConnectionType.Credential.
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Attachement, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.CredentialEntry, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Credential, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Document, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.DocumentPasswordOne, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.DocumentImage, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.DocumentImagePasswordOne, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.DocumentKeePassV4, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Glyptodon, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Note, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.OnePasswordManager, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.WebPage, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Task, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Macro, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Ticket, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.MacroPasswordOne, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.DocumentBitwardenV4, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.BitwardenManager, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Pdf, SupportedAction.AddEdit);
            SupportManager.supportedDescriptor.Add(DocumentConnectionType.Spreadsheet, SupportedAction.AddEdit);

            #endregion

        }

        private static void BuildSupportedSubTypes()
        {
            // Built in one collection initializer, and every listed sub-type maps to true, so
            // presence alone decides the answer.
            SupportManager.supportedSubTypes = new Dictionary<string, bool> {
                {"FileZilla",       true },
                {"NativeTelnet",    true },
                {"NativeSSHShell",  true  },
                {"NativeSSH",       true }
            };
        }
    }
}
