using System;
using System.Windows.Forms;
using Core;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public abstract partial class DatabaseConnectionDataSource
    {
        /// <summary>
        /// Checks that the database answers and holds the program's schema. An older schema is brought up to date when
        /// showUpgrade is set and the user agrees; false when the database cannot be used as it is.
        /// </summary>
        public bool ValidateDatabase(Action<string> progress, IWindow owner, bool showUpgrade)
        {
            // A failed connection throws with its message instead of returning false, so the
            // caller sees the reason.
            string error = this.TestConnection(null);
            if (error != null)
            {
                throw new InvalidOperationException(error);
            }

            if (!this.Upgrader.NeedUpgrade)
            {
                return true;
            }

            // With showUpgrade off no question is asked, and an outdated schema is reported as
            // unusable.
            if (!showUpgrade)
            {
                return false;
            }

            string question = string.Format("The database schema is at version {0}; this program needs version {1}. Upgrade the database now?", this.Upgrader.DatabaseVersion, this.Upgrader.LatestVersion);
            if (UIService.ShowYesNoQuestionMessage(question) != DialogResult.Yes)
            {
                return false;
            }

            // The upgrade's own result decides whether the database can be used.
            return this.Upgrader.Upgrade(false, progress);
        }
    }
}
