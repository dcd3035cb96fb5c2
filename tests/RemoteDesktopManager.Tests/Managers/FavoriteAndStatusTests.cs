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
    public class FavoriteAndStatusTests
    {
        // The favorites view lists FavoriteManager.GetFavorites(FavoriteView.All).
        [Fact]
        public void AnEntryAddedToTheFavoritesIsAmongAllFavorites()
        {
            Connection entry = ProgramState.Add(new Connection { ConnectionType = ConnectionType.Putty, Name = "favorite" })[0];
            // Favorites live in the shared program state, so the finally removes this one before
            // later tests run.
            FavoriteManager.AddToFavorite(entry, string.Empty);
            try
            {
                Assert.Contains(FavoriteManager.GetFavorites(FavoriteView.All), c => c.ID == entry.ID);
            }
            finally
            {
                FavoriteManager.RemoveFromFavorite(entry);
            }
        }

        // The loader gives an entry whose expiration date has passed the expired status.
        [Fact]
        public void AnEntryPastItsExpirationHasTheExpiredStatus()
        {
            var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "expired" };
            // One day back is already past the expiration.
            entry.MetaInformation.Expiration = DateTime.Now.AddDays(-1);
            ProgramState.Add(entry);
            // The status is set as entries load, so the entry is reloaded before its status is
            // read.
            ConnectionManager.RefreshConnections();

            Connection loaded = ConnectionManager.Connections.First(c => c.ID == entry.ID);
            Assert.Equal("Expired", ConnectionStatusManager.GetConnectionStatusText(loaded.Status));
        }
    }
}
