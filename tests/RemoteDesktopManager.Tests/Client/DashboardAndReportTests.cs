using System;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    /// <summary>The pages the client makes of the vault: the root dashboard and the reports.</summary>
    [Collection("Program")]
    public class DashboardAndReportTests
    {
        // The root dashboard's overview (the page its view loads) counts the entries, the expired and the expiring ones.
        [Fact]
        public void RootDashboardCountsFollowTheVault()
        {
            int Count(string html, string label) => int.Parse(Regex.Match(html, "<span class=\"count\"[^>]*>(\\d+)</span>\\s*<span class=\"category-label\">" + label + "</span>").Groups[1].Value);
            string before = RootDashboardOverviewManager.GenerateHtml(false);
            foreach (int days in new[] { -1, 3, 10 })
            {
                var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "expires" + days };
                entry.MetaInformation.Expiration = DateTime.Now.AddDays(days);
                ProgramState.Add(entry);
            }

            ConnectionManager.RefreshConnections();
            string after = RootDashboardOverviewManager.GenerateHtml(false);

            Assert.Equal(Count(before, UIResources.lblEntries) + 3, Count(after, UIResources.lblEntries));
            Assert.Equal(Count(before, UIResources.gbExpiredEntries) + 1, Count(after, UIResources.gbExpiredEntries));
            Assert.Equal(Count(before, UIResources.gbExpiringEntries) + 2, Count(after, UIResources.gbExpiringEntries));
        }
    }
}
