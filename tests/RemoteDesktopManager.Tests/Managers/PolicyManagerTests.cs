using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    [Collection("Program")]
    public class PolicyManagerTests
    {
        [Fact]
        public void PolicyHidesPasswordsAndLimitsOfflineUse()
        {
            var dataSource = new MySQLConnectionDataSource { OfflineMode = OfflineMode.Edit };
            // With the default empty policy, reveal is allowed, and the data source's own Edit
            // mode permits offline editing.
            Assert.False(SecurityManager.RevealPasswordDisabled);
            Assert.True(dataSource.AllowOffline(OfflineMode.Edit));

            // The policy's offline mode overrides the data source's: View allows viewing offline
            // but no longer editing.
            PolicyManager.Policy = new PolicyInformation { DisableRevealPassword = true, OfflineMode = OfflineMode.View };
            try
            {
                Assert.True(SecurityManager.RevealPasswordDisabled);
                Assert.False(dataSource.AllowOffline(OfflineMode.Edit));
                Assert.True(dataSource.AllowOffline(OfflineMode.View));
            }
            finally
            {
                // An empty policy brings back the state asserted at the start, for later tests.
                PolicyManager.Policy = new PolicyInformation();
            }
        }
    }
}
