/*
 * Holds what every non-session entry kind shares: the name, type value and icon name that each
 * subclass constructor passes in, plus flags callers may set afterwards. TypeID and IsOfType both
 * derive from ConnectionType and SubType, so a subclass that overrides SubType changes both
 * together. The image getters ignore the sub-type and return the default images. The sub-type and
 * opened-connection lists are empty unless overridden.
 */
using System;
using Core.Graphics;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Common part of the descriptors of the non-session kinds of entries (folders, documents, credentials, data
    /// entries, contacts, session tools, synchronizers): a type value of the kind's enum, an optional sub-type, a
    /// name and an icon.
    /// </summary>
    public abstract class EntryTypeDescriptor<T> : BaseDescriptor, IConnectionTypeDescriptor, ITypeDescriptor, IImageItem, IComparable
        where T : struct
    {
        /// <summary>
        /// Null until IsSupported is first read, then holds SupportManager's answer.
        /// </summary>
        private bool? isSupported;

        protected EntryTypeDescriptor(string name, T connectionType, string svgName)
        {
            this.Name = name;
            this.ConnectionType = connectionType;
            this.SvgName = svgName;
        }

        public string[] ConnectionSubTypeValues => new string[0];

        public T ConnectionType { get; }

        public string DisplayName => this.Name;

        public IImage Image => this.DefaultSmallImage;

        public bool IsDeprecated { get; protected set; }

        public bool IsExcludedFromFree { get; set; }

        public bool IsGeneral { get; set; }

        public bool IsMisc { get; set; }

        /// <summary>
        /// SupportManager is asked only once per descriptor. After that the stored answer is
        /// returned, even if SupportManager would now answer differently.
        /// </summary>
        public bool IsSupported => this.isSupported ?? (bool)(this.isSupported = SupportManager.IsSupported(this));

        public virtual bool IsSystem => false;

        public virtual string[] Keywords => new string[0];

        public virtual string SubType => string.Empty;

        public virtual bool SupportCredentials => false;

        /// <summary>
        /// string.IsNullOrEmpty covers both null and empty sub-types. With none, the enum name
        /// stands alone, e.g. Folder gives "Folder"; otherwise the sub-type is appended directly,
        /// with no separator.
        /// </summary>
        public virtual string TypeID => string.IsNullOrEmpty(this.SubType) ? this.ConnectionType.ToString() : this.ConnectionType + this.SubType;

        public object TypeValue => this.ConnectionType;

        public virtual int CompareTo(object obj)
        {
            // Sorts by Name, ignoring case under the current culture. Anything that is not an
            // IConnectionTypeDescriptor, null included, gets -1, which places this descriptor
            // before it.
            return obj is IConnectionTypeDescriptor other ? string.Compare(this.Name, other.Name, StringComparison.CurrentCultureIgnoreCase) : -1;
        }

        public virtual void CultureChanged()
        {
        }

        public Image GetLargeImage(string connectionSubType)
        {
            return this.DefaultLargeImage;
        }

        public virtual OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        public Image GetSmallImage(string connectionSubType)
        {
            return this.DefaultSmallImage;
        }

        public virtual string[] GetSubModes()
        {
            return new string[0];
        }

        public virtual bool IsOfType(T connectionType, string connectionSubType)
        {
            // Null and empty sub-types count as equal, and matching ignores case: SubType ""
            // matches a null connectionSubType, and "abc" matches "ABC".
            return this.ConnectionType.Equals(connectionType)
                && string.Equals(StringUtils.NullToEmpty(this.SubType), StringUtils.NullToEmpty(connectionSubType), StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOfType(object connectionType, string connectionSubType)
        {
            // Null or a boxed value of another enum never matches, so two kind enums sharing a
            // number cannot be confused.
            return connectionType is T type && this.IsOfType(type, connectionSubType);
        }

        public override string ToString()
        {
            return this.Name;
        }

        public virtual string TypeName(Connection connection)
        {
            return this.Name;
        }
    }
}
