/*
 * Menu contract bound to a WaykControl: three settable feature toggles and parameterless actions
 * for zoom, file transfer, chat and closing, plus remote execution by WaykRemoteExecutionType and
 * two mouse-button enums.
 */
using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager;

namespace Client.Views.Controls.WaykNow
{
    /// <summary>
    /// Sequential values, not flags; Middle is 2 and Right is 3, the reverse of WaykMouseButtons.
    /// </summary>
    public enum GtkMouseButtons
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 3
    }

    public interface IWaykMenu
    {
        WaykControl Control { get; }

        bool FileTransferEnabled { get; set; }
        bool ChatEnabled { get; set; }
        bool RemoteExecutionEnabled { get; set; }

        void MnuZoomAuto();
        void MnuZoomIn();
        void MnuZoomOut();
        void MnuZoomInitial();

        void MnuFileTransferSendFile();
        void MnuShowFileTransferOrRemoteExecution();
        void MnuExecs(WaykRemoteExecutionType type);
        void MnuShowChat();
        void MnuClose();
    }

    /// <summary>
    /// Bit flags stored in a byte, so buttons combine: Left | Right is 0x03.
    /// </summary>
    [System.Flags]
    public enum WaykMouseButtons : byte
    {
        None = 0x00,
        Left = 0x01,
        Right = 0x02,
        Middle = 0x04,
    }
}
