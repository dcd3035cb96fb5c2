using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What every kind of type descriptor (session, document, group, credential, data entry, VPN, ...) offers to the
    /// windows that list, pick and edit entry types.
    /// </summary>
    public interface IConnectionTypeDescriptor
    {
        string[] ConnectionSubTypeValues { get; }
        Image DefaultLargeImage { get; }
        Image DefaultSmallImage { get; }
        string DisplayName { get; }
        bool IsDeprecated { get; }
        bool IsExcludedFromFree { get; }
        bool IsGeneral { get; }
        bool IsMisc { get; }
        bool IsSupported { get; }
        bool IsSystem { get; }
        string[] Keywords { get; }
        string Name { get; }
        string NameID { get; }
        string SubType { get; }
        bool SupportCredentials { get; }
        string SvgName { get; }
        string TypeID { get; }
        object TypeValue { get; }

        void CultureChanged();
        Image GetLargeImage(string connectionSubType);
        OpenedConnection[] GetOpenedConnections();
        Image GetSmallImage(string connectionSubType);
        string[] GetSubModes();
        bool IsOfType(object connectionType, string connectionSubType);
        string TypeName(Connection connection);
    }

    /// <summary>A descriptor identified by a type id (the key of default templates and exclusions).</summary>
    public interface ITypeDescriptor
    {
        string Name { get; }
        string TypeID { get; }
    }

    /// <summary>A kind of VPN (or tunnel) opened before a session.</summary>
    public interface IVPNTypeDescriptor
    {
        VPNApplication Application { get; }

        string ApplicationSubType { get; }
    }
}
