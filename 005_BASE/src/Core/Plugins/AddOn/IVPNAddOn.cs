using System;
using System.Diagnostics;
using Core.Graphics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that opens and closes a kind of VPN. Its settings live in the entry as one string
    /// (<c>VPNConnection.AddOn.Properties</c>) that only the add-on reads.
    /// </summary>
    public interface IVPNAddOn
    {
        Guid AddOnID { get; }

        IImage LargeImage { get; }

        string Name { get; }

        IImage SmallImage { get; }

        bool Close(string vpnName, string properties);

        VPNAddOnResult Open(string properties);
    }

    /// <summary>A VPN add-on that also keeps the VPN's credentials in its settings string.</summary>
    public interface IVPNAddOn2 : IVPNAddOn
    {
        bool SupportCredentials { get; }

        string SetDomain(string properties, string domain);

        string SetPassword(string properties, string password);

        string SetUserName(string properties, string userName);
    }

    /// <summary>What opening a VPN through an add-on gave.</summary>
    public class VPNAddOnResult
    {
        public VPNAddOnResult(string vpnName, bool isOpened, Process process = null)
        {
            this.VPNName = vpnName;
            this.IsOpened = isOpened;
            this.Process = process;
        }

        public bool IsOpened { get; }

        public Process Process { get; }

        public string VPNName { get; }
    }

    /// <summary>
    /// Base of the VPN add-ons that keep credentials: the host, user name, domain and password are read from the
    /// settings string by <c>GetHost</c>, <c>GetUserName</c>, <c>GetDomain</c> and <c>GetPassword</c> (the
    /// program calls them by name), and written back by the <c>Set...</c> methods.
    /// </summary>
    public abstract class BaseVPNAddOn2 : IVPNAddOn2
    {
        public abstract Guid AddOnID { get; }

        public virtual IImage LargeImage => null;

        public abstract string Name { get; }

        public virtual IImage SmallImage => null;

        public virtual bool SupportCredentials => true;

        public abstract bool Close(string vpnName, string properties);

        public abstract VPNAddOnResult Open(string properties);

        public abstract string SetDomain(string properties, string domain);

        public abstract string SetPassword(string properties, string password);

        public abstract string SetUserName(string properties, string userName);

        protected abstract string GetDomain(string properties);

        protected abstract string GetHost(string properties);

        protected abstract string GetPassword(string properties);

        protected abstract string GetUserName(string properties);
    }
}
