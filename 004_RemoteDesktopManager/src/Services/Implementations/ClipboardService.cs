/*
 * Moves plain text, secrets and entries through the desktop clipboard by way of ClipboardManager.
 * Copying entries clones each one and rewrites its folder paths relative to the deepest folder the
 * selection shares. The clones are then stored as serialized clipboard text. Paste reads that text
 * back only when ReadConnections accepts it, clones each entry as a new one and re-roots its
 * folders under the target group. CanPaste runs the same ReadConnections test, so it deserializes
 * the clipboard text every time it is read. Plain and secret text are checked for emptiness and
 * then handed to the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The desktop clipboard: text, secrets (taken back off after a while, see <see cref="ClipboardManager"/>) and
    /// entries, which travel as the XML of an entry list with folder paths relative to the copied selection.
    /// </summary>
    public class ClipboardService : IClipboardService
    {
        public string ServiceName => nameof(ClipboardService);

        /// <summary>
        /// True whenever ReadConnections gives a non-null array, so a serialized list with no
        /// entries also counts as pasteable.
        /// </summary>
        public bool CanPaste => ReadConnections(ClipboardManager.GetText()) != null;

        public void Copy(Connection[] connections, Connection[] currentSelection, ConnectionCopyParameters copyParameters)
        {
            if (connections == null || connections.Length == 0)
            {
                return;
            }

            // Folders are made relative to the current selection when there is one, else to the
            // copied entries themselves. Example: a selection in "A\B" and "A\C" gives the base
            // "A", so an entry in "A\B\X" is copied as "B\X".
            string baseFolder = CommonParentFolder(currentSelection != null && currentSelection.Length > 0 ? currentSelection : connections);
            var copies = new List<Connection>();
            foreach (Connection connection in connections.Where(c => c != null))
            {
                Connection copy = connection.Copy(copyParameters);
                // When the copy parameters ask for the group name to be reset, the group is left
                // exactly as Connection.Copy produced it.
                if (copyParameters == null || !copyParameters.ResetGroupName)
                {
                    copy.Group = RelativeFolder(copy.Group, baseFolder);
                }

                copies.Add(copy);
            }

            // The array is stored as ordinary text; ReadConnections later recognizes it by its XML
            // and its ArrayOfConnection root.
            ClipboardManager.SetText(SerializationManager.SaveObjectToString(copies.ToArray()));
        }

        public bool Copy(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            ClipboardManager.Copy(value);
            return true;
        }

        public bool CopySecure(string value, bool showEmptyMessage = false)
        {
            // Empty input never reaches the clipboard. The message appears only when asked for,
            // and false is returned either way.
            if (string.IsNullOrEmpty(value))
            {
                if (showEmptyMessage)
                {
                    Kernel.UIService.ShowMessage(Properties.MsgResources.NothingToCopy);
                }

                return false;
            }

            return ClipboardManager.CopySecure(value);
        }

        public string GetText()
        {
            return ClipboardManager.GetText();
        }

        /// <summary>The entries on the clipboard, as new entries (new IDs) placed under <paramref name="currentGroup"/>.</summary>
        public Connection[] Paste(string currentGroup)
        {
            Connection[] connections = ReadConnections(ClipboardManager.GetText());
            if (connections == null)
            {
                return new Connection[0];
            }

            var pasted = new List<Connection>();
            foreach (Connection connection in connections.Where(c => c != null))
            {
                // Clone(false) is the form used here and in ImportFromRDMFile with GenerateNewIDs,
                // so pasted entries are added as new ones beside the originals.
                Connection clone = connection.Clone(false);
                // The relative folders stored by Copy are re-rooted under the target group; see
                // CombineFolder.
                clone.Group = CombineFolder(currentGroup, clone.Group);
                pasted.Add(clone);
            }

            return pasted.ToArray();
        }

        public bool SetText(string value)
        {
            ClipboardManager.SetText(value);
            return true;
        }

        private static Connection[] ReadConnections(string text)
        {
            // Three cheap tests run before any parse: the text is not blank, it is XML, and it
            // contains the root element name of a serialized Connection array (ordinal,
            // case-sensitive). Ordinary copied text therefore returns null without a
            // deserialization attempt.
            if (string.IsNullOrWhiteSpace(text) || !SerializationManager.IsXml(text) || text.IndexOf("<ArrayOfConnection", StringComparison.Ordinal) < 0)
            {
                return null;
            }

            return SerializationManager.LoadObjectFromString<Connection[]>(text, true);
        }

        private static string CommonParentFolder(IEnumerable<Connection> connections)
        {
            string common = null;
            foreach (Connection connection in connections.Where(c => c != null))
            {
                // A folder entry counts from its parent, so copying folder "A\B" keeps "B" in the
                // relative path. Other entries count from their own GroupMain, with null treated
                // as the root "".
                string folder = connection.ConnectionType == ConnectionType.Group ? ParentFolder(connection.GroupMain) : connection.GroupMain ?? string.Empty;
                if (common == null)
                {
                    common = folder;
                    continue;
                }

                // Shortens the common folder one level at a time until the folder equals it or
                // lies beneath it. The added backslash stops "A\Bc" from matching "A\B". Example:
                // common "A\B\C" and folder "A\B\D" give "A\B". The loop ends at the root "" at
                // the latest.
                while (common.Length > 0 && !(folder == common || folder.StartsWith(common + "\\", StringComparison.OrdinalIgnoreCase)))
                {
                    common = ParentFolder(common);
                }
            }

            // Still null only when no non-null entry was seen, which is reported as the root.
            return common ?? string.Empty;
        }

        private static string ParentFolder(string folder)
        {
            // Keeps the text before the last backslash: "A\B\C" gives "A\B", and a name with no
            // backslash gives the root "".
            int index = (folder ?? string.Empty).LastIndexOf('\\');
            return index < 0 ? string.Empty : folder.Substring(0, index);
        }

        private static string RelativeFolder(string groups, string baseFolder)
        {
            // groups is a semicolon-separated list of folders. With no base or no groups, nothing
            // needs rewriting.
            if (string.IsNullOrEmpty(baseFolder) || string.IsNullOrEmpty(groups))
            {
                return groups ?? string.Empty;
            }

            // A folder equal to the base becomes "", and a folder below it loses the base and its
            // backslash; others stay as they are. Example with base "A": "A;A\B;X" becomes ";B;X".
            return string.Join(";", groups.Split(';').Select(g =>
                string.Equals(g, baseFolder, StringComparison.OrdinalIgnoreCase) ? string.Empty
                : g.StartsWith(baseFolder + "\\", StringComparison.OrdinalIgnoreCase) ? g.Substring(baseFolder.Length + 1) : g));
        }

        private static string CombineFolder(string currentGroup, string groups)
        {
            if (string.IsNullOrEmpty(currentGroup))
            {
                return groups ?? string.Empty;
            }

            if (string.IsNullOrEmpty(groups))
            {
                return currentGroup;
            }

            // The inverse of RelativeFolder: an empty folder becomes currentGroup, and any other
            // folder is placed beneath it. Example: "Work" with ";B;X" gives "Work;Work\B;Work\X".
            return string.Join(";", groups.Split(';').Select(g => string.IsNullOrEmpty(g) ? currentGroup : currentGroup + "\\" + g));
        }
    }
}
