using Daldevel.RemoteDesktopManager.Kernel;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    /// <summary>The application password of Preferences > Security, as the lock command checks it.</summary>
    [Collection("Program")]
    public class ApplicationLockTests
    {
        [Fact]
        public void AnApplicationPasswordMakesTheApplicationLockable()
        {
            // The cleanup in finally clears the password, so other tests in the collection do not
            // find the application lockable.
            LockService.SaveApplicationLogon("Secret1!");
            try
            {
                Assert.True(LockService.CanLockWithApplicationPassword);
            }
            finally
            {
                LockService.ClearApplicationLogon();
            }
        }
    }
}
