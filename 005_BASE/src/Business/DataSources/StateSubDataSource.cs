/*
 * Tracks check-outs, edit locks and opened-by states of entries; this base version keeps none, so
 * IsSupported is false, every action does nothing, GetAllConnectionStates returns an empty array,
 * GetCheckOut returns null and ReleaseLockEdit reports false.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Results;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entry states (check out / check in, lock for edit, opened by): only multi-user data sources keep them.
    /// </summary>
    public class StateSubDataSource : SubDataSource
    {
        public virtual bool IsSupported => false;

        public virtual bool IsSupportedCheckInOverride => false;

        /// <summary>
        /// The runtime type name, so a derived class reports its own name without overriding this.
        /// </summary>
        public virtual string Name => GetType().Name;

        public virtual void CheckIn(Guid connectionID)
        {
        }

        public virtual void DeleteAllStatesFromConnection(Guid connectionID)
        {
        }

        public virtual ConnectionStateInformation[] GetAllConnectionStates()
        {
            return new ConnectionStateInformation[0];
        }

        public virtual ConnectionStateInformationDetail GetCheckOut(string connectionID, bool includeExpired = false)
        {
            return null;
        }

        public virtual void LockEdit(Connection connection)
        {
        }

        public virtual void MarkAsClosed(Guid connectionID)
        {
        }

        public virtual bool ReleaseLockEdit(Guid connectionID)
        {
            return false;
        }
    }
}
