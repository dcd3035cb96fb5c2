/*
 * Abstract base for VPN type descriptors: subclasses supply the VPNApplication value, an opener
 * factory and credential setters, and may override the getters, which return null by default. The
 * base derives the type ID, name ID, type matching and ordering from Application,
 * ApplicationSubType and Name, and lazily caches the support flag and installation paths. IsOpened
 * keeps a per-connection result that is reused for 100 ms before the protected
 * IsOpened(VPNConnection) is queried again.
 */
using Core.Graphics;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public abstract class VPNTypeDescriptor : BaseDescriptor, IImageItem, IConnectionTypeDescriptor, ITypeDescriptor, IVPNTypeDescriptor, IComparable
    {
        /// <summary>
        /// Null until first read; the getter then replaces it with an empty array.
        /// </summary>
        private InstallationPathInfo[] installationPathInfos;

        /// <summary>
        /// Null until IsSupported first runs, then holds the answer from SupportService for the
        /// descriptor's lifetime.
        /// </summary>
        private bool? isSupported;

        #region Constructors

        public abstract VPNApplication Application { get; }

        public abstract VPNOpener CreateOpener();

        public abstract void SetPassword(Connection connection, string password);

        public abstract void SetUserName(Connection connection, string userName);

        /// <summary>
        /// Chains to the main constructor with no small or large image, passing only the name and
        /// SVG name.
        /// </summary>
        protected VPNTypeDescriptor(string name, string svgName) : this(name, null, null, svgName)
        {
        }

        /// <summary>
        /// Per-connection cache for IsOpened, keyed by the Connection object.
        /// </summary>
        private readonly Dictionary<Connection, VPNIsOpened> connections = new Dictionary<Connection, VPNIsOpened>();
        protected VPNTypeDescriptor(string name, Image smallImage, Image largeImage, string svgName)
        {
            Name = name;
            this.SvgName = svgName;
            SetImages(smallImage, largeImage);
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Empty by default; it feeds SubType, TypeID, NameID and IsOfType.
        /// </summary>
        public virtual string ApplicationSubType => string.Empty;
        public VPNTypeCategory Category { get; set; }
        public string[] ConnectionSubTypeValues => ArrayUtils.Empty;
        public string DisplayName => Name;
        public virtual bool Existing => false;
        public IImage Image => DefaultSmallImage;
        public override ImagePaletteType ImagePaletteType => ImagePaletteType.VPN;

        /// <summary>
        /// Never returns null: after a set to null, the next get stores and returns a new empty
        /// array.
        /// </summary>
        public virtual InstallationPathInfo[] InstallationPathInfos
        {
            get
            {
                if (this.installationPathInfos == null)
                {
                    this.installationPathInfos = new InstallationPathInfo[0];
                }

                return this.installationPathInfos;
            }

            set => this.installationPathInfos = value;
        }

        public bool IsAddOn { get; set; }

        public bool IsDeprecated { get; protected set; }

        public bool IsEmbeddedOnly { get; protected set; }

        public bool IsExcludedFromFree { get; set; }

        public bool IsGeneral { get; set; }

        public bool IsIntegratedAddOn { get; set; }

        public bool IsMisc { get; set; }

        public bool IsOptionalAddOn { get; set; }
        /// <summary>
        /// The assignment inside the ?? both stores the SupportService answer and yields it, so
        /// only the first call queries the service.
        /// </summary>
        public bool IsSupported => isSupported ?? (bool)(isSupported = SupportService.IsSupported(this));

        public bool IsSystem => false;

        public string[] Keywords { get; protected set; }
        public override string NameID => NameIDManager.GetNameID(Application, SubType);

        public string SubType => ApplicationSubType;
        public virtual bool SupportCredentials => false;
        public virtual bool SupportDynamicPort => false;
        /// <summary>
        /// Example: with Application VPNLink, an empty subtype gives "VPNLink" and a subtype "X"
        /// gives "VPNLinkX".
        /// </summary>
        public string TypeID => string.IsNullOrEmpty(ApplicationSubType) ? Application.ToString() : Application.ToString() + ApplicationSubType;
        public object TypeValue => Application;

        #endregion // Properties

        #region Methods

        /// <summary>
        /// A null value maps to UnknownVPN; any other value is cast to VPNApplication.
        /// </summary>
        public static VPNApplication ToVPNApplication(object connectionTypeValue)
        {
            return connectionTypeValue == null ? VPNApplication.UnknownVPN : (VPNApplication)connectionTypeValue;
        }

        /// <summary>
        /// Any object that is not a VPNTypeDescriptor, null included, sorts as -1; descriptors
        /// compare by ordinal Name.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            var vpnTypeDescriptor = obj as VPNTypeDescriptor;
            return vpnTypeDescriptor == null ? -1 : string.CompareOrdinal(Name, vpnTypeDescriptor.Name);
        }

        public void CultureChanged()
        {
        }

        public virtual string GetDomain(Connection connection)
        {
            return null;
        }

        public virtual string GetHost(Connection connection)
        {
            return null;
        }

        public Image GetLargeImage(string connectionSubType)
        {
            return DefaultLargeImage;
        }

        public virtual OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        public virtual string GetPassword(Connection connection)
        {
            return null;
        }

        public Image GetSmallImage(string connectionSubType)
        {
            return DefaultSmallImage;
        }

        public string[] GetSubModes()
        {
            return ArrayUtils.Empty;
        }

        public virtual string GetUserName(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// Matches the application exactly and the subtype case-insensitively, with null treated as
        /// empty, so a null subtype equals an empty one.
        /// </summary>
        public virtual bool IsOfType(VPNApplication connectionType, string connectionSubType)
        {
            return this.Application == connectionType && StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
        }

        public bool IsOfType(object connectionType, string connectionSubType)
        {
            return IsOfType(ToVPNApplication(connectionType), connectionSubType);
        }

        /// <summary>
        /// Answers from the cache when the last query for this connection is under 100 ms old,
        /// otherwise asks IsOpened(VPNConnection) and stores the result with the current time.
        /// Example: queries at 0 ms and 50 ms share one result, and a call at 150 ms queries again.
        /// </summary>
        public virtual bool IsOpened(Connection connection)
        {
            try
            {
                var vpn = connection.VPN;

                VPNIsOpened val;
                if (!connections.ContainsKey(connection))
                {
                    val = new VPNIsOpened() { IsOpened = IsOpened(vpn), LastQuery = DateTime.Now };
                    connections.Add(connection, val);
                    return val.IsOpened;
                }
                else
                {
                    val = connections[connection];
                    if ((DateTime.Now - val.LastQuery).TotalMilliseconds < 100)
                    {
                        return val.IsOpened;
                    }

                    val.IsOpened = IsOpened(vpn);
                    val.LastQuery = DateTime.Now;
                    return val.IsOpened;
                }
            }
            catch
            {
                // Any exception, including one from a null connection, reports the VPN as not
                // opened.
                return false;
            }
        }

        public virtual void SetDomain(Connection connection, string domain)
        {
        }

        public virtual void SetDynamicPort(Connection vpn, int port)
        {
        }

        public virtual void SetHost(Connection connection, string host)
        {
        }

        public override string ToString()
        {
            return Name;
        }

        public string TypeName(Connection connection)
        {
            return Name;
        }
        #endregion // Methods

        /// <summary>
        /// Real state check for subclasses to override; the base always answers false.
        /// </summary>
        protected virtual bool IsOpened(VPNConnection vpn)
        {
            return false;
        }

        /// <summary>
        /// Cache entry for one connection: the last answer and when it was obtained.
        /// </summary>
        private class VPNIsOpened
        {
            internal bool IsOpened { get; set; }
            internal DateTime LastQuery { get; set; }
        }
    }
}
