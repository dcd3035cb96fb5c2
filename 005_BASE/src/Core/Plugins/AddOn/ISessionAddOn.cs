using System;
using Core.Graphics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that provides a session type. Its settings live in the entry as one string
    /// (<c>Connection.AddOn.Properties</c>) that only the add-on reads.
    /// </summary>
    public interface ISessionAddOn
    {
        Guid AddOnID { get; }

        IImage LargeImage { get; }

        string Name { get; }

        IImage SmallImage { get; }

        bool SupportEmbedded { get; }

        bool SupportExternal { get; }
    }

    /// <summary>A session add-on told when its sessions end.</summary>
    public interface ISessionAddOn2 : ISessionAddOn
    {
        void AfterClose(string properties);
    }
}
