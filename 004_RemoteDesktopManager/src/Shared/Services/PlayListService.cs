using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a PlayList service.
    /// </summary>
    public class PlayListService : IPlayListService
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayListService"/> class.
        /// </summary>
        public PlayListService()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "PlayListService";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deletes the play list.
        /// </summary>
        /// <param name="name">The name.</param>
        public void DeletePlayList(string name)
        {
            // The play list is identified by name alone; this class does no lookup or existence
            // check before deleting.
            PlayListManager.DeletePlayList(name);
        }
        /// <summary>
        /// Edits the play list.
        /// </summary>
        /// <param name="playList">The play list.</param>
        /// <returns>The connection play list.</returns>
        public ConnectionPlayList EditPlayList(ConnectionPlayList playList)
        {
            // The result is whatever the manager returns, which may be a different object from the
            // one passed in.
            return PlayListManager.EditPlayList(playList);
        }
        /// <summary>
        /// Gets the play lists.
        /// </summary>
        /// <returns>The play lists.</returns>
        public ConnectionPlayList[] GetPlayLists()
        {
            // Each call asks the manager again; this service keeps no list of its own.
            return PlayListManager.GetPlayLists();
        }
        /// <summary>
        /// Saves the play list.
        /// </summary>
        /// <param name="playList">The play list.</param>
        /// <param name="overwrite">The overwrite.</param>
        /// <returns>The play lists.</returns>
        public bool SavePlayList(ConnectionPlayList playList, bool overwrite = true)
        {
            // Callers that omit overwrite pass true. The bool result comes from the manager
            // unchanged.
            return PlayListManager.SavePlayList(playList, overwrite);
        }
        #endregion
    }
}
