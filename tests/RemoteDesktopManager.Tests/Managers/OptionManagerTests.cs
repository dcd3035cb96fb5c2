/*
 * Checks that options saved through OptionManager go to the XDG configuration folder set up by the
 * shared ProgramState fixture and load back from it. It also covers offline security chosen in the
 * preferences view and recovery from a damaged options file. The tests change static option state
 * shared by the whole Program collection, so each ends by saving FilterMaxItem as 10 or by
 * resetting offline security.
 */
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
            // The first data source's ID is kept so the test can check that loading keeps the data
            // source list as well as the edited value.
            var dataSourceID = OptionManager.Options.DataSourceList[0].ID;
            Save(7);
            // The value in memory is changed after saving, so reading 7 back proves LoadOptions
            // read the file.
            OptionManager.Options.FilterMaxItem = 1;

            OptionManager.LoadOptions();

            Assert.Equal(Path.Combine(program.Folder, "config", "RemoteDesktopManager", "RemoteDesktopManager.cfg"), FileManager.CurrentOptionFileName);
            Assert.Equal(7, OptionManager.Options.FilterMaxItem);
            Assert.Equal(dataSourceID, OptionManager.Options.DataSourceList[0].ID);
            Save(10);
        }

        // Enhanced offline security, its password and its prompt, chosen on the Security page of the preferences, are saved.
        [Fact]
        public void OfflineSecurityChosenInThePreferencesIsSavedAndLoadedBack()
        {
            // The display and GTK must be ready before a GTK view can be built.
            Client.LayoutTests.Display.Ensure();
            Client.LayoutTests.GtkInit.Ensure();
            var view = new global::Client.Views.Preferences.SecurityPreferences.SecurityPreferencesView();
            // The private widgets are set through reflection, as a user would set them on the
            // page.
            ProgramState.Field<Gtk.RadioButton>(view, "rbEnhancedSecurity").Active = true;
            ProgramState.Field<Gtk.Entry>(view, "txtOfflineNewPassword").Text = "offline1";
            ProgramState.Field<Gtk.CheckButton>(view, "chkPromptForOfflineAccess").Active = true;
            try
            {
                Assert.True(view.Save());
                OptionManager.SaveOptions(true);
                OptionManager.LoadOptions();

                Assert.Equal(Daldevel.RemoteDesktopManager.OfflineSecurity.Password, OptionManager.Options.OfflineSecurity);
                Assert.True(OptionManager.Options.PromptForOfflineAccess);
                Assert.NotEqual(string.Empty, Daldevel.Utils.StringUtils.FromSecureString(OfflineManager.Password));
            }
            finally
            {
                // Offline security goes back to Default with an empty password, so later tests in
                // the collection don't inherit it.
                OfflineManager.ChangeOfflineSecurity(Daldevel.RemoteDesktopManager.OfflineSecurity.Default, string.Empty, false);
            }
        }

        [Fact]
        public void DamagedOptionsFileIsReplacedByItsBackup()
        {
            // Two saves leave 6 in the file, and the assertion below expects 5 from the backup
            // once the truncated XML makes the file unreadable.
            Save(5);
            Save(6);
            File.WriteAllText(FileManager.CurrentOptionFileName, "<Option><FilterMaxItem>");

            OptionManager.LoadOptions();

            Assert.Equal(5, OptionManager.Options.FilterMaxItem);
            Save(10);
        }
    }
}
