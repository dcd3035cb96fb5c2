namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Kind of contact entry.</summary>
    public enum ContactConnectionType
    {
        /// <summary>
        /// The values are set explicitly, so changing one changes what an existing number means.
        /// </summary>
        Business = 0,
        Customer = 1,
        Employee = 2,
        Family = 3,
        Friend = 4,
        Personal = 5,
        Supplier = 6,
        Other = 7,
    }

    /// <summary>What a status of an entry does to it: nothing, locks it for the user who set it, disables it.</summary>
    public enum ConnectionStatusBehavior
    {
        /// <summary>
        /// Normal is 0, so it is the value of a status descriptor whose behaviour was never set.
        /// </summary>
        Normal = 0,
        Locked = 1,
        Disabled = 2,
        Warning = 3,
    }

    /// <summary>When the button of a session tool shows on the sessions it applies to.</summary>
    public enum MacroScriptToolVisibility
    {
        OnMouseOver = 0,
        Always = 1,
        Never = 2,
    }

    /// <summary>How an overview or dashboard page renders entries as HTML.</summary>
    public enum HtmlExportMode
    {
        Classic = 0,
        Overview = 1,
        NovaLight = 2,
        NovaDark = 3,
        Print = 4,
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Sub-family of a remote-connection session type (shown as a group in the new-entry window).</summary>
    public enum ConnectionRemoteConnectionCategory
    {
        /// <summary>
        /// None is 0, the value a session type gets when no category is given.
        /// </summary>
        None = 0,
        Remote = 1,
        SSH = 2,
        Web = 3,
        FileTransfer = 4,
        Cloud = 5,
        VirtualMachine = 6,
    }

    /// <summary>
    /// The severity of a notification, rising with the value from Notification to Alert.
    /// </summary>
    public enum NotificationInfoLevel
    {
        Notification = 0,
        Warning = 1,
        Alert = 2,
    }

    /// <summary>
    /// What a notification is about.
    /// </summary>
    public enum NotificationInfoType
    {
        Expiration = 0,
        Information = 1,
        License = 2,
    }
}
