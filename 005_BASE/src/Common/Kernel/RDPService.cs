/*
 * Converts RDP-related values through the registered IRDPService: keyboard layouts as a DataTable
 * or as a name looked up by id string, and ScreenColor and AuthentificationLevel values as
 * numbers.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IRDPService (see ServiceContainer).
    public static class RDPService
    {
        public static IRDPService Instance => ServiceContainer.Resolve<IRDPService>();

        public static DataTable GetKeyboardLayoutDataTable() => Instance.GetKeyboardLayoutDataTable();

        public static string GetKeyboardLayoutName(string layoutID) => Instance.GetKeyboardLayoutName(layoutID);

        public static int GetColorIntValue(ScreenColor color) => Instance.GetColorIntValue(color);

        /// <summary>
        /// This returns uint while GetColorIntValue returns int, so the two results need a cast to
        /// be mixed.
        /// </summary>
        public static uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel) => Instance.GetAuthentificationLevelIntValue(authentificationLevel);
    }
}
