using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ImportExportManager
    {
        /// <summary>
        /// Files dropped on the main window (from a file manager): entry files (.rdm, .xml) are imported, other files
        /// become document entries, in the folder selected in the navigation.
        /// </summary>
        public static void ImportDropppedFiles(object sender, Gtk.DragDataReceivedArgs args)
        {
            bool success = false;
            try
            {
                // The names are collected fully before the import starts.
                string[] fileNames = DroppedFileNames(args.SelectionData).ToArray();
                if (fileNames.Length > 0)
                {
                    // The group is an empty name when the main window is not a connection source
                    // or has no selection.
                    string currentGroup = (Kernel.UIService.FrmMain as IConnectionSource)?.CurrentGroup ?? string.Empty;
                    Kernel.ImportExportService.Instance.ImportOrLinkFiles(fileNames, false, currentGroup);
                    success = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex.ToString());
            }
            finally
            {
                // Finish is always called so the drag source learns the outcome. Success is false
                // when there were no files or the import threw. Passing false for delete tells the
                // source to keep its files.
                Gtk.Drag.Finish(args.Context, success, false, args.Time);
            }
        }

        // The local files of a drop: its URI list (text/uri-list: file://... one per line), or plain paths one per line.
        private static IEnumerable<string> DroppedFileNames(Gtk.SelectionData data)
        {
            if (data == null || data.Length <= 0)
                yield break;

            byte[] bytes = data.Data ?? new byte[0];
            // Trailing NUL characters are dropped so the last line parses.
            string text = System.Text.Encoding.UTF8.GetString(bytes).TrimEnd('\0');
            foreach (string item in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Trim()))
            {
                // Lines starting with '#' are comments in a text/uri-list.
                if (item.Length == 0 || item.StartsWith("#", StringComparison.Ordinal))
                    continue;

                // File URIs become local paths with escapes decoded ("%20" becomes a space). Other
                // URIs such as http ones are skipped, and plain absolute paths are kept as they
                // are.
                if (Uri.TryCreate(item, UriKind.Absolute, out Uri uri) && uri.IsFile)
                    yield return uri.LocalPath;
                else if (item.StartsWith("/", StringComparison.Ordinal))
                    yield return item;
            }
        }
    }
}
