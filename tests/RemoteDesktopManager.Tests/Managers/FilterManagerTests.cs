using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    /// <summary>The search box of the navigation tree (its text is the main window's Filter).</summary>
    [Collection("Program")]
    public class FilterManagerTests
    {
        private static readonly Connection Web = new Connection { ConnectionType = ConnectionType.Putty, Name = "frontend", Host = "WEB1.prod.example" };
        private static readonly Connection Db = new Connection { ConnectionType = ConnectionType.Putty, Name = "db", Host = "db1.test.example" };

        /// <summary>
        /// The stub UI answers the main window's Filter getter from Answers. The entry is removed
        /// afterwards, so later calls get null again.
        /// </summary>
        private static bool[] Search(string filter)
        {
            ProgramState.Answers["get_Filter"] = filter;
            try
            {
                return new[] { FilterManager.Include(Web), FilterManager.Include(Db) };
            }
            finally
            {
                ProgramState.Answers.Remove("get_Filter");
            }
        }

        [Fact]
        public void FilterMatchesNamesAndTheHostsWhenTheOptionsSaySo()
        {
            // Matching ignores case. "web1" finds the host "WEB1.prod.example", and "DB" finds the
            // name "db".
            Assert.Equal(new[] { true, false }, Search("web1"));
            Assert.Equal(new[] { false, true }, Search("DB"));

            OptionManager.Options.IncludeHostInFilter = false;
            try
            {
                // Without the host, "web1" matches neither name.
                Assert.Equal(new[] { false, false }, Search("web1"));
            }
            finally
            {
                OptionManager.Options.IncludeHostInFilter = true;
            }
        }

        [Fact]
        public void FilterWordsMustAllMatchUnlessJoinedByOrOperator()
        {
            // Every space-separated word must match the name or the host. "prod" is only in the
            // frontend host, and "test" is only in the db host.
            Assert.Equal(new[] { true, false }, Search("web prod"));
            Assert.Equal(new[] { false, false }, Search("web test"));
            // "||" makes either side enough.
            Assert.Equal(new[] { true, true }, Search("web||test"));
        }

        [Fact]
        public void RecentFiltersAreKeptNewestFirstWithoutRepeats()
        {
            OptionManager.Options.FilterMaxItem = 2;
            try
            {
                // The list grows to web, then db web, then web db (a repeat moves to the front).
                // The blank filter is ignored, and mail is cut to two: mail web.
                FilterManager.AddFilter("web");
                FilterManager.AddFilter("db");
                FilterManager.AddFilter("web");
                FilterManager.AddFilter("  ");
                FilterManager.AddFilter("mail");

                Assert.Equal(new[] { "mail", "web" }, OptionManager.OptionExtension.Filters.ToArray());
            }
            finally
            {
                // Reset to the usual limit, with the list emptied for later tests.
                OptionManager.Options.FilterMaxItem = 10;
                OptionManager.OptionExtension.Filters.Clear();
            }
        }
    }
}
