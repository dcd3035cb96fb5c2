namespace Daldevel.RemoteDesktopManager.Managers
{
    // Colour families of the built-in icons and of the dashboard charts (ImagePaletteManager gives each its colour).
    public enum ImagePaletteType
    {
        Default,
        Color,
        Contact,
        Credential,
        DarkEnabled,
        DataEntry,
        Document,
        Group,
        ImagePaletteHostMembers,
        Old,
        OveriewWarning,
        PasswordAgeOverMoreThanAYear,
        PasswordAgeOverSixMonths,
        PasswordAgeRecent30Day,
        Requests,
        Role,
        Session,
        SessionScriptTool,
        SubConnection,
        Synchronizer,
        VPN
    }
}
