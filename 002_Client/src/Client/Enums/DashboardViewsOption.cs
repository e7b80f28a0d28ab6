/*
 * Lists the sections a dashboard can show, from overviews and documentation to logs, permissions
 * and password lists.
 */
namespace Client.Enums
{
    public enum DashboardViewsOption
    {
        OVERVIEW,
        ROOT_OVERVIEW,
        DOCUMENTATION,
        ATTACHMENTS,
        MACRO_SCRIPT_TOOLS,
        MANAGEMENT_TOOLS,
        ASSET,
        LOGS,
        RECORDINGS,
        PERMISSIONS,
        REFERENCED_BY,
        ENTRIES,
        PASSWORD_LIST,
    }
}
