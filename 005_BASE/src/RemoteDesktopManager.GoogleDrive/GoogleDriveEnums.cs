namespace RemoteDesktopManager.GoogleDrive
{
    public enum GoogleDriveActionType
    {
        Transfer = 0,
        Copy = 1,
        Move = 2,
        Delete = 3,
        Rename = 4,
        NewDirectory = 5,
    }

    /// <summary>What a file put aside (e.g. by cut or copy in the file browser) will have done to it.</summary>
    public enum GoogleDriveFileOperation
    {
        None = 0,
        Copy = 1,
        Move = 2,
    }

    public enum GoogleDriveResultType
    {
        Success = 0,
        Error = 1,
        Cancelled = 2,
    }

    public enum GoogleDriveTransferType
    {
        Download = 0,
        Upload = 1,
    }
}
