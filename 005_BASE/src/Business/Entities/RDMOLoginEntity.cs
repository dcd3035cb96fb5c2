using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>The answer of the online service to a sign-in.</summary>
    [Serializable]
    public class RDMOLoginEntity
    {
        /// <summary>
        /// The text the online service sent with its answer.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The outcome of the sign-in.
        /// </summary>
        public RDMOLoginResult Result { get; set; }
    }
}
