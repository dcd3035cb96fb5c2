using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    /// <summary>The settings file in the user's configuration folder ($XDG_CONFIG_HOME/RemoteDesktopManager).</summary>
    [Collection("Program")]
    public class OptionManagerTests
    {
        /// <summary>
        /// The fixture gives the temporary folder that the settings file is expected under.
        /// </summary>
        private readonly ProgramState program;

        public OptionManagerTests(ProgramState program)
        {
            this.program = program;
        }

        private static void Save(int filterMaxItem)
        {
            OptionManager.Options.FilterMaxItem = filterMaxItem;
            OptionManager.SaveOptions(true);
        }

        [Fact]
        public void OptionsAreSavedInTheConfigurationFolderAndLoadedBack()
        {
            var dataSourceID = OptionManager.Options.DataSourceList[0].ID;
            Save(7);
            // Changed in memory after the save, so a loaded 7 can only come from the file.
            OptionManager.Options.FilterMaxItem = 1;

            OptionManager.LoadOptions();

            Assert.Equal(Path.Combine(program.Folder, "config", "RemoteDesktopManager", "RemoteDesktopManager.cfg"), FileManager.CurrentOptionFileName);
            Assert.Equal(7, OptionManager.Options.FilterMaxItem);
            Assert.Equal(dataSourceID, OptionManager.Options.DataSourceList[0].ID);
            // Saved back to 10 so later loads in other tests start from the usual value.
            Save(10);
        }

        [Fact]
        public void DamagedOptionsFileIsReplacedByItsBackup()
        {
            // Two saves leave the 5 in the backup when 6 is written. A damaged file then loads the
            // value saved before the last one.
            Save(5);
            Save(6);
            File.WriteAllText(FileManager.CurrentOptionFileName, "<Option><FilterMaxItem>");

            OptionManager.LoadOptions();

            Assert.Equal(5, OptionManager.Options.FilterMaxItem);
            Save(10);
        }
    }
}
