using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers; // the managers of this edition are in Daldevel.RemoteDesktopManager.Managers

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a QuickConnect service.
    /// </summary>
    public class QuickConnectService : IQuickConnectService
    {
        #region Properties
        /// <summary>Gets the name of the service.</summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "QuickConnectService";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Connect with parameter.
        /// </summary>
        /// <param name="parameter">The quick connect parameter.</param>
        /// <returns>The state of success</returns>
        public bool QuickConnect(QuickConnectParameter parameter)
        {
            // The parameter is passed unchanged, and the bool is the manager's own success flag.
            return QuickConnectManager.QuickConnect(parameter);
        }
        #endregion
    }
}
