/*
 * Keeps a fixed registry of contact type descriptors, filled once by the static constructor, and
 * answers lookups against it. Both Find overloads scan the list in registration order, matching
 * the contact connection type and a sub-type compared upper-cased, with null treated as empty. The
 * IsSupported overloads build on Find and hand the descriptor to SupportManager. GetTypeID
 * composes an identifier string from the same type and sub-type pair.
 */
using System;
using System.Collections.Generic;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class ContactTypeManager
    {
        /// <summary>
        /// Filled only by Load; its order decides which descriptor Find returns when more than one
        /// would match.
        /// </summary>
        private static readonly List<ContactTypeDescriptor> descriptors = new List<ContactTypeDescriptor>();

        /// <summary>
        /// Builds a new array on each read, so callers cannot add or remove registry entries
        /// through it.
        /// </summary>
        public static ContactTypeDescriptor[] Descriptors => descriptors.ToArray();

        /// <summary>
        /// Runs before any member is first used, so Descriptors and Find always see the loaded
        /// list.
        /// </summary>
        static ContactTypeManager()
        {
            Load();
        }

        public static void EditContactCredentials(CredentialInfo credentialInfo, bool isViewMode)
        {
            UIService.EditContactCredentials(credentialInfo, isViewMode);
        }

        /// <summary>
        /// Returns the first descriptor whose type matches and whose sub-type equals
        /// connectionSubType ignoring case, so null and empty sub-types match each other; returns
        /// null when nothing matches.
        /// </summary>
        public static ContactTypeDescriptor Find(ContactConnectionType connectionType, string connectionSubType)
        {
            foreach (ContactTypeDescriptor d in descriptors)
            {
                if (d.ConnectionType == connectionType && d.SubType.NullToEmpty().ToUpper() == connectionSubType.NullToEmpty().ToUpper())
                {
                    return d;
                }
            }

            return null;
        }

        public static ContactTypeDescriptor Find(Connection connection)
        {
            // A null connection or one whose type is not Contact returns null before its meta
            // information is read.
            if (connection == null || connection.ConnectionType != ConnectionType.Contact)
            {
                return null;
            }

            foreach (ContactTypeDescriptor d in descriptors)
            {
                if (d.ConnectionType == connection.MetaInformation.ContactType && d.SubType.NullToEmpty().ToUpper() == connection.MetaInformation.ConnectionSubType.NullToEmpty().ToUpper())
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Default always yields "ContactDefault" whatever the sub-type; otherwise a null or empty
        /// sub-type gives the type name alone, and any other sub-type is appended directly with no
        /// separator.
        /// </summary>
        public static string GetTypeID(ContactConnectionType connectionType, string connectionSubType)
        {
            if (connectionType == ContactConnectionType.Default)
            {
                return "Contact" + connectionType.ToString();
            }

            if (string.IsNullOrEmpty(connectionSubType))
            {
                return connectionType.ToString();
            }

            return connectionType.ToString() + connectionSubType;
        }

        public static bool IsSupported(ConnectionMetaInformation connection)
        {
            ContactTypeDescriptor descriptor = ContactTypeManager.Find(connection.ContactType, connection.ConnectionSubType);
            // A type and sub-type pair with no descriptor counts as unsupported without asking
            // SupportManager.
            return descriptor != null && SupportManager.IsSupported(descriptor);
        }

        public static bool IsSupported(ContactConnectionType type, string subType)
        {
            ContactTypeDescriptor descriptor = ContactTypeManager.Find(type, subType);
            return descriptor != null && SupportManager.IsSupported(descriptor);
        }

        private static void Load()
        {
            descriptors.Add(new ContactTypeDefaultDescriptor());
            descriptors.Add(new ContactTypeEmployeeDescriptor());
            descriptors.Add(new ContactTypeCompanyDescriptor());
            descriptors.Add(new ContactTypeCustomerDescriptor());
            descriptors.Add(new ContactTypeSupplierDescriptor());
            descriptors.Add(new ContactTypeFamillyDescriptor());
            descriptors.Add(new ContactTypeSupportDescriptor());
        }
    }
}
