/*
 * Declares 23 action kinds, from copying entry fields through session, entry, folder and admin
 * actions to check-in and check-out. None has an explicit value, so each takes its position:
 * COPY_DOMAIN is 0 and CHECK_OUT is 22.
 */
namespace Client.Enums
{
    public enum DashboardActionType
    {
        COPY_DOMAIN,

        COPY_PASSWORD,

        COPY_USERNAME,

        COPY_USERNAME_PASSWORD,

        OPEN_SESSION,

        CLOSE_SESSION,

        EDIT_SESSION,

        ADD_ENTRY,

        ADD_SESSION,

        ADD_FOLDER,

        ADD_CREDENTIALS,

        ADD_DATA_ENTRY,

        ADMIN_VAULT_SETTINGS,

        ADMIN_SYSTEM_SETTINGS,

        ADMIN_SYSTEM_PERMISSIONS,

        NAVIGATE_URL,

        UPDATE_DOCUMENT,

        SAVE_DOCUMENT_AS,

        VIEW_PASSWORD,

        REVOKE_TEMPORARY_ACCESS,

        VIEW,

        CHECK_IN,

        CHECK_OUT
    }
}
