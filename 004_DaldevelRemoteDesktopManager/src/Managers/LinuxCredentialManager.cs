/*
 * Stores and reads passwords through libsecret's secret service calls, keyed by one string
 * attribute under a schema whose name the caller supplies. Both public methods build the same
 * one-attribute schema through GetCredentialSchema, so a password stored with a given schema name
 * and key is found again only with that same pair. The attribute name constant serves as both the
 * schema attribute and the lookup key name, so the two must stay equal.
 */
using System;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LinuxCredentialManager
    {
        private const string SCHEMA_ATTRIBUTE_STRING = "SourcePassword";

        public static bool TryGetPassword(string schemaName, string key, out SecureString password)
        {
            var error = IntPtr.Zero;
            var schema = GetCredentialSchema(schemaName);
            // libsecret takes attributes as name/value pairs ended by null, here the single
            // "SourcePassword" pair. The method returns true only when a non-null, non-empty
            // password came back, so an empty stored value reads as not found.
            password = SecureStringHelper.FromString(LibSecretNative.secret_password_lookup_sync(ref schema, IntPtr.Zero, ref error, SCHEMA_ATTRIBUTE_STRING, key, null));
            return password != null && password.Length != 0;
        }

        public static bool TryStorePassword(string schemaName, string key, SecureString password)
        {
            var error = IntPtr.Zero;
            var schema = GetCredentialSchema(schemaName);
            // The password goes into the "default" collection with the label "Source Password". It
            // is turned into a plain string for the native call, and the bool result of the store
            // call is returned as is.
            return LibSecretNative.secret_password_store_sync(ref schema, "default", "Source Password", SecureStringHelper.ToString(password), IntPtr.Zero, ref error, SCHEMA_ATTRIBUTE_STRING, key, null);
        }

        private static LibSecretNative.SecretSchema GetCredentialSchema(string schemaName)
        {
            var schema = new LibSecretNative.SecretSchema
            {
                name = schemaName,
                attributes = new LibSecretNative.SecretSchemaAttribute[]
                {
                    new LibSecretNative.SecretSchemaAttribute
                    {
                        name = SCHEMA_ATTRIBUTE_STRING,
                        type = LibSecretNative.SecretSchemaAttributeType.SECRET_SCHEMA_ATTRIBUTE_STRING
                    }
                },
                flags = LibSecretNative.SecretSchemaFlags.SECRET_SCHEMA_NONE
            };
            return schema;
        }
    }
}
