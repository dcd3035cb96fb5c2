namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Where the content of a document entry is kept.</summary>
    public enum DocumentDataMode
    {
        LocalFile = 0,
        FullPath = 1,
        Inline = 2,
        Attachment = 3,
        PrivateAttachment = 4,
        Webbrowser = 5,
    }

    /// <summary>How a PDF document entry is shown.</summary>
    public enum PDFViewerType
    {
        Default = 0,
        Embedded = 1,
        External = 2,
        Browser = 3,
        Windows = 4,
    }
}
