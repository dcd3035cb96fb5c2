namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: video.</summary>
    public class VideoDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public VideoDocumentTypeDescriptor()
            : base("Video", DocumentConnectionType.Other, "DocumentVideo", "mp4", "avi", "mkv", "mov", "wmv", "webm")
        {
        }

        public override string SubType => "Video";
    }
}
