using System.Linq;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The entries menu's file commands.</summary>
    public static class SessionMenuManager
    {
        private static readonly string[] ImportFilter = { "rdm", "xml" };

        /// <summary>Imports the entries of .rdm (or entry .xml) files chosen by the user into the selected folder.</summary>
        public static void DoImport()
        {
            string currentGroup = (Kernel.UIService.FrmMain as IConnectionSource)?.CurrentGroup ?? string.Empty;
            Kernel.UIService.ShowOpenPanel(ImportFilter, true, fileNames =>
            {
                if (fileNames == null || fileNames.Length == 0)
                    return;

                Kernel.ImportExportService.Instance.ImportOrLinkFiles(fileNames.Where(System.IO.File.Exists).ToArray(), false, currentGroup);
            });
        }
    }
}
