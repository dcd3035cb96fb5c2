/*
 * Adapts a VPN add-on to the VPN type descriptor model, so that add-on VPNs are listed and opened
 * like built-in ones. The opener wraps the same add-on, and the add-on's ID serves as the
 * application subtype. Host and credential reads call methods by reflection on the add-on's
 * BaseVPNAddOn2 implementation, passing the entry's add-on properties. Writes call the IVPNAddOn2
 * setters and store the returned properties back on the entry.
 */
using System.Drawing;
using System.Reflection;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class AddOnVPNTypeDescriptor : VPNTypeDescriptor
    {
        public AddOnVPNTypeDescriptor(IVPNAddOn vpnAddOn)
            : base(vpnAddOn.Name, null)
        {
            AddOn = vpnAddOn;
            IsAddOn = true;
        }

        public IVPNAddOn AddOn { get; private set; }

        /// <summary>
        /// This is null when the add-on implements only IVPNAddOn. Every member below that uses it
        /// checks for that case.
        /// </summary>
        public IVPNAddOn2 AddOn2 => AddOn as IVPNAddOn2;

        public override VPNApplication Application => VPNApplication.AddOn;

        /// <summary>
        /// Tells add-ons apart, since Application is the same AddOn value for all of them.
        /// </summary>
        public override string ApplicationSubType => AddOn.AddOnID.ToString();

        public override Daldevel.Drawing.Image DefaultLargeImage => Daldevel.Drawing.Image.FromIImage(AddOn.LargeImage);

        public override Daldevel.Drawing.Image DefaultSmallImage => Daldevel.Drawing.Image.FromIImage(AddOn.SmallImage);

        public override bool SupportCredentials => AddOn2 != null && AddOn2.SupportCredentials;

        public override VPNOpener CreateOpener()
        {
            return new VPNAddOnOpener(AddOn);
        }

        public override string GetDomain(Connection connection)
        {
            var vpnConnection = connection?.VPN;
            // The getters require the add-on to derive from BaseVPNAddOn2, not merely to implement
            // IVPNAddOn2; otherwise they return null.
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;

            if (vpnConnection == null || vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpnConnection, vpnAddOn2, nameof(GetDomain));
        }

        public override string GetHost(Connection connection)
        {
            var vpnConnection = connection?.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;

            if (vpnConnection == null || vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpnConnection, vpnAddOn2, nameof(GetHost));
        }

        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var vpnConnection = connection.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;

            if (vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpnConnection, vpnAddOn2, nameof(GetPassword));
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var vpnConnection = connection.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;

            if (vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpnConnection, vpnAddOn2, nameof(GetUserName));
        }

        public override void SetDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            var vpn = connection.VPN;

            if (AddOn2 == null)
            {
                return;
            }

            // The add-on's SetDomain returns a properties value, which is assigned back to the
            // entry's add-on settings.
            vpn.AddOn.Properties = AddOn2.SetDomain(vpn.AddOn.Properties, domain);
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            var vpn = connection.VPN;

            if (AddOn2 == null)
            {
                return;
            }

            vpn.AddOn.Properties = AddOn2.SetPassword(vpn.AddOn.Properties, password);
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            var vpn = connection.VPN;

            if (AddOn2 == null)
            {
                return;
            }

            vpn.AddOn.Properties = AddOn2.SetUserName(vpn.AddOn.Properties, userName);
        }

        /// <summary>
        /// Looks up an instance method, public or not, with the given name on the add-on's runtime
        /// type, and calls it with the add-on properties as its only argument. The name comes from
        /// nameof on this class's overrides, so the add-on's method must share that name, for
        /// example GetHost. A missing method gives null, and so does a return value that is not a
        /// string. If several methods share the name, GetMethod throws AmbiguousMatchException.
        /// </summary>
        private string GetMethodValue(VPNConnection vpnConnection, BaseVPNAddOn2 vpnAddOn2, string method)
        {
            MethodInfo methodInfo = vpnAddOn2.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (methodInfo == null)
            {
                return null;
            }

            return methodInfo.Invoke(vpnAddOn2, new object[] { vpnConnection.AddOn.Properties }) as string;
        }
    }
}
