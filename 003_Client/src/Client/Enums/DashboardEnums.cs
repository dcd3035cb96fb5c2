namespace Client.Enums
{
    // The actions a dashboard offers as buttons.
    public enum DashboardActionType
    {
        OPEN_SESSION,
        CLOSE_SESSION,
        EDIT_SESSION,
        ADD_ENTRY,
        ADD_SESSION,
        ADD_FOLDER,
        ADD_CREDENTIALS,
        ADD_DATA_ENTRY,
        COPY_USERNAME,
        COPY_PASSWORD,
        COPY_USERNAME_PASSWORD,
        COPY_DOMAIN,
        VIEW_PASSWORD,
        UPDATE_DOCUMENT,
        SAVE_DOCUMENT_AS,
        ADMIN_SYSTEM_SETTINGS,
        ADMIN_VAULT_SETTINGS
    }

    // The secondary views a dashboard can show below its overview.
    public enum DashboardViewsOption
    {
        OVERVIEW,
        ROOT_OVERVIEW,
        ENTRIES,
        DOCUMENTATION,
        ASSET,
        ATTACHMENTS,
        LOGS,
        PASSWORD_LIST,
        PERMISSIONS,
        RECORDINGS,
        REFERENCED_BY,
        MACRO_SCRIPT_TOOLS,
        MANAGEMENT_TOOLS
    }
}
