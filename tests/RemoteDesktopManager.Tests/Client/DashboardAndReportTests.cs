using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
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
            // Count reads the number in the span just before the label's span. If the label is not
            // found, the group is empty and int.Parse throws, so a changed page fails the test
            // instead of counting zero.
            int Count(string html, string label) => int.Parse(Regex.Match(html, "<span class=\"count\"[^>]*>(\\d+)</span>\\s*<span class=\"category-label\">" + label + "</span>").Groups[1].Value);
            string before = RootDashboardOverviewManager.GenerateHtml(false);
            // Minus one day is already expired, while 3 and 10 days lie ahead. The asserts expect
            // one expired and two expiring, so both 3 and 10 must fall inside the overview's
            // expiring window.
            foreach (int days in new[] { -1, 3, 10 })
            {
                var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "expires" + days };
                entry.MetaInformation.Expiration = DateTime.Now.AddDays(days);
                ProgramState.Add(entry);
            }

            ConnectionManager.RefreshConnections();
            string after = RootDashboardOverviewManager.GenerateHtml(false);

            // The counts are compared with those taken before, not with fixed numbers, so entries
            // left by other tests of the "Program" collection do not matter.
            Assert.Equal(Count(before, UIResources.lblEntries) + 3, Count(after, UIResources.lblEntries));
            Assert.Equal(Count(before, UIResources.gbExpiredEntries) + 1, Count(after, UIResources.gbExpiredEntries));
            Assert.Equal(Count(before, UIResources.gbExpiringEntries) + 2, Count(after, UIResources.gbExpiringEntries));
        }

        // Tools > Reports > Password analyzer: the report tab rates a weak and a strong password of the vault differently.
        [Fact]
        public void PasswordAnalyzerRatesWeakAndStrongPasswordsDifferently()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            // The suffix keeps the names unique, so only this run's rows match and ToDictionary
            // below meets no duplicate key.
            string suffix = Guid.NewGuid().ToString("N");
            ProgramState.Add(ProgramState.Credential("weak" + suffix, "123456"), ProgramState.Credential("strong" + suffix, "c7#Vq!9zLr@2WpX$e4Tn"));
            ConnectionManager.RefreshConnections();
            ProgramState.Answers["ShowSelectReport"] = ReportManager.Reports.OfType<PasswordAnalyzerReportDescriptor>().Single();
            new global::Client.GtkUIService(); // the report viewer, which listens to the reports run, as the program makes it
            ActionStateManager.ReportsState.Command(null);
            // The answer is removed so that later tests are not answered with this report.
            ProgramState.Answers.Remove("ShowSelectReport");

            // The report tab is taken as the last embedded view opened.
            var children = (List<global::Client.Interfaces.IEmbeddedView>)typeof(EmbeddedViewManager).GetField("children", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var page = (WebKit.WebView)typeof(global::Client.Views.Embedded.EmbeddedReportViewerView).GetField("webView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(children.Last());
            string rows = string.Empty;
            // The page fills in asynchronously, so it is polled for up to 30 seconds. On timeout
            // fewer than two rows match, and the count assert fails.
            for (var watch = Stopwatch.StartNew(); !rows.Contains(suffix) && watch.Elapsed.TotalSeconds < 30;)
            {
                string text = null;
                WebKit.NativeWebView.EvaluateJavaScript(page.Handle, "Array.from(document.querySelectorAll('tr')).map(r => Array.from(r.cells).map(c => c.textContent).join('|')).join('\\n')", t => text = t ?? string.Empty);
                // The script's result arrives only through the callback, which runs while the GTK
                // loop iterates. A null result becomes an empty string, so this wait ends.
                while (text == null)
                    Gtk.Application.RunIteration(true);
                rows = text;
            }

            Dictionary<string, string> ratings = rows.Split('\n').Select(r => r.Split('|')).Where(r => r[0].EndsWith(suffix)).ToDictionary(r => r[0], r => r[1]);

            Assert.Equal(2, ratings.Count);
            Assert.NotEqual(ratings["weak" + suffix], ratings["strong" + suffix]);
        }
    }
}
