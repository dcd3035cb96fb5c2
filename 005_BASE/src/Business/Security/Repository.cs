using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A vault a user or role has access to, as stored in the user's security.</summary>
    public class Repository
    {
        public Repository()
        {
        }

        public Repository(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; set; }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}
