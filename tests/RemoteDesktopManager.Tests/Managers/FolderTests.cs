using System;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    [Collection("Program")]
    public class FolderTests
    {
        // Dropping a folder row of the tree onto another folder: the folder rows hand their group names.
        [Fact]
        public void AFolderMovedIntoAnotherTakesItsEntriesAlong()
        {
            // A folder entry's Group is its own path, so "moved" sits inside MoveSource.
            ProgramState.Add(Folder("MoveSource"), Folder("MoveTarget"), new Connection { ConnectionType = ConnectionType.Putty, Name = "moved", Group = "MoveSource" });
            ConnectionManager.RefreshConnections();

            // The folder is passed by group name with no entries. Its contents move with it under
            // the target, so MoveSource becomes MoveTarget\MoveSource.
            GroupConnectionManager.MoveConnections(ConnectionManager.DataSource, null, "MoveTarget", new Connection[0], new[] { "MoveSource" }, 0);

            // Reloaded so the check reads what the data source saved, not the objects in memory.
            ConnectionManager.RefreshConnections();
            Assert.Equal("MoveTarget\\MoveSource", ConnectionManager.Connections.First(c => c.Name == "moved").Group);
        }

        // Renaming a folder in the tree renames its folder entry, not only the paths.
        [Fact]
        public void ARenamedFolderEntryHasTheNewName()
        {
            Connection folder = ProgramState.Add(Folder("RenameBefore"))[0];
            ConnectionManager.RefreshConnections();

            ActionManager.RenameGroup("RenameBefore", "RenameAfter", Guid.Empty);

            // Reloaded so the name comes from the data source.
            ConnectionManager.RefreshConnections();
            Assert.Equal("RenameAfter", ConnectionManager.Connections.First(c => c.ID == folder.ID).Name);
        }

        /// <summary>
        /// A folder is a Group entry whose Group equals its own name.
        /// </summary>
        private static Connection Folder(string name)
        {
            return new Connection { ConnectionType = ConnectionType.Group, Name = name, Group = name };
        }
    }
}
