/*
 * P/Invoke bindings to libsecret for storing, looking up and clearing passwords synchronously,
 * together with the schema structures they marshal. Each call takes exactly one string attribute
 * name and value pair.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class LibSecretNative
    {
        public struct SecretSchema
        {
            public string name;
            public SecretSchemaFlags flags;

            /// <summary>
            /// ByValArray marshals the attributes inline as a fixed block of 12 entries rather than
            /// as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public SecretSchemaAttribute[] attributes;
        }

        public struct SecretSchemaAttribute
        {
            public string name;
            public SecretSchemaAttributeType type;
        }

        public enum SecretSchemaFlags
        {
            SECRET_SCHEMA_NONE = 0,
            /// <summary>
            /// In libsecret, this flag stops lookups from matching on the schema name attribute.
            /// </summary>
            SECRET_SCHEMA_DONT_MATCH_NAME = 1
        }


        public enum SecretSchemaAttributeType
        {
            SECRET_SCHEMA_ATTRIBUTE_STRING = 0,
            SECRET_SCHEMA_ATTRIBUTE_INTEGER,
            SECRET_SCHEMA_ATTRIBUTE_BOOLEAN
        }

        /// <summary>
        /// Removes the secret that matches the one attribute name/value pair, ended by the same
        /// null terminator as lookup. Error receives a native error pointer on failure.
        /// </summary>
        [DllImport("libsecret-1.so.0")]
        public static extern bool secret_password_clear_sync(ref SecretSchema schema, IntPtr cancellable, ref IntPtr error, string attributeStringName, string attributeStringKey, string finishWithNull = null);

        /// <summary>
        /// Returns the stored password as a managed string, or null when no secret matches the
        /// attribute pair.
        /// </summary>
        [DllImport("libsecret-1.so.0")]
        public static extern string secret_password_lookup_sync(ref SecretSchema schema, IntPtr cancellable, ref IntPtr error, string attributeStringName, string attributeStringKey, string finishWithNull = null);
         
        /// <summary>
        /// The password is stored under the given collection and label, and the trailing null again
        /// ends the attribute list.
        /// </summary>
        [DllImport("libsecret-1.so.0")]
        public static extern bool secret_password_store_sync(ref SecretSchema schema, string collection, string label, string password, IntPtr cancellable, ref IntPtr error, string attributeStringName, string attributeStringKey, string finishWithNull = null);
    }
}
